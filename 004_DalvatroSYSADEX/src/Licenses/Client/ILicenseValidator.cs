using Dalvatro.SYSADEX.Common;

namespace Dalvatro.SYSADEX.Licenses.Client
{
    /// <summary>
    /// Defines an interface that exposes the license functions to the clients. It follows
    /// a façade pattern.
    /// </summary>
    /// <seealso cref="LicenseInfo"/>
    public interface ILicenseValidator
    {
        /// <summary>
        /// Check if a license is valid and returns the contents
        /// of a license as License Information.
        /// </summary>
        /// <remarks>
        /// Before attempting to check the license, the license
        /// validator will try to read the LicenseFilePath from
        /// the configuration specified.
        /// </remarks>
        /// <param name="aoConfig">A configurationlist that will set
        /// the override some settings defined bu the default constuctor.</param>
        /// <returns>A <see cref="LicenseInfo"/> type which is compred of
        /// Status and Expiration.</returns>
        LicenseInfo CheckLicense(PropertyList aoConfig);
    }

    /// <summary>
    /// Describes the general status of the license.
    /// </summary>
    public enum LicenseStatus
    {
        /// <summary>
        /// Identifies that the license is an accepted license.
        /// </summary>
        /// <remarks>It should always be accompanied by a 
        /// <see cref="LicenseExpiration.Valid"/> status.</remarks>
        Valid = 1,
        /// <summary>
        /// Identifies that the license is accepted.
        /// </summary>
        /// <remarks>It should always be accompanied by a
        /// <see cref="LicenseExpiration.Warning"/> status</remarks>
        Warning = 2,
        /// <summary>
        /// Identifies that the status of the license is
        /// outstanding and should not be accepted
        /// </summary>
        /// <remarks>It should always be accompanied by a
        /// <see cref="LicenseExpiration.Expired"/> status</remarks>
        Blocked = 3,
        /// <summary>
        /// Identifies that the license is invalid.
        /// </summary>
        /// <remarks>It may be accompanied by a <see cref="LicenseExpiration.Error"/>
        /// status, however in the case of errors the status message provided for
        /// the expiration and the general status are usually different. And some times
        /// nto at all</remarks>
        Error = 4
    }

    /// <summary>
    /// Describes the expiration status of a license.
    /// </summary>
    /// <remarks>It is a cplementary status and should not be used alone
    /// but alongside with <see cref="LicenseStatus"/></remarks>
    public enum LicenseExpiration
    {
        /// <summary>
        /// Identifies the license has not expired or been violated
        /// any referenced terms and conditions.
        /// </summary>
        Valid = 1,
        /// <summary>
        /// Identifies the liecnse is still valid but will expire
        /// very soon. It is used mostly in evaluation license.
        /// </summary>
        Warning = 2,
        /// <summary>
        /// Identifies the boundary date of the license has expired.
        /// It should be accompanied by a <see cref="LicenseStatus.Blocked"/>
        /// status indicator.
        /// </summary>
        Expired = 3,
        /// <summary>
        /// Identifies there was an error and it may be accompanied by
        /// a <see cref="LicenseStatus.Error"/> status with an appropieate
        /// message.
        /// </summary>
        Error = 4
    }
}
