// Stand-in for FirmaXadesNet (not served): RFC 3161 timestamp clients over HTTP, with basic
// authentication when a user name is given, and the certificate helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using FirmaXadesNet.Crypto;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;

namespace FirmaXadesNet.Clients
{
    public interface ITimeStampClient
    {
        /// <summary>The encoded timestamp token for the hash.</summary>
        byte[] GetTimeStamp(byte[] hash, DigestMethod digestMethod, bool certReq);
    }

    public class TimeStampClient : ITimeStampClient
    {
        private readonly string _url;
        private readonly string _user;
        private readonly string _password;

        /// <summary>
        /// This stub has only this constructor with credentials; FirmaXadesNet's TimeStampClient
        /// also has one that takes the URL alone.
        /// </summary>
        public TimeStampClient(string url, string user, string password)
        {
            _url = url;
            _user = user;
            _password = password;
        }

        public byte[] GetTimeStamp(byte[] hash, DigestMethod digestMethod, bool certReq)
        {
            var generator = new TimeStampRequestGenerator();
            generator.SetCertReq(certReq);
            TimeStampRequest request = generator.Generate(digestMethod.Oid, hash, BigInteger.ValueOf(DateTime.Now.Ticks));

            var http = (HttpWebRequest)WebRequest.Create(_url);
            http.Method = "POST";
            http.ContentType = "application/timestamp-query";
            if (!string.IsNullOrEmpty(_user))
                http.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_user + ":" + _password));
            byte[] body = request.GetEncoded();
            using (Stream stream = http.GetRequestStream())
                stream.Write(body, 0, body.Length);

            using (var answer = (HttpWebResponse)http.GetResponse())
            using (var buffer = new MemoryStream())
            {
                answer.GetResponseStream().CopyTo(buffer);
                var response = new TimeStampResponse(buffer.ToArray());
                response.Validate(request);
                if (response.TimeStampToken == null)
                    throw new InvalidOperationException("The timestamp authority refused the request: " + response.GetStatusString());
                return response.TimeStampToken.GetEncoded();
            }
        }
    }

    public class RemoteTimeStampClient : TimeStampClient
    {
        public RemoteTimeStampClient(string url, string user, string password) : base(url, user, password) { }
    }
}

namespace FirmaXadesNet.Utils
{
    public static class CertUtil
    {
        /// <summary>The certificate's chain, built without revocation checks.</summary>
        public static X509Chain GetCertChain(X509Certificate2 certificate)
        {
            var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.Build(certificate);
            return chain;
        }

        /// <summary>The revocation lists that the certificate's CRL distribution points name.</summary>
        public static IEnumerable<X509Crl> GetCRLs(X509Certificate2 certificate)
        {
            var crls = new List<X509Crl>();
            var extension = certificate.Extensions["2.5.29.31"];
            if (extension == null)
                return crls;
            var points = CrlDistPoint.GetInstance(Asn1Object.FromByteArray(extension.RawData));
            var urls = points.GetDistributionPoints()
                .Where(p => p.DistributionPointName != null && p.DistributionPointName.Type == DistributionPointName.FullName)
                .SelectMany(p => GeneralNames.GetInstance(p.DistributionPointName.Name).GetNames())
                .Where(n => n.TagNo == GeneralName.UniformResourceIdentifier)
                .Select(n => n.Name.ToString());
            using (var web = new WebClient())
                foreach (string url in urls)
                    crls.Add(new X509CrlParser().ReadCrl(web.DownloadData(url)));
            return crls;
        }
    }
}
