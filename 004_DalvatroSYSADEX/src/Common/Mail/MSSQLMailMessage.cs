/*
 * Models an e-mail message with recipients, attachments, body, subject and an optional query, and
 * sends it through SQL Server's xp_sendmail procedure. MSSQLClient's constructor prepares an OleDb
 * connection to the master database. Send first checks that at least one recipient exists. It then
 * renders the message as an argument list with ConvertMessageToParms and executes 'EXEC
 * xp_sendmail' followed by that list. Address and attachment collections wrap plain strings and
 * are joined with ';' when rendered. Each Send opens and closes the same connection, so one client
 * can send several messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using Dalvatro.SYSADEX.Data;
using System.Management;
using Dalvatro.SYSADEX.Common.Properties;
using Dalvatro.SYSADEX.Util;

namespace Dalvatro.SYSADEX.Common.Mail
{
    /// <summary>
    /// Wraps one recipient string unchanged; ToString returns it as given, and that text is what
    /// reaches the xp_sendmail argument list.
    /// </summary>
    public class MSSQLMailAdress
    {
        private string isAddress;

        public MSSQLMailAdress(string asAddress)
        {
            isAddress = asAddress;
        }

        public override string ToString()
        {
            return isAddress;
        }
    }

    /// <summary>
    /// Recipient list whose string form supplies the To, CC and BCC arguments; Add(string) wraps
    /// each address for the caller.
    /// </summary>
    public class MSSQLMailAdressCollection : Collection<MSSQLMailAdress>
    {
        public MSSQLMailAdressCollection()
        {
        }

        public void Add(string asAddress)
        {
            base.Add(new MSSQLMailAdress(asAddress));
        }

        /// <summary>
        /// Uses ';' as the default separator, the same one ConvertMessageToParms passes explicitly.
        /// </summary>
        public override string ToString()
        {
            return ToString(";");
        }

        /// <summary>
        /// Delegates to CollectionUtils.ToString over the wrapped items; the client never renders
        /// an empty list because ConvertMessageToParms skips collections with no entries.
        /// </summary>
        public string ToString(string asSeparator)
        {
            return CollectionUtils.ToString((IList)this.Items, asSeparator);
        }
    }

    /// <summary>
    /// Wraps one attachment file path string; ToString returns it unchanged for the attachments
    /// argument.
    /// </summary>
    public class MSSQLMailAttachment
    {
        private string isFile;

        public MSSQLMailAttachment(string asFile)
        {
            isFile = asFile;
        }

        public override string ToString()
        {
            return isFile;
        }

    }

    public class MSSQLMailAttachmentCollection : Collection<MSSQLMailAttachment>
    {
        public MSSQLMailAttachmentCollection()
        {
        }

        public void Add(string asFilePath)
        {
            base.Add(new MSSQLMailAttachment(asFilePath));
        }

        public override string ToString()
        {
            return ToString(";");
        }

        public string ToString(string asSeparator)
        {
            return CollectionUtils.ToString((IList)this.Items, asSeparator);
        }
    }

    /// <summary>
    /// Optional query settings for xp_sendmail. Only the text is fixed at construction.
    /// AttachResults defaults to false, ShowHeader to true and ShowError to true. ColumnSeparator,
    /// DbUser and DataBase stay null and are then omitted from the arguments.
    /// </summary>
    public class MSSQLMailQuery
    {
        private string isQueryText;
        private string isSeparator;
        private bool ibAttachResults = false;
        private bool ibShowHeader = true;
        private bool ibShowError = true;
        private string isDBUser;
        private string isDataBase;

        public MSSQLMailQuery(string asQuery)
        {
            isQueryText = asQuery;
        }

        public bool AttachResults
        {
            get { return ibAttachResults; }
            set { ibAttachResults = value; }
        }

        public bool ShowHeader
        {
            get { return ibShowHeader; }
            set { ibShowHeader = value; }
        }

        public string Text
        {
            get { return isQueryText; }
        }

        public string ColumnSeparator
        {
            get { return isSeparator; }
            set { isSeparator = value; }
        }

        public bool ShowError
        {
            get { return ibShowError; }
            set { ibShowError = value; }
        }

        public string DbUser
        {
            get { return isDBUser; }
            set { isDBUser = value; }
        }

        public string DataBase
        {
            get { return isDataBase; }
            set { isDataBase = value; }
        }
    }

    /// <summary>
    /// Message content consumed by MSSQLClient.Send. The four collections are created once per
    /// instance and exposed without setters, so callers fill them with Add instead of replacing
    /// them.
    /// </summary>
    public class MSSQLMailMessage : IMailMessage, IDisposable
    {
        private MSSQLMailAttachmentCollection ioAttachments = new MSSQLMailAttachmentCollection();
        private MSSQLMailAdressCollection ioTo = new MSSQLMailAdressCollection();
        private MSSQLMailAdressCollection ioCC = new MSSQLMailAdressCollection();
        private MSSQLMailAdressCollection ioBCC = new MSSQLMailAdressCollection();
        private string isBody;
        private string isSubject;

        private bool ibHTML;
        private MSSQLMailQuery ioQuery;

        public string Body
        {
            get { return isBody; }
            set { isBody = value; }
        }

        public bool IsBodyHtml
        {
            get { return ibHTML; }
            set { ibHTML = value; }
        }

        public string Subject
        {
            get { return isSubject; }
            set { isSubject = value; }
        }

        /// <summary>
        /// Verifies that the message has at least one recipient
        /// </summary>
        /// <returns>TRUE if at least one recipient are present, FALSE if not</returns>
        public bool CheckRecipients()
        {
            // CC and BCC count as recipients too, so a message with only a BCC entry passes.
            if (To.Count == 0 && CC.Count == 0 && BCC.Count == 0)
                return false;
            else 
                return true;
        }

        public MSSQLMailQuery Query
        {
            get { return ioQuery; }
            set { ioQuery = value; }
        }

        public MSSQLMailAttachmentCollection Attachments
        {
            get { return ioAttachments; }
        }

        public MSSQLMailAdressCollection To
        {
            get { return ioTo; }
        }

        public MSSQLMailAdressCollection CC
        {
            get { return ioCC; }
        }

        public MSSQLMailAdressCollection BCC
        {
            get { return ioBCC; }
        }

        #region IDisposable Members

        /// <summary>
        /// Drops the query and empties the attachments; recipients, subject and body are left as
        /// they are.
        /// </summary>
        public void Dispose()
        {
            Query = null;
            Attachments.Clear();
        }

        #endregion
    }

    /// <summary>
    /// Holds one connection, configured at construction and reused by every Send call.
    /// </summary>
    public class MSSQLClient : IDisposable
    {
        private const string PROCEDURE = "xp_sendmail";
        private Connection ioConnection;
        private const string DBMS = "OleDb";

        public MSSQLClient(string asServer, string asUserId, string asPassWord)
        {
            // The DBMS entry named by the DBMS constant must be registered with Connection, or
            // construction stops with ConnectionException.
            DBMSInfo loDBMS = Connection.GetDBMSInfo(DBMS);
            if (loDBMS == null)
                throw new ConnectionException("DBMS não definido!");

            // Always targets the master database; for example, server S1 and user u yield
            // 'Database=master;User Id=u;Provider=sqloledb;Data Source=S1;Password=...'.
            string lsConnectionString = "Database={0};"+
                              "User Id={1};"+
                              "Provider=sqloledb;"+
                              "Data Source={2};"+
                              "Password={3}";
            lsConnectionString = string.Format(lsConnectionString, "master", asUserId, asServer, asPassWord);

            ioConnection = new Connection(loDBMS);

            string[] lasProperties = null;
            // Splitting on ';' turns each key=value pair into one array entry for PropertyList, so
            // the supplied server, user and password values must not contain ';'.
            StringUtils.ParseToArray(ref lasProperties, lsConnectionString, ";");

            PropertyList loProperties = new PropertyList(lasProperties);

            if (loProperties == null)
                throw new ConnectionException("Os parâmetros de conexão não foram definidos!");
            // Existing properties are cleared first, so only the pairs built here configure the
            // connection.
            ioConnection.Properties.Clear();
            ioConnection.Properties.AddRange(loProperties);
        }

        private static string SqlText(string asValue)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, e.g.
            // O'Brien becomes O''Brien; null stays null.
            return asValue == null ? null : asValue.Replace("'", "''");
        }

        /// <summary>
        /// Builds the text that follows 'EXEC xp_sendmail'. Message and Subject always come first.
        /// Every later argument is added only when present and starts with a comma, so the result
        /// neither starts nor ends with a comma. Each format string comes from MSSQLClientArguments
        /// and receives one value.
        /// </summary>
        private string ConvertMessageToParms(MSSQLMailMessage aoMessage)
        {
            StringBuilder lo = new StringBuilder();

            lo.Append(string.Format(MSSQLClientArguments.Message, SqlText(aoMessage.Body)));
            lo.Append(",");
            lo.AppendLine(string.Format(MSSQLClientArguments.Subject, SqlText(aoMessage.Subject)));

            if (aoMessage.To.Count > 0)
            {
                // Addresses are joined with ';' before escaping, so a single argument carries
                // every recipient of that kind.
                string lsList = aoMessage.To.ToString(";");
                lo.Append(",");
                lo.AppendLine(string.Format(MSSQLClientArguments.To, SqlText(lsList)));
            }

            if (aoMessage.CC.Count > 0)
            {
                string lsList = aoMessage.CC.ToString(";");
                lo.Append(",");
                lo.AppendLine(string.Format(MSSQLClientArguments.CC, SqlText(lsList)));
            }

            if (aoMessage.BCC.Count > 0)
            {
                string lsList = aoMessage.BCC.ToString(";");
                lo.Append(",");
                lo.AppendLine(string.Format(MSSQLClientArguments.BCC, SqlText(lsList)));
            }

            if (aoMessage.Attachments.Count > 0)
            {
                string lsList = aoMessage.Attachments.ToString(";");
                lo.Append(",");
                lo.AppendLine(string.Format(MSSQLClientArguments.Attachments, SqlText(lsList)));
            }

            if (aoMessage.Query != null)
            {


                lo.Append(",");
                lo.AppendLine(string.Format(MSSQLClientArguments.Query, SqlText(aoMessage.Query.Text)));
                lo.Append(",");
                // Booleans are written as upper-case TRUE or FALSE through ToString().ToUpper().
                lo.AppendLine(string.Format(MSSQLClientArguments.AttachResults, aoMessage.Query.AttachResults.ToString().ToUpper()));

                // These three settings are included only when non-empty; an empty string is
                // treated the same as null.
                if (!string.IsNullOrEmpty(aoMessage.Query.ColumnSeparator))
                {
                    lo.Append(",");
                    lo.AppendLine(string.Format(MSSQLClientArguments.ColumnSeparator, SqlText(aoMessage.Query.ColumnSeparator)));
                }
                if (!string.IsNullOrEmpty(aoMessage.Query.DataBase))
                {
                    lo.Append(",");
                    lo.AppendLine(string.Format(MSSQLClientArguments.DataBase, SqlText(aoMessage.Query.DataBase)));
                }
                if (!string.IsNullOrEmpty(aoMessage.Query.DbUser))
                {
                    lo.Append(",");
                    lo.AppendLine(string.Format(MSSQLClientArguments.DbUser, SqlText(aoMessage.Query.DbUser)));
                }


                lo.Append(",");
                // ShowHeader is written inverted: a value of true produces FALSE.
                lo.AppendLine(string.Format(MSSQLClientArguments.ShowHeader, (!aoMessage.Query.ShowHeader).ToString().ToUpper()));
                lo.Append(",");
                lo.AppendLine(string.Format(MSSQLClientArguments.ShowError, aoMessage.Query.ShowError.ToString().ToUpper()));

            }


            return lo.ToString();
        }

        /// <summary>
        /// Verifies that the message has at least one recipient
        /// </summary>
        /// <returns>TRUE if at least one recipient are present, FALSE if not</returns>
        private bool CheckRecipients(MSSQLMailMessage aoMessage)
        {
            // Delegates to the message's own check, so the client and the message apply the same
            // recipient rule.
            return aoMessage.CheckRecipients();
        }

        /// <summary>
        /// Validates recipients before touching the connection, so a message without recipients
        /// throws without opening it. Any failure while opening or executing is rethrown as
        /// SYSADEXException carrying only the original message. The connection is closed in every
        /// case.
        /// </summary>
        public void Send(MSSQLMailMessage aoMessage)
        {
            // Precisa de pelo menos um destinatário para mandar a mensagem
            if (!CheckRecipients(aoMessage))
                throw new SYSADEXException("A mensagem está sem destinatários!");
            try
            {
                ioConnection.Open();

                // The statement is plain text: the procedure name followed by the rendered
                // arguments, whose string values were passed through SqlText.
                string lsRet = "EXEC xp_sendmail " + ConvertMessageToParms(aoMessage);
                ioConnection.ExecSql(lsRet);

            }
            catch (Exception ex)
            {
                throw new SYSADEXException(ex.Message);
            }
            finally
            {
                ioConnection.Close();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Closes the connection before disposing it.
            ioConnection.Close();
            ioConnection.Dispose();
        }

        #endregion
    }
}
