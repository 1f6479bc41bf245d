/*
 * Declares one member that returns a deep copy, typed only as object.
 */
namespace System.Collections.Generic
{
    public interface IDeepCopy
    {
        object CreateDeepCopy();
    }
}
