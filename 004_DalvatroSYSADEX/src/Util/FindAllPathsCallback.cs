namespace Dalvatro.SYSADEX.Util
{
	/// <summary>
	/// Defines a callback delegate for the <see cref="FileSystemUtils.FindAllPaths"/> method.
	/// </summary>
	public delegate void FindAllPathsCallback(string asPath, string asFileName);
}
