namespace Dalvatro.SYSADEX.Common
{
	/// <summary>
	/// The <see cref="PropertyListChangeEventTrigger"/> event argument type
	/// that represents a change which occured in the XML record.
	/// </summary>
	public enum PropertyListChangeReason
	{
		/// <summary>
		/// Indicates that a certain update block is done and commit the pending changes.
		/// </summary>
		EndUpdate,
		/// <summary>
		/// Indicates the current property has been added.
		/// </summary>
		ItemAdded,
		/// <summary>
		/// Indicates the current property has been removed.
		/// </summary>
		ItemRemoved,
		/// <summary>
		/// Indicates every property has been cleared.
		/// </summary>
		Clear
	}
}
