using Dalvatro.SYSADEX.Common;

namespace Dalvatro.SYSADEX.Licenses.Client
{
    public static class LicenseExtensions
    {
        /// <summary>
        /// Retorna o Tipo da Licença como <see cref="ExpirationLicenseValidator.LicenseTypes">LicenseTypes</see>
        /// </summary>
        /// <param name="aoInfo">Informações da Licença</param>
        /// <returns><see cref="ExpirationLicenseValidator.LicenseTypes">LicenseTypes</see> com o tipo da Licença</returns>
        public static ExpirationLicenseValidator.LicenseTypes GetLicenseType(this LicenseInfo aoInfo)
        {
            // Throws KeyNotFoundException when no LicenseType entry exists. The unboxing cast also
            // needs the value boxed as LicenseTypes or int, otherwise it throws
            // InvalidCastException.
            return (ExpirationLicenseValidator.LicenseTypes)aoInfo["LicenseType"];
        }

    }
}
