using System;
using System.Text.RegularExpressions;

namespace Dalvatro.SYSADEX.Util
{
  /// <summary>
  /// Basic validation functions
  /// </summary>
  public static class Validation
  {
    /// <summary>
    /// Verifica se um CPF é válido.
    /// </summary>
    /// <param name="cpf">CPF a ser validado.</param>
    /// <returns>Caso o CPF seja válido retorna true.</returns>
    public static bool IsValidCpf(string cpf)
    {
      //Verifica se o formato é válido
      cpf = cpf.Replace("-", "").Replace(".", "");

      Regex r = new Regex(@"(^(\d{3}.\d{3}.\d{3}-\d{2})|(\d{11})$)");
      if (!r.IsMatch(cpf)) return false;

      //não deixar passar os CPF-inválidos que é o da numeração sequêncial
      const int codeNumber = 11;
      int firstChiperCode, secondChiperCode, divideCode, sum = 0;
      string val = "", codeChiper = "";
      var multOne = new[] {10, 9, 8, 7, 6, 5, 4, 3, 2};
      // Weights 11 down to 2 cover the nine base digits plus the first check digit at index 9,
      // which gets weight 2.
      var multTwo = new[] {11, 10, 9, 8, 7, 6, 5, 4, 3, 2};
      var digito = new int[codeNumber];
      var result = false;

      cpf = cpf.Replace(".", "").Replace("-", "").Replace("/", "").Replace("\\", "");
      //quantidade de caracteres são 11
      if (cpf.Length != 11) return false;

      //não serão calculados os CPFs sequências por não existir check digit
      switch (cpf)
      {
          // Repeated-digit numbers pass the check-digit arithmetic, so they must be rejected by
          // value. E.g. for 11111111111 the first sum is 54, 54 % 11 = 10, giving digit 1. The
          // second sum is 65, 65 % 11 = 10, again giving 1.
          case "11111111111": return false;
          case "00000000000": return false;
          case "22222222222": return false;
          case "33333333333": return false;
          case "44444444444": return false;
          case "55555555555": return false;
          case "66666666666": return false;
          case "77777777777": return false;
          case "88888888888": return false;
          case "99999999999": return false;
      }

      //convertendo o cpf para interio e depois em um array
      try
      {
        // A non-digit character makes Convert.ToInt32 throw, and the catch turns that into false.
        digito[0] = Convert.ToInt32(cpf.Substring(0, 1));
        digito[1] = Convert.ToInt32(cpf.Substring(1, 1));
        digito[2] = Convert.ToInt32(cpf.Substring(2, 1));
        digito[3] = Convert.ToInt32(cpf.Substring(3, 1));
        digito[4] = Convert.ToInt32(cpf.Substring(4, 1));
        digito[5] = Convert.ToInt32(cpf.Substring(5, 1));
        digito[6] = Convert.ToInt32(cpf.Substring(6, 1));
        digito[7] = Convert.ToInt32(cpf.Substring(7, 1));
        digito[8] = Convert.ToInt32(cpf.Substring(8, 1));
        digito[9] = Convert.ToInt32(cpf.Substring(9, 1));
        digito[10] = Convert.ToInt32(cpf.Substring(10, 1));
      }
      catch
      {
        return false;
      }
      //Total do cálculo do primeiro dígito
      for (int i = 0; i <= multOne.GetUpperBound(0);i++)
        sum += multOne[i] * Convert.ToInt32(digito[i]);

          // A remainder of 0 or 1 gives check digit 0, otherwise 11 minus the remainder, so the
          // digit is always 0 to 9.
          divideCode = sum % 11;
      
      if (divideCode == 1 || divideCode == 0)
        firstChiperCode = 0;
      else
        firstChiperCode = 11 - divideCode;

      sum = 0;

      //Total do cálculo do segundo dígito
      for (int i = 0; i <= multTwo.GetUpperBound(0); i++)
        sum += multTwo[i] * Convert.ToInt32(digito[i]);

     divideCode = sum % 11;

      if (divideCode == 1 || divideCode == 0)
        secondChiperCode = 0;
      else
        secondChiperCode = 11 - divideCode;

      val = firstChiperCode.ToString() + secondChiperCode.ToString();
      codeChiper = digito[9].ToString() + digito[10].ToString();
      //comparar o código de valor dos dois últimos caracteres com os códigos de verificação validos
      if (val == codeChiper) result = true;
      else result = false;

      return result;
    }

    /// <summary>
    /// Checks if a CNPJ is valid
    /// </summary>
    /// <param name="cnpj">the CNPJ</param>
    /// <returns>the validation status</returns>
    public static bool IsValidCnpj(string cnpj)
    {
        // Weights for the 12 base digits. multi2 adds a leading 6 so that the first check digit is
        // weighted 2 in the second pass.
        var multi1 = new[] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
        var multi2 = new[] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
        int resto, soma;
        string novoCnpj, digito;

        // Surrounding whitespace and the dots, dash and slash of the usual mask are dropped before
        // counting the 14 digits.
        cnpj = cnpj.Trim();
        cnpj = cnpj.Replace(".", "").Replace("-", "").Replace("/", "");

        // Only digits are accepted, and the all-zero number, whose check digits work out, is not.
        if (cnpj.Length != 14 || !Regex.IsMatch(cnpj, "^[0-9]+$") || cnpj == new string('0', 14)) return false;

        novoCnpj = cnpj.Substring(0, 12);

        soma = 0;
        for (var i = 0; i < 12; i++)
            soma += int.Parse(novoCnpj[i].ToString()) * multi1[i];

        resto = soma % 11;
        if (resto < 2) resto = 0;
        else resto = 11 - resto;
        digito = resto.ToString();

        novoCnpj = novoCnpj + digito;
        soma = 0;

        for (var i = 0; i < 13; i++)
            soma += int.Parse(novoCnpj[i].ToString()) * multi2[i];

        resto = soma % 11;
        if (resto < 2) resto = 0;
        else resto = 11 - resto;
        digito = digito + resto;

        // digito holds both computed check digits, so this compares them with the last two
        // characters.
        return cnpj.EndsWith(digito);
    }
  }
}
