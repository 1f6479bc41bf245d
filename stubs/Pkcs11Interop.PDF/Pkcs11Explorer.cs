// Stand-in for Pkcs11Interop.PDF's explorer (the package is not served): lists the tokens of a
// PKCS#11 library and reads their certificates and private keys through Pkcs11Interop.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Net.Pkcs11Interop.PDF
{
    public class Pkcs11Explorer
    {
        private readonly Pkcs11InteropFactories _factories = new Pkcs11InteropFactories();
        private readonly IPkcs11Library _library;

        /// <summary>Loads the PKCS#11 library; a library that cannot be loaded throws.</summary>
        public Pkcs11Explorer(string libraryPath)
        {
            _library = _factories.Pkcs11LibraryFactory.LoadPkcs11Library(_factories, libraryPath, AppType.MultiThreaded);
        }

        /// <summary>The initialized tokens present in the library's slots.</summary>
        public List<Token> GetTokens()
        {
            return _library.GetSlotList(SlotsType.WithTokenPresent)
                .Select(slot => new { slot, info = slot.GetTokenInfo() })
                .Where(s => s.info.TokenFlags.TokenInitialized)
                .Select(s => new Token(s.slot, s.info.Label, s.info.ManufacturerId, s.info.Model, s.info.SerialNumber))
                .ToList();
        }

        /// <summary>
        /// Reads the token's private keys and certificates, logging in with the PIN first when asked;
        /// without login only public objects are seen.
        /// </summary>
        public void GetTokenObjects(Token token, bool login, string pin, out List<PrivateKey> privateKeys, out List<Certificate> certificates)
        {
            using (ISession session = token.Slot.OpenSession(SessionType.ReadOnly))
            {
                if (login)
                    session.Login(CKU.CKU_USER, pin);
                privateKeys = Find(session, CKO.CKO_PRIVATE_KEY, CKA.CKA_LABEL).Select(a => new PrivateKey()).ToList();
                certificates = Find(session, CKO.CKO_CERTIFICATE, CKA.CKA_VALUE).Select(a => new Certificate(a.GetValueAsByteArray())).ToList();
                if (login)
                    session.Logout();
            }
        }

        private List<IObjectAttribute> Find(ISession session, CKO objectClass, CKA attribute)
        {
            var search = new List<IObjectAttribute> { _factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, objectClass) };
            return session.FindAllObjects(search)
                .Select(handle => session.GetAttributeValue(handle, new List<CKA> { attribute })[0])
                .ToList();
        }
    }

    public class Token
    {
        internal Token(ISlot slot, string label, string manufacturerId, string model, string serialNumber)
        {
            Slot = slot;
            Label = label;
            ManufacturerId = manufacturerId;
            Model = model;
            SerialNumber = serialNumber;
        }

        internal ISlot Slot { get; private set; }
        public string Label { get; private set; }
        public string ManufacturerId { get; private set; }
        public string Model { get; private set; }
        public string SerialNumber { get; private set; }
    }

    public class Certificate
    {
        internal Certificate(byte[] data) { Data = data; }

        /// <summary>The certificate's DER encoding (CKA_VALUE).</summary>
        public byte[] Data { get; private set; }
    }

    public class PrivateKey
    {
    }

    public static class CertUtils
    {
        public static X509Certificate2 ToDotNetObject(byte[] data)
        {
            return new X509Certificate2(data);
        }
    }
}
