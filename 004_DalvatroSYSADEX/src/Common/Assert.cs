using System.Diagnostics;
using System.Reflection;

using Dalvatro.SYSADEX.Common.Properties;
using Dalvatro.SYSADEX.Util;

namespace Dalvatro.SYSADEX.Common
{
	/// <summary>
	/// Summary description for Assert.
	/// </summary>
	public static class Assert
	{
        #region Fields


        private static bool sbThrowException = true;

        #endregion

        #region Private Properties


        /// <summary>
        /// The setter is private and nothing in this class assigns it, so the checks in this class
        /// always run in throw mode.
        /// </summary>
        private static bool ThrowException
        {
            get { return sbThrowException; }
            set { sbThrowException = value; }
        }

        #endregion

        #region Methods

        /// <summary>
		/// Asserts that a condition is true. If it isn't the assert fails and throws
        /// a SYSADEXException
		/// </summary>
        /// 
        /// <param name="abValue"></param>
		public static void IsTrue( bool abValue )
		{
            if ( ThrowException )
            {
                if ( !abValue )
                    throw new SYSADEXException( Messages.errIsTrue, abValue );
            }
            else
                Debug.Assert( abValue );
		}

        /// <summary>
		/// Asserts that a condition is true. If it isn't the assert fails and throws
        /// a SYSADEXException
		/// </summary>
        /// 
        /// <param name="abValue"></param>
		public static void IsTrue( bool abValue, string asMessage )
		{
            // The message is formatted before the condition is tested, so every call pays for
            // string.Format even when the check passes.
            string lsMessage = string.Format( Messages.errIsTrue, asMessage );

            if ( ThrowException )
            {
                if ( !abValue )
                    throw new SYSADEXException( lsMessage );
            }
            else
                Debug.Assert( abValue, lsMessage );
		}
	
		/// <summary>
		/// Asserts that an object is null. If it isn't the assert fails and throws
        /// a SYSADEXException
		/// </summary>
        /// 
        /// <param name="aoValue"></param>
		public static void IsNull( object aoValue, string asName )
		{
            IsNull( null, aoValue, asName );
		}

        public static void IsNull( object aoOwner, object aoValue, string asName )
        {
            // An owner qualifies the name with its type name: an owner of type Order and the name
            // "Id" give "Order.Id".
            string lsMessage = string.Format( Messages.errIsNull, FormatName( aoOwner, asName ) );

            if ( ThrowException )
            {
                if ( aoValue != null )
                    throw new SYSADEXException( lsMessage );
            }
            else
                Debug.Assert( aoValue == null, lsMessage );
        }
		
		/// <summary>
		/// Asserts that an object isn't null. If it is the assert fails and throws
		/// a SYSADEXException.
		/// </summary>
        /// 
        /// <param name="aoValue"></param>
		public static void NotNull( object aoValue, string asName )
		{
            NotNull( null, aoValue, asName );
		}

        public static void NotNull( object aoOwner, object aoValue, string asName )
        {
            string lsMessage = string.Format( Messages.errNotNull, FormatName( aoOwner, asName ) );

            if ( ThrowException )
            {
                if ( aoValue == null )
                    throw new SYSADEXException( lsMessage );
            }
            else
                Debug.Assert( aoValue != null, lsMessage );
        }
		
		/// <summary>
		/// Asserts that an object isn't null and isn't empty. 
        /// If it is it fails and throws a SYSADEXException
		/// </summary>
        /// 
        /// <param name="aoValue"></param>
        /// <param name="asName"></param>
		public static void NotEmpty( object aoValue, string asName )
		{
            NotEmpty( null, aoValue, asName );
		}

        public static void NotEmpty(  object aoOwner, object aoValue, string asName )
        {
            string lsMessage = string.Format( Messages.errNotEmpty, FormatName( aoOwner, asName ) );

            if ( ThrowException )
            {
                // Emptiness is judged on ToString(), so any object whose text has length zero
                // fails, not only strings. A null fails before ToString is reached.
                if ( aoValue == null || aoValue.ToString().Length == 0 )
                    throw new SYSADEXException( lsMessage );
            }
            else
                Debug.Assert( aoValue != null && aoValue.ToString().Length > 0, lsMessage );
        }

        /// <summary>
        /// Each name is resolved by reflection on the owner. A name that is neither a property nor
        /// a field throws SYSADEXException before the check itself runs.
        /// </summary>
        public static void FieldIsNull( object aoOwner, params string[] asFieldNames )
        {
            foreach ( string name in asFieldNames )
                IsNull( aoOwner, GetFieldValue( aoOwner, name ), name );
        }

        public static void FieldNotNull( object aoOwner, params string[] asFieldNames )
        {
            foreach ( string name in asFieldNames )
                NotNull( aoOwner, GetFieldValue( aoOwner, name ), name );
        }

        public static void FieldNotEmpty( object aoOwner, params string[] asFieldNames )
        {
            foreach ( string name in asFieldNames )
                NotEmpty( aoOwner, GetFieldValue( aoOwner, name ), name );
        }

        #endregion

        #region Private Methods

        private static string FormatName( object aoOwner, string asName )
        {
            if ( aoOwner != null )
                return string.Format( "{0}.{1}", aoOwner.GetType().Name, asName );
            else
                return asName;
        }

        private static object GetFieldValue( object aoOwner, string asFieldName )
        {
            object value = null;

            // A property wins over a field of the same name. Public and non-public instance
            // members are searched case-sensitively, and static members are not found.
            PropertyInfo prop = aoOwner.GetType().GetProperty( asFieldName, 
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public );

            if ( prop != null )
            {
                value = prop.GetValue( aoOwner, null );
            }
            else
            {
                FieldInfo field = aoOwner.GetType().GetField( asFieldName, 
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public );

                if ( field != null )
                    value = field.GetValue( aoOwner );
                else
                    throw new SYSADEXException( Messages.errFieldNotFound, asFieldName, aoOwner.GetType().Name );
            }

            return value;
        }

        #endregion
	}
}
