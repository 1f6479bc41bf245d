using System;
using Dalvatro.SYSADEX.Common;
#pragma warning disable 1591

namespace Dalvatro.SYSADEX.Util
{
    /// <summary>
    /// Utilitário para manipulação de datas e intervalos de datas.
    /// </summary>
    public class TimeSpanUtils
    {
        /// <summary>
        /// Converte uma string em um TimeSpan segundo a máscara passada no parâmetro asMask. 
        /// 'D' = dia
        /// 'H' = hora
        /// 'M' = minuto
        /// 'S' = segundo
        /// 'm' = milisegundo
        /// Ao utilizar a letra 'm' utiliza-se 7 vezes pois, 1 unidade representa 1 tick, 7 m significa 1 milhao de ticks que, por sua vez representa 1 milissegundo
        /// </summary>
        /// <param name="asInput">string.</param>
        /// <param name="asMask">string.</param>
        /// <returns>TimeSpan.</returns>
        public static TimeSpan ConvertStringIntoTimeSpan(string asInput, string asMask)
        {
            int i = 0;

            int liToDay = 0;
            int liToHour = 0;
            int liToMinute = 0;
            int liToSecond = 0;
            int liToMilliseconds = 0;

            // The mask is read left to right while asInput is consumed from its front. D, H, M and
            // S take 2 digits, m takes 7, and any other mask character must match the next input
            // character literally. Example: mask "HH:MM" with "0130" fails at ':', while "01:30"
            // gives 1 h 30 min.
            while (i < asMask.Length)
            {
                int liMaskCount = 1;
                switch (asMask[i])
                {
                    case 'D':
                        liMaskCount = 2;
                        liToDay = Convert.ToInt32(asInput.Substring(0, liMaskCount));
                        break;
                    case 'H':
                        liMaskCount = 2;
                        liToHour = Convert.ToInt32(asInput.Substring(0, liMaskCount));
                        break;
                    case 'M':
                        liMaskCount = 2;
                        liToMinute = Convert.ToInt32(asInput.Substring(0, liMaskCount));
                        break;
                    case 'S':
                        liMaskCount = 2;
                        liToSecond = Convert.ToInt32(asInput.Substring(0, liMaskCount));
                        break;
                    case 'm':
                        liMaskCount = 7;
                        liToMilliseconds = Convert.ToInt32(asInput.Substring(0, liMaskCount));
                        break;
                    default:
                        // A literal mismatch throws SYSADEXException; input that is too short makes
                        // Substring throw ArgumentOutOfRangeException instead.
                        if (asMask[i] != asInput[0])
                            throw new SYSADEXException("Formato de asInput incompatível com a máscara em asMask.");
                        break;
                }

                // Every mask letter consumes its own field, so a repeated letter such as "HH"
                // reads two separate fields and the later one overwrites the earlier.
                asInput = asInput.Substring(liMaskCount);
                i++;
            }

            // The seven m digits are passed as milliseconds: "0000500" gives 500 ms, not 500
            // ticks.
            return (new TimeSpan(liToDay, liToHour, liToMinute, liToSecond, liToMilliseconds));
        }

        /// <summary>
        /// Converte uma TimeSpan para string, de acordo com a máscara no parâmetro asMask.
        /// 'D' = dia
        /// 'H' = hora
        /// 'M' = minuto
        /// 'S' = segundo
        /// 'm' = milisegundo
        /// Ao utilizar a letra 'm' utiliza-se 7 vezes pois, 1 unidade representa 1 tick, 7 m significa 1 milhao de ticks que, por sua vez representa 1 milissegundo
        /// </summary>
        /// <param name="aoTimeSpan">TimeSpan.</param>
        /// <param name="asMask">string.</param>
        /// <returns>string.</returns>
        public static string ToString(TimeSpan aoTimeSpan, string asMask)
        {
            String lsTimeSpan = "";
            foreach (Char jMask in asMask)
            {
                switch (jMask)
                {
                    case 'D':
                        // Days above 99 keep only their last two digits: 123 days is written as
                        // "23".
                        lsTimeSpan += String.Format("{0:00}", (aoTimeSpan.Days % 100));
                        break;
                    case 'H':
                        lsTimeSpan += String.Format("{0:00}", (aoTimeSpan.Hours % 100));
                        break;
                    case 'M':
                        lsTimeSpan += String.Format("{0:00}", (aoTimeSpan.Minutes % 100));
                        break;
                    case 'S':
                        lsTimeSpan += String.Format("{0:00}", (aoTimeSpan.Seconds % 100));
                        break;
                    case 'm':
                        // Milliseconds are at most 999, so this is zero-padded to seven digits: 5
                        // ms gives "0000005", which ConvertStringIntoTimeSpan reads back as 5.
                        lsTimeSpan += String.Format("{0:0000000}", (aoTimeSpan.Milliseconds % 10000000));
                        break;
                    default:
                        lsTimeSpan += jMask;
                        break;
                }
            }
            return lsTimeSpan;
        }
    }
}
