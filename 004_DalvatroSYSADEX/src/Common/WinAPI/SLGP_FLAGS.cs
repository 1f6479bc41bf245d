using System;

namespace Dalvatro.SYSADEX.Common.WinAPI
{
	/// <summary>
	/// Deternimes how the <see cref="ShellLink.GetTarget"/> will retrieve
	/// the final path for the Shortcut.
	/// </summary>
	[Flags]
	public enum SLGP_FLAGS
	{
		/// <summary>
		/// Retrieves the short path of the shortcut file.
		/// </summary>
		SLGP_SHORTPATH		= 0x0001,
		/// <summary>
		/// Retrieves the Universal Naming Convention (UNC) path of the shortcut file.
		/// </summary>
		SLGP_UNCPRIORITY	= 0x0002,
		/// <summary>
		/// Retrieves only stored paths and not the .LNK files.
		/// </summary>
		SLGP_RAWPATH		= 0x0004
	}
}
