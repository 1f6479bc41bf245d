/*
 * Typed settings for a Windows service, layered over the GenericSettings property list. Each
 * property reads or writes one key in Items. The nested ConnectionSettings stores nothing itself
 * and reads and writes "Connection."-prefixed keys of its owner's Items, so both views always see
 * the same values. The static Global accessor creates a default ServiceSettings in the shared
 * GenericSettings.Global slot the first time it is found empty.
 */
using Dalvatro.SYSADEX.Common;

namespace Dalvatro.SYSADEX.Services
{
    public class ServiceSettings : GenericSettings
    {
        private ConnectionSettings ioConnection;

        public ServiceSettings()
            : base((PropertyList)null)
        {
        }

        public ServiceSettings(PropertyList aoItems)
            : base(aoItems)
        {
        }

        public ServiceSettings(string asSectionName)
            : base(asSectionName)
        {
        }

        /// <summary>
        /// This hides the base Global. If the shared slot already holds a GenericSettings that is
        /// not a ServiceSettings, the cast throws InvalidCastException.
        /// </summary>
        public new static ServiceSettings Global
        {
            get
            {
                if (GenericSettings.Global == null)
                    GenericSettings.Global = new ServiceSettings();

                return (ServiceSettings)GenericSettings.Global;
            }

            set { GenericSettings.Global = value; }
        }

        /// <summary>
        /// This is assigned only in InitSettings, so it stays null until that override has run.
        /// </summary>
        public ConnectionSettings Connection
        {
            get { return ioConnection; }
        }

        /// <summary>
        /// WindowsServiceBase.ConfigureService sets this and AssemblyConfigFile on every start from
        /// the location of the service assembly.
        /// </summary>
        [NonSerializedProperty]
        public string AssemblyPath
        {
            get { return Items.AsString["AssemblyPath"]; }
            set { Items["AssemblyPath"] = value; }
        }

        [NonSerializedProperty]
        public string AssemblyConfigFile
        {
            get { return Items.AsString["AssemblyConfigFile"]; }
            set { Items["AssemblyConfigFile"] = value; }
        }

        [System.Configuration.DefaultSettingValue("false")]
        public bool UseTimer
        {
            get { return Items.AsBool["UseTimer"]; }
            set { Items.AsBool["UseTimer"] = value; }
        }

        /// <summary>
        /// WindowsServiceBase passes this value to a System.Timers.Timer, so it is an interval in
        /// milliseconds.
        /// </summary>
        [System.Configuration.DefaultSettingValue("1000")]
        public int TimerInterval
        {
            get { return Items.AsInt["TimerInterval"]; }
            set { Items.AsInt["TimerInterval"] = value; }
        }

        public string AuthorizedGroup
        {
            get { return Items.AsString["AuthorizedGroup"]; }
            set { Items.AsString["AuthorizedGroup"] = value; }
        }

        protected override void InitSettings()
        {
            ioConnection = new ConnectionSettings(this);
        }

        #region ConnectionSettings Sub-Class

        /// <summary>
        /// The constructor is protected internal, so outside the assembly an instance comes only
        /// from the owner's Connection property.
        /// </summary>
        public class ConnectionSettings
        {
            protected readonly ServiceSettings ioOwner;

            protected internal ConnectionSettings(ServiceSettings aoOwner)
            {
                ioOwner = aoOwner;
            }

            public string DBMSName
            {
                get { return ioOwner.Items.AsString["Connection.DBMSName"]; }
                set { ioOwner.Items["Connection.DBMSName"] = value; }
            }

            public PropertyList Parameters
            {
                get { return ioOwner.Items.AsPropertyList["Connection.Parameters"]; }
                set { ioOwner.Items["Connection.Parameters"] = value; }
            }
        }

        #endregion
    }
}
