using System.Reflection;

namespace Certificado.Windows
{
    /// <summary>
    /// Contains application developer copyright and version info.
    /// </summary>
    public class AppInfo
    {
        public static string Version
        {
            get
            {
                // Reads the informational version, not the assembly version, so the two may
                // differ.
                System.Version oVersion = GetProductVersion( Assembly.GetAssembly( typeof( AppInfo ) ) );
                return oVersion.ToString();
            }            
        }

        public static string CopyRightInfo
        {
            get { return @"Este programa encontra-se registrado no INPI sob o nº 00064791, conforme preceituam as Leis nº 9.609 e 9.610 (Decreto nº 2.556/98, art. 1º)."; }
        }

        /// <summary>
        /// get the product version number.
        /// </summary>
        /// <returns>The <see cref="Version" />for the product version</returns>
        private static System.Version GetProductVersion( Assembly aoAssembly )
        {
            //get the assembly attributes
            object[] cAttributes = aoAssembly.GetCustomAttributes( typeof( AssemblyInformationalVersionAttribute ), true );

            //if the assembly doesn't have the valid custom attributes return a default ProductVersion
            if ( cAttributes == null || cAttributes.Length == 0 )
                return null;

            // The attribute text must parse as two to four dot-separated numbers, e.g. "1.2.3"
            // gives 1.2.3. Text such as "1.2-beta" makes the constructor throw.
            return new System.Version( ( ( AssemblyInformationalVersionAttribute )cAttributes[ 0 ] ).InformationalVersion );
        }
    }
}
