/*
 * A plain set of fields read by Configure. ControlKey, EncryptKey and CopyInfo must not be blank
 * there.
 */
namespace Dalvatro.SYSADEX.Common.Security
{
	public class CopyControlOptions
	{
		public string ControlKey; 
		public string EncryptKey;
		public string DemoName;
		public string[] WhiteList;
		public string CopyInfo;
		public string InvalidLicenseUrl;
		
	}
}
