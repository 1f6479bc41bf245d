namespace Dalvatro.SYSADEX.Common.Security
{
	/// <summary>
	/// Defines the minimum requirements for a Cryptography Service Provider.
	/// </summary>
	public class ICryptoService
	{
	}
}
