/*
 * Describes one database provider and how SQL parameters are written for it. It holds the
 * provider's name, the ADO.NET connection, parameter and adapter types it creates through
 * Activator, and default connection properties including user id and password.
 * ConvertSqlParameters rewrites "{name}" placeholders into the provider's syntax, either as
 * prefixed names or as bare positional markers with a reordered parameter array. Instances
 * serialize through ISerializable and compare equal by name.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

using System.Data.SqlClient;

using Dalvatro.SYSADEX.Common;
using Dalvatro.SYSADEX.Data;

namespace Dalvatro.SYSADEX.Data
{
    [Serializable()]
    public class DBMSInfo: ISerializable
    {  public const int PASSWORD_INDEX = 0;

       /// <summary>
       /// Positions in the aoDefProps list that the constructors read: password at 0, user id at 1.
       /// </summary>
       public const int USER_INDEX = 1;

       public DBMSInfo(String asName, Type atConnectionType, Type atDataParameter, Type atAdapterType, bool abNamedParameters, String asParameterPrefix, System.Collections.ArrayList aoDefProps)
           : this(asName, atConnectionType, atDataParameter, atAdapterType, PropertyList.DEFAULT_SEPARATOR, abNamedParameters, asParameterPrefix, aoDefProps)
           { }

       public DBMSInfo(String asName, Type atConnectionType, Type atDataParameter, Type atAdapterType, String asSeparator, bool abNamedParameters, String asParameterPrefix, System.Collections.ArrayList aoDefProps)
        {
            isName = asName;
            itConnectionType = atConnectionType;
            itDataParameter = atDataParameter;
            itAdapterType = atAdapterType;
            isSeparator = asSeparator;
            // aoDefProps needs at least two entries and both must be strings, or the indexing or
            // the casts throw.
            isUserId = (String)aoDefProps[USER_INDEX];
            isPassword = (String)aoDefProps[PASSWORD_INDEX];
            ibNamedParameters = abNamedParameters;
            isParameterPrefix = asParameterPrefix;
            ioProperties.AddRange(aoDefProps);
            ioProperties.Remove(isPassword);
        }

       /// <summary>
       /// The name, the connection, parameter and adapter types, the separator, the parameter
       /// settings and the properties are restored here, matching GetObjectData. User id and
       /// password come back as their defaults.
       /// </summary>
       protected DBMSInfo(System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
        {
            isName = info.GetString("Name");
            itConnectionType = (Type)info.GetValue("Type", typeof(System.Type));
            isSeparator = info.GetString("Separator");
            // Replaces the list created by the field initializer.
            ioProperties = (PropertyList)info.GetValue("DefProps", typeof(PropertyList));
            itDataParameter = (Type)info.GetValue("ParameterType", typeof(System.Type));
            itAdapterType = (Type)info.GetValue("AdapterType", typeof(System.Type));
            ibNamedParameters = info.GetBoolean("NamedParameters");
            isParameterPrefix = info.GetString("ParameterPrefix");
        }

       private IDictionary<string, string> ioHibernateProperties;

       public IDictionary<string, string> HibernateProperties
       {
           get
           {
               // Created on first read. GetObjectData does not write it, so after deserialization
               // it starts empty.
               if (ioHibernateProperties == null) ioHibernateProperties = new Dictionary<string, string>();
               return ioHibernateProperties;
           }
       }

       private String isName;

        public String Name
        {
            get { return isName; }
        }

        private String isSeparator;

        public String Separator
        {
            get { return isSeparator; }
        }

        private String isUserId;

        public String UserId
        {
            get { return isUserId; }
        }

        private String isPassword;

        public String Password
        {
            get { return isPassword; }
        }

        PropertyList ioProperties = new PropertyList();

        public PropertyList Properties
        {
            get { return ioProperties; }
        }

        private bool ibNamedParameters;

        public bool NamedParameters
        {
            get { return ibNamedParameters; }
        }

        private string isParameterPrefix;

        public string ParameterPrefix
        {
            get { return isParameterPrefix; }
        }

        private Type itConnectionType;

        public Type ConnectionType
        {
            get { return itConnectionType; }
        }

        private Type itDataParameter;

        public Type DataParameter
        {
            get { return itDataParameter; }
        }

        private Type itAdapterType;

        public Type AdapterType => itAdapterType;

        public int DefaultPropCount
        {
            get
            {
                // One less than the number of entries in Properties, so 3 entries give 2; the
                // result is 0 when Properties is null.
                if (ioProperties != null)
                    return ioProperties.Count - 1;
                else return 0;
            }
        }

        public IDbConnection CreateConnection()
        {
            // The type needs a public parameterless constructor and must implement IDbConnection,
            // or the creation or the cast throws.
            return (IDbConnection)Activator.CreateInstance(ConnectionType);
        }

        public IDbDataAdapter CreateAdapter()
        {
            return (IDbDataAdapter)Activator.CreateInstance(itAdapterType);
        }

        public IDataParameter CreateParameter(String asName, Object aoValue)
        {
            // Each overload creates a fresh parameter of the provider's type and sets only what it
            // is given; DbType and Direction, when not passed, keep the provider's defaults.
            IDataParameter oResult = (IDataParameter)Activator.CreateInstance(itDataParameter);
            oResult.ParameterName = asName;
            oResult.Value = aoValue;
            return oResult;
        }

        public IDataParameter CreateParameter(string asName, object aoValue, DbType aeType)
        {
            IDataParameter oResult = (IDataParameter)Activator.CreateInstance(itDataParameter);
            oResult.ParameterName = asName;
            oResult.Value = aoValue;
            oResult.DbType = aeType;
            return oResult;
        }

        public IDataParameter CreateParameter(string asName, object aoValue, DbType aeType, ParameterDirection aoDirection)
        {
            IDataParameter oResult = (IDataParameter)Activator.CreateInstance(itDataParameter);
            oResult.ParameterName = asName;
            oResult.Value = aoValue;
            oResult.DbType = aeType;
            oResult.Direction = aoDirection;
            return oResult;
        }

        public string ConvertSqlParameters(string asSql, ref IDataParameter[] aoParams)
        {
            char lChar;
            char lDelimiter = '\0';
            int i;
            int lFinal;
            string lParamName;
            StringBuilder lSql = new StringBuilder();
            List<IDataParameter> lParams = null;
            if (!ibNamedParameters) lParams = new List<IDataParameter>();
            
            for(int lIndex = 0; lIndex < asSql.Length;lIndex ++)
            {
                 lChar = asSql[lIndex];
                 // A ' or " opens a literal only when none is open, and closes only the literal it
                 // opened, so the other quote is plain text inside. A doubled quote closes and
                 // reopens the literal, leaving the state right. Braces inside literals are copied
                 // unchanged.
                 if ((lChar == '"') || (lChar == '\''))
                 {
                     if (lDelimiter == lChar) lDelimiter = '\0';
                     else if (lDelimiter == '\0') lDelimiter = lChar;
                 }

                 if (lDelimiter == '\0')
                 {
                     if (lChar == '{')
                     {
                        i = lIndex + 1;
                        // A brace followed by a space or a digit, or standing at the very end, is
                        // not a placeholder, so text like {0} is copied as is.
                        if ((i < asSql.Length) && (asSql[i] != ' ') && !Char.IsDigit(asSql[i]))
                        {
                          lFinal = i;
                          while ((lFinal < asSql.Length) && asSql[lFinal] != '}')
                          {
                             lFinal ++;
                          }

                          // An opening brace with no closing brace after it throws.
                          if (lFinal >= asSql.Length)
                             throw new ConnectionException(Dalvatro.SYSADEX.Common.Properties.Messages.CannotConvertSqlParams);

                          lParamName = asSql.Substring(i, lFinal-i).Trim();

                          // Names starting with "fn ", as in {fn NOW()}, are not converted; the
                          // characters are copied one by one instead.
                          if (!lParamName.Trim().StartsWith("fn "))
                          {
                             lSql.Append(isParameterPrefix);
                             if (this.ibNamedParameters)
                                 lSql.Append(lParamName);
                             else
                             {
                                IDataParameter lParam = null;
                                if (aoParams == null)
                                   throw new ConnectionException(Dalvatro.SYSADEX.Common.Properties.Messages.errDataParameterIsMissing, lParamName);

                                // The first parameter whose name matches exactly, case included,
                                // is used.
                                foreach (IDataParameter lParam2 in aoParams)
                                  if (lParam2.ParameterName == lParamName)
                                  {
                                     lParam = lParam2;
                                     break;
                                  }

                                if (lParam == null)
                                  throw new ConnectionException(Dalvatro.SYSADEX.Common.Properties.Messages.errDataParameterIsMissing, lParamName);

                                lParams.Add(lParam);
                             }

                             // Jumps to the closing brace; the loop's increment then steps past
                             // it, so the brace is not copied.
                             lIndex = lFinal;
                             continue;
                          }
                        }
                     }
                 }

                 lSql.Append(lChar);
            }

            if (lParams != null) aoParams = lParams.ToArray();

            return lSql.ToString();
        }

        public override string ToString()
        {
            return isName;
        }

        public override bool Equals(object obj)
        {
            // Instances are equal when they are the same instance or when their names match.
            // GetHashCode also hashes the name, so Equals and GetHashCode stay consistent.
            if ((obj == null) || !(obj is DBMSInfo)) return false;
            else if (base.Equals(obj)) return true;
            else return isName.Equals(((DBMSInfo)obj).isName);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Writes exactly the keys the protected constructor reads; UserId, Password and
        /// HibernateProperties are not among them.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("Name", isName);
            info.AddValue("Type", itConnectionType, typeof(Type));
            info.AddValue("Separator", isSeparator);
            info.AddValue("DefProps", ioProperties);
            info.AddValue("ParameterType", itDataParameter, typeof(Type));
            info.AddValue("AdapterType", itAdapterType, typeof(Type));
            info.AddValue("NamedParameters", ibNamedParameters);
            info.AddValue("ParameterPrefix", isParameterPrefix);
        }
    }
}
