using System;
using System.Text;
using System.Security.Cryptography;

namespace Dalvatro.SYSADEX.Common.Security
{
	/// <summary>
	/// Provides public static members for encoding and decoding string data.
	/// </summary>
	public static class Cryptography
	{
		#region Encoding-Decoding Methods
		/// <summary>
		/// Encodes an input plain string into an encrypted string value using the default encoding.
		/// </summary>
		/// <remarks>
		/// Throughout this class we are using the Encoding.GetEncoding("Windows-1252")
		/// as the default encoding instead of the default UTF-8 which is Microsoft .NET default.
		/// </remarks>
		/// <param name="asSource">The input plain string to encrypt.</param>
		/// <param name="asKey">The key phrase to be used in encoding the source.</param>
		/// <returns>An encrypted string.</returns>
		public static string Code(string asSource, string asKey)
		{
			// Windows-1252 is single-byte, so the output has as many characters as the input has
			// bytes; Decode without an encoding assumes this same default.
			return Code(asSource,asKey,Encoding.GetEncoding("Windows-1252"));
		}

		/// <summary>
		/// Encodes an input plain string into an encrypted string value using the specifed encoding.
		/// </summary>
		/// <param name="asSource">The input plain string to encrypt.</param>
		/// <param name="asKey">The key phrase to be used in encoding the source.</param>
		/// <param name="aoEncoding">The encoding to be used in encrypting the input string. 
		/// Use Encoding.GetEncoding("Windows-1252") for maximum compatibility.
		/// </param>
		/// <returns>An encrypted string.</returns>
		/// <remarks>
		/// <para>It is not recommended to use this overloaded method since decoding the resulting encrypted/encoded
		/// strings will require explicit passing of the encoding parameter.
		/// </para>
		/// <para>This method should only be used when there is a need to encrypt a string with nulls or with
		/// with special character.</para>
		/// </remarks>
		/// <seealso cref="Decode(string, string, Encoding)" />
		public static string Code(string asSource, string asKey, Encoding aoEncoding)
		{
			// Transform the key and the string into bytes
			byte[] loKey = aoEncoding.GetBytes(asKey);
			byte[] loString = aoEncoding.GetBytes(asSource);
			int liSum=0;

			// liSum is the plain total of all key bytes; it picks the start position in the key
			// and shifts every output byte. An empty key makes the modulo below throw
			// DivideByZeroException for any non-empty source.
			for (int liIdx = loKey.Length-1; liIdx >=0; liIdx--) liSum += loKey[liIdx];
			// Create a new byte array for the Dest with the same length as the source
			byte[] loDest = new byte[loString.Length];
			for (int liIdx=0;liIdx<loString.Length;liIdx++)
			{
				int liResult = loKey[(liSum+liIdx)%loKey.Length];
				// Each output byte is (k - s + liSum + length) mod 256, which is its own inverse,
				// so Decode just calls Code with the same key. Example: k=100, s=65,
				// liSum+length=10 gives 45; feeding 45 back gives 65.
				loDest[liIdx] =(byte)((256 + liResult - loString[liIdx] + liSum + loString.Length)% 256);
			}

			// A multi-byte encoding such as UTF-8 may turn arbitrary byte values into replacement
			// characters, and then the text no longer decodes to the original.
			return aoEncoding.GetString(loDest);
		}

		/// <summary>
		/// Decodes a previously encripted string based on the input string using the specified key phrase.
		/// </summary>
		/// <remarks>
		/// This method call Code to do the decoding since the algorithm is complementary.
		/// It uses the default encoding.
		/// </remarks>
		/// <param name="asSource">The source string to be decrypted.</param>
		/// <param name="asKey">The key phrase to use in decrypting the string.</param>
		/// <returns>The clear decrypted string.</returns>
		public static string Decode(string asSource, string asKey)
		{
			// Same key and encoding as Code is required, since the transform only inverts itself
			// under identical inputs.
			return Code(asSource,asKey);
		}

