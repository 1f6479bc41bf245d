/*
 * Empty internal class with only a parameterless constructor; it holds no state.
 */
using Dalvatro.SYSADEX.Util;

namespace Dalvatro.SYSADEX.Common
{
    internal class MessageResources
    {
        public MessageResources() { }
    }
}
