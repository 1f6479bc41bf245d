using System.Globalization;

namespace Dalvatro.SYSADEX.Common
{
	/// <summary>
	/// Provides an interface for resource providers that are used for localization.
	/// </summary>
	/// <remarks>
	/// Providers that implement this interface can be injected to the settings manager
	/// for localization support of the settinsgs manager.
	/// </remarks>
	public interface IResourceProvider
	{
		/// <summary>
		/// Gets a string resource for the specified key.
		/// </summary>
		/// <param name="asKey">The input resource key.</param>
		/// <returns>A string resource value for the specified key.</returns>
		object GetResource(string asKey);

		/// <summary>
		/// Gets a string resource for the specified key and specific culture.
		/// </summary>
		/// <param name="asKey">The input resource key.</param>
		/// <param name="aoCulture">The culture of the locale of the input resource key.</param>
		/// <returns>A string resource value for the specified key.</returns>
		object GetResource(string asKey, CultureInfo aoCulture);
	}

}
