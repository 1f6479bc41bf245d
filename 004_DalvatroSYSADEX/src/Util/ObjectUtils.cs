/*
 * Reflection helpers for building instances through a chosen constructor or by assembly and type
 * name, and for finding and calling methods by the runtime types of their arguments. They also
 * read and write properties by name, classify types as numeric, ordinal, real, text or boolean,
 * and copy same-named properties between objects. The Force variants wrap the lookups and turn a
 * missing member into InvalidOperationException. Cast reaches the generic Convert through
 * MakeGenericMethod, so the target type can be given as a runtime Type.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;

namespace Dalvatro.SYSADEX.Util
{
    public static class ObjectUtils
    {
        public static object Create(Type atType, object[] aoParams, Type[] atParams)
        {
            // Both public and non-public instance constructors are searched for one matching
            // atParams. When none matches, loCtor is null, and the call fails with a
            // NullReferenceException.
            ConstructorInfo loCtor = atType.GetConstructor(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, atParams, null);
            return loCtor.Invoke(aoParams);
        }

        public static object Create(string asAssembly, string asType, params object[] aoParams)
        {
            // The true argument makes the type-name lookup ignore case, and Unwrap returns the
            // created object.
            ObjectHandle loHandle = Activator.CreateInstance(asAssembly, asType, true, BindingFlags.Default, null, aoParams, null, null);
            return loHandle.Unwrap();
        }

        /// <summary>
        /// Checks every interface atTarget implements, inherited ones included, by exact type
        /// equality, so a class passed as atInterface never matches.
        /// </summary>
        public static bool Implements(Type atTarget, Type atInterface)
        {
            Type[] loInterfaces = atTarget.GetInterfaces();
            if (loInterfaces != null)
            {
                for (int i = 0; i < loInterfaces.Length; i++)
                    if (loInterfaces[i].Equals(atInterface))
                        return true;
            }
            return false;
        }

        #region Invocação de Métodos

        public static MethodInfo GetMethod(Object aoInstance, String asMethodName, params Object[] aoParams)
        {
            // The argument values choose the overload, since each value's runtime type goes into
            // the signature. A null argument puts a null entry in the type array, which
            // Type.GetMethod rejects with ArgumentNullException.
            return aoInstance.GetType().GetMethod(asMethodName, GetTypes(aoParams));
        }

        public static MethodInfo ForceMethod(Object aoInstance, String asMethodName)
        {
            return ForceMethod(aoInstance, asMethodName, null);
        }

        public static MethodInfo ForceMethod(Object aoInstance, String asMethodName, params Object[] aoParams)
	    {
		    // Unlike GetMethod, a missing method raises InvalidOperationException instead of
		    // returning null.
		    MethodInfo loMethod = aoInstance.GetType().GetMethod(asMethodName, GetTypes(aoParams));
		    if (loMethod == null)
			    throw new InvalidOperationException("O método \"" + asMethodName + "\" não foi encontrado");
		    return loMethod;
	    }

        public static object Invoke(Object aoInstance, String asMethodName)
        {
            return Invoke(aoInstance, asMethodName, null);
        }

        public static object Invoke(Object aoInstance, String asMethodName, params Object[] aoParams)
	    {
            MethodInfo loMethod;
            // A null array selects the parameterless overload through Type.EmptyTypes, and
            // MethodInfo.Invoke accepts null arguments for it.
            if (aoParams != null)
                loMethod = aoInstance.GetType().GetMethod(asMethodName, GetTypes(aoParams));
            else
                loMethod = aoInstance.GetType().GetMethod(asMethodName, Type.EmptyTypes);

            if (loMethod == null)
			    throw new InvalidOperationException("O método \"" + asMethodName + "\" não foi encontrado");
            return loMethod.Invoke(aoInstance, aoParams);
	    }

        /// <summary>
        /// Maps each argument to its runtime type, keeping null for null values. Example: (1, "a")
        /// gives {Int32, String}. An argument list that ArrayUtils.IsEmpty reports empty gives an
        /// empty array.
        /// </summary>
        public static Type[] GetTypes(params Object[] aoParams)
        {
		    Type[] loTypes;
		    if (!ArrayUtils.IsEmpty(aoParams))
		    {
			    loTypes = new Type[aoParams.Length];
			    for (int i = 0; i < aoParams.Length; i++)
				    if (aoParams[i] == null)
					    loTypes[i] = null;
				    else
					    loTypes[i] = aoParams[i].GetType();
		    }
		    else
			    loTypes = new Type[0];
		    return loTypes;
        }
        #endregion

        #region Propriedades

        public static object ForceProperty(Object aoInstance, String asPropertyName)
        {
            Object loResult;
            if (!GetProperty(aoInstance, asPropertyName, out loResult))
                throw new InvalidOperationException("A propriedade \"" + asPropertyName + "\" não foi encontrada");
            return loResult;
        }

        public static void ForceProperty(Object aoInstance, String asPropertyName, Object aoValue)
        {
            if (!SetProperty(aoInstance, asPropertyName, aoValue))
                throw new InvalidOperationException("A propriedade \"" + asPropertyName + "\" não foi encontrada");
        }

        /// <summary>
        /// Follows InnerException to the end of the chain and returns the last link. Example: A
        /// wrapping B wrapping C gives C, and null gives null.
        /// </summary>
        public static Exception GetCause(Exception aoException)
        {
            try
            {
                Exception ret = null;

                while (aoException != null)
                {
                    ret = aoException;

                    aoException = aoException.InnerException;
                }

                return ret;
            }
            catch (Exception)
            {
                return aoException;
            }
        }

        public static bool GetProperty(Object aoInstance, String asPropertyName, out Object aoValue)
        {
            // Type.GetProperty(string) finds public properties, instance or static; a missing one
            // gives false and a null value.
            PropertyInfo loProperty = aoInstance.GetType().GetProperty(asPropertyName);
            if (loProperty != null)
            {
                aoValue = loProperty.GetValue(aoInstance, null);
                return true;
            }
            else
            {
                aoValue = null;
                return false;
            }
        }

        public static bool SetProperty(Object aoInstance, String asPropertyName, object aoValue)
        {
            PropertyInfo loProperty = aoInstance.GetType().GetProperty(asPropertyName);
            if (loProperty != null)
            {
                loProperty.SetValue(aoInstance, aoValue, null);
                return true;
            }
            else
                return false;
        }

        #endregion

        public static bool IsNumber(Object aoValue)
        {
            return IsNumber(aoValue.GetType());
        }

        public static bool IsOrdinal(Object aoValue)
        {
            return IsOrdinal(aoValue.GetType());
        }

        public static bool IsReal(Object aoValue)
        {
            return IsReal(aoValue.GetType());
        }

        public static bool IsText(Object aoValue)
        {
            return IsText(aoValue.GetType());
        }

        public static bool IsBoolean(Object aoValue)
        {
            return IsBoolean(aoValue.GetType());
        }

        public static bool IsNumber(Type atValue)
        {
            // IsAssignableFrom is asked of atValue, so the test also holds for types these numeric
            // types convert to by reference, such as Object, ValueType or IConvertible. For
            // example, IsNumber(typeof(object)) is true. Char is not counted.
            return atValue.IsAssignableFrom(typeof(Int16)) ||
                   atValue.IsAssignableFrom(typeof(Int32)) ||
                   atValue.IsAssignableFrom(typeof(Int64)) ||
                   atValue.IsAssignableFrom(typeof(Double)) ||
                   atValue.IsAssignableFrom(typeof(Byte)) ||
                   atValue.IsAssignableFrom(typeof(SByte)) ||
                   atValue.IsAssignableFrom(typeof(UInt16)) ||
                   atValue.IsAssignableFrom(typeof(UInt32)) ||
                   atValue.IsAssignableFrom(typeof(UInt64)) ||
                   atValue.IsAssignableFrom(typeof(Decimal)) ||
                   atValue.IsAssignableFrom(typeof(Single));
        }

        public static bool IsOrdinal(Type atValue)
        {
            // Same as IsNumber without Double, Single and Decimal; Char and enum types are not
            // counted.
            return atValue.IsAssignableFrom(typeof(Int16)) ||
                   atValue.IsAssignableFrom(typeof(Int32)) ||
                   atValue.IsAssignableFrom(typeof(Int64)) ||
                   atValue.IsAssignableFrom(typeof(Byte)) ||
                   atValue.IsAssignableFrom(typeof(SByte)) ||
                   atValue.IsAssignableFrom(typeof(UInt16)) ||
                   atValue.IsAssignableFrom(typeof(UInt32)) ||
                   atValue.IsAssignableFrom(typeof(UInt64));
        }

        public static bool IsReal(Type atValue)
        {
            return atValue.IsAssignableFrom(typeof(double)) ||
                   atValue.IsAssignableFrom(typeof(decimal)) ||
                   atValue.IsAssignableFrom(typeof(float));
        }

        public static bool IsText(Type atValue)
        {
            // Char counts as text as well as String.
            return (atValue.IsAssignableFrom(typeof(String))) || (atValue.IsAssignableFrom(typeof(Char)));

        }

        public static bool IsBoolean(Type atValue)
        {
            return atValue.IsAssignableFrom(typeof(bool));
        }
   
        public static Object GetDefault(Type atType)
        {
            // Value types get their zero-initialised instance, such as 0 for Int32 or false for
            // Boolean; reference types get null.
            if (atType.IsValueType)
                return Activator.CreateInstance(atType);
            else
                return null;
        }

        // In T, all types can be treated as objects, then are we going to get a boxed value... so it's very cool indeed.
        public static T Convert<T>(Object o)
        {
            // Unboxing needs the exact type, so a boxed Int32 converted to Int64 throws
            // InvalidCastException.
            return (T)o;
        }


        public static Object Cast(Object aoObject, Type atCastType) 
        {
            // ObjectUtils has a single method named Convert, so this lookup finds it. Invoke wraps
            // any cast failure in TargetInvocationException.
            MethodInfo loCastMethod = typeof(ObjectUtils).GetMethod("Convert");
            MethodInfo loCastGeneric = loCastMethod.MakeGenericMethod(new[] { atCastType });
            return loCastGeneric.Invoke(null, new[] { aoObject });    
        }

        /// <summary>
        /// T needs a public parameterless constructor. Each public property of aoFrom is copied to
        /// the writable public instance property of T with the same name, and other properties are
        /// ignored. A type mismatch makes SetValue throw ArgumentException.
        /// </summary>
        public static T Translate<T>(Object aoFrom) where T : class
        {
            T loTo = Activator.CreateInstance<T>();
            aoFrom.GetType().GetProperties().ToList().ForEach(p =>
            {
                if (typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(i => i.CanWrite).Select(t => t.Name).Contains(p.Name))
                {
                    PropertyInfo loToPropInfo = typeof(T).GetProperty(p.Name);
                    loToPropInfo.SetValue(loTo, p.GetValue(aoFrom, null), null);
                }
            });

            return loTo;
        }
    }

}
