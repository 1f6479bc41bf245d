#region Using Directives


#endregion


namespace Dalvatro.SYSADEX.Common
{
	/// <summary>
	/// Provides member function signatures for objects that
	/// are intended to support self-updatable capability.
	/// </summary>
	public interface SelfUpdateableObject
	{
		/// <summary>
		/// Copies text in the control to the object.
		/// </summary>
		/// <param name="abFocusOnError">True to set focus in control if error.
		/// </param>
		/// <returns>True if the operation succeeds, false otherwise.</returns>
		bool AcceptObjectText(bool abFocusOnError);

		/// <summary>
		/// Determines whether the object has unsaved changes.
		/// </summary>
		/// <returns>True if object has unsaved changes, 
		/// false otherwise.</returns>
		bool ObjectUpdatesPending();

		/// <summary>
		/// Evaluates fields in a record before update. This routine should
		/// be called in the descendant <see cref="UpdateObject"/> routine.
		/// </summary>
		/// <remarks>
		/// Functionality in this routine may include:
		/// <list type="">
		/// <item>Checking for required fields</item>
		/// <item>Allow for default field values</item>
		/// <item>Checking for out-of-range fields</item>
		/// <item>Checking for duplicate keys</item>
		/// </list>
		/// </remarks>
		void ValidateObject();

		/// <summary>
		/// Prepares field values in a record for Update. This function
		/// should be called from descendants, before the actual update.
		/// </summary>
		void ObjectUpdatePrep();

		/// <summary>
		/// Performs pre-Update routines, such as validating data, etc.
		/// </summary>
		void PreUpdateObject();

		/// <summary>
		/// Performs Update routines; normally accessed by calling
		/// PreUpdate(), then UpdateObject().
		/// </summary>
		/// <param name="abResetFlag">Resets pending flag if True.</param>
		void UpdateObject(bool abResetFlag);

		/// <summary>
		/// Clears pending flag; normally called after running UpdateObject()
		/// from the calling routine.
		/// </summary>
		void PostUpdateObject();
	}
}
