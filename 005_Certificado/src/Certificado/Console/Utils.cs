/*
 * Helpers for the hub: append timestamped lines to logs\log.txt and copy files into that same
 * folder under the startup directory. Both swallow every exception, so a logging failure never
 * reaches the caller. Also wraps string encryption and decryption.
 */
using System;
using System.IO;
using Dalvatro.SYSADEX.Common.Security;

namespace Certificado.Console
{
    public static class Utils
    {

        public static void Log(string message)
        {
            string logFolder = System.Windows.Forms.Application.StartupPath + "\\logs";
            
            try
            {
                if (!Directory.Exists(logFolder))
                    Directory.CreateDirectory(logFolder);

                using (StreamWriter outputFile =
                    new StreamWriter(logFolder + "\\log.txt", true))
                {
                    // Appends, creating log.txt if needed; the timestamp is local time, day first.
                    outputFile.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "::" + message);
                }
            }
            catch { }
        }

        public static void CopyFile(string filePath)
        {
            string logFolder = System.Windows.Forms.Application.StartupPath + "\\logs";

            try
            {
                if (!Directory.Exists(logFolder))
                    Directory.CreateDirectory(logFolder);
                   
                
                string fileName = new FileInfo(filePath).Name;
                string destFile = logFolder + "\\" + fileName;

                // A file with the same name overwrites the earlier copy.
                File.Copy(filePath, destFile, true);
            }
            catch { }
        }

        /// <summary>
        /// Takes a string and returns Base64; Decrypt takes that Base64 back with the same two
        /// keys.
        /// </summary>
        public static string Encrypt(string asData, string asPublicKey, string asPrivateKey)
        {
            DESCryptoService svc = new DESCryptoService(asPublicKey, asPrivateKey);
            svc.AsString = asData;
            svc.Encrypt();

            return svc.AsBase64;
        }

        public static string Decrypt(string asData, string asPublicKey, string asPrivateKey)
        {
            DESCryptoService oSvc = new DESCryptoService(asPublicKey, asPrivateKey);
            oSvc.AsBase64 = asData;
            oSvc.Decrypt();

            return oSvc.AsString;
        }
    }
}
