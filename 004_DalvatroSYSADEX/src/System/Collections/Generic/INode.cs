namespace System.Collections.Generic
{
	/// <summary>
	/// A node of a collection pair, holding a value of type T.
	/// </summary>
	/// <typeparam name="T">The data value type.</typeparam>
	public interface INode<T>
	{
	}
}
