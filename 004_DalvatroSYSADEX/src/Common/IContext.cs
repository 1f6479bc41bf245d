using log4net;

namespace Dalvatro.SYSADEX.Common
{
    /// <summary>
	/// Provides a central interface for framework access.
	/// </summary>
	/// <remarks>
	/// Both SYSADEX client applications and SYSADEX services utilizes a reference
	/// for the <see cref="IContext"/> interface to access the main framework services.
	/// </remarks>
    public interface IContext
    {
		/// <summary>
		/// Gets the central settings manager instance.
		/// </summary>
        AbstractSettings Settings
        {
            // Getter only; consumers read the shared settings manager through the context and
            // cannot replace it.
            get;
        }

		/// <summary>
		/// Gets the central logging engine instance.
		/// </summary>
        ILog Logger
        {
            // Getter only; the logger comes from the context.
            get;
        }
    }
}
