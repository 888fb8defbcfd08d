/*
 * Sends a DestinationEmailInfo's message over SMTP through one lazily created shared instance. It
 * also offers static helpers that parse sender and recipient addresses into a
 * DestinationEmailInfo. Each send builds a fresh SmtpClient and SmtpMessage from the destination
 * and may attach the given bytes as a zip-named file. It then makes up to four send attempts. The
 * destination of the most recent send is remembered so that sendEmail(data) can reuse it.
 */
using System;

using Higuchi.Net;
using Higuchi.Mail;
using Higuchi.Net.Smtp;

namespace EmailUtilsMy
{
    public class EmailSend
    {
        private EmailSend() { }

        private static EmailSend instance;
        private DestinationEmailInfo destinationEmailInfo;

        /// <summary>
        /// Created on first access and shared after that. No locking is done around the null check.
        /// </summary>
        public static EmailSend Instance
        {
            get
            {
                if (null == instance)
                {
                    instance = new EmailSend();
                }
                return instance;
            }
        }

        /// <summary>sends to the destination last given to sendTestEmail or sendEmail; false when none was given or sending failed</summary>
        public bool sendEmail(Byte[] data) {

            if (destinationEmailInfo == null) return false;

            return EmailSend.Instance.sendEmail(destinationEmailInfo, data);
        }

        /// <summary>
        /// Sends without an attachment and with " - test email" appended to the subject. The
        /// destination is recorded for later sendEmail(data) calls even when the send fails.
        /// </summary>
        public bool sendTestEmail(DestinationEmailInfo destinationEmailInfo) {
            this.destinationEmailInfo = destinationEmailInfo;
            SmtpClient smtpClient = setSmtpClient(destinationEmailInfo);
            SmtpMessage mailMessage = setSmtpMessage(destinationEmailInfo);

            mailMessage.Subject += " - test email";

            return sendEmailWithRetries(mailMessage, smtpClient, 0);
        }

        /// <summary>
        /// The destination is recorded before the message is built, so it becomes the default for
        /// sendEmail(data) even if building or sending throws.
        /// </summary>
        public bool sendEmail(DestinationEmailInfo destinationEmailInfo, Byte[] data)
        {
            this.destinationEmailInfo = destinationEmailInfo;
            SmtpClient smtpClient = setSmtpClient(destinationEmailInfo);
            SmtpMessage mailMessage = setSmtpMessage(destinationEmailInfo);

            addContentToMessage(mailMessage, data);

            return sendEmailWithRetries(mailMessage, smtpClient, 0);
        }
        
        private SmtpClient setSmtpClient(DestinationEmailInfo destinationEmailInfo) {
            var smtpClient = new Higuchi.Net.Smtp.SmtpClient();
            smtpClient.ServerName = destinationEmailInfo.SmtpServer;
            smtpClient.Port = destinationEmailInfo.Port;
            // the login and password go only over an encrypted connection
            smtpClient.Ssl = true;
            smtpClient.UserName = destinationEmailInfo.Login;
            smtpClient.Password = destinationEmailInfo.Password;
            smtpClient.AuthenticateMode = SmtpAuthenticateMode.Login;

            return smtpClient;
        }

        /// <summary>
        /// SenderMA must be set, because its Value is read without a null check. Subject and
        /// BodyText are copied straight from the destination.
        /// </summary>
        private SmtpMessage setSmtpMessage(DestinationEmailInfo destinationEmailInfo) {

            SmtpMessage mailMessage = new SmtpMessage();
            mailMessage.Subject = destinationEmailInfo.MsgSubject;
            mailMessage.BodyText = destinationEmailInfo.MsgBody;
            mailMessage.From = destinationEmailInfo.SenderMA.Value;
            mailMessage.To.Add(destinationEmailInfo.RecipientMA);
            return mailMessage;
        }

        private void addContentToMessage(SmtpMessage smtpMessage, Byte[] data)
        {
            SmtpContent content = new SmtpContent();

            // The name holds the day, month, four-digit year and hour of sending, separated by
            // underscores. Two sends within the same hour therefore get the same file name.
            content.FileName = "odecty_" + string.Format("{0:dd_MM_yyyy_HH}", DateTime.Now) + ".zip";

            content.LoadData(data);

            smtpMessage.Contents.Add(content);
        }

        /// <summary>
        /// Any exception from SendMail triggers a retry with the depth one higher. Started at 0,
        /// this makes up to four attempts (depths 0 to 3) before returning false. A send that
        /// returns normally with SendSuccessful false is passed back as is and is not retried.
        /// </summary>
        private bool sendEmailWithRetries(SmtpMessage sm, SmtpClient sc, int currentRecursionDepth)
        {
            try
            {
                return sc.SendMail(sm).SendSuccessful;
            }
            catch (Exception exc)
            {
                if (currentRecursionDepth < 3)
                {
                    return sendEmailWithRetries(sm, sc, currentRecursionDepth += 1);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Stores the parsed sender address, or null when the MailAddress constructor throws. The
        /// return value tells the caller which of the two happened.
        /// </summary>
        public static bool setSenderEmailAddress(DestinationEmailInfo destinationEmailInfo, String emailAddress)
        {
            try {
                destinationEmailInfo.SenderMA = new Higuchi.Net.Mail.MailAddress(emailAddress);
                return true;
            }
            catch(Exception exc)
            {
                destinationEmailInfo.SenderMA = null;
                return false;
            }
        }

        public static bool setRecipientEmailAddress(DestinationEmailInfo destinationEmailInfo, String emailAddress)
        {
            try
            {
                destinationEmailInfo.RecipientMA = new Higuchi.Net.Mail.MailAddress(emailAddress);
                return true;
            }
            catch (Exception exc)
            {
                destinationEmailInfo.RecipientMA = null;
                return false;
            }
        }

        /// <summary>
        /// Only parses the address. The destination argument is not read or changed.
        /// </summary>
        public static Higuchi.Net.Mail.MailAddress testValidEmailAddress(
            DestinationEmailInfo destinationEmailInfo, String emailAddress)
        {
            try
            {
                return new Higuchi.Net.Mail.MailAddress(emailAddress);
            }
            catch (Exception exc)
            {
            }
            return null;
        }

        public static bool testValidEmailAddress(String emailAddress)
        {
            try {
                new Higuchi.Net.Mail.MailAddress(emailAddress);
                return true;
            } catch (Exception exc) {
            }
            return false;
        }

        /// <summary>
        /// Returns null when no valid address is stored, for example after setSenderEmailAddress
        /// was given an unparsable value.
        /// </summary>
        public static String getSenderEmailAddressValue(DestinationEmailInfo destinationEmailInfo)
        {
            if (destinationEmailInfo.SenderMA == null) return null;
            return destinationEmailInfo.SenderMA.Value;
        }

        public static String getRecipientEmailAddressValue(DestinationEmailInfo destinationEmailInfo)
        {
            if (destinationEmailInfo.RecipientMA == null) return null;
            return destinationEmailInfo.RecipientMA.Value;
        }
    }
}
