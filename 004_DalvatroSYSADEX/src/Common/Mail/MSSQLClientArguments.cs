/*
 * Composite format strings for string.Format, one per named xp_sendmail parameter, which callers
 * join into a call; each pattern puts the single quotes around its value itself, so
 * string.Format(Subject, "Report") gives @subject = 'Report'.
 */
namespace Dalvatro.SYSADEX.Common.Mail
{
    /// <summary>
    /// Named arguments of SQL Server's xp_sendmail; {0} takes the value, already quoted for SQL.
    /// </summary>
    internal static class MSSQLClientArguments
    {
        public const string Message = "@message = '{0}'";
        public const string Subject = "@subject = '{0}'";
        public const string To = "@recipients = '{0}'";
        public const string CC = "@copy_recipients = '{0}'";
        public const string BCC = "@blind_copy_recipients = '{0}'";
        public const string Attachments = "@attachments = '{0}'";
        public const string Query = "@query = '{0}'";
        public const string AttachResults = "@attach_results = '{0}'";
        public const string ColumnSeparator = "@separator = '{0}'";
        public const string DataBase = "@dbuse = '{0}'";
        public const string DbUser = "@set_user = '{0}'";
        public const string ShowHeader = "@no_header = '{0}'";
        public const string ShowError = "@echo_error = '{0}'";
    }
}
