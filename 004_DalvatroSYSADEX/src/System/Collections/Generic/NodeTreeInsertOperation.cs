namespace System.Collections.Generic
{
	/// <summary>
	/// Insert options to be used in copying, cloning and insert operations
	/// </summary>
	public enum NodeTreeInsertOperation
	{
		/// <summary>
		/// Insert the new item before the current item.
		/// </summary>
		Previous,
		/// <summary>
		/// Insert the new item after the current item.
		/// </summary>
		Next,
		/// <summary>
		/// Insert the new item at the position before the first child nodes.
		/// </summary>
		Child,
		/// <summary>
		/// Insert the tree as a child of the current item.
		/// </summary>
		Tree
	}
}
