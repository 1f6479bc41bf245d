using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

using Dalvatro.SYSADEX.Util;

namespace Dalvatro.SYSADEX.Common.Security
{
	/// <summary>
	/// Provides DES encryption services for byte arrays.
	/// </summary>
	/// <remarks>
	/// This class uses the DESCryptoServiceProvider class from the .NET Framework
	/// Class Library to encrypt and decrypt byte array values.
	///
	/// <para>Use the <see cref="DESCryptoService"/> class to encrypt byte arrays
	/// that will be later converted to strings.
	/// <seealso cref="System.Security.Cryptography.DESCryptoServiceProvider" />
	/// </para>
	/// </remarks>
	public class DESCryptoService : IDisposable
	{
		/// <summary>
		/// A singleton instance that can be used for quick operations.
		/// </summary>
		public static readonly DESCryptoService Instance = new DESCryptoService();
		/// <summary>
		/// Initializes a new instance of the <see cref="DESCryptoService"/> class
		/// using the default text encoding and random key values.
		/// </summary>
		public DESCryptoService() : this((byte[])null, (byte[])null) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="DESCryptoService"/> class
		/// using the specified initialization vector and encription key.
		/// </summary>
		/// <param name="asKey">The text encryption key to use.</param>
		/// <param name="asIV">The text initialization vector to use.</param>
		public DESCryptoService(string asKey, string asIV) : this(Encoding.ASCII.GetBytes(asKey), Encoding.ASCII.GetBytes(asIV))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DESCryptoService"/> class
		/// using the specified initialization vector and encryption key.
		/// </summary>
		/// <remarks>
		/// If an initialization vector of null is specified, then
		/// a random initialization vector will be generated. Likewise, if a null
		/// key is specified, a random encryption key will be generated.
		/// </remarks>
		/// <param name="aoKey">The encryption key to use.</param>
		/// <param name="aoIV">The initialization vector to use.</param>
		public DESCryptoService(byte[] aoKey, byte[] aoIV)
		{
			// DES keys are 8 bytes; a key of another length makes the Key setter throw
			// CryptographicException. The string constructor passes ASCII bytes, so it needs 8
			// ASCII characters.
			if (aoKey == null)
				ioDES.GenerateKey();
			else
				ioDES.Key = aoKey;

			// The IV must also be 8 bytes, one DES block.
			if (aoIV == null)
				ioDES.GenerateIV();
			else
				ioDES.IV = aoIV;
		}

		/// <summary>
		/// Gets the encryption key used by this instance.
		/// </summary>
		public byte[] Key
		{
			// Returns the provider's key, which is random unless one was passed in; decrypting
			// later needs this same value.
			get { return ioDES.Key; }
		}

		/// <summary>
		/// Gets the initialization vector used by this instance.
		/// </summary>
		public byte[] IV
		{
			get { return ioDES.IV; }
		}

		/// <summary>
		/// Gets or sets the current text encoding used for received <see cref="String"/> values.
		/// </summary>
		public Encoding Encoding
		{
			get { return ioEncoding ;}
			set 
			{ 
				// Trace.Assert reports a failure but does not stop execution, so the assignment
				// still runs.
				Trace.Assert(value != null);
				ioEncoding = value;
			}
		}

		/// <summary>
		/// Gets or sets the contents of this instance as an unencoded string.
		/// </summary>
		public string AsString
		{
			set
            {
                Trace.Assert(!String.IsNullOrEmpty(value));
				lock(ioLock)
				{
					// Text is converted with the Encoding current at set time; changing Encoding
					// later only affects how the getter reads the bytes.
					ioBuffer = ioEncoding.GetBytes(value);
				}
			}

			get
			{
				lock(ioLock)
				{
					if(ioBuffer != null)
						return ioEncoding.GetString(ioBuffer);
				}
				return null;
			}
		}

