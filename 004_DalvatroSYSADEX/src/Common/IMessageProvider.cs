using System;
using System.Data;

namespace Dalvatro.SYSADEX.Common
{
	/// <summary>
	/// Provides an interface for message providers that are used for localization.
	/// </summary>
	/// <remarks>
	/// Providers that implement this interface can be injected to the settings manager
	/// for localization support of the settinsgs manager.
	/// </remarks>
	[Obsolete]
	public interface IMessageProvider
	{
		/// <summary>
		/// Gets the data reader for the current localized messages.
		/// </summary>
		/// <returns>The <see cref="IDataReader"/> for the current localized messages.</returns>
		IDataReader GetMessageReader();
	}
}
