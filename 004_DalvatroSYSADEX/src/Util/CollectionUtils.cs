using System;
using System.Collections;
using System.Text;
#pragma warning disable 1591

namespace Dalvatro.SYSADEX.Util
{
    /// <summary>
    /// Métodos utilitários para manipulação de instâncias <see cref="System.Collections.IList"/>.
    /// </summary>
    public static class CollectionUtils
    {
        /// <summary>
        /// Separador default dos elementos no método ToString dos utilitários.
        /// </summary>
        private const string SEPARATOR = ",";

        /// <summary>
        /// Delimitadores default da lista de elementos no método ToString dos utilitários.
        /// </summary>
        private const string DELIMITERS = "{}";

        /// <summary>
        /// Retorna uma string como uma lista de elementos separados pelo caracter padrão de separação.
        /// </summary>
        /// <param name="asList">lista de elementos do tipo string concatenados por strings de separação.</param>
        /// <param name="asSep">separador dos elementos passados em aoList.</param>
        /// <param name="aoList">objeto do tipo generico parametrizado ao qual a lista de elementos separados por aoList será copiado.</param>
        public static void FromString(string asList, string asSep, IList aoList)
        {
            // A separator at index 0 gives an empty item, so ",a" gives "" and "a"; the cut skips
            // the whole separator.
            for (int i = asList.IndexOf(asSep); i >= 0; i = asList.IndexOf(asSep))
            {
                string item = asList.Substring(0, i);
                asList = asList.Substring(i + asSep.Length);
                aoList.Add(item);
            }

            // A trailing remainder is added only when it is not empty: "a,b," gives a and b.
            if (!StringUtils.IsEmpty(asList))
                aoList.Add(asList);
        }

        /// <summary>
        /// Converte uma lista em sua representação texto, separando por vírgulas.
        /// </summary>
        /// <param name="aoList">Lista a ser convertida.</param>
        /// <returns>Representação texto da lista no padrão: elem-1, elem-2, ..., elem-n.</returns>
        public static String ToString(ICollection aoList)
        {
            return ToString(aoList, SEPARATOR);
        }

        /// <summary>
        /// Converte uma lista em sua representação texto, separando pelo caracter "asSep".
        /// </summary>
        /// <param name="aoList">Lista a ser convertida.</param>
        /// <param name="asSep">Separador de elementos da lista.</param>
        /// <returns>Representação texto da lista no padrão: elem-1, elem-2, ..., elem-n.</returns>
        public static String ToString(ICollection aoList, String asSep)
        {
            // Dispatch order matters, because a type that is both IList and IDictionary is written
            // as a list.
            if (aoList is IList)
                return ToString((IList)aoList, asSep);
            if (aoList is IDictionary)
                return ToString((IDictionary)aoList, asSep);
            return ToString((IEnumerable)aoList, asSep);
        } 

        /// <summary>
        /// Converte uma lista em sua representação texto, separando por vírgulas.
        /// </summary>
        /// <param name="aoList">Lista a ser convertida.</param>
        /// <returns>Representação texto da lista no padrão: elem-1, elem-2, ..., elem-n.</returns>
        public static String ToString(IList aoList)
        {
            return ToString(aoList, SEPARATOR);
        }

        /// <summary>
        /// Converte uma lista em sua representação texto, separando pelo caracter de separação passado em asSep.
        /// </summary>
        /// <param name="aoList">Lista a ser convertida.</param>
        /// <param name="asSep">Separador de elementos da lista.</param>
        /// <returns>Representação texto da lista no padrão: elem-1, elem-2, ..., elem-n.</returns>
        public static String ToString(IList aoList, String asSep)
        {
            return ToString(aoList, asSep, "");
        }

        /// <summary>
        /// Converte uma <code>IList</code> em sua representação texto. 
        /// Delimitada pelo os caracteres passados em "asDelim" e separado pelo caractere "asSep".
        /// </summary>
        /// <param name="aoList"><code>IList</code> a ser convertido.</param>
        /// <param name="asSep">Separador de elementos da lista.</param>
        /// <param name="asDelim">Delimitador da lista.</param>
        /// <returns>Representação texto da lista no padrão: asDelim-1elem-1, elem-2, ..., elem-nasDelim-2.</returns>
        public static String ToString(IList aoList, String asSep, String asDelim)
        {
            StringBuilder loBuffer = new StringBuilder();

            // asDelim supplies the opening character from index 0 and the closing one from index
            // 1; with "" no delimiters are written.
            if (asDelim.Length >= 1)
                loBuffer.Append(asDelim[0]);

            for (int i = 0; i < aoList.Count; i++)
            {
                loBuffer.Append(GetValue(aoList[i], asSep, asDelim));
                if (i < aoList.Count - 1)
                    loBuffer.Append(asSep);
            }

            if (asDelim.Length > 1)
                loBuffer.Append(asDelim[1]);

            return loBuffer.ToString();
        }

        /// <summary>
        /// Converte um dicionário em sua representação texto, separando por vírgulas.
        /// </summary>
        /// <param name="aoList">IDictionary a ser converdido.</param>
        /// <returns>Representação texto da lista no padrão: key-1=elem-1, key-2=elem-2, ..., key-n=elem-n.</returns>
        public static String ToString(IDictionary aoList)
        {
            return ToString(aoList, SEPARATOR);
        }

        /// <summary>
        /// Converte um dicionário em sua representação texto, separando pelo caracter de separação passado em asSep.
        /// </summary>
        /// <param name="aoList">IDictionary a ser converdido.</param>
        /// <param name="asSep">Separador de elementos da lista.</param>
        /// <returns>Representação texto da lista no padrão: key-1=elem-1, key-2=elem-2, ..., key-n=elem-n.</returns>
        public static String ToString(IDictionary aoList, String asSep)
        {
            return ToString(aoList, asSep, "", null);
        }

