/*
 * Carries the timestamp service address and credentials that the signers read.
 */
namespace FileSigning 
{ 
    public class TimestampInfo
    { 
        public string providerName;
        public string serviceUrl;
        public string userName { get; set; }
        public string password { get; set; }
    }
}
