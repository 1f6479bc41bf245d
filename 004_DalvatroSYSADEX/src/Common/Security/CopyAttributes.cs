using System;

namespace Dalvatro.SYSADEX.Common.Security
{
    /// <summary>
    /// Represents attributes from a split copy protection key
    /// </summary>
    public class CopyAttributes
    {
        /// <summary>
        /// Represents empty Attributes
        /// </summary>
        public static readonly CopyAttributes Empty = new CopyAttributes(false, null, null);

        /// <summary>
        /// Compares two Attributes objects for quality
        /// </summary>
        /// <param name="aoAttrib1">Attributes object to compare</param>
        /// <param name="aoAttrib2">Attributes object to compare to</param>
        /// <returns>True if attributes objects has identical properties</returns>
        public static bool operator ==(CopyAttributes aoAttrib1, CopyAttributes aoAttrib2)
        {
            // The casts to object keep this test from calling this operator again and recursing.
            if ((object)aoAttrib1 == null)
                return (object)aoAttrib2 == null;
            // A null right-hand side reaches Equals, where the type test fails and reference
            // equality returns false.
            return aoAttrib1.Equals(aoAttrib2);
        }

        /// <summary>
        /// Compares two Attributes object for non-equality
        /// </summary>
        /// <param name="aoAttrib1">Attributes object to compare</param>
        /// <param name="aoAttrib2">Attributes object to compare to</param>
        /// <returns>True if attribute values differ from one another</returns>
        public static bool operator !=(CopyAttributes aoAttrib1, CopyAttributes aoAttrib2)
        {
            return !(aoAttrib1 == aoAttrib2);
        }

        /// <summary>
        /// Constructs a new Attribute class
        /// </summary>
        /// <param name="abDemo">True if the application is running in Demo mode</param>
        /// <param name="asOwner">Owner of the license file</param>
        /// <param name="asCode">Remaining part of the key</param>
        public CopyAttributes(bool abDemo, string asOwner, string asCode)
        {
            Demo  = abDemo;
            Owner = asOwner;
            Code  = asCode;
        }

        /// <summary>
        /// Returns an instance of the Attributes class from a stored Attributes
        /// string
        /// </summary>
        /// <param name="asText">String representation of an Attributes class</param>
        /// <returns>Attributes object generated from the input</returns>
        public static CopyAttributes FromString(string asText)
        {
            // The text must be Owner|Code|Demo, as ToString writes it. A '|' inside Owner or Code
            // shifts the tokens. Fewer than three tokens throw, and so does a null input.
            string[] lsTokens = asText.Split('|');
            // The tokens are stored owner first, but the constructor takes demo first. bool.Parse
            // accepts only "True" or "False", ignoring case.
            return new CopyAttributes(bool.Parse(lsTokens[2]), lsTokens[0], lsTokens[1]);
        }

        /// <summary>
        /// True if the instance is running as Demo
        /// </summary>
        public bool Demo
        {
            get;
            private set;
        }

        /// <summary>
        /// Owner credited on the license
        /// </summary>
        public string Owner
        {
            get;
            private set;
        }

        /// <summary>
        /// Remaining part of the key
        /// </summary>
        public string Code
        {
            get;
            private set;
        }

        /// <summary>
        /// Writes the string value of the Attributes class
        /// </summary>
        /// <returns>String representation of the Attributes class</returns>
        public override string ToString()
        {
            // Null Owner or Code is written as empty text, so Empty reads back with empty strings
            // and does not equal Empty.
            return this.Owner + "|" + this.Code + "|" + this.Demo.ToString();
        }

        /// <summary>
        /// Checks for a match in class properties to another Attributes class
        /// </summary>
        /// <param name="obj">Object to compare to </param>
        /// <returns>True if obj is an Attributes class and all properties match</returns>
        public override bool Equals(object obj)
        {
            if (obj is CopyAttributes)
            { 
                CopyAttributes loToComp = (CopyAttributes)obj;
                return this.Demo  == loToComp.Demo  &&
                       this.Owner == loToComp.Owner &&
                       this.Code  == loToComp.Code;
            }

            // For any other type this is reference equality, which is false.
            return base.Equals(obj);
        }

        /// <summary>
        /// Creates a hash code based on this class attributes
        /// </summary>
        /// <returns>Hash code based on the concatenation of the string values of class
        /// properties</returns>
        public override int GetHashCode()
        {
            // Equal properties give the same text and so the same hash. For example, false, "A",
            // "B" hashes "FalseAB".
            return (this.Demo.ToString() + this.Owner + this.Code).GetHashCode();
        }
    }
}