		/// <summary>
		/// Decodes a previously encripted string based on the input string using the specified key phrase.
		/// </summary>
		/// <remarks>
		/// This method call Code to do the decoding since the algorithm is complementary.
		/// It uses the specified encoding.
		/// </remarks>
		/// <param name="asSource">The source string to be decrypted.</param>
		/// <param name="asKey">The key phrase to use in decrypting the string.</param>
		/// <param name="aoEncoding">The encoding to use in decrypting the encrypted string.</param>
		/// <returns>The clear decrypted string.</returns>
		public static string Decode(string asSource, string asKey, Encoding aoEncoding)
		{
			return Code(asSource,asKey,aoEncoding);
		}
		#endregion
		#region Base64 Encoding/Decoding Methods
		/// <summary>
		/// Encodes a string by encoding the original source string as a base 64 encoded string value.
		/// </summary>
		/// <param name="asData">The source string to encode.</param>
		/// <returns>The encoded Result.</returns>
		public static string ToBase64(string asData)
		{
			// The Base64 helpers default to UTF-8, unlike Code, which defaults to Windows-1252.
			return ToBase64(asData,Encoding.UTF8);
		}

		/// <summary>
		/// Encodes a string by encoding the original source with a specified Encoding.
		/// </summary>
		/// <param name="asData">The source string to encode.</param>
		/// <param name="aoEncoding">The encoding to use in encoding the source string.</param>
		/// <returns>The encoded string.</returns>
		public static string ToBase64(string asData, Encoding aoEncoding)
		{
			return Convert.ToBase64String(aoEncoding.GetBytes(asData));
		}
        
		/// <summary>
		/// Decodes an input Base 64 encoded string with the default UTF-8 encoding.
		/// </summary>
		/// <param name="asData">The source string to decode.</param>
		/// <returns>The decoded string.</returns>
		public static string FromBase64(string asData)
		{
			return FromBase64(asData,Encoding.UTF8);
		}

		/// <summary>
		/// Decodes a Base 64 encoded string with the specified encoding.
		/// </summary>
		/// <param name="asData">The source string to decode.</param>
		/// <param name="aoEncoding">The encoding to use in decoding the source string.</param>
		/// <returns>The decoded string.</returns>
		public static string FromBase64(string asData, Encoding aoEncoding)
		{
			// Throws FormatException when asData is not valid Base64.
			byte[] loBuffer = Convert.FromBase64String(asData);
            return aoEncoding.GetString(loBuffer);
		}
		#endregion
		#region Digest

		/// <summary>
		/// Creates a 16-digit numeric digest of the input string value.
		/// </summary>
		/// <remarks>
		/// An empty string is returned when the input is empty or longer than 255 characters.
		/// </remarks>
		/// <param name="asData">The first value to hash.</param>
		/// <param name="asKey">A numeric secondary key not be confused with the key used in the cryptography algorithms.</param>
		/// <returns>A hashed value of the original string value.</returns>
		public static string ToDigest(string asData, string asKey)
		{
			// Lowercasing happens before the length check, so digests ignore case; a null asData
			// throws NullReferenceException.
			asData=asData.ToLower();
			// Empty input or input longer than 255 characters returns an empty string; the cap
			// also keeps the multiplier 256-(i+1) between 255 and 1.
			if (asData.Length<1 || asData.Length>255) return "";

			// asKey must be numeric text; non-numeric input throws FormatException.
			long liKey = Convert.ToInt64(asKey);
			// liKey1 is 100,000,000 and bounds each per-character term; liKey2 is 10^16 and bounds
			// the running total to 16 digits.
			long liKey1= (long)Math.Pow(10,8);
			long liKey2 =(long) Math.Pow(10,16);
			string lsDigest ="";
			decimal lnDigest=0M;

			for (int i=0;i<asData.Length;i++)
			{
				long liData =asData[i];
				liData *= liKey * Math.Abs(256-(i+1));
				liData %=liKey1;
				liData^=liKey;
				decimal ln1 = Convert.ToDecimal(liData)*Convert.ToDecimal(liKey);
				lnDigest+=ln1;
				lnDigest%=liKey2;
			}
			// Padded to 16 digits, e.g. 12345 becomes 0000000000012345.
			lsDigest = lnDigest.ToString().PadLeft(16,'0');
			return lsDigest;
		}

		#endregion
	}
}
