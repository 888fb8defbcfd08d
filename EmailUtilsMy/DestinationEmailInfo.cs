/*
 * Holds one outgoing mail destination: the SMTP server, port, login data, sender and recipient
 * addresses, message subject, body and attachment name, plus Active and Filled flags. setAllData
 * assigns the connection and address fields in one call and checks them as it goes. Its private
 * helpers append the label of every empty or unparsable value to one shared builder, whose text is
 * returned.
 */
using System;
using System.Linq;
using System.Text;

using Higuchi.Net.Mail;

using storageUtils.Properties;

namespace EmailUtilsMy
{
    public class DestinationEmailInfo
    {
        private MailAddress senderMA;
        private MailAddress recipientMA;
        private String smtpServer;
        private String login;
        private String password;
        private String msgSubject;
        private String msgBody;
        private String msgFileName;
        private bool active;
        private bool filled;

        public Higuchi.Net.Mail.MailAddress SenderMA { get { return this.senderMA; } set { this.senderMA = value; } }
        public Higuchi.Net.Mail.MailAddress RecipientMA { get { return this.recipientMA; } set { this.recipientMA = value; } }
        public String SmtpServer { get { return this.smtpServer; } set { this.smtpServer = value; } }
        public String Login { get { return this.login; } set { this.login = value; } }
        public String Password { get { return this.password; } set { this.password = value; } }
        public String MsgSubject { get { return this.msgSubject; } set { this.msgSubject = value; } }
        public String MsgBody { get { return this.msgBody; } set { this.msgBody = value; } }
        public String MsgFileName { get { return this.msgFileName; } set { this.msgFileName = value; } }
        public bool Active { get { return this.active; } set { this.active = value; } }
        public bool Filled { get { return this.filled; } set { this.filled = value; } }

        /// <summary>
        /// Port defaults to 25. It is a public field rather than a property, and setAllData and the
        /// XML and sending code read and write it directly.
        /// </summary>
        public short Port = 25;
        /// <summary>
        /// These labels come from the LangTags resources. setAllData appends them as they are, so
        /// its result is the failing labels run together with no separator.
        /// </summary>
        public String STR_LOGIN = LangTags.LoginName;
        public String STR_PASSWD = LangTags.Password;
        public String STR_SENDER = LangTags.SenderEmail;
        public String STR_RECIPIENT = LangTags.RecepientAddress;
        public String STR_SMTP_SERVER = LangTags.SmtpServer;

        public DestinationEmailInfo() 
        {
            this.Active = false;
            this.Filled = false;
        }

        /// <summary>
        /// Each value is stored even when it fails its check, so the object is always updated. The
        /// returned string is empty when every check passes. Port is stored without a check.
        /// Example: an empty password and an unparsable recipient give STR_PASSWD directly followed
        /// by STR_RECIPIENT.
        /// </summary>
        public String setAllData(String login, String pass, String smtpServer, short port, String domain, 
            String msgFrom, String msgTo) {

            StringBuilder resultSB = new StringBuilder();

            this.Login = login;
            validateValue(resultSB, login, STR_LOGIN);

            this.Password = pass;
            validateValue(resultSB, pass, STR_PASSWD);

            this.SmtpServer = smtpServer;
            validateValue(resultSB, smtpServer, STR_SMTP_SERVER);

            this.Port = port;

            this.SenderMA = validateEmailAddress(resultSB, msgFrom, STR_SENDER);
            this.RecipientMA = validateEmailAddress(resultSB, msgTo, STR_RECIPIENT);

            return resultSB.ToString();
        }

        private void validateValue(StringBuilder resultSB, String value, String msg) {
            if(String.IsNullOrEmpty(value)) {
                resultSB.Append(msg);
            }
        }

        /// <summary>
        /// Returns the parsed address or null, and null ends up in SenderMA or RecipientMA. Because
        /// of the short-circuit, an empty value is never passed to the MailAddress constructor.
        /// </summary>
        private MailAddress validateEmailAddress(StringBuilder resultSB, String value, String msg)
        {
            MailAddress ma = null;
            if(String.IsNullOrEmpty(value) || (ma = setMailAddress(value)) == null)
            {
                resultSB.Append(msg);
            }
            return ma;
        }

        /// <summary>
        /// Any exception from the MailAddress constructor becomes a null result.
        /// </summary>
        private MailAddress setMailAddress(String value)
        {
            try
            {
                return new MailAddress(value);
            }
            catch (Exception exc)
            {
            }
            return null;
        }

        public String validateInfo()
        {
            return null;
        }

    }
}
