/*
 * Carries one certificate's serial number and display name to connected clients.
 */
namespace Certificado.Console
{
    public class CertificateItem
    {
        public string code { get; set; }
        public string description { get; set; }
        public string tokenSerial { get; set; }
    }
}
