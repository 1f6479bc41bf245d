namespace Dalvatro.SYSADEX.Common.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Dalvatro.SYSADEX.Common.Properties.Messages", typeof(Messages).Assembly);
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
        
        internal static string CannotChangeConnectionString {
            get {
                return ResourceManager.GetString("CannotChangeConnectionString", resourceCulture);
            }
        }
        
        internal static string CannotChangeDBMS {
            get {
                return ResourceManager.GetString("CannotChangeDBMS", resourceCulture);
            }
        }
        
        internal static string CannotConvertSqlParams {
            get {
                return ResourceManager.GetString("CannotConvertSqlParams", resourceCulture);
            }
        }
        
        internal static string CannotConvertToSqlAny {
            get {
                return ResourceManager.GetString("CannotConvertToSqlAny", resourceCulture);
            }
        }
        
        internal static string Db1205 {
            get {
                return ResourceManager.GetString("Db1205", resourceCulture);
            }
        }
        
        internal static string Db151 {
            get {
                return ResourceManager.GetString("Db151", resourceCulture);
            }
        }
        
        internal static string Db229 {
            get {
                return ResourceManager.GetString("Db229", resourceCulture);
            }
        }
        
        internal static string Db233 {
            get {
                return ResourceManager.GetString("Db233", resourceCulture);
            }
        }
        
        internal static string Db2601 {
            get {
                return ResourceManager.GetString("Db2601", resourceCulture);
            }
        }
        
        internal static string Db2627 {
            get {
                return ResourceManager.GetString("Db2627", resourceCulture);
            }
        }
        
        internal static string Db3621 {
            get {
                return ResourceManager.GetString("Db3621", resourceCulture);
            }
        }
        
        internal static string Db513 {
            get {
                return ResourceManager.GetString("Db513", resourceCulture);
            }
        }
        
        internal static string Db515 {
            get {
                return ResourceManager.GetString("Db515", resourceCulture);
            }
        }
        
        internal static string Db547 {
            get {
                return ResourceManager.GetString("Db547", resourceCulture);
            }
        }
        
        internal static string DbErrorException {
            get {
                return ResourceManager.GetString("DbErrorException", resourceCulture);
            }
        }
        
        internal static string DBMSInfoIsMissing {
            get {
                return ResourceManager.GetString("DBMSInfoIsMissing", resourceCulture);
            }
        }
        
        internal static string errCantStartService {
            get {
                return ResourceManager.GetString("errCantStartService", resourceCulture);
            }
        }
        
        internal static string errCantStopService {
            get {
                return ResourceManager.GetString("errCantStopService", resourceCulture);
            }
        }
        
        internal static string errDataParameterIsMissing {
            get {
                return ResourceManager.GetString("errDataParameterIsMissing", resourceCulture);
            }
        }
        
        internal static string errFieldNotFound {
            get {
                return ResourceManager.GetString("errFieldNotFound", resourceCulture);
            }
        }
        
        internal static string errInvalidDecryptedState {
            get {
                return ResourceManager.GetString("errInvalidDecryptedState", resourceCulture);
            }
        }
        
        internal static string errInvalidDESKeyIV {
            get {
                return ResourceManager.GetString("errInvalidDESKeyIV", resourceCulture);
            }
        }
        
        internal static string errInvalidDictionaryKey {
            get {
                return ResourceManager.GetString("errInvalidDictionaryKey", resourceCulture);
            }
        }
        
        internal static string errInvalidEncryptState {
            get {
                return ResourceManager.GetString("errInvalidEncryptState", resourceCulture);
            }
        }
        
        internal static string errInvalidPassword {
            get {
                return ResourceManager.GetString("errInvalidPassword", resourceCulture);
            }
        }
        
        internal static string errInvalidPortalConfiguration {
            get {
                return ResourceManager.GetString("errInvalidPortalConfiguration", resourceCulture);
            }
        }
        
        internal static string errIsNull {
            get {
                return ResourceManager.GetString("errIsNull", resourceCulture);
            }
        }
        
        internal static string errIsTrue {
            get {
                return ResourceManager.GetString("errIsTrue", resourceCulture);
            }
        }
        
        internal static string errNoRowsReturned {
            get {
                return ResourceManager.GetString("errNoRowsReturned", resourceCulture);
            }
        }
        
        internal static string errNotEmpty {
            get {
                return ResourceManager.GetString("errNotEmpty", resourceCulture);
            }
        }
        
        internal static string errNotNull {
            get {
                return ResourceManager.GetString("errNotNull", resourceCulture);
            }
        }
        
        internal static string errNotNullParameter {
            get {
                return ResourceManager.GetString("errNotNullParameter", resourceCulture);
            }
        }
        
        internal static string errObjectTypeNotFound {
            get {
                return ResourceManager.GetString("errObjectTypeNotFound", resourceCulture);
            }
        }
        
        internal static string errPropertyIndexOutOfRange {
            get {
                return ResourceManager.GetString("errPropertyIndexOutOfRange", resourceCulture);
            }
        }
        
        internal static string errUnexpectedNode {
            get {
                return ResourceManager.GetString("errUnexpectedNode", resourceCulture);
            }
        }
        
        internal static string errUserNotAuthenticated {
            get {
                return ResourceManager.GetString("errUserNotAuthenticated", resourceCulture);
            }
        }
        
        internal static string EvenNumberOfParamsExpected {
            get {
                return ResourceManager.GetString("EvenNumberOfParamsExpected", resourceCulture);
            }
        }
        
        internal static string MalformedSql {
            get {
                return ResourceManager.GetString("MalformedSql", resourceCulture);
            }
        }
        
        internal static string NoTransactionStarted {
            get {
                return ResourceManager.GetString("NoTransactionStarted", resourceCulture);
            }
        }
        
        internal static string RecordNotFound {
            get {
                return ResourceManager.GetString("RecordNotFound", resourceCulture);
            }
        }
        
        internal static string System_Array {
            get {
                return ResourceManager.GetString("System_Array", resourceCulture);
            }
        }
        
        internal static string System_Boolean {
            get {
                return ResourceManager.GetString("System_Boolean", resourceCulture);
            }
        }
        
        internal static string System_Collections_IDictionary {
            get {
                return ResourceManager.GetString("System_Collections_IDictionary", resourceCulture);
            }
        }
        
        internal static string System_Collections_IList {
            get {
                return ResourceManager.GetString("System_Collections_IList", resourceCulture);
            }
        }
        
        internal static string System_Double {
            get {
                return ResourceManager.GetString("System_Double", resourceCulture);
            }
        }
        
        internal static string System_Int16 {
            get {
                return ResourceManager.GetString("System_Int16", resourceCulture);
            }
        }
        
        internal static string System_Int32 {
            get {
                return ResourceManager.GetString("System_Int32", resourceCulture);
            }
        }
        
        internal static string System_Int64 {
            get {
                return ResourceManager.GetString("System_Int64", resourceCulture);
            }
        }
        
        internal static string System_Object {
            get {
                return ResourceManager.GetString("System_Object", resourceCulture);
            }
        }
        
        internal static string System_String {
            get {
                return ResourceManager.GetString("System_String", resourceCulture);
            }
        }
        
        internal static string Dalvatro_SYSADEX_Common_PropertyList {
            get {
                return ResourceManager.GetString("Dalvatro_SYSADEX_Common_PropertyList", resourceCulture);
            }
        }
    }
}
