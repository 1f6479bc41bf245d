/*
 * Turns a stored license string into a LicenseInfo. CheckLicense reads the "CopyInfo"
 * configuration entry, unwraps it with Password.Deserialize and parses the JSON into CopyInfo.
 * CopyInfo.ToLicenseInfo then judges the expiration date, and GetLicenseStatus sets the overall
 * status. A missing or empty entry, or any exception thrown along that path, returns a LicenseInfo
 * with Error status and one message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration.Install;
using Dalvatro.SYSADEX.Common;
using Newtonsoft.Json;

namespace Dalvatro.SYSADEX.Licenses.Client
{
    public class ExpirationLicenseValidator : ILicenseValidator
    {
        public enum LicenseTypes
        {
            Aluguel = 1,
            Compra = 2,
            Servico = 3
        }

        #region ILicenseValidator Members

        public LicenseInfo CheckLicense(PropertyList aoConfig)
        {
            String lsCopyInfo = aoConfig.AsString["CopyInfo"];

            if (String.IsNullOrEmpty(lsCopyInfo))
            {
                LicenseInfo loLic1 = new LicenseInfo();
                loLic1.Status = LicenseStatus.Error;
                loLic1.Messages = new String[] { "Dados da licença não informados!" }.ToList();
                return loLic1;
            }

            try
            {
                CopyInfo loCopyInfo = CopyInfo.FromJson(Password.Deserialize(lsCopyInfo).Text);
                LicenseInfo loLicense = loCopyInfo.ToLicenseInfo();
                // Overwrites the Valid status set by ToLicenseInfo, so the subclass decides Status
                // while ExpirationStatus keeps the result of the date check.
                loLicense.Status = this.GetLicenseStatus();
                return loLicense;
            }
            catch
            {
                LicenseInfo loLic2 = new LicenseInfo();
                loLic2.Status = LicenseStatus.Error;
                loLic2.Messages = new String[] { "Informações de licença inválidas!" }.ToList();
                return loLic2;
            }
            
            
        }

        #endregion

        #region Must be implemented in each new License

        /// <summary>
        /// Runs only after CopyInfo was parsed; an exception thrown by an override is caught by
        /// CheckLicense and reported as an Error license.
        /// </summary>
        protected virtual LicenseStatus GetLicenseStatus()
        {
            return LicenseStatus.Valid;
        }
        #endregion

        public class CopyInfo
        {
            /// <summary>
            /// Counted in days. The default of 0 gives a warning only on the expiration day itself,
            /// because a later date leaves more than 0 days.
            /// </summary>
            public double WarningTime { get; set; } = 0;

            public LicenseTypes LicenseType { get; set; }

            public DateTime? ExpirationDate { get; set; }

            #region Serialization

            /// <summary>
            /// Serializa a licença
            /// </summary>
            /// <returns>Json com a licença</returns>
            public String ToJson()
            {
                return JsonConvert.SerializeObject(this);
            }
                   
            /// <summary>
            /// Desserializa a copyinfo
            /// </summary>
            /// <param name="json"></param>
            /// <returns></returns>
            public static CopyInfo FromJson(String json)
            {
                return JsonConvert.DeserializeObject<CopyInfo>(json);
            }

            /// <summary>
            /// Realiza validação da expiração
            /// </summary>
            /// <returns></returns>
            public LicenseInfo ToLicenseInfo()
            {
                LicenseInfo loLicense = new LicenseInfo
                {                              
                    ExpirationDate = this.ExpirationDate,
                    Status = LicenseStatus.Valid,
                    ExpirationStatus = LicenseExpiration.Valid,
                    Messages = new List<string>()
                };
                // Kept in the extra data under "LicenseType", the key that
                // LicenseExtensions.GetLicenseType reads back.
                loLicense["LicenseType"] = this.LicenseType;
                
                // A null ExpirationDate means no expiry, so ExpirationStatus stays Valid and no
                // message is added.
                if (this.ExpirationDate.HasValue)
                {
                    // Only calendar dates are compared, so a license that expires today is not yet
                    // Expired.
                    if (this.ExpirationDate.Value.Date < DateTime.Today)
                    {
                        loLicense.ExpirationStatus = LicenseExpiration.Expired;
                        loLicense.Messages.Add("A licença de uso desse Módulo expirou em " +
                            this.ExpirationDate.Value.Date.ToString("dd/MM/yyyy"));
                    }
                    else if ((this.ExpirationDate.Value.Date - DateTime.Today).TotalDays <= this.WarningTime)
                    {
                        // For example, with WarningTime 7, a date 5 days ahead gives 5 <= 7 and
                        // sets Warning, while a date 10 days ahead stays Valid.
                        loLicense.Messages.Add("A licença de uso desse Módulo irá expirar em " +
                            this.ExpirationDate.Value.Date.ToString("dd/MM/yyyy"));
                        loLicense.ExpirationStatus = LicenseExpiration.Warning;
                    }
                }

                return loLicense;
            }
            #endregion

            
        }
    }

}
