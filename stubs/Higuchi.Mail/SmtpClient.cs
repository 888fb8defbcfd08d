// Stand-in for the Higuchi mail library (no registry here serves it): only the members that
// EmailUtilsMy calls. Sending is handed on to System.Net.Mail.SmtpClient.
using System.Collections.Generic;
using System.IO;
using System.Net;
using Higuchi.Mail;
using Higuchi.Net.Mail;

namespace Higuchi.Net
{
    public class SendMailResult
    {
        public SendMailResult(bool sendSuccessful) { SendSuccessful = sendSuccessful; }
        public bool SendSuccessful { get; private set; }
    }
}

namespace Higuchi.Mail
{
    public class SmtpContent
    {
        public string FileName { get; set; }
        public byte[] Data { get; private set; }
        public void LoadData(byte[] data) { Data = data; }
    }
}

namespace Higuchi.Net.Smtp
{
    public enum SmtpAuthenticateMode { None, Login }

    public class SmtpMessage
    {
        public string Subject { get; set; }
        public string BodyText { get; set; }
        public string From { get; set; }
        public List<MailAddress> To { get; } = new List<MailAddress>();
        public List<SmtpContent> Contents { get; } = new List<SmtpContent>();
    }

    public class SmtpClient
    {
        public string ServerName { get; set; }
        public int Port { get; set; }
        public bool Ssl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public SmtpAuthenticateMode AuthenticateMode { get; set; }

        /// <summary>throws SmtpException when the server can't be reached or refuses the message</summary>
        public Higuchi.Net.SendMailResult SendMail(SmtpMessage message)
        {
            using (var mail = new System.Net.Mail.MailMessage())
            using (var client = new System.Net.Mail.SmtpClient(ServerName, Port))
            {
                mail.From = new System.Net.Mail.MailAddress(message.From);
                foreach (MailAddress to in message.To) mail.To.Add(to.Value);
                mail.Subject = message.Subject;
                mail.Body = message.BodyText;
                foreach (SmtpContent content in message.Contents)
                    mail.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(content.Data), content.FileName));
                client.EnableSsl = Ssl;
                if (AuthenticateMode == SmtpAuthenticateMode.Login && !string.IsNullOrEmpty(UserName))
                    client.Credentials = new NetworkCredential(UserName, Password);
                client.Send(mail);
            }
            return new Higuchi.Net.SendMailResult(true);
        }
    }
}
