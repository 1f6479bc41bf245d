namespace Dalvatro.SYSADEX.Util
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>Define a set of handy string functions </summary>
    /// <remarks>
    /// Include some of the most useful VBA string functions as well
    /// as some additional.
    /// </remarks>
    // ******************************************************************
    public static class StringUtils
    {
        /// <summary>
        /// Separator set used by the SplitKeyList overload that takes no separator list.
        /// </summary>
        private const string WHITE_SPACES = " \r\n\t";
        private const string LETTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        private const string NUMBERS = "0123456789";
        private const string ALPHANUMERIC = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        // ******************************************************************
        /// <summary>Check if a string is empty or a null reference</summary>
        /// <param name="asValue">String to check</param>
        /// <returns>True if the send parameter is empty or a null reference</returns>
        // ******************************************************************
        public static bool IsEmpty(object asValue)
        {
            // Whitespace-only text counts as empty. Any object is checked through its ToString()
            // result.
            return asValue == null || asValue.ToString().Trim().Length == 0;
        }

        // ******************************************************************
        /// <summary>Return the provided object as a string</summary>
        /// <remarks>If the object is a null reference the function returns 
        /// a null reference</remarks>
        /// <param name="aoValue">Object reference</param>
        /// <returns>string representation of the provided object</returns>
        // ******************************************************************
        public static string ToString(object aoValue)
        {
            if (aoValue == null) return null;
            return aoValue.ToString();
        }

        // ******************************************************************
        /// <summary>Convert an integer to a string</summary>
        /// <remarks>Add a pad with 0´s in the case the resulting string
        /// is less than the requested size</remarks>
        /// <param name="aiValue">Integer value to convert</param>
        /// <param name="aiSize">Minimun size for the resulting string</param>
        /// <returns>Character representation of the specified integer</returns>
        // ******************************************************************
        public static string ToString(int aiValue, int aiSize)
        {
            // Pads with leading zeros up to aiSize. For example, 42 with size 5 gives "00042". A
            // value already as long as aiSize or longer is returned unchanged.
            string lsValue = System.Convert.ToString(aiValue);
            if (lsValue.Length < aiSize)
                lsValue = Replicate("0", aiSize - lsValue.Length) + lsValue;
            return lsValue;
        }

        // ******************************************************************
        /// <summary>Convert an Int64 value to a string</summary>
        /// <remarks>Add a pad with 0´s in the case the resulting string
        /// is less than the requested size</remarks>
        /// <param name="alValue">Integer value to convert</param>
        /// <param name="aiSize">Minimun size for the resulting string</param>
        /// <returns>Character representation of the specified integer</returns>
        // ******************************************************************
        public static string ToString(long alValue, int aiSize)
        {
            // Same zero padding as the int overload. For example, 7 with size 3 gives "007".
            string lsValue = System.Convert.ToString(alValue);
            if (lsValue.Length < aiSize)
                lsValue = Replicate("0", aiSize - lsValue.Length) + lsValue;
            return lsValue;
        }

        // ******************************************************************
        /// <summary>Preced all the quote chars of the specified string
        ///          with an escape character (~)</summary>
        /// <param name="asText">a string containing quote characters</param>
        /// <returns>the resulting string</returns>
        // ******************************************************************
        public static string EscapeQuotes(string asText)
        {
            // The tilde is doubled as well, so an escaped quote (~" or ~') can always be told
            // apart from a literal tilde in the source.
            char[] lsChar = asText.ToCharArray();
            StringBuilder loStr = new StringBuilder();
            for (int i = 0; i < lsChar.Length; i++)
            {
                if (lsChar[i] == '~')
                    loStr.Append("~~");
                else if (lsChar[i] == '\"')
                    loStr.Append("~\"");
                else if (lsChar[i] == '\'')
                    loStr.Append("~'");
                else
                    loStr.Append(lsChar[i]);
            }

            return loStr.ToString();
        }

        // ******************************************************************
        /// <summary>Convert an string with underscores to camel case
        ///          (UPPERCASE_FIRST letter)</summary>
        /// <param name="asText">the string to convert</param>
        /// <returns>the string converted to camel case</returns>
        // ******************************************************************
        public static string ToCamelCase(string asText)
        {
            // Lower-cases the whole string first, then upper-cases only the first letter of each
            // underscore-separated part. For example, "ORDER_LINE_ID" gives "OrderLineId".
            // Underscores are dropped, and a run of them acts like one.
            StringBuilder loStr = new StringBuilder(asText.Length);
            asText = asText.ToLower();
            bool lbUpper = true; // Initialize with true in order to convert the initial the word
            for (int i = 0; i < asText.Length; i++)
            {
                if (asText[i] == '_')
                    lbUpper = true;
                else
                {
                    if (lbUpper)
                    {
                        loStr.Append(asText[i].ToString().ToUpper());
                        lbUpper = false;
                    }
                    else
                        loStr.Append(asText[i]);
                }
            }
            return loStr.ToString();
        }

        // ******************************************************************
        /// <summary>Convert a string to an integer</summary>
        /// <remarks>The string must be a number, the function return 0 if
        /// the conversion fail</remarks>
        /// <param name="asValue">String to convert</param>
        /// <returns>Value of the string</returns>
        // ******************************************************************
        public static int ToInt(string asValue)
        {
            return ToInt(asValue, 0);
        }

        // ******************************************************************
        /// <summary>Convert a string to an integer</summary>
        /// <remarks>The string must be a number, the function return 
        /// the specified default value if the conversion fail</remarks>
        /// <param name="asValue">String to convert</param>
        /// <param name="aiDefault">Default value</param>
        /// <returns>Value of the string</returns>
        // ******************************************************************
        public static int ToInt(string asValue, int aiDefault)
        {
            int liValue;
            try
            {
                // int.Parse uses the current culture. Any failure, including null, empty or
                // overflowing text, yields aiDefault instead of an exception.
                liValue = int.Parse(asValue);
            }
            catch
            {
                liValue = aiDefault;
            }
            return liValue;
        }

        // ******************************************************************
        /// <summary>Convert a string to a double-float</summary>
        /// <remarks>the string must be a number, the function return 0 if
        /// the conversion fail</remarks>
        /// <param name="asValue">String to convert</param>
        /// <returns>Value of the string</returns>
        // ******************************************************************
        public static double ToDouble(string asValue)
        {
            return ToDouble(asValue, 0.0);
        }

        // ******************************************************************
        /// <summary>Convert a string to a double-float</summary>
        /// <remarks>the string must be a number, the function return the
        /// specified default value in the case the conversion fail</remarks>
        /// <param name="asValue">String to convert</param>
        /// <param name="adDefault">Default value</param>
        /// <returns>Value of the string</returns>
        // ******************************************************************
        public static double ToDouble(string asValue, double adDefault)
        {
            double ldValue;
            try
            {
                // double.Parse follows the current culture's decimal separator, so "1.5" and "1,5"
                // may parse differently from one machine to another. A failure yields adDefault.
                ldValue = double.Parse(asValue);
            }
            catch
            {
                ldValue = adDefault;
            }
            return ldValue;
        }

        // ******************************************************************
        /// <summary>Ensure that the specified object is a string</summary>
        /// <remarks>Convert the object into a string or an empty string if
        /// the specified object is a null reference</remarks>
        /// <param name="aoValue">Object to force to be string</param>
        /// <returns>An string having the object content</returns>
        // ******************************************************************
        public static string ForceString(object aoValue)
        {
            if (aoValue == null) return "";
            return aoValue.ToString();
        }

        // ******************************************************************
        /// <summary>Check if the asValue content integer</summary>
        /// <remarks>Try to convert the string into a number and return the
        /// result of the operation</remarks>
        /// <param name="asValue">String to check</param>
        /// <returns>True if the string can be assumed as number</returns>
        // ******************************************************************
        public static bool IsNumber(string asValue)
        {
            try
            {
                // The test is whether the text parses as a double under the current culture, so
                // "1.5" or "1e3" count as numbers even though the summary speaks of integers.
                double.Parse(asValue);
                return true;
            }
            catch
            {
            }
            return false;
        }

        // ******************************************************************
        /// <summary>Check if the asValue content a valid date</summary>
        /// <remarks>Try to convert the string into a DateTime type and
        /// return the result of the operation</remarks>
        /// <param name="asValue">String to check</param>
        /// <returns>True if the string can be assumed as datetime</returns>
        // ******************************************************************
        public static bool IsDate(string asValue)
        {
            try
            {
                // DateTime.Parse uses the current culture, so the same text can be a date on one
                // machine and not on another.
                System.DateTime.Parse(asValue);
                return true;
            }
            catch
            {
            }
            return false;
        }

        // ******************************************************************
        /// <summary>Return a new string repeating the specified number of 
        /// times a string value</summary>
        /// <param name="asText">Text string to replicate </param>
        /// <param name="aiCount">Number of times to replicate the string</param>
        /// <returns>A string with the specified text image repeated</returns>
        // ******************************************************************
        public static string Replicate(string asText, int aiCount)
        {
            // A zero or negative count gives an empty string rather than an error.
            if (aiCount <= 0) return "";

            StringBuilder loStr = new StringBuilder(aiCount);
            for (int i = 0; i < aiCount; i++)
                loStr.Append(asText);

            return loStr.ToString();
        }

        // ******************************************************************
        /// <summary>Aux replace function that replace immediately after the
        /// key word found a new key value</summary>
        /// <param name="asSource">Source string to search into</param>
        /// <param name="asKeyWord">Key word to search</param>
        /// <param name="asSep">Key-Value separator chars</param>
        /// <returns>A string with the new key value or an empty string if the
        /// specified key was not found in the source string</returns>
        // ******************************************************************
        public static string GetKeyValue(string asSource,
                                         string asKeyWord, string asSep)
        {
            // The search is case-insensitive. An occurrence of the key counts only when asSep sits
            // right before it (or it lies too near the start for a separator to fit) and the next
            // non-blank character is '='. For example, in "A=1;B=2" with key "B" and separator
            // ";", the result is "2".
            string lsKeyValue = "";
            bool lbFinish = false;

            while (!lbFinish)
            {
                // Find the next occurrence of the key word
                int liIndex = asSource.ToLower().IndexOf(asKeyWord.ToLower());
                if (liIndex >= 0)
                {
                    // Point to the next char after the key word
                    string lsAuxSource = asSource;
                    // asSource is cut past each found key on every pass. A rejected match
                    // therefore moves the search forward, and the loop ends once no further
                    // occurrence exists.
                    asSource = asSource.Substring(liIndex +
                                asKeyWord.Length).TrimStart();

                    // Check if the found key word have the especified separator 
                    int liSepIndex = (liIndex - asSep.Length);
                    // When the key starts within asSep.Length characters of the current text
                    // start, the separator check is skipped, which lets a key at the very
                    // beginning match.
                    if (liSepIndex >= 0)
                    {
                        string lsSep = lsAuxSource.Substring(
                            liSepIndex, asSep.Length);
                        if (lsSep != asSep) continue;
                    }

                    // Check if the next char for the sourc is the equals sign (a key that ends
                    // the text has none)
                    if (asSource.StartsWith("="))
                    {
                        // The value runs up to the next separator, or to the end of the text when
                        // there is none, and it is trimmed.
                        int liEnd = asSource.IndexOf(asSep, 1);
                        if (liEnd > 0)
                            lsKeyValue = asSource.Substring(1, liEnd - 1);
                        else
                            lsKeyValue = asSource.Substring(1);
                        lsKeyValue = lsKeyValue.Trim();
                        lbFinish = true;
                    }
                }
                else
                    lbFinish = true;
            }
            // Returns an empty string when no matching key=value occurrence is found.
            return lsKeyValue;
        }

        // ******************************************************************
        /// <summary>Set the value of the specified key</summary>
        /// <remarks>Replace immediately after the key word found in a mapped
        /// string a new key value. This function change all the occurrence
        /// of the specified key with the specified new value.</remarks>
        /// <param name="asSource">Source string to search into</param>
        /// <param name="asKeyWord">Key word to search</param>
        /// <param name="asKeyValue">New value for the specified key</param>
        /// <param name="asSep">Key-Value separator char</param>
        /// <returns>Information about the result of the assignment</returns>
        // ******************************************************************
        public static bool SetKeyValue(ref string asSource, string asKeyWord,
                                       string asKeyValue, string asSep)
        {
            Debug.Assert(asSource != null, string.Format(
                Dalvatro.SYSADEX.Common.Properties.Messages.errNotNullParameter, "asSource"));
            Debug.Assert(asKeyWord != null, string.Format(
                Dalvatro.SYSADEX.Common.Properties.Messages.errNotNullParameter, "asKeyWord"));
            Debug.Assert(asKeyValue != null, string.Format(
                Dalvatro.SYSADEX.Common.Properties.Messages.errNotNullParameter, "asKeyValue"));
            Debug.Assert(asSep != null, string.Format(
                Dalvatro.SYSADEX.Common.Properties.Messages.errNotNullParameter, "asSep"));

            // Every matching occurrence is rewritten, not just the first. The result is true if at
            // least one was replaced.
            bool lbSuccess = false;
            int liIndex = -1;

            do
            {
                // Find the next occurrence of the key word
                liIndex = asSource.ToLower().IndexOf(asKeyWord.ToLower(), liIndex + 1);

                // If a key was found replace the current value
                // Examine if the key string is folowed by the = sign
                // This prevent the string to have a subtring of a larger keyword
                // For example replace ´MDS´ in the stream: MDS2=11;MDS=22;
                if (liIndex >= 0)
                {
                    // For example, in "MDS2=11;MDS=22;" the hit at 0 is followed by "2", so it is
                    // skipped. The hit at 8 is followed by "=22;", so it is rewritten to
                    // "MDS2=11;MDS=" + asKeyValue + ";".
                    string lsNextChar = Right(asSource,
                        asSource.Length - (liIndex + asKeyWord.Length)).Trim();
                    // The key must also start the text or follow a separator, so that "XMDS=1;"
                    // is not taken for MDS.
                    if (Left(lsNextChar, 1) == "=" &&
                        (liIndex == 0 || asSource.Substring(0, liIndex).EndsWith(asSep)))
                    {
                        // Locate the assignment and the end of the current value
                        int liStart = asSource.IndexOf("=", liIndex + 1);
                        // The old value ends at the next separator. When there is no separator,
                        // everything after the '=' is replaced and no separator is appended.
                        int liEnd = asSource.IndexOf(asSep, liStart + 1);
                        if (liEnd >= 0)
                            asSource = Left(asSource, liStart + 1) +
                                asKeyValue + asSep +
                                Right(asSource, asSource.Length - liEnd - asSep.Length);
                        else
                            asSource = Left(asSource, liStart + 1) + asKeyValue;

                        lbSuccess = true;
                    }
                }
            }
            while (liIndex >= 0);
            return lbSuccess;
        }

        // ******************************************************************
        /// <summary>Obtain the left part of the specified string with the
        /// specified length</summary>
        /// <remarks>Substring specifically for the left hand of a string</remarks>
        /// <param name="asSource">Source string</param>
        /// <param name="size">Size of the resulting string</param>
        /// <returns>A string having a number of size left chars from the
        /// source string, or an empty string if size is equal or less than
        /// 0, or a null string if the source string is a null reference</returns>
        // ******************************************************************
        public static string Left(string asSource, int size)
        {
            // A size larger than the string returns the whole string.
            if (asSource == null) return null;
            else if (size <= 0) return "";
            else if (asSource.Length >= size) return asSource.Substring(0, size);
            else return asSource;
        }

        // ******************************************************************
        /// <summary>Obtain the right part of the specified string with the
        /// specified length</summary>
        /// <remarks>Substring specifically for the right hand of a string</remarks>
        /// <param name="asSource">Source string</param>
        /// <param name="size">Size of the resulting string</param>
        /// <returns>A string having a number of size rigth chars from the source
        /// string, or an empty string if size is equal or less than 0, or
        /// or a null string if the source string is a null reference</returns>
        // ******************************************************************
        public static string Right(string asSource, int size)
        {
            // A size larger than the string returns an empty string, unlike Left, which returns
            // the whole text.
            if (asSource == null) return null;
            else if (size <= 0) return "";
            else if (asSource.Length >= size)
                return asSource.Substring(asSource.Length - size, size);
            return "";
        }

        // ******************************************************************
        /// <summary>Split a string assuming that it is separated by chars from
        /// a string to values a a string array</summary>
        /// <param name="asArray">String array to fill with the result of the
        /// tokenization</param>
        /// <param name="asSource">stream to tokenize</param>
        /// <param name="asDelimiter">string delimitier</param>
        // ******************************************************************
        public static void ParseToArray(ref string[] asArray, string asSource, string asDelimiter)
        {
            // Fills a fresh list and replaces the caller's array reference. The earlier contents
            // of asArray are not kept.
            System.Collections.ArrayList loArray = new System.Collections.ArrayList();
            ParseToArray(loArray, asSource, asDelimiter);
            asArray = (string[])loArray.ToArray(typeof(string));
        }

        // ******************************************************************
        /// <summary>Split a string assuming that it is separated by chars from
        /// a string to values aan array list</summary>
        /// <param name="aoArray">Array list to fill with the result of the
        /// tokenization</param>
        /// <param name="asSource">stream to tokenize</param>
        /// <param name="asDelimiter">string delimitier</param>
        // ******************************************************************
        public static void ParseToArray(ArrayList aoArray, string asSource, string asDelimiter)
        {
            // Empty or whitespace-only input adds nothing to the list.
            if (IsEmpty(asSource)) return;

            int liDelimiterLen = asDelimiter.Length;
            // Delimiters are matched case-insensitively through ToUpper. Text with no delimiter is
            // added as a single token.
            int liStart = asSource.ToUpper().IndexOf(asDelimiter.ToUpper());
            if (liStart == -1)
                aoArray.Add(asSource);
            else
            {
                string lsToken;
                int liLen;
                int liPrev = 0;
                while (liStart >= 0)
                {
                    // Compute the size of the token till the found delimiter
                    liLen = (liStart - liPrev);
                    // Obtain the token and separate it
                    lsToken = asSource.Substring(liPrev, liLen);
                    // Empty tokens between adjacent delimiters are kept. For example, "a,,b,"
                    // gives "a", "", "b".
                    aoArray.Add(lsToken);
                    // Move to the next char of the token
                    liPrev = (liStart + liDelimiterLen);

                    // Looking for the next token
                    liStart = asSource.ToUpper().IndexOf(
                        asDelimiter.ToUpper(), liPrev);
                }
                // A trailing empty token after a final delimiter is not added.
                lsToken = asSource.Substring(liPrev);
                if (lsToken.Length > 0)
                    aoArray.Add(lsToken);
            }
        }

        /// <summary>
        /// Split a string assuming that it is separated by chars from
        /// a string to values, return the first value and remove the token
        /// from the source string
        /// </summary>
        /// <param name="asSource">
        /// Stream to tokenize, the string value is modified by removing
        /// the first token found
        /// </param>
        /// <param name="asSep">
        /// Delimiter characters string, if several characters are specified
        /// the tokenizer only recognize the delimiter as a single string
        /// </param>
        /// <returns>The first token found or null if the string is empty</returns>
        public static string GetToken(ref string asSource, string asSep)
        {
            string lsToken = null;
            if (asSource != null && asSep != null)
            {
                // A separator at position 0 gives an empty token; with no separator the whole
                // remaining text becomes the token and the source is emptied.
                int liPos = asSource.IndexOf(asSep);
                if (liPos < 0)
                {
                    // No separator found or current character is a separator
                    lsToken = asSource;
                    asSource = "";
                }
                else
                {
                    lsToken = asSource.Substring(0, liPos);
                    // The whole separator past the token is removed from the source.
                    asSource = asSource.Substring(liPos + asSep.Length);
                }
            }
            return lsToken;
        }

        // ******************************************************************
        /// <summary>Convert a color structure to a string formated
        /// as RRGGBB.</summary>
        /// <param name="aoColor">color structure to convert</param>
        /// <returns>A string having the RGB in hexadecimal format</returns>
        // ******************************************************************
        public static string ColorToRGB(Color aoColor)
        {
            // ToArgb puts alpha in the high byte. The hex text is padded to eight digits, and
            // dropping the first two leaves RRGGBB. For example, opaque red gives "FFFF0000" and
            // then "FF0000".
            string lsRGB = string.Format("{0:X8}", aoColor.ToArgb());

            // Remove the transparencent byte
            if (lsRGB.Length > 6)
                return lsRGB.Substring(2);
            return lsRGB;
        }

        // ******************************************************************
        /// <summary>
        /// Implement the VB like opereator using regular expressions
        /// </summary>
        /// <remarks>
        /// This function does not follow the ANSI standard for the like
        /// characters (to distinguish them from normal characters it uses
        /// the brackers ([]) characters instead), and also does not take
        /// into account the number of repetitions used in the '#' character.
        /// Instead, the user can encapsulate an part of the pattern and
        /// repeat it using the asterisk, plus or power keywords:
        /// Ps: the 'a' part must appear once, but the 'b' part can apper
        /// one or more times while the 'c' part can or not appear:
        /// "a(b)+(c)*"
        /// 
        /// Also, to distinguish from normal characters, the escape symbol
        /// (backslash) is used to remove the especial meaning of some
        /// chars, to specify a list of characters or a character range,
        /// the list of character can be put between brackets ([]) as
        /// normally done in regular expressions, for example:
        /// "a[]+(b)+"
        /// </remarks>
        /// <param name="asText">Text string to evaluate</param>
        /// <param name="asPattern">Pattern to compare</param>
        /// <returns>A value indication whether the pattern match the text</returns>
        // ******************************************************************
        public static bool Like(string asText, string asPattern)
        {
            // The defaults are '%' for any run of characters and '_' for exactly one character,
            // compared case-insensitively.
            return Like(asText, asPattern, "%_", true);
        }

        public static bool Like(string asText, string asPattern, string asLikeSymbol)
        {
            return Like(asText, asPattern, asLikeSymbol, true);
        }

        /// <summary>
        /// asLikeSymbols must hold at least two characters: the first stands for any run, the
        /// second for a single character. For example, "a%b_" becomes the pattern "^a.*b.$".
        /// </summary>
        public static bool Like(string asText, string asPattern, string asLikeSymbols, bool abIgnoreCase)
        {
            // Replace the VB like symbols by their regular expression
            // equivalents
            StringBuilder loRegEx = new StringBuilder(Regex.Escape(asPattern));
            loRegEx.Replace(Regex.Escape(asLikeSymbols[0].ToString()), ".*");
            loRegEx.Replace(Regex.Escape(asLikeSymbols[1].ToString()), ".");
            // The pattern was fully escaped, so the brackets are restored to let "[...]" act as a
            // regex character class.
            loRegEx.Replace(Regex.Escape("["), "[");
            loRegEx.Replace(Regex.Escape("]"), "]");

            // Complete with the rexex characters to make an exact match
            loRegEx.Insert(0, "^");
            loRegEx.Append("$");

            // Make the comparison
            if (abIgnoreCase)
                return Regex.IsMatch(asText, loRegEx.ToString(), RegexOptions.IgnoreCase);
            else
                return Regex.IsMatch(asText, loRegEx.ToString());
        }

        // ******************************************************************
        /// <summary>
        /// Split a string of a sequence of key=[value] pairs, separated by chars
        /// inside the list of whte spaces (space, carraige return , line feed
        /// and tab)
        /// </summary>
        /// <param name="asText">Text stream to split</param>
        /// <param name="asKeys">Resulting list of keys</param>
        /// <param name="asValues">Resulting list of values</param>
        /// <returns>The number of Key-Value pairs found</returns>
        // ******************************************************************
        public static int SplitKeyList(string asText, out string[] asKeys, out string[] asValues)
        {
            // Uses space, carriage return, line feed and tab as separators.
            return SplitKeyList(asText, out asKeys, out asValues, WHITE_SPACES);
        }

        // ******************************************************************
        /// <summary>
        /// Split a string of a sequence of key=[value] pairs, separated by chars
        /// inside the specified string
        /// </summary>
        /// <param name="asText">Text stream to split</param>
        /// <param name="asKeys">Resulting list of keys</param>
        /// <param name="asValues">Resulting list of values</param>
        /// <param name="asSepChars">String with a list of acceptable
        /// white space characters</param>
        /// <returns>The number of Key-Value pairs found</returns>
        // ******************************************************************
        public static int SplitKeyList(string asText, out string[] asKeys,
                                       out string[] asValues, string asSepChars)
        {
            // Start looking the first '=' char
            int liEndValue;
            // The key is everything before the first '='. Later keys are found from offset 1 of
            // the trimmed remainder.
            int liIndex = SkipUntil(asText, "=");
            List<string> loKeys = new List<string>();
            List<string> loValues = new List<string>();
            while (asText.Trim() != "")
            {
                string lsKey = asText.Substring(0, liIndex).Trim();

                // Skip all separators after the '=' char
                liIndex = Skip(asText, asSepChars, liIndex + 1, 1);
                // A last key with no '=' or no value after it is dropped
                if (liIndex >= asText.Length)
                    break;

                // Check if the value is enclosied in quotes or single quotes
                char lcCurrent = asText[liIndex];
                // A value opened by a double or single quote runs to the matching closing quote,
                // and separators inside it are kept. The quotes stay part of the value. For
                // example, "a=1 b='x y'" gives a->"1" and b->"'x y'".
                if (lcCurrent == '\"' || lcCurrent == '\'')
                    liEndValue = SkipUntil(asText, lcCurrent.ToString(), liIndex + 1, 1) + 1;
                else
                    liEndValue = SkipUntil(asText, asSepChars, liIndex + 1, 1);

                // Retrieve the value of the key
                string lsValue = asText.Substring(liIndex, liEndValue - liIndex);
                // A key whose value is blank is dropped, so keys and values always line up by
                // index.
                if (lsValue.Trim() != "")
                {
                    loKeys.Add(lsKey);
                    loValues.Add(lsValue);
                }

                // Move to the next token, skipping quotes and begining of
                // next key
                liEndValue = Skip(asText, asSepChars, liEndValue, 1);
                // The text is cut to start at the next key, so liIndex is always relative to the
                // current remainder.
                asText = asText.Substring(liEndValue);
                liIndex = SkipUntil(asText, "=", 1, 1);
            }
            asKeys = loKeys.ToArray();
            asValues = loValues.ToArray();
            return loValues.Count;
        }

        // ******************************************************************
        /// <summary>
        /// Skip all characters specified in the list of characters
        /// </summary>
        /// <param name="asText">Text stream to evaluate</param>
        /// <param name="asChars">List of character</param>
        /// <returns>The position of the first character different to the
        /// specified in the string</returns>
        // ******************************************************************
        public static int Skip(string asText, string asChars)
        {
            return Skip(asText, asChars, 0, 1);
        }

        // ******************************************************************
        /// <summary>
        /// Skip all characters specified in the list of characters
        /// </summary>
        /// <param name="asText">Text stream to evaluate</param>
        /// <param name="asChars">List of character separators</param>
        /// <param name="aiStart">First index in the text to start from</param>
        /// <param name="aiStep">Increment or decrement for each character</param>
        /// <returns>The position of the first character different to the
        /// specified in the string</returns>
        // ******************************************************************
        public static int Skip(string asText, string asChars, int aiStart, int aiStep)
        {
            // Stops at the first character not in asChars. When every character matches, the
            // result is one step outside the text, either Length or -1 depending on the step
            // direction.
            int liLimit = asText.Length;
            int liCur = aiStart;
            while (liCur >= 0 && liCur < liLimit)
            {
                if (asChars.IndexOf(asText[liCur]) < 0) break;
                liCur += aiStep;
            }
            return liCur;
        }

        // ******************************************************************
        /// <summary>
        /// Skip all the characters until one of the specified characters
        /// is found
        /// </summary>
        /// <param name="asText">Text stream to evaluate</param>
        /// <param name="asEndChars">List of end character</param>
        /// <returns>The position of the first character different to the
        /// specified in the string</returns>
        // ******************************************************************
        public static int SkipUntil(string asText, string asEndChars)
        {
            return SkipUntil(asText, asEndChars, 0, 1);
        }

        // ******************************************************************
        /// <summary>
        /// Skip all the characters until one of the specified characters
        /// is found
        /// </summary>
        /// <param name="asText">Text stream to evaluate</param>
        /// <param name="asEndChars">List of end character</param>
        /// <param name="aiStart">First index in the text to start from</param>
        /// <param name="aiStep">Increment or decrement for each character</param>
        /// <returns>The position of the first character different to the
        /// specified in the string</returns>
        // ******************************************************************
        public static int SkipUntil(string asText, string asEndChars, int aiStart, int aiStep)
        {
            // Stops at the first character found in asEndChars. When none is found, the result is
            // Length, or -1 when stepping backwards.
            int liLimit = asText.Length;
            int liCur = aiStart;
            while (liCur >= 0 && liCur < liLimit)
            {
                if (asEndChars.IndexOf(asText[liCur]) >= 0) break;
                liCur += aiStep;
            }
            return liCur;
        }

        // ******************************************************************
        /// <summary>
        /// Skip all the characters in the stream looking for the specified
        /// end character, jumping all characters between the specified
        /// open and close tags, because of this, this function works
        /// only forward
        /// </summary>
        /// <param name="asText">Text stream to evaluate</param>
        /// <param name="acOpenChar">Character tag start</param>
        /// <param name="acCloseChar">Character tag end</param>
        /// <param name="aiStart">First index in the text to start from</param>
        /// <param name="aiStep">Increment or decrement for each character</param>
        /// <returns>The position of the first character different to the
        /// specified in the string</returns>
        // ******************************************************************
        public static int SkipToEnd(
            string asText, char acOpenChar, char acCloseChar, int aiStart, int aiStep)
        {
            // Nesting starts at 1, as though an opening tag were already open. An opening
            // character at aiStart is consumed so that it is not counted twice. For example,
            // "(a(b))" from 0 returns 5, the matching ')'. When there is no match, Length is
            // returned.
            int nestingLevel = 1;
            int liPos = aiStart;
            int liLimit = asText.Length;
            char lcCur = asText[liPos];
            if (lcCur == acOpenChar) liPos++;
            while (liPos < liLimit)
            {
                lcCur = asText[liPos];
                if (lcCur == acOpenChar)
                    nestingLevel++;
                if (lcCur == acCloseChar)
                    nestingLevel--;
                if (nestingLevel == 0)
                    break;
                liPos += aiStep;
            }
            return liPos;
        }

        // ******************************************************************
        /// <summary>
        /// Remove enveloping quotes or single quote chars from the text
        /// </summary>
        /// <param name="asText">Text string</param>
        /// <returns>String having only the between quote or single quote characters
        /// found in the call string</returns>
        // ******************************************************************
        public static string Unquote(string asText)
        {
            // Only the first character is checked. When it is a quote, both the first and the last
            // character are removed, whatever the last one is; an empty text or a lone quote is
            // returned as it is.
            string lsText = Left(asText, 1);
            if (asText.Length > 1 && (lsText == "\"" || lsText == "'"))
                asText = asText.Substring(1, asText.Length - 2);
            return asText;
        }

        // ******************************************************************
        /// <summary>
        /// Count how many time appear the specified token in the source
        /// string, using case insensitive comparative
        /// </summary>
        /// <param name="asSource">The source string to search at</param>
        /// <param name="asTarget">The target string to search for</param>
        /// <returns>The number of occurrences found</returns>
        // ******************************************************************
        public static int CountOccurrences(string asSource, string asTarget)
        {
            return CountOccurrences(asSource, asTarget, true);
        }

        // ******************************************************************
        /// <summary>
        /// Count how many time appear the specified token in the source
        /// string, using case insensitive comparative
        /// </summary>
        /// <param name="asSource">The source string to search at</param>
        /// <param name="asTarget">The target string to search for</param>
        /// <param name="abIgnoreCase">
        /// True to ignore case when calculate coincidences, false to perform and
        /// exact matching
        /// </param>
        /// <returns>The number of occurrences found</returns>
        // ******************************************************************
        public static int CountOccurrences(string asSource, string asTarget, bool abIgnoreCase)
        {
            Debug.Assert(asSource != null, string.Format(
                Dalvatro.SYSADEX.Common.Properties.Messages.errNotNullParameter, "asSource"));
            Debug.Assert(asTarget != null, string.Format(
                Dalvatro.SYSADEX.Common.Properties.Messages.errNotNullParameter, "asTarget"));

            // Convert both the source and target strings to lowe cases
            // only if case is ignored
            if (abIgnoreCase)
            {
                asSource = asSource.ToLower();
                asTarget = asTarget.ToLower();
            }

            // Iterate inside the source string and count the occurrences
            // An empty target is not counted.
            int liIncrement = asTarget.Length;
            int liCounter = 0;
            int liIndex = liIncrement > 0 ? asSource.IndexOf(asTarget) : -1;
            while (liIndex >= 0)
            {
                liCounter++;
                liIndex = asSource.IndexOf(asTarget, liIndex + liIncrement);
            }
            return liCounter;
        }


        // ******************************************************************
        /// <summary>
        /// Obtain the toked at the specified index
        /// </summary>
        /// <param name="asSource">String that must be separated in tokens</param>
        /// <param name="asSeparator">The string that should be used as a separator</param>
        /// <param name="aiIndex">The index of the token that should be returned</param>
        /// <returns>The token found at the i</returns>
        // ******************************************************************
        public static string GetTokenByIndex(string asSource,
            string asSeparator, int aiIndex)
        {
            // At the end of string put a token separator
            // This prevent out of bound when asking to get a token
            // at an index greater than the total count of tokens
            asSource += asSeparator;

            // Iterate to the specified number of tokens
            for (int i = 0; i < aiIndex; i++)
            {
                // Point to the next position after the separator
                // for the previously found token, continue looping
                asSource = asSource.Substring(asSource.IndexOf(asSeparator) + asSeparator.Length);

                // If there is no more string then there is no more data
                if (string.IsNullOrEmpty(asSource))
                {
                    break;
                }
            }

            // Return a copy of the token just found
            return StringUtils.Left(asSource, asSource.IndexOf(asSeparator));
        }

        // ******************************************************************
        /// <summary>Convert a string containing a decimal number to a
        /// string representing the same number in hexadecimal format</summary>
        /// <remarks>Add zeroes at the begining of the string to fit the
        /// requested size</remarks>
        /// <param name="asColor">Decimal number represented in a string
        /// value to convert</param>
        /// <param name="aiSize">Minimun size for the resulting string</param>
        /// <returns>Character representation of the specified integer
        /// in hexadecimal format</returns>
        // ******************************************************************
        public static string ToHex(string asColor, int aiSize)
        {
            // Convert.ToInt32 throws on text that is not a valid integer.
            return ToHex(System.Convert.ToInt32(asColor), aiSize);
        }

        // ******************************************************************
        /// <summary>Convert an integer value to a string representing the
        /// same value in hexadecimal format</summary>
        /// <remarks>Add zeroes at the beginning of the string to fit
        /// the requested size</remarks>
        /// <param name="aiColor">Integer value to convert</param>
        /// <param name="aiSize">Minimun size for the resulting string</param>
        /// <returns>Character representation of the specified integer
        /// in hexadecimal format</returns>
        // ******************************************************************
        public static string ToHex(int aiColor, int aiSize)
        {
            // Digits are lower case. A negative value gives its eight-digit two's complement form.
            // For example, 255 with size 4 gives "00ff".
            string lsRGB = System.Convert.ToString(aiColor, 16);
            if (lsRGB.Length < aiSize)
                lsRGB = Replicate("0", aiSize - lsRGB.Length) + lsRGB;
            return lsRGB;
        }

        // ******************************************************************
        /// <summary>
        /// Create a map container of key/value pairs using the 
        /// specified key and pair separator characters
        /// </summary>
        /// <param name="asSource">String containing source data</param>
        /// <param name="asSep">String that divide keys from values</param>
        /// <returns>A container with the key-value pairs found</returns>
        // ******************************************************************
        public static IDictionary<string, string> GetKeyMap(string asSource, string asSep)
        {
            // Null or empty input returns null rather than an empty map.
            if (string.IsNullOrEmpty(asSource)) return null;

            // Parse the input string in abricks of keys and values
            string[] llKeys;
            string[] llValues;
            Dictionary<string, string> loDictionary = new Dictionary<string, string>();
            // asSep is passed as the set of pair-separating characters. A key repeated in the text
            // makes Dictionary.Add throw ArgumentException.
            SplitKeyList(asSource, out llKeys, out llValues, asSep);
            for (int i = 0; i < llKeys.Length; i++)
                loDictionary.Add(llKeys[i], llValues[i]);
            return loDictionary;
        }

        // ******************************************************************
        /// <summary>
        /// Make a lower case a given character in the provided string
        /// </summary>
        /// <param name="asText">Source text to modify</param>
        /// <param name="aiIndex">Position of the character to modify</param>
        /// <returns>A copy of the initial string with the character in the 
        /// given position converted to lower case</returns>
        // ******************************************************************
        public static string ToLower(string asText, int aiIndex)
        {
            return ToLower(asText, new int[] { aiIndex });
        }

        // ******************************************************************
        /// <summary>
        /// Make a lower case a series of character positions in the
        /// provided string
        /// </summary>
        /// <param name="asText">Source text to modify</param>
        /// <param name="aiIndexes">A list of character positions</param>
        /// <returns>A copy of the initial string with the characters in the 
        /// given positions converted to lower case</returns>
        // ******************************************************************
        public static string ToLower(string asText, int[] aiIndexes)
        {
            // Check initial conditions
            if (string.IsNullOrEmpty(asText)) return asText;

            // Make a copy and process the requested elements
            StringBuilder loString = new StringBuilder(asText);
            // Every index must lie inside the string, or the StringBuilder indexer throws.
            foreach (int liPosition in aiIndexes)
                loString[liPosition] = char.ToLower(loString[liPosition]);
            return loString.ToString();
        }

        // ******************************************************************
        /// <summary>
        /// Make a upper case a given character in the provided string
        /// </summary>
        /// <param name="asText">Source text to modify</param>
        /// <param name="aiIndex">Position of the character to modify</param>
        /// <returns>A copy of the initial string with the character in the 
        /// given position converted to upper case</returns>
        // ******************************************************************
        public static string ToUpper(string asText, int aiIndex)
        {
            return ToUpper(asText, new int[] { aiIndex });
        }

        // ******************************************************************
        /// <summary>
        /// Make a upper case a series of character positions in the
        /// provided string
        /// </summary>
        /// <param name="asText">Source text to modify</param>
        /// <param name="aiIndexes">A list of character positions</param>
        /// <returns>A copy of the initial string with the characters in the 
        /// given positions converted to upper case</returns>
        // ******************************************************************
        public static string ToUpper(string asText, int[] aiIndexes)
        {
            // Check initial conditions
            if (string.IsNullOrEmpty(asText)) return asText;

            // Make a copy and process the requested elements
            StringBuilder loString = new StringBuilder(asText);
            // Every index must lie inside the string, or the StringBuilder indexer throws.
            foreach (int liPosition in aiIndexes)
                loString[liPosition] = char.ToUpper(loString[liPosition]);
            return loString.ToString();
        }

        // ******************************************************************
        /// <summary>Removes all accent characters from a string</summary>
        /// <remarks>Diacritics are the additional signs added to the standard alphabet</remarks>
        /// <param name="asSource">the source string</param>
        /// <returns>A string having no accent characters</returns>
        // ******************************************************************
        public static string RemoveAccents(string asSource)
        {
            // FormD splits accented letters into a base letter followed by combining marks.
            // Dropping the NonSpacingMark characters then leaves the base letters, so "é" becomes
            // "e".
            string lsNormalized = asSource.Normalize(NormalizationForm.FormD);

            StringBuilder loStringBuilder = new StringBuilder();

            for (int i = 0; i < lsNormalized.Length; i++)
            {
                UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(lsNormalized[i]);

                if (uc != UnicodeCategory.NonSpacingMark)
                {
                    loStringBuilder.Append(lsNormalized[i]);
                }
            }

            return (loStringBuilder.ToString());
        }

        /// <summary>
        /// Join a valid json objects into a single json having all meembers
        /// of each object
        /// </summary>
        /// <param name="aoJsonObjects">Set of valid JSON objects</param>
        /// <returns>A JSON object</returns>
        public static string JoinJsonObjects(params string[] aoJsonObjects)
        {
            StringBuilder loJsonObject = new StringBuilder();
            loJsonObject.Append("{");
            // Each object loses its first and last character after trimming, which are taken to be
            // its braces, and the members are joined with commas. Only the exact text "{}" is
            // skipped. For example, "{\"a\":1}" and "{\"b\":2}" give "{\"a\":1,\"b\":2}".
            foreach (string lsJsonObject in aoJsonObjects)
                if (lsJsonObject != "{}")
                    loJsonObject
                        .Append(lsJsonObject.Trim().Substring(1, lsJsonObject.Trim().Length - 2))
                        .Append(',');
            // Drops the trailing comma. With no members the result is "{}".
            if (loJsonObject[loJsonObject.Length - 1] == ',')
                loJsonObject.Length--;
            loJsonObject.Append("}");
            return loJsonObject.ToString();
        }

        // ******************************************************************
        /// <summary>
        /// Obtain a list of key words starting with the specified key prefix
        /// </summary>
        /// <param name="asSource">The key/value pair separated string</param>
        /// <param name="asPrefix">The key prefix</param>
        /// <param name="aoSeparators">Array having the separator chars</param>
        /// <returns>A list of key words</returns>
        // ******************************************************************
        public static string[] GetKeyWords(string asSource, string asPrefix, char[] aoSeparators)
        {
            int liKeyBegin = 0;
            int liCurrentPos = 0;

            // Create the container of key patters found
            List<string> loKeys = new List<string>();

            while (liCurrentPos < asSource.Length)
            {
                // Find the next occurrence of the provided key prefix
                liKeyBegin = asSource.IndexOf(asPrefix, liCurrentPos);
                if (liKeyBegin < 0)
                    return loKeys.ToArray();

                // Find if there is any separator, otherwise return the key
                // beginning from point of the prefix until the end of the string
                liCurrentPos = asSource.IndexOfAny(aoSeparators, liKeyBegin);
                if (liCurrentPos < 0)
                    liCurrentPos = asSource.Length;

                // Add a new key
                loKeys.Add(asSource.Substring(liKeyBegin, liCurrentPos - liKeyBegin));
            }
            return loKeys.ToArray();
        }

        public static string[] GetKeyWords(string asSource, string asPrefix)
        {
            // Keys are ended only by spaces.
            return GetKeyWords(asSource, asPrefix, new char[] { ' ' });
        }

        public static string NormalizeString(string asString)
        {
            // Same FormD decomposition and removal of combining marks as RemoveAccents.
            string lsNormalized = asString.Normalize(NormalizationForm.FormD);

            StringBuilder loStringBuilder = new StringBuilder();

            for (int i = 0; i < lsNormalized.Length; i++)
            {
                UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(lsNormalized[i]);

                if (uc != UnicodeCategory.NonSpacingMark)
                {
                    loStringBuilder.Append(lsNormalized[i]);
                }
            }

            return (loStringBuilder.ToString());
        }

        /// <summary>
        /// Invert the characters order in the provided string
        /// </summary>
        /// <param name="asSource">the source string</param>
        /// <returns>A reverted string</returns>
        public static string Reverse(string asSource)
        {
            if (asSource == null) return null;
            char[] loSource = asSource.ToCharArray();
            // Reverses UTF-16 code units, so a surrogate pair or a combining sequence comes out in
            // reversed order.
            Array.Reverse(loSource);
            return new string(loSource);
        }

        // *************************************************************************************
        /// <summary>
        /// Definition of a string comparer used in generics that performs comparations
        /// without taking in consideration chars capitalization
        /// </summary>
        // *************************************************************************************
        public class CaseInsensitiveComparer :
            IEqualityComparer<string>, IComparer<string>
        {
            #region IEqualityComparer<string> Members

            public bool Equals(string x, string y)
            {
                // Both Equals and Compare ignore case under the invariant culture. Equals requires
                // x to be non-null.
                return x.Equals(y, StringComparison.InvariantCultureIgnoreCase);
            }

            public int GetHashCode(string obj)
            {
                // The hash comes from the same comparison that Equals makes, so strings that it
                // finds equal land on the same hash, as a dictionary using this comparer requires.
                return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj);
            }

            #endregion

            #region IComparer<string> Members

            public int Compare(string x, string y)
            {
                return string.Compare(x, y, StringComparison.InvariantCultureIgnoreCase);
            }

            #endregion
        }
    }
}
