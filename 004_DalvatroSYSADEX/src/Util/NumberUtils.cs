/*
 * Spells out a numeric string in Portuguese words, optionally with the reais/centavos currency
 * words. It removes "R$", commas and dots, then left-pads the digits to 14. The first 12 digits
 * are read as four 3-digit groups (billions, millions, thousands, units) and the last 2 as cents.
 * Every word piece begins with " e ", and the leading " e " is cut off at the end before the first
 * letter is capitalised.
 */
using System;
namespace Dalvatro.SYSADEX.Util
{
    /// <summary>
    /// Esta classe contêm métodos utilitários para geração e conversão de números em objetos String.
    /// </summary>
    public static class NumberUtils
    {
        /// <summary>
        /// Converte o valor recuperado em extenso.
        /// </summary>
        /// <param name="wvalor">Valor recuperado.</param>
        /// <param name="abMonetario"></param>
        /// <returns>Valor do parâmetro em extenso.</returns>
        public static String ValorExtenso(String wvalor, bool abMonetario)
        {
            // Index 0 of each table is empty, so a zero digit adds nothing; every other entry
            // carries its own " e " joiner.
            String[] u = { "", " e um", " e dois", " e três", " e quatro", " e cinco", " e seis", " e sete", " e oito", " e nove" };
            String[] e = { "", " e onze", " e doze", " e treze", " e quatorze", " e quinze", " e dezesseis", " e dezessete", " e dezoito", " e dezenove" };
            String[] d = { "", " e dez", " e vinte", " e trinta", " e quarenta", " e cinquenta", " e sessenta", " e setenta", " e oitenta", " e noventa" };
            String[] c = { "", " e cento", " e duzentos", " e trezentos", " e quatrocentos", " e quinhentos", " e seiscentos", " e setecentos", " e oitocentos", " e novecentos" };
            // cm (plural) and cs (singular) suffixes are indexed by group position p, from
            // billions down to units.
            String[] cm = { " bilh\u00f5es", " milh\u00f5es", " mil", "" };
            String[] cs = { " bilh\u00e3o", " milh\u00e3o", " mil", "" };
            String q = "";
            wvalor = wvalor.Replace("R$", "");
            String c3;
            // Both separators are removed, so the input must always end in exactly two cent
            // digits. For example, "1.234,56" becomes 00000000123456, giving integer part
            // 000000001234 and cents 56.
            String w = wvalor.Replace(",", "").Replace(".", "").Trim();
            // The supported range is at most 12 integer digits. Any character other than digits
            // left after stripping makes the Parse calls throw FormatException.
            w = w.PadLeft(14, '0');
            if (Int64.Parse(w.Substring(0, 12)) > 0)
            {
                for (int p = 0; p < 4; p++)
                {
                    c3 = w.Substring(p * 3, 3);
                    if (Int32.Parse(c3) != 0)
                    {
                        // Exactly 100 reads "cem"; any other hundreds digit uses the c table,
                        // which holds the "cento" forms.
                        if (Int32.Parse(c3.Substring(0, 3)) == 100)
                            q += " e cem";
                        else
                        {
                            q += c[Int32.Parse(c3.Substring(0, 1))];
                            // Tens from 11 to 19 come from e, indexed by the units digit. A value
                            // of 10 falls to d[1] plus an empty u[0].
                            if (Int32.Parse(c3.Substring(1, 2)) > 10 && Int32.Parse(c3.Substring(1, 2)) < 20)
                                q += e[Int32.Parse(c3.Substring(2, 1))];
                            else
                            {
                                q += d[Int32.Parse(c3.Substring(1, 1))];
                                q += u[Int32.Parse(c3.Substring(2, 1))];
                            }
                        }
                        // For 1.234,56 this builds " e um mil" and then " e duzentos e trinta e
                        // quatro", and the cents later add " e cinquenta e seis centavos". The
                        // final result is "Um mil e duzentos e trinta e quatro reais e cinquenta e
                        // seis centavos".
                        if (Int32.Parse(c3) > 1)
                            q += cm[p];
                        else
                            q += cs[p];
                    }
                }
                if (abMonetario)
                {
                    // The singular "real" is used only when the whole integer part equals 1.
                    if (Int64.Parse(w.Substring(0, 12)) > 1)
                        q += " reais";
                    else
                        q += " real";
                }
            }
            // Cents are handled even when the integer part is zero, so "0,50" yields "Cinquenta
            // centavos".
            c3 = w.Substring(12, 2);
            if (Int32.Parse(c3) > 0)
            {
                if (Int32.Parse(c3.Substring(0, 2)) > 10 && Int32.Parse(c3.Substring(0, 2)) < 20)
                    q += e[Int32.Parse(c3.Substring(1, 1))];
                else
                {
                    q += d[Int32.Parse(c3.Substring(0, 1))];
                    q += u[Int32.Parse(c3.Substring(1, 1))];
                }
                if (abMonetario)
                {
                    if (Int32.Parse(c3) > 1)
                        q += " centavos";
                    else
                        q += " centavo";
                }
            }

            // Substring(3) drops the leading " e ", and index 3 is the first letter, which is
            // capitalised. An all-zero value gives "Zero" with no currency word.
            if (q != "")
                q = q.Substring(3, 1).ToUpper() + q.Substring(4);
            else
                q = "Zero";

            return q;
        }

        /// <summary>
        /// Converte o valor recuperado em extenso.
        /// </summary>
        /// <param name="wvalor">Valor recuperado.</param>
        /// <returns>Valor do parâmetro em extenso.</returns>
        public static String ValorExtenso(String wvalor)
        {
            return ValorExtenso(wvalor, true);
        }

        /// <summary>
        /// The "0.00" format always yields two decimals, and both separators are stripped, so
        /// either culture's decimal mark works.
        /// </summary>
        public static String ValorExtenso(Decimal adcValor, bool abMonetario = true)
        {
            return ValorExtenso(adcValor.ToString("0.00"), abMonetario);
        }
    }
}
