using System;
using System.Globalization;

namespace Dalvatro.SYSADEX.Util
{
  public static class DateTimeUtils
  {
    public enum Precision { Year, Month, Day, Hour, Minute, Second, Millisecond };

    /// <summary>
    /// Kind is Utc. DateTime subtraction ignores Kind, so values are converted to UTC before
    /// subtracting this.
    /// </summary>
    private static DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

    public static string GetDiaSemana(DateTime adtValue)
    {
      switch (adtValue.DayOfWeek)
      {
        case DayOfWeek.Sunday:
          return "Domingo";
        case DayOfWeek.Monday:
          return "Segunda";
        case DayOfWeek.Tuesday:
          return "Terça";
        case DayOfWeek.Wednesday:
          return "Quarta";
        case DayOfWeek.Thursday:
          return "Quinta";
        case DayOfWeek.Friday:
          return "Sexta";
        case DayOfWeek.Saturday:
          return "Sábado";
        default:
          return string.Empty;
      }
    }

    public static bool IsBetween(DateTime adtValor, DateTime adtInicio, DateTime adtFim)
    {
      // Both bounds are inclusive. If adtInicio is after adtFim, the result is always false.
      return adtValor >= adtInicio && adtValor <= adtFim;
    }

    /// <summary>
    /// Converte um DateTime para um inteiro em Unix Timestamp
    /// </summary>
    /// <param name="adtValor">O valor a ser convertido</param>
    /// <returns>Unix Timestamp</returns>
    public static int ToUnixTimestamp(DateTime adtValor)
    {
      // Fractional seconds are rounded. A value of Kind Unspecified is taken as local by
      // ToUniversalTime. A result outside the Int32 range makes Convert.ToInt32 throw
      // OverflowException.
      return Convert.ToInt32((adtValor.ToUniversalTime() - UNIX_EPOCH).TotalSeconds);
    }

    /// <summary>
    /// Converte um Unix Timestamp para um DateTime
    /// </summary>
    /// <param name="aiTimeStamp">O valor a ser convertido</param>
    /// <returns>Um DateTime com a data e hora no Local da maquina que executa o programa</returns>
    public static DateTime FromUnixTimestamp(int aiTimeStamp)
    {
      // TicksPerSecond is a long, so the product is computed in 64 bits, with 1 second being
      // 10,000,000 ticks. Negative timestamps give times before UNIX_EPOCH.
      return new DateTime((aiTimeStamp * TimeSpan.TicksPerSecond) + UNIX_EPOCH.Ticks, DateTimeKind.Utc).ToLocalTime();
    }

    public static DateTime Truncate(
        DateTime     adt, 
        Precision   aeTruncateTo
    ) {
      // Kind is kept in every branch. Millisecond, and any value not listed, drops only the ticks
      // below one millisecond.
      switch (aeTruncateTo)
      {
        case Precision.Year:
          return new DateTime(adt.Year, 1, 1, 0, 0, 0, adt.Kind);
        case Precision.Month:
          return new DateTime(adt.Year, adt.Month, 1, 0, 0, 0, adt.Kind);
        case Precision.Day:
          return new DateTime(adt.Year, adt.Month, adt.Day, 0, 0, 0, adt.Kind);
        case Precision.Hour:
          return new DateTime(adt.Year, adt.Month, adt.Day, adt.Hour, 0, 0, 0, adt.Kind);
        case Precision.Minute:
          return new DateTime(adt.Year, adt.Month, adt.Day, adt.Hour, adt.Minute, 0, adt.Kind);
        case Precision.Second:
          return new DateTime(adt.Year, adt.Month, adt.Day, adt.Hour, adt.Minute, adt.Second, adt.Kind);
        default:
          return new DateTime(adt.Year, adt.Month, adt.Day, adt.Hour, adt.Minute, adt.Second, adt.Millisecond, adt.Kind);
      }
    }

    public static String DataExtenso(DateTime adtData, String asPattern, bool abShowWeekDay = false) {
      /* Monta a data por extenso com os nomes definidos pela cultura pt-BR.
       * Utiliza a classe CultureInfo
       */
      CultureInfo lciPortuguese = new System.Globalization.CultureInfo("pt-BR");
      DateTimeFormatInfo ltDTFormat = lciPortuguese.DateTimeFormat;
      /* Retorna um inteiro contendo o valor do dia contido em DateTime
       */
      int liDay = adtData.Day;
      /* Retorna um inteiro contendo o valor do ano contido em DateTime
       */
      int liYear = adtData.Year;
      /* Obtém o nome do mês, de acordo com a Cultura
       */
      String lsMonthName = lciPortuguese.TextInfo.ToTitleCase(ltDTFormat.GetMonthName(adtData.Month));

      // Monta o texto de retorno dessa função
      String lsRetorno = liDay.ToString("00") + " de " + lsMonthName + " de " + liYear.ToString();
      // The day is zero-padded, so day 5 of March gives "05 de Março de " followed by the year.
      // With abShowWeekDay, the weekday name and ", " go in front.
      if (abShowWeekDay) {
        // Obtém o nome do dia da semana, de acordo com a Cultura
        String lsWeekDay = lciPortuguese.TextInfo.ToTitleCase(ltDTFormat.GetDayName(adtData.DayOfWeek));
        lsRetorno = lsWeekDay + ", " + lsRetorno;
      }
      return lsRetorno;
    }
  }
}
