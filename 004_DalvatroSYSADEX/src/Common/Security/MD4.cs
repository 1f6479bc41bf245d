/*
 * Adapts the BouncyCastle MD4 digest to the .NET HashAlgorithm model. Create builds an instance
 * and calls Initialize, which starts a fresh MD4Digest that HashCore feeds and HashFinal drains
 * into a digest-sized array.
 */
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Digests;

namespace Dalvatro.SYSADEX.Common.Security
{
	public class MD4 : HashAlgorithm
	{
		private MD4Digest ioImpl;

		protected MD4() { }

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			ioImpl.BlockUpdate(array, ibStart, cbSize);
		}

		protected override byte[] HashFinal()
		{
			Byte[] output = new Byte[ioImpl.GetDigestSize()];
			ioImpl.DoFinal(output, 0);
			return output;
		}

		public override void Initialize()
		{
			ioImpl = new MD4Digest();
		}

		public static MD4 Create()
		{
			var result = new MD4();
			result.Initialize();
			return result;
		}
	}
}
