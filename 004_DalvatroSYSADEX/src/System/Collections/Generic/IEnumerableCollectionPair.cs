namespace System.Collections.Generic
{
	/// <summary>
	/// Provides a generic, strongly typed interface for collection pair types.
	/// </summary>
	/// <typeparam name="T">The data value type.</typeparam>
	public interface IEnumerableCollectionPair<T>
	{
		/// <summary>
		/// Gets an enumeration collection of the node items.
		/// </summary>
		IEnumerableCollection<INode<T>> Nodes
		{
			// Both getters only; Nodes yields INode<T> items while Values yields bare T values.
			get;
		}

		/// <summary>
		/// Gets an enumeration collection of the values.
		/// </summary>
		IEnumerableCollection<T> Values
		{
			get;
		}
	}
}
