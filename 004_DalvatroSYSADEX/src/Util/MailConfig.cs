/*
 * Read-only typed view over the "Email."-prefixed entries of a PropertyList. Each getter casts the
 * raw value. A null entry therefore yields null for the string properties, but throws for SMTPPort
 * and UseSSL, and a value of the wrong type throws InvalidCastException.
 */
using Dalvatro.SYSADEX.Common;

namespace Dalvatro.SYSADEX.Util
{
    public class MailConfig
    {
        private PropertyList ioConfig;

        public MailConfig(PropertyList aoConfig)
        {
            ioConfig = aoConfig;
        }

        public string MailSender
        {
            get { return (string)ioConfig["Email.MailSender"]; }
        }

        public string NameSender
        {
            get { return (string)ioConfig["Email.NameSender"]; }
        }

        public string SMTPServer
        {
            get { return (string)ioConfig["Email.SMTPServer"]; }
        }

        /// <summary>
        /// The value is unboxed, so the stored object must be a boxed short; a boxed int throws
        /// InvalidCastException.
        /// </summary>
        public short SMTPPort
        {
            get { return (short)ioConfig["Email.SMTPPort"]; }
        }

        public string User
        {
            get { return (string)ioConfig["Email.User"]; }
        }

        /// <summary>
        /// The entry holds a Password object, whose Text is returned; a null entry gives null
        /// instead of a failed cast.
        /// </summary>
        public string Password
        {
            get
            {
                if (ioConfig["Email.Password"] == null)
                    return null;

                return ((Password)ioConfig["Email.Password"]).Text;
            }
        }

        public bool UseSSL
        {
            get { return (bool)ioConfig["Email.UseSSL"]; }
        }
    }
}
