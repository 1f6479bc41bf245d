/*
 * Keeps an optional decimal that is rounded on every assignment to a precision fixed at
 * construction; Money uses two places.
 */
using System;

namespace Dalvatro.SYSADEX.Common
{
   public class DecimalEx
   {
      private decimal? _value;
      private int _precision = 0;

      public DecimalEx(int precision)
      {
         _precision = precision;
      }

      public DecimalEx(int precision, decimal initialValue)
      {
         _precision = precision;
         // Precision is set first because the Value setter rounds with it.
         Value = initialValue;
      }

      public decimal? Value
      {
         get
         {
            return _value;
         }
         set
         {
            // Rounds by formatting with "F" plus the precision and parsing the text back, both in
            // the current culture: with precision 2, 3.14159 becomes 3.14, and null stays null.
            _value = value.HasValue ? Convert.ToDecimal(value.Value.ToString("F" + _precision.ToString())) : default(decimal?);
         }
      }

      public int Precision
      {
          get { return _precision; }
      }

      public DecimalEx Clone()
      {
         // A null value is cloned as null.
         return new DecimalEx(_precision) { Value = _value };
      }
   }
}
