/*
 * Assembly-level attribute carrying a namespace string, with a static helper that reads that
 * string back from a given assembly.
 */
using System;
using System.Reflection;

namespace Dalvatro.SYSADEX.Common
{
    /// <summary>
    /// Assembly default namespace, it normally define in AssemblyInfo.cs
    /// file. 
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Assembly)]
    public class DefaultNamespaceAttribute : Attribute
    {
        #region Fields

        private string isNamespace;

        #endregion

        public DefaultNamespaceAttribute( string asNamespace )
        {
            isNamespace = asNamespace;
        }

        #region Properties

        public string Namespace 
        {
            get { return isNamespace; }
        }
        
        #endregion

        #region Public

        public static string GetDefaultNamespace( Assembly aoAssembly )
        {
            object[] loList = aoAssembly.GetCustomAttributes(
                typeof(DefaultNamespaceAttribute), true );
            // Returns the first attribute's namespace, or null when the assembly has none.
            // AllowMultiple defaults to false, so at most one is applied.
            if (loList != null && loList.Length > 0)
                return ((DefaultNamespaceAttribute)loList[0]).Namespace;
            else
                return null;
        }

        #endregion

    }
}
