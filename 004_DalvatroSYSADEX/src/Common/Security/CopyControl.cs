/*
 * Builds a copy-control object from settings and answers whether the copy may run. Configure
 * checks the keys, then LoadCopyInfo decodes the base64 CopyInfo, may split off a "__V" part that
 * names a license path for a LicenseManager, decrypts the rest with EncryptKey and reads demo or
 * owner attributes from it. A demo copy gets an expiration date recovered from its numeric code
 * with ControlKey. A registered copy needs the owner's digest under ControlKey to equal its code.
 * Check combines IsValid with the license manager's verdict, then either transfers to
 * InvalidLicenseUrl or throws InvalidLicenseException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalvatro.SYSADEX.Util;
using Dalvatro.SYSADEX.Licenses.Client;

namespace Dalvatro.SYSADEX.Common.Security
{
	/// <summary>
	/// Instances come only from Configure, because the constructor is private.
	/// </summary>
	public class CopyControl
	{
		public const string InvalidLicenseUrlKey = "Application.InvalidLicenseUrl";
		public const string ApplicationCopyInfoKey = "Application.CopyInfo";
		public const string ApplicationDemoNameKey = "Application.DemoName";


		private const string DefaultDemoName = "CÓPIA DE AVALIAÇÃO";
		private const string DefaultInvalidUrl = "~/InvalidLicense.aspx";
		/// <summary>
		/// Each digit is a 1-based position into the eight-character decoded value; CheckDemoCode
		/// reads those positions in this order to rebuild the date text.
		/// </summary>
		private const string SYSADEX_DATEMASK = "42618753";
		private const int SYSADEX_MAXFREEDAYS = 210;
		private const long KEY_MIN = 999999;
		private const long KEY_MAX = 99999999;

		private CopyAttributes ioAttrib = CopyAttributes.Empty;
		/// <summary>
		/// Counts cached Freedays reads. When it reaches MAX_REQUEST_COUNT the value is recomputed,
		/// so a change of day is noticed after about ten thousand reads.
		/// </summary>
		private long checkCount = 0;
		private const long MAX_REQUEST_COUNT = 10000;
		private int? iiFreedays = null;
		private long ilControlKey = 0;
		private string invalidPath = null;

		private CopyControl() { }

		public string InvalidLicenseUrl { get; private set; }

		public string DemoName { get; private set; }

		public string Owner { get; private set; }

		public bool Demo { get; private set; }

		public string Code { get; private set; }

		public LicenseInfo LicenseInfo { get; private set; }

		private LicenseManager ioLicenseManager = null;

		public int Freedays
		{
			get
			{
				if (iiFreedays == null || checkCount >= MAX_REQUEST_COUNT)
				{
					checkCount = 0;
					// -1 means no date, already expired, or more than SYSADEX_MAXFREEDAYS days
					// away; expiring today gives 0, which is still valid.
					iiFreedays = -1;

					if (ExpirationDate != null)
					{
						DateTime liHoje = DateTime.Today;
						DateTime date = (DateTime)ExpirationDate;
						if (date >= liHoje)
						{
							// For example, an ExpirationDate 10 days after today gives 10, while
							// one 211 days ahead goes past the limit and gives -1.
							iiFreedays = (int)((TimeSpan)(date - liHoje)).Days;
							if (iiFreedays < 0 || iiFreedays > SYSADEX_MAXFREEDAYS)
								iiFreedays = -1;
						}
					}
				}
				else
					checkCount++;
				return (int)iiFreedays;
			}
		}

		public DateTime? ExpirationDate { get; private set; }

		public bool Registered { get; protected set; }

		public bool IsValid
		{
			get
			{
				// && binds tighter than ||. A registered copy is valid whatever its days, and a
				// demo copy is valid while Freedays is not negative.
				return Registered || Demo && Freedays >= 0;
			}
		}

		public static CopyControl Configure(string asControlKey, string asEncryptKey)
		{
			return Configure(new CopyControlOptions()
				{
					ControlKey = asControlKey,
					EncryptKey = asEncryptKey,
					InvalidLicenseUrl = GenericSettings.Global.Items.AsString[InvalidLicenseUrlKey],
					CopyInfo = GenericSettings.Global.Items.AsString[ApplicationCopyInfoKey],
					DemoName = GenericSettings.Global.Items.AsString[ApplicationDemoNameKey]
				 });
		}

		public static CopyControl Configure(CopyControlOptions aoOptions)
		{
			if (String.IsNullOrWhiteSpace(aoOptions.ControlKey))
				throw new Exception("CopyControl.Configure: missing value for \"ControlKey\"");
			if (String.IsNullOrWhiteSpace(aoOptions.EncryptKey))
				throw new Exception("CopyControl.Configure: missing value for \"EncryptKey\"");
			if (String.IsNullOrWhiteSpace(aoOptions.CopyInfo))
				throw new Exception("CopyControl.Configure: missing value for \"CopyInfo\"");

			CopyControl result = new CopyControl()
			{
				ControlKey = aoOptions.ControlKey,
				EncryptKey = aoOptions.EncryptKey,
				InvalidLicenseUrl = String.IsNullOrWhiteSpace(aoOptions.InvalidLicenseUrl) ? DefaultInvalidUrl : aoOptions.InvalidLicenseUrl,
				DemoName = String.IsNullOrWhiteSpace(aoOptions.DemoName) ? DefaultDemoName : aoOptions.DemoName,
				CopyInfo = aoOptions.CopyInfo
			};

			result.LoadCopyInfo();
			return result;
		}

		public bool Check(System.Web.HttpServerUtility aoServer = null)
		{
			bool valid = IsValid;
			if (!valid)
			{
				if (aoServer != null)
					aoServer.Transfer(InvalidLicenseUrl);
				else
					throw new InvalidLicenseException();
				
			}
			// The license manager is asked only for non-demo copies. Its answer replaces
			// LicenseInfo, and on refusal its first message becomes the exception text.
			if (ioLicenseManager != null && !Demo)
			{
				LicenseInfo loLicense = ioLicenseManager.Check(GenericSettings.Global.Items);
				LicenseInfo = loLicense;
				if (!loLicense.CanUse)
					if (aoServer != null)
						aoServer.Transfer(InvalidLicenseUrl);
					else
						throw new InvalidLicenseException(loLicense.Messages[0]);
			}
			return valid;
		}

		public string ControlKey
		{
			get { return Convert.ToString(ilControlKey); }
			private set
			{
				// Non-numeric text makes Convert.ToInt64 throw. "1000000" is accepted, while
				// "999998" is below KEY_MIN and rejected.
				Int64 value64 = Convert.ToInt64(value);
				if (value64 < KEY_MIN || value64 > KEY_MAX)
					throw new ArgumentException("O valor da chave de controle deve estar entre " +
												KEY_MIN.ToString() + " e " + KEY_MAX.ToString());
				ilControlKey = value64;
			}
		}

		protected string EncryptKey { get; private set; }

		protected string CopyInfo { get; private set; }

		protected void LoadCopyInfo()
		{
			invalidPath = String.IsNullOrWhiteSpace(InvalidLicenseUrl) ? null : Path.GetFileName(InvalidLicenseUrl);
			try
			{
				string lsDigest = Cryptography.FromBase64(CopyInfo);
				var idx = lsDigest.IndexOf("__V");
				// The test is idx > 0, so a "__V" at position 0 is not split off, and the whole
				// text is passed to decryption.
				if (idx > 0)
				{
					string lsLic = lsDigest.Substring(idx);
					if (!String.IsNullOrEmpty(lsLic))
					{
						string lsLicensePath = StringUtils.GetKeyValue(lsLic, "__V", ";");
						// Cuts from "__V" to the end, so only the text before it is decrypted.
						lsDigest = lsDigest.Remove(lsDigest.IndexOf("__V"));
						ioLicenseManager = new LicenseManager(lsLicensePath);
					}
				}

				string lsDecrypted = Cryptography.Decode(lsDigest, EncryptKey);
				CopyAttributes loAttrib = CopyAttributes.FromString(lsDecrypted);
				Demo = loAttrib.Demo;
				if (Demo)
				{
					Registered = false;
					ExpirationDate = CheckDemoCode(loAttrib.Code);
					Owner = DemoName;
				}
				else
				{
					Registered = CheckOwnerCode(loAttrib.Owner, loAttrib.Code);
					ExpirationDate = null;
					Owner = loAttrib.Owner;
				}
				Code = loAttrib.Code;
				LicenseInfo = new LicenseInfo()
				{
					Status = LicenseStatus.Valid,
					ExpirationStatus = LicenseExpiration.Valid
				};

			}
			catch (Exception ex)
			{
				// Any failure above, including bad base64, a bad demo code or an impossible date,
				// leaves the copy neither demo nor registered. IsValid is then false, and Check
				// rejects it.
				Demo = false;
				Registered = false;
				ExpirationDate = null;
				Owner = DemoName;
				Logger.Log(this).Error(ex);
			}
		}

		protected DateTime? CheckDemoCode(string asCode)
		{
			// Undoes the encoding in steps: subtract the key, require divisibility, divide, XOR
			// with the key, then reorder the digits by the mask. With key 1000000 and code
			// 5000000: 4000000 divides evenly, 4 XOR 1000000 = 1000004. Because ControlKey is at
			// least 999999, the modulo never divides by zero.
			Int64 liVal = Convert.ToInt64(asCode);
			Int64 liKey = Convert.ToInt64(ControlKey);

			liVal -= liKey;
			if (liVal % liKey == 0) // divisible -> valid date
			{
				int li;
				string lsMask = "";    // numeric string mask

				liVal /= liKey;
				liVal ^= liKey;
				string lsValue = StringUtils.ToString(liVal, 8);
				for (int i = 0; i < 8; i++)
				{
					li = Convert.ToInt32(SYSADEX_DATEMASK.Substring(i, 1));
					lsMask += lsValue.Substring(li - 1, 1);
				}
				//dd/mm/aaaa
				return new DateTime(Convert.ToInt32(lsMask.Substring(4, 4)),
													 Convert.ToInt32(lsMask.Substring(2, 2)),
													 Convert.ToInt32(lsMask.Substring(0, 2)));
			}
			return null;
		}

		protected bool CheckOwnerCode(string asOwner, string asCode)
		{
			// The comparison is exact, ordinal string equality, with no trimming or case folding.
			string code = Cryptography.ToDigest(asOwner, ControlKey);
			return code == asCode;
		}
	}
}
