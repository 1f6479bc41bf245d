/*
 * Gets the current time from an HTTP response's Date header, falling back to the local clock on a
 * web error.
 */
using System;
using System.IO;
using System.Net;

namespace FileSigning
{
    public class Utils
    {
        /// <summary>
        /// Recupera a hora da internet
        /// </summary>
        public static DateTime GetWebTime() {
            try {
                using(var response = WebRequest.Create("http://www.google.com").GetResponse()) 
                {
                    // AssumeUniversal reads the GMT header as UTC and converts it to local time,
                    // matching the fallback below.
                    return DateTime.ParseExact(response.Headers["date"], "ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, System.Globalization.DateTimeStyles.AssumeUniversal);
                }
            }
            catch (WebException ex)
            {
                return DateTime.Now;
            }

        }
    }
}
