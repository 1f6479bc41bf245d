using System;
using System.Runtime.Serialization;
using Dalvatro.SYSADEX.Common;
using Dalvatro.SYSADEX.Common.Properties;

namespace Dalvatro.SYSADEX.Data
{
    /// <summary>
    /// Exception to be thrown when a query does not return a result and the query retrieves something
    /// that ends up displayed on a page.
    /// </summary>
    [Serializable]
    public class RecordNotFoundException : SYSADEXException
    {
        /// <summary>
        /// gets a RecordNotFoundException object with a generic message
        /// </summary>
        public RecordNotFoundException()
            : base(Messages.errNoRowsReturned)
		{ }

        /// <summary>
        /// Gets a RecordNotFoundException object with the specified message
        /// </summary>
        public RecordNotFoundException(string asMessage)
            : base(asMessage)
        { }

        /// <summary>
        /// Gets a RecordNotFoundException object with the specified message and collection
        /// of message parameters.
        /// </summary>
        public RecordNotFoundException(string asMessage, object[] aoParams)
            : base(asMessage, aoParams)
        {}

        /// <summary>
        /// Required for serialization
        /// </summary>
        protected RecordNotFoundException(SerializationInfo info, StreamingContext context) : base(info,context)
        { }
    }
}
