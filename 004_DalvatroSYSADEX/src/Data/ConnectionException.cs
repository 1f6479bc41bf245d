using System;
using System.Runtime.Serialization;
using Dalvatro.SYSADEX.Common;

namespace Dalvatro.SYSADEX.Data
{
    /// <summary>
    /// Exception thrown by the database access classes: a missing DBMS, a malformed command or a
    /// missing parameter.
    /// </summary>
    [Serializable]
    public class ConnectionException : SYSADEXException
    {
        public ConnectionException(string asMessage)
            : base(asMessage)
        { }

        public ConnectionException(string asMessage, params object[] aoParams)
            : base(asMessage, aoParams)
        { }

        protected ConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
