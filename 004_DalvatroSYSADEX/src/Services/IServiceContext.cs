using System.ServiceProcess;

namespace Dalvatro.SYSADEX.Services
{
    /// <summary>
	/// Provides a central interface for services framework access.
	/// </summary>
	/// <remarks>
	/// SYSADEX services utilizes a reference
	/// for the <see cref="IServiceContext"/> interface to access the main 
	/// services framework services.
	/// Compared to general framework context, services framework provides additional
	/// member for the running base service context.
	/// </remarks>
    public interface IServiceContext : Dalvatro.SYSADEX.Common.IContext
    {
		/// <summary>
		/// Gets the running base service instance.
		/// </summary>
        ServiceBase Service
        {
            // Getter only; adds the hosting ServiceBase to the settings and logger inherited from
            // IContext.
            get;
        }
    }
}
