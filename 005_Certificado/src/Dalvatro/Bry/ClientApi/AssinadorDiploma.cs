using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using Dalvatro.SYSADEX.Common;
using FileSigning;

namespace Dalvatro.Bry.ClientApi
{
    /// <summary>
    /// Signs diploma XML with XAdES, timestamped by the Bry provider's timestamp service (the
    /// setting BryTimestampUrl) with the account's user name and password.
    /// </summary>
    public class AssinadorDiploma
    {
        private readonly string isUserName;
        private readonly string isPassword;

        public AssinadorDiploma(string asUserName, string asPassword)
        {
            isUserName = asUserName;
            isPassword = asPassword;
        }

        /// <summary>
        /// Signs the element that the type names, or the whole document for XADES_B and
        /// DOCUMENTO_DIGITAL_PF, and writes the signed document to asTargetFile.
        /// </summary>
        public void Sign(string asSourceFile, X509Certificate2 aoCertificate, TipoAssinatura aeTipo, string asTargetFile)
        {
            var loTimestamp = new TimestampInfo
            {
                providerName = "bry",
                serviceUrl = ConfigurationManager.AppSettings["BryTimestampUrl"],
                userName = isUserName,
                password = Password.Serialize(new Password(isPassword))
            };
            XmlSigner.SignFileWithXades(aoCertificate, asSourceFile, GetTagName(aeTipo), asTargetFile, loTimestamp);
        }

        private static string GetTagName(TipoAssinatura aeTipo)
        {
            switch (aeTipo)
            {
                case TipoAssinatura.DADOSDIPLOMA:
                case TipoAssinatura.DADOSDIPLOMAPJ:
                    return "DadosDiploma";
                case TipoAssinatura.DADOSDIPLOMA_POR_DECISAO_JUDICIAL:
                case TipoAssinatura.DADOSDIPLOMAPJ_POR_DECISAO_JUDICIAL:
                    return "DadosDiplomaPorDecisaoJudicial";
                case TipoAssinatura.REGISTRO:
                    return "DadosRegistro";
                case TipoAssinatura.REGISTRO_POR_DECISAO_JUDICIAL:
                    return "DadosRegistroPorDecisaoJudicial";
                default:
                    return "";
            }
        }
    }
}