		/// <summary>
		/// Gets or sets the contents of this instance as a Base64-encoded string.
		/// </summary>
		public string AsBase64
		{
			set
            {
                Trace.Assert(!String.IsNullOrEmpty(value));
				lock(ioLock)
				{
					// Throws FormatException for text that is not valid Base64.
					ioBuffer = Convert.FromBase64String(value);
				}
			}

			get
			{
				lock(ioLock)
				{
					if(ioBuffer != null)
						return Convert.ToBase64String(ioBuffer);
				}
				return null;
			}
		}

		/// <summary>
		/// Gets or sets the contents of this instance as a stream.
		/// </summary>
		public Stream AsStream
		{
			set
            {
                Trace.Assert(value != null);
				lock(ioLock)
				{
					ioBuffer = StreamUtils.ToArray(value);

					// An empty stream is stored as null, matching AsBytes, so the getters then
					// return null rather than empty data.
					if(ioBuffer.Length == 0)
						ioBuffer = null;
				}
			}

			get
			{
				lock(ioLock)
				{
					if(ioBuffer != null)
						return new MemoryStream(AsBytes);
				}
				return null;
			}
		}

		/// <summary>
		/// Gets or sets the contents of this instance as a byte array.
		/// </summary>
		public byte[] AsBytes
		{
			set
            {
				Trace.Assert(value != null);

				lock(ioLock)
				{
					if(value.Length > 0)
					{
						// Copies in and out so callers cannot change the held buffer through an
						// array they keep.
						ioBuffer = new byte[value.Length]; 
						Array.Copy(value, ioBuffer, value.Length);
					}
					else
						ioBuffer = null;
				}
			}

			get
			{
				lock(ioLock)
				{
                    if (ioBuffer != null)
                    {
                        byte[] loTemp = new byte[ioBuffer.Length];
						Array.Copy(ioBuffer, loTemp, ioBuffer.Length);
						return loTemp;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Gets or sets the contents of this instance as a .NET object.
		/// </summary>
		public object AsObject
		{
			set
            {
				Trace.Assert(value != null);

				lock(ioLock)
				{
					if(ioFormatter == null)
						ioFormatter = new BinaryFormatter();

					using (MemoryStream loData = new MemoryStream())
					{
						ioFormatter.Serialize(loData, value);
						ioBuffer = loData.ToArray();
					}
				}
			}
			get
			{
				lock(ioLock)
				{
					if (ioBuffer != null)
					{
						if (ioFormatter == null)
							ioFormatter = new BinaryFormatter();

						using (MemoryStream loData = new MemoryStream(ioBuffer))
						{
							// Only meaningful while the buffer holds BinaryFormatter output, i.e.
							// after AsObject was set or after Decrypt.
							return ioFormatter.Deserialize(loData);
						}
					}
				}

				return null;
			}
		}
		/// <summary>
		/// Clears the endoded string from the current instance.
		/// </summary>
		public void Clear()
		{
			lock(ioLock)
			{
				ioBuffer = null;
			}
		}		
		/// <summary>
		/// Encrypts the contents of this instance using the current encryption key
		/// and initialization vector.
		/// </summary>
		public void Encrypt()
		{
			// Uses this instance's own key and IV; for the shared Instance these are random per
			// process, so its output cannot be decrypted by a newly created instance.
			Encrypt(Key, IV);
		}
		/// <summary>
		/// Encrypts the contents of this instance using the specified
		/// encryption key and initialization vector.
		/// </summary>
		/// <param name="asKey">The encryption key to use.</param>
		/// <param name="asIV">The initialization vector to use.</param>
		public void Encrypt(string asKey, string asIV)
		{
			Encrypt(Encoding.ASCII.GetBytes(asKey), Encoding.ASCII.GetBytes(asIV));
		}
		/// <summary>
		/// Encrypts the contents of this instance using the specified
		/// encryption key and initialization vector.
		/// </summary>
		/// <param name="aoKey">The encryption key to use.</param>
		/// <param name="aoIV">The initialization vector to use.</param>
		public void Encrypt(byte[] aoKey, byte[] aoIV)
		{
			lock(ioLock)
			{
				if (ioBuffer != null)
				{
					// The provider's default CBC mode with PKCS7 padding rounds output up to the
					// next 8-byte block: 10 bytes become 16, and 16 become 24.
					ICryptoTransform loEncryptor = ioDES.CreateEncryptor(aoKey, aoIV);
					MemoryStream loStream = new MemoryStream();
					using (CryptoStream loWrapper = new CryptoStream(loStream, loEncryptor, CryptoStreamMode.Write))
					{
                        byte[] loBuffer = new byte[ioBuffer.Length];
						Array.Copy(ioBuffer, loBuffer, ioBuffer.Length);

						loWrapper.Write(loBuffer, 0, loBuffer.Length);
						loWrapper.FlushFinalBlock();
					}

					loStream.Flush();
					// Disposing the CryptoStream flushed and closed loStream; MemoryStream.ToArray
					// still works on a closed stream.
					ioBuffer = loStream.ToArray();
				}
			}
		}
		/// <summary>
		/// Decrypts the contents of this instance using the current encryption key
		/// and initialization vector.
		/// </summary>
		public void Decrypt()
		{
			Decrypt(Key, IV);
		}
		/// <summary>
		/// Decrypts the contents of this instance using the specified
		/// encryption key and initialization vector.
		/// </summary>
		/// <param name="asKey">The encryption key to use.</param>
		/// <param name="asIV">The initialization vector to use.</param>
		public void Decrypt(string asKey, string asIV)
		{
			Decrypt(Encoding.ASCII.GetBytes(asKey), Encoding.ASCII.GetBytes(asIV));
		}
		/// <summary>
		/// Decrypts the contents of this instance using the specified
		/// encryption key and initialization vector.
		/// </summary>
		/// <param name="aoKey">The encryption key to use.</param>
		/// <param name="aoIV">The initialization vector to use.</param>
		public void Decrypt(byte[] aoKey, byte[] aoIV)
		{
			lock(ioLock)
			{
                if (ioBuffer != null)
                {
                    // ioBuffer is replaced only after the whole stream is read, so a wrong key or
                    // IV that throws CryptographicException leaves the encrypted data intact.
                    ICryptoTransform loDecryptor = ioDES.CreateDecryptor(aoKey, aoIV);

                    byte[] loBuffer = new byte[ioBuffer.Length];
                    Array.Copy(ioBuffer, loBuffer, ioBuffer.Length);

                    using (MemoryStream loStreamIn = new MemoryStream(loBuffer))
                    {
                        using (MemoryStream loStreamOut = new MemoryStream())
                        {
                            using (CryptoStream loWrapper = new CryptoStream(loStreamIn, loDecryptor, CryptoStreamMode.Read))
                            {
                                StreamUtils.Copy(loWrapper, loStreamOut);
                            }

                            loStreamOut.Flush();
                            ioBuffer = loStreamOut.ToArray();
                        }
                    }

                }
            }
        }
		/// <summary>
		/// Releases all resources used by this <see cref="DESCryptoService"/>.
		/// </summary>
		public void Dispose()
		{
			lock(ioLock)
			{
			    // After Dispose, members that use ioDES throw NullReferenceException; the instance
			    // cannot be reused.
			    ioDES = null;
				ioBuffer = null;
				ioFormatter = null;
			}
		}
		/// <summary>
		/// ioLock guards ioBuffer and ioFormatter; every buffer accessor takes it.
		/// </summary>
		private object ioLock = new object();
		private Encoding ioEncoding = Encoding.UTF8;
		private byte[] ioBuffer;
		private DESCryptoServiceProvider ioDES = new DESCryptoServiceProvider();
		private BinaryFormatter ioFormatter;
	}
}
