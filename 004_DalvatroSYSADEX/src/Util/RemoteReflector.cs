/*
 * Loads an assembly from a file path inside the application domain where this MarshalByRefObject
 * instance lives, so a caller in another domain reaches it through a proxy. Any load failure is
 * rethrown as InvalidOperationException carrying only the original message.
 */
using System;
using System.Reflection;

namespace Dalvatro.SYSADEX.Util
{
    /// <summary>
    /// see http://msdn.microsoft.com/library/en-us/dndotnet/html/remref.asp
    /// </summary>
    public class RemoteReflector: MarshalByRefObject
    {
        public Assembly GetAssembly(String AssemblyPath)
        {
            try
            {
                return Assembly.LoadFrom(AssemblyPath);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(e.Message);
            }
        }
    }
}
