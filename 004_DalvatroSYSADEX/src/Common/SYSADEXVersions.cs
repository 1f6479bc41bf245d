/*
 * Checks at run time that the loaded framework assemblies match each other and that application
 * assemblies match the framework version they declare. An assembly declares the version it
 * requires with SYSADEXVersionAttribute. ValidateVersions scans the AppDomain, groups assemblies
 * by that attribute and by a default namespace starting with "Dalvatro.SYSADEX", and throws
 * SYSADEXException on the first mismatch.
 */
using System;
using System.Reflection;
using System.Collections.Generic;


using Dalvatro.SYSADEX.Util;
using Dalvatro.SYSADEX.Data;
using Dalvatro.SYSADEX.Common;
using Dalvatro.SYSADEX.Common.Properties;

namespace Dalvatro.SYSADEX.Common
{
    /// <summary>
    /// Indica a versão da SYSADEX da qual o assembly depende
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SYSADEXVersionAttribute: System.Attribute
    {
      private Version ioVersion;

      public SYSADEXVersionAttribute(string asVersion)
         : this(new Version(asVersion))
      {
      }

      public SYSADEXVersionAttribute(Version aoVersion)
      {
         ioVersion = aoVersion;
      }

      public Version Version
      {
         get { return ioVersion; }
      }

      /// <summary>
      /// Returns null when the assembly has no SYSADEXVersionAttribute.
      /// </summary>
      public static Version GetSYSADEXVersion(Assembly aoAssembly)
      {
         Object[] oAttrs = aoAssembly.GetCustomAttributes(typeof(SYSADEXVersionAttribute), true);
         if ((oAttrs != null) && (oAttrs.Length > 0))
            return ((SYSADEXVersionAttribute)oAttrs[0]).Version;
         else return null;
      }

    }

    /// <summary>
    /// Checa as versões da SYSADEX
    /// </summary>
    public static class SYSADEXVersionChecker
    {
       /// <summary>
       /// Every assembly whose default namespace starts with "Dalvatro.SYSADEX" must share its file
       /// version with its neighbour in load order, up to the minor level. Every assembly carrying
       /// SYSADEXVersionAttribute that references the first of them must require a compatible version.
       /// </summary>
       public static void ValidateVersions()
       {
         List<Assembly> loSYSADEXAssemblies = new List<Assembly>();
         List<Assembly> loOtherAssemblies = new List<Assembly>();

         Assembly[] loAssemblies = AppDomain.CurrentDomain.GetAssemblies();
         foreach (Assembly loAssembly in loAssemblies)
         {
            Version loVersion = SYSADEXVersionAttribute.GetSYSADEXVersion(loAssembly);
            // There is no continue here, so an assembly with the attribute may also join the
            // framework list below.
            if (loVersion != null) loOtherAssemblies.Add(loAssembly);

            string lNamespace = DefaultNamespaceAttribute.GetDefaultNamespace(loAssembly);
            if (String.IsNullOrEmpty(lNamespace)) continue;

            // The prefix match ignores case.
            if (lNamespace.StartsWith("Dalvatro.SYSADEX", StringComparison.CurrentCultureIgnoreCase)) loSYSADEXAssemblies.Add(loAssembly);
         }

         // With one framework assembly or none, nothing is checked, and that includes the
         // application assemblies.
         if (loSYSADEXAssemblies.Count <= 1) return;

         // Each assembly is compared with the one before it in GetAssemblies order, so A, B, C
         // yields the pairs B–A and C–B.
         for (int lIndex = 1; lIndex < loSYSADEXAssemblies.Count; lIndex ++)
         {
            CheckCompatibility(loSYSADEXAssemblies[lIndex], loSYSADEXAssemblies[lIndex-1]);
         }

         foreach (Assembly loAssembly in loOtherAssemblies)
         {
            // Applications are compared only against the first framework assembly found.
            CheckAppCompatibility(loAssembly, loSYSADEXAssemblies[0]);
         }
       }

       private static void CheckCompatibility(Assembly aoAssembly1, Assembly aoAssembly2)
       {
         // Both sides use file versions, compared down to the minor level.
         Version loVersion1 = VersionUtils.GetFileVersion(aoAssembly1);
         Version loVersion2 = VersionUtils.GetFileVersion(aoAssembly2);

         if (!VersionUtils.CheckCompatibility(loVersion1, loVersion2, VersionUtils.CheckLevels.Minor))
             throw new SYSADEXException(string.Format("Incompatibilidade entre os assemblies {0} e {1}. As versões não são iguais", aoAssembly1.FullName, aoAssembly2.FullName));
       }

       private static void CheckAppCompatibility(Assembly aoAppAssembly, Assembly aoSYSADEXAssembly)
       {
          AssemblyName loAssemblyName = aoSYSADEXAssembly.GetName();

          // Applications that do not reference that assembly by simple name are skipped.
          if (!ArrayUtils.In(loAssemblyName.Name, Array.ConvertAll(aoAppAssembly.GetReferencedAssemblies(), a => a.Name))) 
              return;

          Version loSYSADEXAssemblyVersion = VersionUtils.GetFileVersion(aoSYSADEXAssembly);
          Version loSYSADEXVersion = (Version)SYSADEXVersionAttribute.GetSYSADEXVersion(aoAppAssembly);

          // The declared version is the first argument and the loaded file version the second,
          // compared at the MinRevision level.
          if (!VersionUtils.CheckCompatibility(loSYSADEXVersion, loSYSADEXAssemblyVersion, VersionUtils.CheckLevels.MinRevision))
             throw new SYSADEXException(String.Format("A versão de {0} ({1}) não é compatível com esta versão da SYSADEX ({2}).", aoAppAssembly.FullName, loSYSADEXVersion, loSYSADEXAssemblyVersion));
       }
    }
}
