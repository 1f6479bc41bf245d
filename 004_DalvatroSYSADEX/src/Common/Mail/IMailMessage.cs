/*
 * Declares an internal mail message contract: subject, body text with an HTML flag, and a boolean
 * recipient check.
 */
namespace Dalvatro.SYSADEX.Common.Mail
{
    interface IMailMessage
    {
        #region Properties
        string Body { get; set; }
        bool IsBodyHtml { get; set; }
        string Subject { get; set; }
        #endregion
        #region Methods
        bool CheckRecipients();

        #endregion
    }
}