        /// <summary>
        /// Converte um dicionário em sua representação texto. Delimitada pelo os caracteres passados em "asDelim" e separado pelo caractere "asSep".
        /// </summary>
        /// <param name="aoList">IDictionary a ser converdido.</param>
        /// <param name="asSep">Separador de elementos da lista.</param>
        /// <param name="asDelim">Delimitador da lista.</param>
        /// <returns>Representação texto da lista no padrão: asDelim-1key-1=elem-1, key-2=elem-2, ..., key-n=elem-nasDelim-2.</returns>
        public static String ToString(IDictionary aoList, String asSep, String asDelim)
        {
            return ToString(aoList, asSep, asDelim, "");
        }

        public static String ToString(IDictionary aoList, String asSep, String asDelim, String asExclude)
        {
            StringBuilder loBuffer = new StringBuilder();

            if (asDelim.Length >= 1)
                loBuffer.Append(asDelim[0]);

            foreach (DictionaryEntry loEntry in aoList)
            {
                // Skips entries whose key text starts with asExclude. An empty or null asExclude
                // excludes nothing.
                if (!StringUtils.IsEmpty(asExclude) && loEntry.Key.ToString().StartsWith(asExclude))
                    continue;

                loBuffer.Append(string.Format("{0}={1}", loEntry.Key, GetValue(loEntry.Value, asSep, asDelim)));
                loBuffer.Append(asSep);
            }

            // Drops the trailing separator only when at least one entry was written beyond the
            // opening delimiter; with an empty dictionary the buffer holds just that delimiter, so
            // nothing is removed.
            if (loBuffer.Length > Math.Min(asDelim.Length, 1))
                loBuffer.Remove(loBuffer.Length - asSep.Length, asSep.Length);

            if (asDelim.Length > 1)
                loBuffer.Append(asDelim[1]);

            return loBuffer.ToString();
        }

        public static String ToString(IEnumerable aoList)
        {
            return ToString(aoList, SEPARATOR);
        }

        /// <summary>
        /// Converte um IEnumerable em sua representação texto, separando pelo caracter de separação passado em asSep.
        /// </summary>
        /// <param name="aoList">IEnumerable a ser converdido.</param>
        /// <param name="asSep">Separador de elementos da lista.</param>
        /// <returns>Representação texto da lista no padrão: elem-1, elem-2, ..., elem-n.</returns>
        public static String ToString(IEnumerable aoList, String asSep)
        {
            return ToString(aoList, asSep, "");
        }

        /// <summary>
        /// Converte um IEnumerable em sua representação texto.
        /// Delimitado pelo os caracteres passados em "asDelim" e separado pelo caractere "asSep".
        /// </summary>
        /// <param name="aoList">Lista a ser convertida.</param>
        /// <param name="asSep">Separador de elementos da lista.</param>
        /// <param name="asDelim">Delimitador da lista.</param>
        /// <returns>Representação texto da lista no padrão: asDelim-1elem-1, elem-2, ..., elem-nasDelim-2.</returns>
        public static String ToString(IEnumerable aoList, String asSep, String asDelim)
        {
            StringBuilder loBuffer = new StringBuilder();

            if (asDelim.Length >= 1)
                loBuffer.Append(asDelim[0]);

            foreach (object item in aoList)
               loBuffer.Append(GetValue(item, asSep, asDelim)).Append(asSep);

            if (loBuffer.Length > Math.Min(asDelim.Length, 1))
                loBuffer.Remove(loBuffer.Length - asSep.Length, asSep.Length);

            if (asDelim.Length > 1)
                loBuffer.Append(asDelim[1]);

            return loBuffer.ToString();
        }

        /// <summary>
        /// Copia todos os elementos de uma lista para outra.
        /// </summary>
        /// <param name="aoSource">lista base.</param>
        /// <param name="aoDest">lista destino.</param>
        public static void CopyTo(IList aoSource, IList aoDest)
        {
            // Arrays have a fixed size and cannot be cleared, so they are overwritten by index and
            // must be at least as long as the source; other lists are cleared and refilled.
            if (!aoDest.GetType().IsArray) aoDest.Clear();

            for (int i = 0; i < aoSource.Count; i++)
                if (aoDest.GetType().IsArray)
                    aoDest[i] = aoSource[i];
                else
                    aoDest.Add(aoSource[i]);
        }

        private static String GetValue(Object loValue, String asSep, String asDelim)
        {
            String lsValue;
            // Strings are checked before IEnumerable so they are not written character by
            // character; nested collections reuse the same separator and delimiters.
            if (loValue == null)
                lsValue = "null";
            else if (loValue is string)
                lsValue = (string)loValue;
            else if (loValue is IList)
                lsValue = ToString((IList)loValue, asSep, asDelim);
            else if (loValue is IDictionary)
                lsValue = ToString((IDictionary)loValue, asSep, asDelim);
            else if (loValue is IEnumerable)
                lsValue = ToString((IEnumerable)loValue, asSep, asDelim);
            else
                lsValue = loValue.ToString();
            return lsValue;
        }

        public static bool Equals(IList aoList1, IList aoList2)
        {
            if (aoList1.Count != aoList2.Count)
                return false;

            for (int i = 0; i < aoList1.Count; i++)
            {
                // Null elements are equal only to null elements.
                if (!object.Equals(aoList1[i], aoList2[i]))
                    return false;
            }

            return true;
        }
    }
}
