/*
 * Compares two System.Version values at a chosen depth and reads an assembly's file version
 * attribute. Each CheckLevels member requires one more component to match, except that MinRevision
 * lets the first version's revision be lower than or equal to the second's.
 */
using System;
using System.Reflection;
#pragma warning disable 1591

namespace Dalvatro.SYSADEX.Util
{
    public static class VersionUtils
    {
        /// <summary>
        /// Ordered from loosest to strictest; CheckCompatibility handles each member, and any other
        /// value returns false.
        /// </summary>
        public enum CheckLevels
        {
            Major,
            Minor,
            Build,
            MinRevision,
            Revision
        }

        /// <summary>
        /// Verifica a compatibilidade da versão de acordo com os níveis pré-definidos.
        /// </summary>
        /// <param name="aoVersion1"></param>
        /// <param name="aoVersion2"></param>
        /// <param name="aeLevel"></param>
        /// <returns></returns>
        public static Boolean CheckCompatibility(Version aoVersion1, Version aoVersion2, VersionUtils.CheckLevels aeLevel)
        {
            var lbMajorEqual = aoVersion1.Major == aoVersion2.Major;
            switch (aeLevel)
            {
                case CheckLevels.Major:
                    return lbMajorEqual;
                case CheckLevels.Minor:
                    return lbMajorEqual && aoVersion1.Minor == aoVersion2.Minor;
                case CheckLevels.Build:
                    return lbMajorEqual && aoVersion1.Minor == aoVersion2.Minor && aoVersion1.Build == aoVersion2.Build;
                case CheckLevels.MinRevision:
                    return lbMajorEqual && aoVersion1.Major == aoVersion2.Major && aoVersion1.Minor == aoVersion2.Minor &&
                        aoVersion1.Build == aoVersion2.Build && aoVersion1.Revision <= aoVersion2.Revision;
                case CheckLevels.Revision:
                    return lbMajorEqual && aoVersion1.Major == aoVersion2.Major && aoVersion1.Minor == aoVersion2.Minor &&
                        aoVersion1.Build == aoVersion2.Build && aoVersion1.Revision == aoVersion2.Revision;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Retorna a versão do arquivo informado por parâmetro.
        /// </summary>
        /// <param name="aoAssembly"></param>
        /// <returns></returns>
        public static Version GetFileVersion(Assembly aoAssembly)
        {
            // Inherited attributes are included; with none found the method returns null, and the
            // Version constructor throws on a string it cannot parse.
            var loVersions = aoAssembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true);

            return (loVersions != null && loVersions.Length > 0 ? new Version((loVersions[0] as AssemblyFileVersionAttribute).Version) : null);
        }

    }
}
