/*
 * Hashes a string's bytes, using UTF-8 when no encoding is given, and returns uppercase hex
 * without dashes: bytes 0A 1B give "0A1B".
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Dalvatro.SYSADEX.Common.Security
{
	public static class HashExtensions
	{
		public static string ComputeHexHash(this HashAlgorithm aoHash, string asInput, Encoding aoEncoding = null)
		{
			if (aoEncoding == null)
				aoEncoding = Encoding.UTF8;
			byte[] hash = aoHash.ComputeHash(aoEncoding.GetBytes(asInput));
			return BitConverter.ToString(hash).Replace("-", String.Empty);
		}
	}
}
