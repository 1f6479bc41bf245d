using System;
using System.Collections.Generic;
using System.Configuration.Install;
using Dalvatro.SYSADEX.Common;
using Newtonsoft.Json;

namespace Dalvatro.SYSADEX.Licenses.Client
{
    [Serializable]
    public class LicenseInfo
    {
        /// <summary>
        /// Dicionário de Informações de uma Licença. Pode ser utilizado para informar dados extras,
        /// como: Data de Expiração, Idmódulo, Tipo, etc.
        /// </summary>
        private Dictionary<string, object> ioData = new Dictionary<string, object>();

        public LicenseStatus Status { get; set; }

        public LicenseExpiration ExpirationStatus { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public List<string> Messages { get; set; }

        /// <summary>
        /// The getter throws KeyNotFoundException for a missing key. The setter adds the key or
        /// overwrites it.
        /// </summary>
        public object this[string asKey]
        {
            get { return ioData[asKey]; }
            set { ioData[asKey] = value; }
        }

        /// <summary>
        /// Data exposes the same dictionary the indexer uses, so changes through either are visible
        /// in both.
        /// </summary>
        public Dictionary<string, object> Data { get { return ioData; } }

        /// <summary>
        /// Usable only when both Status and ExpirationStatus are Valid or Warning. Error or Expired
        /// in either one blocks use.
        /// </summary>
        public Boolean CanUse
        {
            get { return (Status == LicenseStatus.Valid || Status == LicenseStatus.Warning) && (ExpirationStatus == LicenseExpiration.Valid || ExpirationStatus == LicenseExpiration.Warning); }
        }

        /// <summary>
        /// Also true for Warning states, so a license can be usable and still need attention.
        /// </summary>
        public Boolean NeedsAtention
        {
            get { return Status != LicenseStatus.Valid || ExpirationStatus != LicenseExpiration.Valid; }
        }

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
        /// Desserializa a informação de licença
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static LicenseInfo FromJson(String json)
        {
            return JsonConvert.DeserializeObject<LicenseInfo>(json);
        }
        #endregion
    }
}
