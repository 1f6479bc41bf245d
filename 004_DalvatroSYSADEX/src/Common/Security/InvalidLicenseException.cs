/*
 * Thrown by CopyControl.Check when the copy or its license is refused.
 */
namespace Dalvatro.SYSADEX.Common.Security
{
	public class InvalidLicenseException : System.Exception
	{
		public InvalidLicenseException() : base() { }
		public InvalidLicenseException(string aoMessage) : base(aoMessage) { }
	}
}
