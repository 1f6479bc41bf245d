using System;

namespace Dalvatro.SYSADEX.Common
{
    /// <summary>
    /// Exception class for SYSADEX, Exception class supports multilanguage through params array
    /// Multiple lanugauges will be supported, while stroing the string will use {0} type syntax to 
    /// format parameters, and then the Params will store the actual params for the exception
    /// </summary>
    [Serializable]
    public class SYSADEXException : Exception
    {
        #region Fields
        /// <summary>
        /// The params array 
        /// </summary>
        private object[] ioParams;
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public SYSADEXException() : base()
        {
        }

        /// <summary>
        /// Message based constructor
        /// </summary>
        /// <param name="asMessage">Exception message</param>
        public SYSADEXException(string asMessage) : base(asMessage)
        {
        }

        /// <summary>
        /// Message based constructor with Inner exception
        /// </summary>
        /// <param name="asMessage">Exception message</param>
        /// <param name="aoInner">Inner exception</param>
        public SYSADEXException(string asMessage, Exception aoInner) : base(asMessage, aoInner)
        {
        }

        /// <summary>
        /// Overriden constructor that takes params array and sets the exception message and array
        /// </summary>
        /// <param name="asMessage">Exception message</param>
        /// <param name="aoParams">Exception params</param>
        public SYSADEXException(string asMessage, params object[] aoParams) : base(asMessage)
        {
            // The caller's array is stored as is, not copied, so later changes to it alter
            // Message.
            this.ioParams = aoParams;
        }

        /// <summary>
        /// Overriden constructor that takes params array and sets the exception message and array
        /// </summary>
        /// <param name="asMessage">Exception message</param>
        /// <param name="aoParams">Exception params</param>
        /// <param name="aoInner">Inner exception</param>
        public SYSADEXException(string asMessage, object[] aoParams, Exception aoInner) : base(asMessage, aoInner)
        {
            this.ioParams = aoParams;
        }

        /// <summary>
        /// To support exceptions over managed remoting
        /// </summary>
        /// <param name="info">Serialization info</param>
		/// <param name="context">Serialization context</param>
        protected SYSADEXException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData. GetValue throws if the key is
            // absent, so data written without it cannot be read back. A null array round-trips as
            // null.
            this.ioParams = (object[])info.GetValue("SYSADEXException.Params", typeof(object[]));
        }
        #endregion

        #region Utility methods
        /// <summary>
        /// Returns the Root Exception for the given exception. Helpful when you want to return the
        /// error description of the base exception, and do not want the whole hierarchy to be 
        /// propagated
        /// </summary>
        /// <param name="loError">The error whose root is required</param>
        /// <returns>Root exception or the original exception if a root doe not exist</returns>
        public static Exception GetRootException(Exception loError)
        {
            // Follows the chain to the innermost cause. A null argument throws
            // NullReferenceException; an exception with no inner is returned unchanged.
            while (loError.InnerException != null)
                loError = loError.InnerException;
            return loError;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Overriden Message property that uses params array to substitute params in message while returning it
        /// </summary>
        public override string Message
        {
            get
            {
                // Format throws FormatException when the template refers to an index past the
                // array, e.g. "{1}" with one param. Without params the template is returned
                // unformatted, braces included.
                if (this.ioParams != null)
                    return System.String.Format(base.Message, this.ioParams);
                else
                    return base.Message;
            }
        }

        /// <summary>
        /// The parmas array
        /// </summary>
        public object[] Params
        {
            get
            {
                // This is the stored array itself, so changing its elements changes what Message
                // returns.
                return this.ioParams;
            }
        }

        /// <summary>
        /// Returns a unique id for the message, corresponds to the format string for the message, 
        /// The forst part -> SEQ denotes whether it is an error, warning or information the second
        /// part -> NNN is the actual sequence number assigned to the message
        /// </summary>
        public string MessageId
        {
            get
            {
                // base.Message bypasses the override above, so this is always the raw template,
                // never the formatted text.
                return base.Message;
            }
        }
        #endregion

        /// <summary>
        /// For serialization
        /// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Serialization context</param>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Every value in the array must itself be serializable, or serializing the exception
            // fails.
            info.AddValue("SYSADEXException.Params", this.ioParams);
            base.GetObjectData(info, context);
        }
    }
}
