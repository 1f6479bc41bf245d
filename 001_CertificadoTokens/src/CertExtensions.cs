/*
 * Copies an X509Certificate2Collection into a generic List in the collection's own order, so that
 * LINQ methods such as FirstOrDefault can run on it.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Certificado.Tokens
{
    public static class CertExtensions
    {
        public static List<X509Certificate2> ToList(this X509Certificate2Collection collection)
        {
            var list = new List<X509Certificate2>();
            var enumerator = collection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                list.Add(enumerator.Current);
            }

            return list;
        }
    }
}
