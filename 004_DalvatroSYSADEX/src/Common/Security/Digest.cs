using System;
using System.Security;
using System.Security.Cryptography;

namespace Dalvatro.SYSADEX.Common.Security
{
	/// <summary>
	/// Utilitário de criptografia
	/// </summary>
	public class Digest
	{
		string isKey = "";
				
		/// <summary>
		/// Construtor
		/// </summary>
		/// <param name="asKey">chave inicial de criptografia</param>
		public Digest(string asKey)
		{
			isKey = asKey;
		}
		/// <summary>
		/// Gera chave de cópia de um aplicativo SYSADEX
		/// </summary>
		/// <param name="asOwner">nome do dono do programa (ou razão social da empresa)</param>
		/// <returns>o "copycontrol" a ser passado no construtor do SYSADEXEntity</returns>
		public string GenerateCopyControl(string asOwner)
		{
			//copia usada para verificar autenticidade
			string lsResult = Cryptography.ToDigest(asOwner, isKey);
			// The result is the digest followed by two check digits.
			return lsResult + DigitoVerificador(lsResult);
		}
		/// <summary>
		/// Gera autenticador para algum valor que se queira garantir a inviolabilidade
		///  (utilizado para valores de limite de alguns campos do cadastro de tipo de cobranças)
		/// </summary>
		/// <param name="asValue">Valor no qual calcular o autenticador (musr ser de fácil reconversão no futuro)</param>
		/// <returns>Uma string de comprimento de 3 a 5 caracteres, incluindo os dígitos verificadores</returns>
		public string GenerateAuthenticator(string asValue)
		{
			// Adds a second pair of check digits over the first pair, four in all.
			string result = GenerateCopyControl(asValue);
			return result + DigitoVerificador(result);
		}
		// Gera dígitos de verificação de acordo com os algoritimos da Receita Fazenda (CPF/CGC)
		/// <exclude/> - método de suporte, não deve ser usado em programação corporativa
		private string DigitoVerificador(string asValue)
		{
			// Every character must be a digit, or Convert.ToInt32 throws. Example "123":
			// 1*4+2*3+3*2=16, 11-16%11=6; then 1*5+2*4+3*3+6*2=34, 11-34%11=10 becomes 0; returns
			// "60".
			int liTam = asValue.Length;
			Int64 i1 = 0, i2;
			for( int i = 0; i < liTam; i++ )
				i1 += Convert.ToInt32(asValue.Substring(i, 1)) * (liTam - i + 1);
			// Remainders 0 and 1 would give 11 or 10, which are folded to 0 so each check value
			// stays a single digit.
			i2 = 11 - i1 % 11;
			if (i2 == 10 || i2 == 11)
				i2 = 0;
			i1 = 0;
			for( int i = 0; i < liTam; i++ )
				i1 += Convert.ToInt32(asValue.Substring(i, 1)) * (liTam - i + 2);
			i1 += i2 * 2;
			i1 = 11 - i1 % 11;
			if (i1 == 10 || i1 == 11)
				i1 = 0;
			return i2.ToString() + i1.ToString();
		}
	}
}
