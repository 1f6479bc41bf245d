namespace Dalvatro.SYSADEX.Common.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Queries {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Queries() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Dalvatro.SYSADEX.Common.Properties.Queries", typeof(Queries).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string sqlChangePassword {
            get {
                return ResourceManager.GetString("sqlChangePassword", resourceCulture);
            }
        }
        
        internal static string sqlGetAllParams {
            get {
                return ResourceManager.GetString("sqlGetAllParams", resourceCulture);
            }
        }
        
        internal static string sqlGetParamValue {
            get {
                return ResourceManager.GetString("sqlGetParamValue", resourceCulture);
            }
        }
        
        internal static string sqlGetUserByEmail {
            get {
                return ResourceManager.GetString("sqlGetUserByEmail", resourceCulture);
            }
        }
        
        internal static string sqlGetUserById {
            get {
                return ResourceManager.GetString("sqlGetUserById", resourceCulture);
            }
        }
        
        internal static string sqlGetUserByLogin {
            get {
                return ResourceManager.GetString("sqlGetUserByLogin", resourceCulture);
            }
        }
        
        internal static string sqlGetUserByNickname {
            get {
                return ResourceManager.GetString("sqlGetUserByNickname", resourceCulture);
            }
        }
        
        internal static string sqlInsertConexao {
            get {
                return ResourceManager.GetString("sqlInsertConexao", resourceCulture);
            }
        }
        
        internal static string sqlIsInternalUser {
            get {
                return ResourceManager.GetString("sqlIsInternalUser", resourceCulture);
            }
        }
        
        internal static string sqlLoadUserVariables {
            get {
                return ResourceManager.GetString("sqlLoadUserVariables", resourceCulture);
            }
        }
        
        internal static string sqlLoadVariablesTemplate {
            get {
                return ResourceManager.GetString("sqlLoadVariablesTemplate", resourceCulture);
            }
        }
        
        internal static string sqlMSSId {
            get {
                return ResourceManager.GetString("sqlMSSId", resourceCulture);
            }
        }
        
        internal static string sqlOracleId {
            get {
                return ResourceManager.GetString("sqlOracleId", resourceCulture);
            }
        }
        
        internal static string sqlUpdateConexao {
            get {
                return ResourceManager.GetString("sqlUpdateConexao", resourceCulture);
            }
        }
        
        internal static string sqlUpdateLastAccess {
            get {
                return ResourceManager.GetString("sqlUpdateLastAccess", resourceCulture);
            }
        }
    }
}
