/*
 * Keeps an old static entry point marked obsolete as an error, so calls fail to compile; the body
 * forwards to Serialization.XmlSerializer.
 */
using System;
using System.IO;

using Dalvatro.SYSADEX.Common.Serialization;

namespace Dalvatro.SYSADEX.Common
{
    public class XmlSerializer
    {
        [Obsolete("Esta classe será removida. Use o XmlSerializer de SYSADEX.Common.Serialization", true)]
        public static T Deserialize<T>(Stream aoXmlStream)
        {
            return new Serialization.XmlSerializer().Deserialize<T>(aoXmlStream);
        }
    }
}
