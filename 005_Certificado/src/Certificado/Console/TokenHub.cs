/*
 * SignalR hub that lets a client list the current user's signing certificates, pick a local file,
 * and have a local or downloaded file signed and uploaded. Certificates come from the CurrentUser
 * personal store and are named by serial number in every call. SignFile is the core path: it picks
 * an XML or PDF signer, writes a temporary signed copy, uploads it through SendFile with an
 * encrypted token header, and then deletes the copy. SignRemoteFile first downloads the file and
 * settles timestamp use and the effective tag name, then hands off to SignFile. Results and errors
 * go only to the connection named by clientId, through client callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

using Newtonsoft.Json;
using Microsoft.AspNet.SignalR;
using System.IO;
using FileSigning;
using System.Dynamic;
using Certificado.Windows;

namespace Certificado.Console
{
    public class TokenHub : Hub
    {
        /// <summary>
        /// Passed as the private key to Utils.Encrypt for upload tokens. It is read once from the
        /// UploadTokenKey app setting when the type initializes, so a changed setting needs a
        /// restart.
        /// </summary>
        private static readonly string PRIVATE_KEY = System.Configuration.ConfigurationManager.AppSettings["UploadTokenKey"];

        /// <summary>
        /// Replies to the connection named by clientId, which need not be the caller's own
        /// connection.
        /// </summary>
        public void GetAllCertificates(string clientId)
        {
            var res = RetrieveCerts();

            Clients.Client(clientId).addCertificates(res);
        }

        public void GetCertificates(string clientId, string[] certSerials)
        {
            // Each serial is compared exactly and case-sensitively to CertificateItem.code. The
            // filter is deferred and runs when the callback argument is enumerated for sending.
            var res = RetrieveCerts().Where(c => certSerials.Contains(c.code));

            Clients.Client(clientId).addCertificates(res);
        }

        /**
         * Recupera lista de certificados do Token
         */
        private IEnumerable<CertificateItem> RetrieveCerts()
        {

            // The list is made before the store is closed.
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                // Keeps certificates whose key usage includes DigitalSignature and that have a
                // private key. Because validOnly is false, expired or untrusted certificates are
                // listed too. tokenSerial is left unset.
                return store
                    .Certificates
                    .Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false)
                    .ToList()
                    .Where(c => c.HasPrivateKey)
                    .Select(c => new CertificateItem()
                    {
                        code = c.SerialNumber,
                        description = c.GetNameInfo(X509NameType.SimpleName, false)
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// Returns null when no certificate in the CurrentUser personal store has this serial.
        /// </summary>
        private X509Certificate2 GetCertBySerial(string serialNumber)
        {

            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                return store
                    .Certificates
                    .Find(X509FindType.FindBySerialNumber, serialNumber, false)
                    .ToList()
                    .FirstOrDefault();
            }
        }

        public void SelectFile(string clientId)
        {
            // chamar o form

            var file = Form1.Instance.GetFile();
            FileInfo fileInfo = new FileInfo(file);

            // Size uses integer division, so 1500 bytes shows as "1KB" and 500 bytes as "0KB".
            Clients.Client(clientId).addFile(new { file, size = (fileInfo.Length / 1024).ToString() + "KB" });
        }

        /// <summary>
        /// XML goes to the XAdES signer unless timestampInfo names a provider with the checked
        /// prefix; in that case the diploma signer is used, with a type taken from tagName. Any
        /// other extension goes to the PDF signer. Any exception thrown inside the try is logged,
        /// the input is copied to the logs folder, and the client gets handleSignError.
        /// </summary>
        public void SignFile(string clientId, string file, string tagName, string certId, string uploadHandler, string docId, string publicUploadKey, string[] subTitles, TimestampInfo timestampInfo)
        {
            string fileExt = new FileInfo(file).Extension;
            // Random temp name plus the input's extension; for example a.xml gives something like
            // <temp>\x1y2z3ab.c4d.xml.
            string outFile = Path.GetTempPath() + Path.GetRandomFileName() + fileExt;

            var signCert = GetCertBySerial(certId);
            try
            {
                if (fileExt.ToLower() == ".xml")
                {
                    // A null timestampInfo, which SignRemoteFile passes when it decides against
                    // timestamps, always takes this XAdES branch.
                    if (timestampInfo == null || !timestampInfo.providerName.ToLower().StartsWith("bry"))
                    {
                        // se for "documentodigitalpf", não passar a tag pra assinar, senão vai assinar duas vezes
                        if (tagName.ToLower() == "documentodigitalpf")
                            tagName = "";
                        XmlSigner.SignFileWithXades(signCert, file, tagName, outFile, timestampInfo);
                    }
                    else
                    {
                        // XADES_B stays when tagName is empty or not listed below. Matching is on
                        // the lowercased tag, so "DadosDiplomaPJ" selects DADOSDIPLOMAPJ.
                        Dalvatro.Bry.ClientApi.TipoAssinatura tipoAssinatura = Dalvatro.Bry.ClientApi.TipoAssinatura.XADES_B;
                        if (!String.IsNullOrEmpty(tagName))
                        {
                            switch (tagName.ToLower())
                            {
                                case "dadosdiploma":
                                    tipoAssinatura = Dalvatro.Bry.ClientApi.TipoAssinatura.DADOSDIPLOMA;
                                    break;
                                case "dadosdiplomapordecisaojudicial":
                                    tipoAssinatura = Dalvatro.Bry.ClientApi.TipoAssinatura.DADOSDIPLOMA_POR_DECISAO_JUDICIAL;
                                    break;
                                case "dadosdiplomapj":
                                    tipoAssinatura = Dalvatro.Bry.ClientApi.TipoAssinatura.DADOSDIPLOMAPJ;
                                    break;
                                case "dadosdiplomapjpordecisaojudicial":
                                    tipoAssinatura = Dalvatro.Bry.ClientApi.TipoAssinatura.DADOSDIPLOMAPJ_POR_DECISAO_JUDICIAL;
                                    break;
                                case "dadosregistro":
                                    tipoAssinatura = Dalvatro.Bry.ClientApi.TipoAssinatura.REGISTRO;
                                    break;
                                case "dadosregistropordecisaojudicial":
                                    tipoAssinatura = Dalvatro.Bry.ClientApi.TipoAssinatura.REGISTRO_POR_DECISAO_JUDICIAL;
                                    break;
                                case "documentodigitalpf":
                                    tipoAssinatura = Dalvatro.Bry.ClientApi.TipoAssinatura.DOCUMENTO_DIGITAL_PF;
                                    break;
                            }
                        }
                        // Only this branch reads userName and password. The password arrives
                        // serialized and is turned back into text here.
                        Dalvatro.Bry.ClientApi.AssinadorDiploma diplomaSigner = new Dalvatro.Bry.ClientApi.AssinadorDiploma(timestampInfo.userName, Dalvatro.SYSADEX.Common.Password.Deserialize(timestampInfo.password).Text);
                        diplomaSigner.Sign(file, signCert, tipoAssinatura, outFile);
                    }

                    ReplaceNewLines(outFile);
                }
                else
                    PDFSigner.SignFile(signCert, file, outFile, subTitles, timestampInfo);

                // SendFile catches its own errors, so an upload failure never reaches the catch
                // below.
                SendFile(clientId, outFile, uploadHandler, publicUploadKey, docId);
            }
            catch (Exception ex)
            {
                // The client sees the innermost exception's message.
                Utils.Log("Arquivo com erro:" + file);
                Utils.CopyFile(file);

                HandleSignError(clientId, "Falha ao assinar o arquivo. " + ex.GetBaseException().Message);
            }
            finally
            {
                // Runs after success as well. File.Delete does nothing when the output was never
                // written.
                System.IO.File.Delete(outFile);
            }
        }

        /// <summary>
        /// Acts only on registry documents, identified by &lt;DocumentacaoAcademicaRegistro. It
        /// strips CRLF and then lone LF so the signed XML becomes one line, and rewrites the file
        /// in place as UTF-8. Lone CR characters stay.
        /// </summary>
        private void ReplaceNewLines(string sourceFile)
        {
            //carrega as linhas do arquivo
            string text = File.ReadAllText(sourceFile);

            if (text.Contains("<DocumentacaoAcademicaRegistro"))
            {
                var singleLine = text.Replace(Environment.NewLine, "");
                singleLine = singleLine.Replace("\n", "");
                File.WriteAllText(sourceFile, singleLine);
                
            }

        }
        /*
         * file can be an URL where to get the file, or an already
         * downloaded file
         */
        public void SignRemoteFile(string clientId, FileToSign file, string certId, string pin, string uploadHandler, string publicUploadKey, string[] subTitles, TimestampInfo timestampInfo)
        {
            string localFile = "";
            // The returned extension keeps its dot; for example files/a.xml?v=2 gives ".xml", so
            // the temp name ends in "..xml", and FileInfo.Extension in SignFile still reads
            // ".xml". With no dot the fallback "pdf" gives ".pdf".
            string fileExt = GetFileExtensionFromUrl(file.url);
            if (string.IsNullOrEmpty(fileExt))
                fileExt = "pdf";

            try
            {
                // Any download failure is reported through handleSignError and ends the call
                // before signing starts.
                WebClient webClient = new WebClient();
                localFile = Path.GetTempPath() + Path.GetRandomFileName() + "." + fileExt;
                webClient.DownloadFile(file.url, localFile);
            }
            catch (Exception ex)
            {
                HandleSignError(clientId, "Falha ao fazer download do arquivo para assinar (" + file.url + "): " + ex.GetBaseException().Message);
                return;
            }

            bool useTimestamp = true;
            //se não recebeu informações para usar timestamp, usar não
            if (string.IsNullOrEmpty(timestampInfo?.providerName))
            {
                useTimestamp = false;
            }
            else
            {
                // Example: useTimestamp false with tag documentodigitalpf still yields true,
                // provided a provider name was given.
                useTimestamp = file.useTimestamp ||
                    file.tagName?.ToLower() == "documentodigitalpf" ||
                    timestampInfo.providerName.ToLower() == "bry-full";
            }


            string tagNameUsed = file.tagName ?? "";

            // Tests the requested file.useTimestamp, not the computed value above, before renaming
            // dadosdiploma to dadosdiplomapj.
            if (file.useTimestamp)
            {
                // o dadosdiploma é assinado como dadosdiplomapj (true isso porque o true,
                // quando sem assinatura é como DadosDiplomaPJ
                if (file.tagName?.ToLower() == "dadosdiploma" && timestampInfo?.providerName?.ToLower().StartsWith("bry") == true)
                    tagNameUsed = "dadosdiplomapj";
            }

            /* se for uma dadosdiploma porDecisaoJudicial, mudar o nome da tag pra usar 
             * o ProcessoDecisao nos cálculos do hash
             */
            if (tagNameUsed.ToLower().StartsWith("dadosdiploma") &&
                File.ReadAllText(localFile).Contains("<DadosDiplomaPorDecisaoJudicial"))
                tagNameUsed += "PorDecisaoJudicial";

            // The suffix turns, for example, dadosdiplomapj into dadosdiplomapjPorDecisaoJudicial,
            // which SignFile matches case-insensitively. Errors inside SignFile's try are handled
            // there, so the download is still deleted afterwards.
            SignFile(clientId, localFile, tagNameUsed, certId, uploadHandler, file.fileId, publicUploadKey, subTitles, useTimestamp ? timestampInfo : null);
            // the downloaded file is not kept (a failing one was copied to the logs)
            File.Delete(localFile);
        }

        /// <summary>
        /// The token holds local time in ticks, temporaryfile true and the document id. It is
        /// serialized to JSON, encrypted with the client's public key and the configured key, and
        /// sent as the "token" header of a multipart upload.
        /// </summary>
        protected void SendFile(string clientId, string signedFile, string uploadHandler, string publicKey, string docId)
        {
            UploadToken uploadToken = new UploadToken()
            {
                timestamp = DateTime.Now.Ticks,
                temporaryfile = true,
                documentId = docId
            };
            try
            {
                WebClient client = new WebClient();
                client.Headers.Add("token", this.Encrypt(JsonConvert.SerializeObject(uploadToken), publicKey));

                byte[] response = client.UploadFile(uploadHandler, signedFile);
                // The response body is decoded as ASCII and forwarded unchanged through
                // fileUploaded.
                string result = System.Text.Encoding.ASCII.GetString(response);

                Clients.Client(clientId).fileUploaded(result);
            }
            catch (Exception ex)
            {
                // Upload errors are logged and use handleSignError, the same callback as signing
                // failures.
                HandleSignError(clientId, "Falha enviar arquivo para o servidor." + ex.Message);
            }
        }

        /// <summary>
        /// Unlike HandleSignError, this does not write to the log.
        /// </summary>
        protected void HandleError(string clientId, string errorMessage)
        {
            Clients.Client(clientId).handleError(errorMessage);
        }
        protected void HandleSignError(string clientId, string errorMessage)
        {
            Utils.Log(errorMessage);
            Clients.Client(clientId).handleSignError(errorMessage);
        }

        private string Encrypt(string asData, string asPublicKey)
        {
            return Utils.Encrypt(asData, asPublicKey, PRIVATE_KEY);
        }
        /// <summary>
        /// Drops the query, keeps the last path segment, and returns from its last dot onward, dot
        /// included. For example x/y/r.v2.pdf?t=1 gives ".pdf"; a segment without a dot gives "".
        /// </summary>
        private string GetFileExtensionFromUrl(string url)
        {
            url = url.Split('?')[0];
            url = url.Split('/').Last();
            if (!url.Contains('.')) return "";
            return url.Substring(url.LastIndexOf('.'));
        }

    }

    /// <summary>
    /// Json.NET writes these property names as the JSON keys.
    /// </summary>
    public class UploadToken
    {
        public long timestamp { get; set; }
        public bool temporaryfile { get; set; }
        public string documentId { get; set; }
    }

    /// <summary>
    /// Filled from a client argument; a caller that omits useTimestamp gets true.
    /// </summary>
    public class FileToSign
    {
        public string url;
        public string fileId;
        public string tagName;
        public bool useTimestamp;

        public FileToSign()
        {
            this.useTimestamp = true; //pra retrocompatibilidade
        }
    }

    public static class CertExtensions
    {
        /// <summary>
        /// Copies the collection into a generic list, in enumeration order, so store results can be
        /// filtered with LINQ.
        /// </summary>
        public static List<X509Certificate2> ToList(this X509Certificate2Collection collection)
        {
            var list = new List<X509Certificate2>();
            foreach (var cert in collection)
            {
                list.Add(cert);
            }

            return list;
        }
    }
}
