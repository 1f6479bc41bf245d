/*
 * Wraps any one of thirteen System.Data.SqlTypes structs behind a single type. Whenever SqlValue
 * is set, the wrapped value's Value is read once by reflection and cached. Explicit operators
 * convert to other Sql types by calling the wrapped struct's own To<TypeName> method. Equality,
 * hashing, ordering and text all pass through to the wrapped struct.
 */
using System;
using System.Data.SqlTypes;

using Dalvatro.SYSADEX.Util;
using Dalvatro.SYSADEX.Data;
using Dalvatro.SYSADEX.Common.Properties;

namespace Dalvatro.SYSADEX.Data
{
    public class SqlAnyType : IComparable
    {
        /// <summary>
        /// Compiles for any value type, but a type outside soValidTypes, such as a plain int,
        /// throws InvalidCastException at run time.
        /// </summary>
        public static implicit operator SqlAnyType(ValueType aoSqlValueType)
        {
            if (ArrayUtils.In(aoSqlValueType.GetType(), soValidTypes)) return new SqlAnyType(aoSqlValueType);
            else throw new InvalidCastException(aoSqlValueType.GetType().Name);
        }

        public static explicit operator SqlString(SqlAnyType aoSqlAny)
        {
            // Built from the cached Value through StringUtils rather than through AsSqlType.
            return new SqlString(StringUtils.ToString(aoSqlAny.Value));
        }

        public static explicit operator SqlDateTime(SqlAnyType aoSqlAny)
        {
            return (SqlDateTime)SqlAnyType.AsSqlType(aoSqlAny, typeof(SqlDateTime));
        }

        public static explicit operator SqlInt16(SqlAnyType aoSqlAny)
        {
            return (SqlInt16)SqlAnyType.AsSqlType(aoSqlAny, typeof(SqlInt16));
        }

        public static explicit operator SqlInt32(SqlAnyType aoSqlAny)
        {
            return (SqlInt32)SqlAnyType.AsSqlType(aoSqlAny, typeof(SqlInt32));
        }

        public static explicit operator SqlInt64(SqlAnyType aoSqlAny)
        {
            return (SqlInt64)SqlAnyType.AsSqlType(aoSqlAny, typeof(SqlInt64));
        }

        public static explicit operator SqlDecimal(SqlAnyType aoSqlAny)
        {
            return (SqlDecimal)SqlAnyType.AsSqlType(aoSqlAny, typeof(SqlDecimal));
        }

        public static explicit operator SqlMoney(SqlAnyType aoSqlAny)
        {
            return (SqlMoney)SqlAnyType.AsSqlType(aoSqlAny, typeof(SqlMoney));
        }

        public static explicit operator SqlSingle(SqlAnyType aoSqlAny)
        {
            return (SqlSingle)SqlAnyType.AsSqlType(aoSqlAny, typeof(SqlSingle));
        }

        public static explicit operator SqlDouble(SqlAnyType aoSqlAny)
        {
            return (SqlDouble)SqlAnyType.AsSqlType(aoSqlAny, typeof(SqlDouble));
        }

        public static explicit operator SqlByte(SqlAnyType aoSqlAny)
        {
            return (SqlByte)SqlAnyType.AsSqlType(aoSqlAny, typeof(SqlByte));
        }

        public static explicit operator SqlBinary(SqlAnyType aoSqlAny)
        {
            return (SqlBinary)SqlAnyType.AsSqlType(aoSqlAny, typeof(SqlBinary));
        }

        public static explicit operator SqlGuid(SqlAnyType aoSqlAny)
        {
            return (SqlGuid)SqlAnyType.AsSqlType(aoSqlAny, typeof(SqlGuid));
        }

        public static explicit operator SqlBoolean(SqlAnyType aoSqlAny)
        {
            return (SqlBoolean)SqlAnyType.AsSqlType(aoSqlAny, typeof(SqlBoolean));
        }
        
