/*
 * Turns the flat Items store inherited from GenericSettings into typed properties grouped by
 * section. Application, Connection, Portal and Remote each return a small accessor object. Each
 * accessor keeps a reference to this AppSettings and reads or writes Items under keys prefixed
 * with the section name, such as "Application.Name" or "Connection.UserId". The accessors hold no
 * values of their own, so every read goes to the owner's Items at the moment of the call.
 * InitSettings creates the accessors, and the section properties return null until it has run.
 * Global lazily supplies one shared instance through the base class's static Global slot.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using Dalvatro.SYSADEX.Util;
using Dalvatro.SYSADEX.Data;

namespace Dalvatro.SYSADEX.Common
{
    /// <summary>
    /// Every setting value lives in the base class's Items. The fields below hold only the section
    /// accessors, never setting values.
    /// </summary>
    public class AppSettings : Dalvatro.SYSADEX.Common.GenericSettings
    {
        #region Fields

        /// <summary>
        /// InitSettings replaces all four section fields with new accessor objects on each call. A
        /// caller still holding an older accessor keeps reading through this same owner.
        /// </summary>
        private ApplicationSettings ioApplication;
        private ConnectionSettings ioConnection;
        private PortalSettings ioPortal;
        private RemoteSettings ioRemote;

        #endregion

        #region Constructor

        /// <summary>
        /// The cast to PropertyList is needed because a bare null would fit the base's
        /// PropertyList, Assembly and string constructors alike, and the call would not compile.
        /// </summary>
        public AppSettings():base((PropertyList)null)
        {
        }

        public AppSettings(PropertyList aoItems) : 
                base(aoItems)
        {
        }

        public AppSettings(Assembly aoAssembly) : base(aoAssembly)
        {
        }

        public AppSettings(Assembly aoAssembly, string asFileName) : 
                base (aoAssembly, asFileName)
        {
        }

        /// <param name="asSectionName">
        /// Any one of Users, Application, Global</param>
        public AppSettings(string asSectionName) : base (asSectionName)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Hides the base Global with a property typed as AppSettings. The storage is still
        /// GenericSettings.Global, so this property and the base one share a single instance.
        /// </summary>
        public new static AppSettings Global
        {
            get
            {
                // The first read with an empty slot builds a default AppSettings through the
                // parameterless constructor and stores it. Later reads return that same object.
                if (GenericSettings.Global == null)
                    GenericSettings.Global = new AppSettings();

                // If the slot was filled through the base property with a GenericSettings that is
                // not an AppSettings, this cast throws InvalidCastException.
                return (AppSettings)GenericSettings.Global;
            }
            // Assigning null empties the slot, and the next read then builds a fresh default
            // instance.
            set { GenericSettings.Global = value; }
        }

        /// <summary>
        /// Application level settings
        /// </summary>
        public ApplicationSettings Application
        {
            // Returns the accessor made by InitSettings, the same object on every read until
            // InitSettings runs again.
            get { return ioApplication; } 
        }

        public ConnectionSettings Connection
        {
            get { return ioConnection; }
        }

        public PortalSettings Portal
        {
            get { return ioPortal; }
        }

        /// <summary>
        /// Obsolete flags every use of this property, but the accessor it returns still reads and
        /// writes the "Remote." keys.
        /// </summary>
        [Obsolete]
        public RemoteSettings Remote 
        {
            get { return ioRemote; }
        }

        #endregion

        protected override void InitSettings()
        {
            // Each accessor gets this instance as its owner. None of them touches Items while
            // being constructed, so the order of these four lines does not matter.
            ioApplication = new ApplicationSettings(this);
            ioConnection = new ConnectionSettings(this);
            ioPortal = new PortalSettings(this);
            ioRemote = new RemoteSettings(this);
        }
        
        #region Inner Classes

        /// <summary>
        /// Used for loading application level settings
        /// </summary>
        public class ApplicationSettings
        {
            #region Fields

            /// <summary>
            /// The owner whose Items holds every value this accessor exposes. Because it is
            /// readonly, an accessor stays bound to one AppSettings for its whole life.
            /// </summary>
            protected readonly AppSettings ioOwner;

            #endregion

            #region Constructor

            /// <summary>
            /// Being protected internal, only code in this assembly or a derived class can create
            /// one, as InitSettings does.
            /// </summary>
            protected internal ApplicationSettings(AppSettings aoOwner)
            {
                ioOwner = aoOwner;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Like StartupPath, EncryptKey, TempPath, OptionPages and PropertiesFile, this
            /// property has no setter, so its key must be filled in Items by other code.
            /// </summary>
            [NonSerializedProperty, DefaultSettingValue("false")]
            public bool Runtime
            {
                // The getter reads the key through AsBool only. The DefaultSettingValue attribute
                // on the property is metadata, and this getter never consults it.
                get { return ioOwner.Items.AsBool["Application.Runtime"]; }
            }

            [NonSerializedProperty, DefaultSettingValue("false")]
            public bool UseMapping
            {
                get { return ioOwner.Items.AsBool["Application.UseMapping"]; }
                set { ioOwner.Items.AsBool["Application.UseMapping"] = value; }
            }

            [DefaultSettingValue("false")]
            public bool EnablePopulateDddws
            {
                get { return ioOwner.Items.AsBool["Application.EnablePopulateDddws"]; }
                set { ioOwner.Items.AsBool["Application.EnablePopulateDddws"] = value; }
            }

            [NonSerializedProperty, DefaultSettingValue("true")]
            public bool UseLocalConnections
            {
                get { return ioOwner.Items.AsBool["Application.UseLocalConnections"]; }
                set { ioOwner.Items.AsBool["Application.UseLocalConnections"] = value; }
            }

            [NonSerializedProperty]
            public string AppConfigFile
            {
                // Computed on every read and never stored in Items. It is the running executable's
                // full path with ".config" appended, so "Foo.exe" yields "Foo.exe.config".
                get { return System.Windows.Forms.Application.ExecutablePath + ".config"; }
            }
            
            /// <summary>
            /// Authentication type of this appline.
            /// </summary>
            public string AuthenticatorType
            {
                get { return ioOwner.Items.AsString["Application.AuthenticatorType"]; }
                set { ioOwner.Items["Application.AuthenticatorType"] = value; }
            }
            
            /// <summary>
            /// Database connection being used in this appline.
            /// </summary>
            [NonSerializedProperty]
        	public Connection Connection 
            {
                get { return (Connection)ioOwner.Items["Application.Connection"]; }
                set { ioOwner.Items["Application.Connection"] = value; }
            }

            [NonSerializedProperty]
            public string StartupPath
            {
                get { return ioOwner.Items.AsString["Application.StartupPath"]; }
            }

            /// <summary>
            /// Application copyright property
            /// </summary>
            public string Copyright 
            {
                get { return ioOwner.Items.AsString["Application.Copyright"]; }
                set { ioOwner.Items["Application.Copyright"] = value; }
            }

            /// <summary>
            /// Application display name
            /// </summary>
            public string DisplayName 
            {
                get { return ioOwner.Items.AsString["Application.DisplayName"]; }
                set { ioOwner.Items["Application.DisplayName"] = value; }
            }

            /// <summary>
            /// Used for generate password used for database connection.
            /// </summary>
            [NonSerializedProperty]
            public string EncryptKey
            {
                get { return ioOwner.Items.AsString["Application.EncryptKey"]; }
            }

            /// <summary>
            /// Determines whether current application is a remote application
            /// </summary>
            [DefaultSettingValue("false")]
            public bool IsRemote
            {
                get { return ioOwner.Items.AsBool["Application.IsRemote"]; }
                set { ioOwner.Items["Application.IsRemote"] = value; }
            }

            public string Libraries
            {
                get { return ioOwner.Items.AsString["Application.Libraries"]; }
                set { ioOwner.Items["Application.Libraries"] = value; }
            }

            [NonSerializedProperty]
            public List<string> LibraryList
            {
                get
                {
                    // Builds the list lazily. While IsEmpty reports nothing under
                    // "Application.LibraryList", a new list is filled by
                    // CollectionUtils.FromString from Libraries and ";", then stored under that
                    // key.
                    if (ioOwner.IsEmpty("Application.LibraryList"))
                    {
                        List<string> llList = new List<string>();
                        CollectionUtils.FromString(
                            ioOwner.Application.Libraries, ";", llList);

                        // After caching, a later change to Libraries is not seen by this getter
                        // unless the "Application.LibraryList" entry is replaced.
                        ioOwner.Items["Application.LibraryList"] = llList;
                    }

                    return (List<string>)ioOwner.Items["Application.LibraryList"];
                }
                set
                {
                    // Replaces the cached list outright. The Libraries string is not updated to
                    // match it.
                    ioOwner.Items["Application.LibraryList"] = value;
                }
            }

            /// <summary>
            /// Application name
            /// </summary>
            public string Name 
            {
                get { return ioOwner.Items.AsString["Application.Name"]; }
                set { ioOwner.Items["Application.Name"] = value; }
            }

            /// <summary>
            /// Used to determine if the application is using table rules
            /// </summary>
            [DefaultSettingValue("false")]
            public bool TableRules
            {
                get { return ioOwner.Items.AsBool["Application.TableRules"]; }
                set { ioOwner.Items["Application.TableRules"] = value; }
            }
            
            /// <summary>
            /// Used to get temporary path 
            /// </summary>
            [NonSerializedProperty]
            public string TempPath
            {
                get { return ioOwner.Items.AsString["Application.TempPath"]; }
            }

            /// <summary>
            /// Application version
            /// </summary>
            public string Version 
            {
                get { return ioOwner.Items.AsString["Application.Version"]; }
                set { ioOwner.Items["Application.Version"] = value; }
            }

            [NonSerializedProperty]
            public Image AboutImage
            {
                // This is a direct cast of the stored object, so a stored null comes back as null
                // and any non-Image value throws InvalidCastException. The other Image properties
                // and MainForm cast the same way.
                get { return (Image)ioOwner.Items["Application.AboutImage"]; }
                set { ioOwner.Items["Application.AboutImage"] = value; }
            }

            /// <summary>
            /// Copyright information, usually displayed in "About"
            /// </summary>
            public string CopyInfo
            {
                get { return ioOwner.Items.AsString["Application.CopyInfo"]; }
                set { ioOwner.Items.AsString["Application.CopyInfo"] = value; }
            }

            public string HelpFileName
            {
                get { return ioOwner.Items.AsString["Application.HelpFileName"]; }
                set { ioOwner.Items.AsString["Application.HelpFileName"] = value; }
            }

            /// <summary>
            /// Used in Splash Form
            /// </summary>
            [NonSerializedProperty]
            public Image LogoImage
            {
                get { return (Image)ioOwner.Items["Application.LogoImage"]; }
                set { ioOwner.Items["Application.LogoImage"] = value; }
            }

            /// <summary>
            /// This property holds instance of main form being used by this application.
            /// This property should be initialized during applications startup
            /// </summary>
            [NonSerializedProperty]
            public Form MainForm
            {
                get { return (Form)ioOwner.Items["Application.MainForm"]; }
                set { ioOwner.Items["Application.MainForm"] = value; }
            }

            /// <summary>
            /// Can be class name or file name
            /// </summary>
            public string MainFormType
            {
                // Stored as plain text. The summary allows a class name or a file name, and this
                // property does not check which one it holds.
                get { return ioOwner.Items.AsString["Application.MainFormType"]; }
                set { ioOwner.Items.AsString["Application.MainFormType"] = value; }
            }

            [NonSerializedProperty]
            public PropertyList OptionPages
            {
                get { return ioOwner.Items.AsPropertyList["Application.OptionPages"]; }
            }

            [NonSerializedProperty]
            public string PropertiesFile
            {
                get { return ioOwner.Items.AsString["Application.PropertiesFile"]; }
            }

            /// <summary>
            /// Used to specify resource files such Message.xml, validations.xml, synclist.xml
            /// </summary>
            public string Resources
            {
                get { return ioOwner.Items.AsString["Application.Resources"]; }
                set { ioOwner.Items["Application.Resources"] = value; }
            }

            [NonSerializedProperty]
            public List<string> ResourceList
            {
                get
                {
                    // Uses the same lazy cache as LibraryList, but reads "Application.Resources"
                    // straight from Items rather than through the Resources property. Both read
                    // the same key.
                    if (ioOwner.IsEmpty("Application.ResourceList"))
                    {
                        List<string> llList = new List<string>();
                        CollectionUtils.FromString(
                            ioOwner.Items.AsString["Application.Resources"], ";", llList);

                        ioOwner.Items["Application.ResourceList"] = llList;
                    }

                    return (List<string>)ioOwner.Items["Application.ResourceList"];
                }
                set
                {
                    // Replacing the list leaves Resources untouched. Likewise, a later change to
                    // Resources does not rebuild a list that is already stored.
                    ioOwner.Items["Application.ResourceList"] = value;
                }
            }

            public string ResourcesType
            {
                get { return ioOwner.Items.AsString["Application.ResourcesType"]; }
                set { ioOwner.Items.AsString["Application.ResourcesType"] = value; }
            }

            /// <summary>
            /// Used to determine whether splash form will displayed during launching
            /// this application
            /// </summary>
            [DefaultSettingValue("true")]
            public bool ShowSplash
            {
                get { return ioOwner.Items.AsBool["Application.ShowSplash"]; }
                set { ioOwner.Items.AsBool["Application.ShowSplash"] = value; }
            }

            /// <summary>
            /// Used in Splash Form
            /// </summary>
            [NonSerializedProperty]
            public Image SplashImage
            {
                get { return (Image)ioOwner.Items["Application.SplashImage"]; }
                set { ioOwner.Items["Application.SplashImage"] = value; }
            }

            /// <summary>
            /// Can be class name or file name
            /// </summary>
            public string SplashFormType
            {
                get { return ioOwner.Items.AsString["Application.SplashFormType"]; }
                set { ioOwner.Items.AsString["Application.SplashFormType"] = value; }
            }

            /// <summary>
            /// Information displayed in Splash Form
            /// </summary>
            public string SplashInfo
            {
                get { return ioOwner.Items.AsString["Application.SplashInfo"]; }
                set { ioOwner.Items.AsString["Application.SplashInfo"] = value; }
            }

            /// <summary>
            /// Used in About Dialog
            /// </summary>
            [NonSerializedProperty]
            public Image VersionImage
            {
                get { return (Image)ioOwner.Items["Application.VersionImage"]; }
                set { ioOwner.Items["Application.VersionImage"] = value; }
            }

            /// <summary>
            /// App Version Info
            /// </summary>
            public string VersionInfo
            {
                get { return ioOwner.Items.AsString["Application.VersionInfo"]; }
                set { ioOwner.Items.AsString["Application.VersionInfo"] = value; }
            }
            
            #endregion
        }

        /// <summary>
        /// Accessor for the "Connection." keys: DBMS name, parameter list and the user's
        /// credentials for the database connection.
        /// </summary>
        public class ConnectionSettings
        {
            #region Fields

            protected readonly AppSettings ioOwner;

            #endregion

            #region Constructor

            protected internal ConnectionSettings(AppSettings aoOwner)
            {
                ioOwner = aoOwner;
            }

            #endregion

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

            /// <summary>
            /// User database connection password
            /// </summary>
            public string Password
            {
                // The password sits in Items like any other string value under
                // "Connection.Password".
                get { return ioOwner.Items.AsString["Connection.Password"]; }
                set { ioOwner.Items["Connection.Password"] = value; }
            }

            /// <summary>
            /// Used to determine whether password should be saved on config file
            /// </summary>
            [DefaultSettingValue("false")]
            public bool SavePassword
            {
                // Only stores the flag. Nothing in this class reads it to decide what gets
                // written.
                get { return ioOwner.Items.AsBool["Connection.SavePassword"]; }
                set { ioOwner.Items["Connection.SavePassword"] = value; }
            }

            /// <summary>
            /// User database connection ID
            /// </summary>
            public string UserId
            {
                get { return ioOwner.Items.AsString["Connection.UserId"]; }
                set { ioOwner.Items["Connection.UserId"] = value; }
            }
        }

        /// <summary>
        /// This is used for portal connection settings stored in "Portal" section of
        /// .config file
        /// </summary>
        public class PortalSettings
        {
            #region Fields

            protected readonly AppSettings ioOwner;

            #endregion

            #region Constructors

            protected internal PortalSettings(AppSettings aoOwner)
            {
                ioOwner = aoOwner;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Uses the same key layout as ConnectionSettings, but under the "Portal." prefix, so
            /// portal values and connection values never share a key.
            /// </summary>
            public string DBMSName
            {
                get { return ioOwner.Items.AsString["Portal.DBMSName"]; }
                set { ioOwner.Items["Portal.DBMSName"] = value; }
            }

            public PropertyList Parameters
            {
                get { return ioOwner.Items.AsPropertyList["Portal.Parameters"]; }
                set { ioOwner.Items["Portal.Parameters"] = value; }
            }

            public string AccessValidationType
            {
                get { return ioOwner.Items.AsString["Portal.AccessValidationType"]; }
                set { ioOwner.Items["Portal.AccessValidationType"] = value; }
            }

            #endregion
        }
        
        /// <summary>
        /// Accessor for the "Remote." keys, reached only through the Obsolete Remote property. It
        /// exposes just IsSyntaxFromServer.
        /// </summary>
        public class RemoteSettings
        {
            #region Fields

            protected readonly AppSettings ioOwner;

            #endregion

            #region Constructors

            protected internal RemoteSettings(AppSettings aoOwner)
            {
                ioOwner = aoOwner;
            }

            #endregion

            #region Properties

            [DefaultSettingValue("false")]
            public bool IsSyntaxFromServer
            {
                get { return ioOwner.Items.AsBool["Remote.IsSyntaxFromServer"]; }
                set { ioOwner.Items["Remote.IsSyntaxFromServer"] = value; }
            }

            #endregion
        }

        #endregion
    }
}
