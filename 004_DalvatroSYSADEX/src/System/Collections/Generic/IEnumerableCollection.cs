using System.Collections;
using System.Collections.Generic;

namespace System.Collections.Generic
{
	/// <summary>
	/// Provides a generic, strongly typed interface for an enumeration collection type.
	/// </summary>
	/// <typeparam name="T">The element type.</typeparam>
	public interface IEnumerableCollection<T> : IEnumerable<T>, ICollection
	{
		/// <summary>
		/// Determines whether an element is in the current collection.
		/// </summary>
		/// <param name="item">The element to search in the collection.</param>
		/// <returns>True if element is found in the list, otherwise false.</returns>
		bool Contains(T item);		
	}
}