        /// <summary>
        /// The accepted runtime types; anything else is rejected by the implicit operator, the
        /// constructor and IsSqlType.
        /// </summary>
        private static readonly Type[] soValidTypes = new Type[]
        {
            typeof(SqlString),
            typeof(SqlInt16),
            typeof(SqlInt32),
            typeof(SqlInt64),
            typeof(SqlDateTime),
            typeof(SqlDecimal),
            typeof(SqlMoney),
            typeof(SqlSingle),
            typeof(SqlDouble),
            typeof(SqlByte),
            typeof(SqlBinary),
            typeof(SqlGuid),
            typeof(SqlBoolean),
        };

        public static bool IsSqlType(Object aoValue)
        {
            // aoValue must not be null, since GetType is called on it.
            return ArrayUtils.In(aoValue.GetType(), soValidTypes);
        }

        private static Object AsSqlType(SqlAnyType aoSqlAny, Type atSqlType)
        {
            // When the types match, the wrapped value itself is returned. Otherwise a method named
            // "To" plus the target type name is looked up, so converting SqlInt32 to SqlInt64
            // calls ToSqlInt64. A type without such a method throws InvalidCastException naming
            // the target type.
            if (aoSqlAny.ioSqlValue.GetType().Equals(atSqlType)) return aoSqlAny.ioSqlValue;
            else
            {
                System.Reflection.MethodInfo oMethod = ObjectUtils.GetMethod(aoSqlAny.ioSqlValue, "To" + atSqlType.Name);
                if (oMethod == null) throw new InvalidCastException(atSqlType.Namespace + "." + atSqlType.Name);
                return oMethod.Invoke(aoSqlAny.ioSqlValue, null);
            }
        }

        public SqlAnyType(ValueType aoSqlValue)
        {
            if (aoSqlValue == null) throw new ArgumentNullException("aoSqlValue");
            if (!IsSqlType(aoSqlValue)) throw new ArgumentException(String.Format(Messages.CannotConvertToSqlAny, aoSqlValue.GetType().Name));
            // The setter reads Value from it, here and whenever SqlValue is set again.
            SqlValue = aoSqlValue;
        }

        private Object ioValue;
        private ValueType ioSqlValue;
        public ValueType SqlValue
        {
            get { return ioSqlValue; }
            set
            {
                // Stored before IsNull runs, because IsNull reads this field; a SQL null caches
                // Value as null.
                ioSqlValue = value;
                ioValue = IsNull ? null : ObjectUtils.ForceProperty(ioSqlValue, "Value");
            }
        }

        public bool IsNull
        {
            // Read by reflection from the wrapped struct on each call.
            get { return (bool)ObjectUtils.ForceProperty(ioSqlValue, "IsNull"); }
        }

        public Object Value
        {
            get { return ioValue; }
        }

        public Int32 CompareTo(ValueType aoValue)
        {
            // The wrapped struct's CompareTo decides, so aoValue is expected to be of the same Sql
            // type.
            return (Int32)ObjectUtils.Invoke(ioSqlValue, "CompareTo", aoValue);
        }

        public override bool Equals(Object obj)
        {
            if (obj == null) return false;

            // Accepts a SqlAnyType or a bare value of an accepted type; a wrapper is unwrapped so
            // both sides compare as Sql structs.
            if (!(obj is SqlAnyType) && !ArrayUtils.In(obj.GetType(), soValidTypes))
                return false;

            if (obj is SqlAnyType) obj = ((SqlAnyType)obj).ioSqlValue;

            return ioSqlValue.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashing the wrapped value matches Equals, which also compares the wrapped value.
            return ioSqlValue.GetHashCode();
        }

        public override string ToString()
        {
            return ioSqlValue.ToString();
        }

        /// <summary>
        /// obj must be a value type or a SqlAnyType; the comparison is left to the wrapped type's CompareTo.
        /// </summary>
        Int32 IComparable.CompareTo(Object obj)
        {
            // Unwrapping lets one wrapper compare against another; any other argument that is not
            // a value type makes the cast throw.
            if (obj is SqlAnyType) obj = ((SqlAnyType)obj).ioSqlValue;
            return CompareTo((ValueType)obj);
        }
    }
}
