using System.Collections.Generic;

using System.Xml.Serialization;

using Dalvatro.SYSADEX.Util;
using Dalvatro.SYSADEX.Data;
using Dalvatro.SYSADEX.Common;
using Dalvatro.SYSADEX.Common.Properties;


namespace Dalvatro.SYSADEX.Common
{
   /// <summary>
   /// A DecimalEx fixed at two decimal places.
   /// </summary>
   public class Money: DecimalEx
   {
      public Money()
         : base(2)
      { }

      public Money(decimal initialValue)
         : base(2, initialValue)
      { }

      public string ToExtenso()
      {
         // The value is formatted with the current culture's "N2" before being spelled out; no
         // value is spelled as zero.
         return NumberUtils.ValorExtenso(Value.HasValue? Value.GetValueOrDefault().ToString("N2") : "0");
      }
   }
}
