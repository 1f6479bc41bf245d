/*
 * Holds a password string and keeps it encrypted whenever it is serialized. GetObjectData stores
 * the DES-encrypted text as Base64 under 'Text', and the serialization constructor decrypts it
 * back. Serialize and Deserialize turn a Password into a Base64 binary-formatter payload and back,
 * with a binder limiting deserialization to the Password type. Static helpers also produce a
 * lowercase hex MD5 hash of a string and a random six-digit password together with its hash.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using Dalvatro.SYSADEX.Common.Security;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Dalvatro.SYSADEX.Common
{
	/// <summary>
	/// Password encapsulates a string value that represents a password (Password field)
	/// </summary>
	[Serializable]
	public class Password : ISerializable
	{
		private string isText;
		#region Construtores

        /// <summary>
        /// Key and IV shared by Encrypt and Decrypt; a value round-trips only because both use this
        /// same pair.
        /// </summary>
        private const string EncryptKey = "00000000";
        private const string EncryptIV = "00000000";
		public Password(string asText)
		{
			isText = asText;
		}

		//		Construtor para serialização binária
		protected Password(SerializationInfo info, StreamingContext context)
		{
			//	Decrypt password			
			isText = Decrypt(info.GetString("Text"), true);
		}
		#endregion

		#region Métodos estáticos

		//Métodos estáticos de encriptação / desencriptação
        public static string Decrypt(string asText, bool abFromBase64)
        {
            // abFromBase64 chooses whether the input is read as Base64 or as a plain string; the
            // decrypted result is always read back as a string.
            DESCryptoService llService = new DESCryptoService(EncryptKey,EncryptIV);
            if(abFromBase64)
                llService.AsBase64 = asText;
            else
                llService.AsString = asText;
            llService.Decrypt();

            return llService.AsString;
        }

        
        /// <summary>
        /// Inverse of Decrypt: encrypts the text and returns Base64 when abToBase64 is set,
        /// otherwise the service's string form.
        /// </summary>
        public static string Encrypt(string asText, bool abToBase64)
        {
            DESCryptoService llService = new DESCryptoService(EncryptKey,EncryptIV);
            llService.AsString = asText;
			llService.Encrypt();

            if(abToBase64)
                return llService.AsBase64;
            else
                return llService.AsString;
        }

		public static string Serialize(Password aoValue)
		{
			using(MemoryStream lo = new MemoryStream())
			{
				BinaryFormatter fmt = new BinaryFormatter();
				fmt.Serialize(lo, aoValue);
				lo.Flush();
				// The bytes are returned as Base64 so the result can travel as text, which is the
				// form Deserialize expects.
				return  Convert.ToBase64String(lo.ToArray());
			}
		}
		public static Password Deserialize(string asValue)
		{
			BinaryFormatter fmt = new BinaryFormatter();
			// The binder admits only Password's full type name; any other type named in the
			// payload raises SerializationException.
			fmt.Binder = new PasswordBinder();
			byte[] lbInput = Convert.FromBase64String(asValue);
			using(MemoryStream lo = new MemoryStream(lbInput))
			{
				return (Password)fmt.Deserialize(lo);
			}
		}

		//Operador conversor para string
        public override string ToString()
        {
            return this.Text;
        }
		#endregion
		#region Propriedades

        public string Text
        {
            get { return isText; }
        }
        public static string ComputeHash(string asText)
        {
            MD5CryptoServiceProvider llMD5Hasher = new MD5CryptoServiceProvider();
            // Text is read as ASCII. Each of the 16 digest bytes becomes two lowercase hex digits,
            // e.g. 0x0A gives '0a', for 32 characters in all.
            byte[] llBytes = llMD5Hasher.ComputeHash(Encoding.ASCII.GetBytes(asText));

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < llBytes.Length; i++)
                sb.Append(llBytes[i].ToString("x2"));

            return sb.ToString();
        }
        /// <summary>
        /// Builds six decimal digits, each the remainder modulo 10 of a random 32-bit value; a
        /// value of 1234567 contributes '7'. The plain digits go out through asNewPass, and the
        /// method returns the MD5 hex hash of them.
        /// </summary>
        public static string NewHash(out string asNewPass)
        {
            // vamos gerar uma senha randomica
            asNewPass = string.Empty;

            using (RNGCryptoServiceProvider r = new RNGCryptoServiceProvider())
            {
                byte[] lbRandom = new byte[4];
                for (int i = 0; i < 6; i++)
                {
                    r.GetBytes(lbRandom);
                    asNewPass += Convert.ToString(BitConverter.ToUInt32(lbRandom, 0) % 10);
                }
            }

            return ComputeHash(asNewPass);
        }

		#endregion
		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only the encrypted Base64 form of the text is written, matching the Decrypt call in
			// the serialization constructor.
			info.AddValue("Text", Encrypt(Text, true));
		}

		#endregion

		private sealed class PasswordBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(Password).FullName)
					return typeof(Password);
				throw new SerializationException("Unexpected type: " + typeName);
			}
		}
	}
}
