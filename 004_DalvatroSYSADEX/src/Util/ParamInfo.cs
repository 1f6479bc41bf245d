/*
 * One staged ObjectProxy argument: its name, value and whether the call passes it by reference.
 */
namespace Dalvatro.SYSADEX.Util
{
    public struct ParamInfo
    {
        public string Name;
        public object Value;
        public bool ByRef;

        public ParamInfo(string asName, object aoValue, bool abByRef)
        {
            Name = asName;
            Value = aoValue;
            ByRef = abByRef;
        }
    }
}
