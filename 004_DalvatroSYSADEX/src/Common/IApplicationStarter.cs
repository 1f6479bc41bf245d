namespace Dalvatro.SYSADEX.Common
{
    /// <summary>
    /// Provides a minimal appplication launch interface.
    /// </summary>
    public interface IApplicationStarter
    {
        /// <summary>
        /// Starts this instance.
        /// </summary>
        void Start();
    }
}
