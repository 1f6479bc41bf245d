/*
 * Checks text, collection, number, date, validation, enum and hashing helpers with fixed inputs
 * and expected outputs. The second and third tests cover edge cases: keys that are suffixes of
 * other keys, missing keys or values, wrong check digits, separators longer than one character,
 * empty items between separators, and an empty search text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dalvatro.SYSADEX.Common;
using Dalvatro.SYSADEX.Util;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
    public class TextNumberDateTests
    {
        private enum Kind { [Description("Pessoa física")] PF, [Description("Pessoa jurídica")] PJ }

        [Fact]
        public void TextNumberAndDateHelpersWork()
        {
            Assert.Equal("2", StringUtils.GetKeyValue("A=1;B=2", "B", ";"));
            // The number is padded with zeros to the given width of 3.
            Assert.Equal("007", StringUtils.ToString(7, 3));
            // Token indexes start at 0, and "::" works as a two-character separator.
            Assert.Equal("b", StringUtils.GetTokenByIndex("a::b::c", "::", 1));
            Assert.Equal("Acao", StringUtils.RemoveAccents("Ação"));
            // "%" is the wildcard in Like, matching any prefix here.
            Assert.True(StringUtils.Like("certificado.pdf", "%.pdf"));
            // Runs of spaces and tabs count as one separator, so no empty tokens appear.
            Assert.Equal(new[] { "assinar", "o", "arquivo" }, new StringTokenizer("assinar  o\tarquivo").Cast<string>().ToArray());

            var list = new ArrayList();
            CollectionUtils.FromString("a;b;c", ";", list);
            Assert.Equal("a,b,c", CollectionUtils.ToString((IList)list, ","));
            // Nested arrays are written in braces, one level inside another.
            Assert.Equal("{1,{2,3}}", ArrayUtils.ToString(new object[] { 1, new object[] { 2, 3 } }));

            Assert.Equal("Cento e vinte e três reais e quarenta e cinco centavos", NumberUtils.ValorExtenso(123.45m));
            Assert.Equal("Um real", new Money(1m).ToExtenso());
            // DecimalEx(2) and Money both round 1.235 to two decimals, giving 1.24.
            Assert.Equal(1.24m, new DecimalEx(2) { Value = 1.235m }.Value);
            Assert.Equal(1.24m, new Money(1.235m).Value);

            Assert.Equal("14 de Dezembro de 2026", DateTimeUtils.DataExtenso(new DateTime(2026, 12, 14), null));
            // The Unix timestamp round trip keeps a UTC time exactly.
            Assert.Equal(new DateTime(2026, 12, 14, 8, 0, 0, DateTimeKind.Utc), DateTimeUtils.FromUnixTimestamp(DateTimeUtils.ToUnixTimestamp(new DateTime(2026, 12, 14, 8, 0, 0, DateTimeKind.Utc))));
            Assert.Equal(new TimeSpan(1, 30, 0), TimeSpanUtils.ConvertStringIntoTimeSpan("01:30", "H:M"));

            Assert.True(Validation.IsValidCpf("529.982.247-25"));
            Assert.True(Validation.IsValidCnpj("11.222.333/0001-81"));
            Assert.Equal("Pessoa jurídica", EnumUtils.GetDescription(Kind.PJ));
            Assert.Equal(Kind.PF, EnumUtils.FromDescription<Kind>("Pessoa física"));
            Assert.Equal(HashCodeUtils.Hash(new object[] { 1, "a" }), HashCodeUtils.Hash(new object[] { 1, "a" }));
            // An int array and an object array holding the same items give the same hash.
            Assert.Equal(HashCodeUtils.Hash(new object[] { 1, new object[] { 2, 3 } }), HashCodeUtils.Hash(new object[] { 1, new[] { 2, 3 } }));
        }

        [Fact]
        public void KeyValuesNeedTheirSeparatorAndMissingValuesAreHandled()
        {
            // "AB=1" is not taken for key B; a key only matches when it starts the text or follows
            // a separator.
            Assert.Equal("2", StringUtils.GetKeyValue("AB=1;B=2", "B", ";"));
            // A missing key gives an empty string rather than null.
            Assert.Equal("", StringUtils.GetKeyValue("A=1", "C", ";"));
            Assert.Equal("Zero", new Money().ToExtenso());
            Assert.False(Validation.IsValidCpf("111.111.111-11"));
            Assert.False(Validation.IsValidCpf("529.982.247-26"));
            Assert.False(Validation.IsValidCnpj("11.222.333/0001-82"));
            // Text without the ":" that the "H:M" format needs is refused with SYSADEXException.
            Assert.Throws<SYSADEXException>(() => TimeSpanUtils.ConvertStringIntoTimeSpan("0130", "H:M"));
            // A key without "=" has no value and gives an empty string.
            Assert.Equal("", StringUtils.GetKeyValue("A=1;B", "B", ";"));
            Assert.False(Validation.IsValidCnpj("11.222.33A/0001-81"));
            // Clone keeps a missing value as null instead of turning it into zero.
            Assert.Null(new DecimalEx(2).Clone().Value);
            // NaN hashes to the same value every time, even though NaN never equals itself.
            Assert.Equal(HashCodeUtils.Hash(double.NaN), HashCodeUtils.Hash(double.NaN));
            Assert.True(CollectionUtils.Equals(new ArrayList { null, 1 }, new ArrayList { null, 1 }));
        }

        [Fact]
        public void SeparatorsOfAnyLengthSplitAndReplaceWholeItems()
        {
            var items = new ArrayList();
            CollectionUtils.FromString("::a::::b", "::", items);
            // A leading separator gives an empty first item, and "::::" gives one empty item
            // between a and b.
            Assert.Equal(new object[] { "", "a", "", "b" }, items.ToArray());

            string source = "a::::b";
            Assert.Equal("a", StringUtils.GetToken(ref source, "::"));
            Assert.Equal("", StringUtils.GetToken(ref source, "::"));
            Assert.Equal("b", StringUtils.GetToken(ref source, "::"));

            string text = "XMDS=11;MDS=22;";
            // Only the exact key MDS is replaced, not XMDS, whose name ends in MDS; the call
            // returns true.
            Assert.True(StringUtils.SetKeyValue(ref text, "MDS", "5", ";"));
            Assert.Equal("XMDS=11;MDS=5;", text);

            string[] keys, values;
            // The pair "b=" has an empty value and is not counted, so only key a is returned.
            Assert.Equal(1, StringUtils.SplitKeyList("a=1 b=", out keys, out values, " "));
            Assert.Equal(new[] { "a" }, keys);
            // Run in a task with a ten-second limit, so a count that never ends fails the test
            // instead of hanging it.
            var count = System.Threading.Tasks.Task.Run(() => StringUtils.CountOccurrences("abc", ""));
            Assert.True(count.Wait(10000), "counting an empty text does not end");
            Assert.Equal(0, count.Result);
        }
    }
}
