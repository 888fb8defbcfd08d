/*
 * Exercises the serialization and email libraries directly. A measurement snapshot is read,
 * written again and compared byte for byte. Email destination settings are stored in an XML
 * element and parsed back, and address validation is checked. Test and data emails are then sent
 * to an in-process SMTP listener. SmtpListener runs its accept loop on a background thread, logs
 * every line a client sends, and signals once per finished connection. Each Received call
 * therefore waits for one session and then empties the log, so every send must finish before the
 * Received call that checks it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using DataSerializeMy_Lib;
using EmailUtilsMy;
using Xunit;

public class LibraryTests
{
    [Fact]
    public void SnapshotWrittenBySerializeReadsBackTheSame()
    {
        // The byte array is kept so that the rewrite below can be compared with it exactly; it
        // holds one device row and one address row.
        byte[] original = Snapshot.Write(
            new[] { new[] { "00001234", "WM", "0", "1.8.0", "12.5", "0.9.2", "01.02.24" } },
            new[] { new[] { "7", "Nowak", "00001234" } });
        var first = new SerializeMethods();
        first.deserialize(new BinaryReader(new MemoryStream(original)));

        var ms = new MemoryStream();
        // A fresh instance writes the three tables that the first instance filled, so the output
        // depends only on those tables and not on state left in the reading instance.
        new SerializeMethods().serialize(new BinaryWriter(ms), first.HtDO, first.HtAMO, first.AllDevicesLocationHT);
        var second = new SerializeMethods();
        second.deserialize(new BinaryReader(new MemoryStream(ms.ToArray())));

        // Byte equality with the input shows that the write order and format match what
        // deserialize reads; the lookups below then check that values survive a second read.
        Assert.Equal(original, ms.ToArray());
        var device = (DeviceMO_Data)second.HtDO["00001234"];
        Assert.Equal("12.5", device.MeasureValues["1.8.0"]);
        // The address is looked up under the int key 1, and its device table must hold the serial
        // listed in the address row, which links the address to its device.
        Assert.Equal("Nowak", ((AddressMO_Data)second.HtAMO[1]).LastName);
        Assert.True(((AddressMO_Data)second.HtAMO[1]).DevicesHT.ContainsKey("00001234"));
    }

    [Fact]
    public void EmailSettingsStoredInXmlComeBack()
    {
        // Active false and Filled true differ, so a swap of the two flags in storing or parsing
        // would make the comparison below fail.
        var info = new DestinationEmailInfo { SmtpServer = "127.0.0.1", Login = "jan", Password = "tajne", MsgSubject = "Odczyty", MsgBody = "W załączeniu", MsgFileName = "odczyty.zip", Active = false, Filled = true };
        info.Port = 2525;
        EmailSend.setSenderEmailAddress(info, "jan@example.org");
        EmailSend.setRecipientEmailAddress(info, "biuro@example.org");
        var doc = new XmlDocument();
        doc.AppendChild(doc.CreateElement("measures"));
        EmailInfoXML.storeEmailInfoElm(info, doc, doc.DocumentElement);

        var back = EmailInfoXML.parseEmailInfoElm(doc, null);

        // Port is compared as a short because the settings keep it in that type, as the note on
        // Bind says.
        Assert.Equal(new object[] { "127.0.0.1", (short)2525, "jan", "tajne", "jan@example.org", "biuro@example.org", "Odczyty", "W załączeniu", false, true },
            new object[] { back.SmtpServer, back.Port, back.Login, back.Password, back.SenderMA.Value, back.RecipientMA.Value, back.MsgSubject, back.MsgBody, back.Active, back.Filled });

        // switched on, missing entries are reported
        ((XmlElement)doc.GetElementsByTagName(EmailInfoXML.ELM_EMAILINFO)[0]).SetAttribute(EmailInfoXML.ATTR_EMAILINFO_ENABLED, "1");
        ((XmlElement)doc.GetElementsByTagName(EmailInfoXML.ELM_SENDERINFO)[0]).RemoveAttribute(EmailInfoXML.ATTR_SENDER_SMTP);
        // Parsing still returns Active true although the SMTP attribute is gone; the single
        // message it shows is answered with Ui.Ok, and it lists the general text and then the SMTP
        // line, each ended by CRLF.
        Ui.Run(() => Assert.True(EmailInfoXML.parseEmailInfoElm(doc, null).Active), Ui.Ok);
        Assert.Equal(EmailInfoXML.MSG_MISSINGENTRIES + "\r\n" + EmailInfoXML.MSG_MISSINGENTRIES_SMTP + "\r\n", Ui.Messages[0]);
    }

    [Fact]
    public void InvalidAddressesAreRefused()
    {
        var info = new DestinationEmailInfo();
        // A refused sender leaves SenderMA null rather than holding a partial value.
        Assert.False(EmailSend.setSenderEmailAddress(info, "not an address"));
        Assert.Null(info.SenderMA);
        Assert.False(EmailSend.testValidEmailAddress(""));
        // setAllData returns text naming the invalid fields, so the bad sender must appear in it,
        // while the port is still stored even though validation failed.
        Assert.Contains(info.STR_SENDER, info.setAllData("jan", "", "smtp", 2525, null, "zly", "biuro@example.org"));
        Assert.Equal(2525, info.Port);
    }

    [Fact]
    public void TestEmailReachesTheSmtpServerAndFailsWhenNoneListens()
    {
        // The listener starts first so that its port is known; Bind keeps that port below 32768,
        // so the short cast cannot overflow.
        var server = new SmtpListener();
        var info = new DestinationEmailInfo { SmtpServer = "127.0.0.1", Login = "jan", Password = "tajne", MsgSubject = "Odczyty", MsgBody = "Dzień dobry" };
        info.Port = (short)server.Port;
        EmailSend.setSenderEmailAddress(info, "jan@example.org");
        EmailSend.setRecipientEmailAddress(info, "biuro@example.org");

        // The log must show STARTTLS before AUTH, so the login is only sent after the connection
        // has switched to TLS.
        Assert.True(EmailSend.Instance.sendTestEmail(info));
        string mail = server.Received();
        Assert.True(mail.IndexOf("STARTTLS") >= 0 && mail.IndexOf("STARTTLS") < mail.IndexOf("AUTH"), "login before the connection was encrypted");
        Assert.Contains("RCPT TO:<biuro@example.org>", mail);
        Assert.Contains("Odczyty - test email", mail);

        Assert.True(EmailSend.Instance.sendEmail(info, Encoding.ASCII.GetBytes("serial;value")));
        Assert.Contains("c2VyaWFsO3ZhbHVl", server.Received()); // the data, base64
        // the data alone goes to the destination last given
        Assert.True(EmailSend.Instance.sendEmail(Encoding.ASCII.GetBytes("drugi;odczyt")));
        Assert.Contains("ZHJ1Z2k7b2Rjenl0", server.Received());

        // FreePort binds a port and stops listening on it again, so nothing answers there; both
        // send overloads must then return false instead of throwing.
        info.Port = (short)SmtpListener.FreePort();
        Assert.False(EmailSend.Instance.sendTestEmail(info));
        Assert.False(EmailSend.Instance.sendEmail(Encoding.ASCII.GetBytes("drugi;odczyt")));
    }
}

/// <summary>
/// a minimal SMTP server on 127.0.0.1 that offers STARTTLS (a self-signed localhost certificate,
/// which these tests alone trust), accepts messages and keeps the dialogue
/// </summary>
class SmtpListener
{
    /// <summary>
    /// Loaded once with its password from the test output directory; both the server handshake and
    /// the client validation callback use it.
    /// </summary>
    private static readonly X509Certificate2 certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "smtp-localhost.pfx"), "test");

    static SmtpListener()
    {
        // Installs a process-wide callback: a certificate passes if its chain has no errors or if
        // its hash string equals this certificate's thumbprint, which lets clients in this process
        // accept the self-signed certificate.
        ServicePointManager.ServerCertificateValidationCallback = (s, cert, chain, errors) => errors == SslPolicyErrors.None || cert.GetCertHashString() == certificate.Thumbprint;
    }

    private readonly TcpListener listener = Bind();
    private readonly StringBuilder log = new StringBuilder();
    /// <summary>
    /// Set after each client connection closes and reset by Received, so each Received call waits
    /// for exactly one finished session.
    /// </summary>
    private readonly ManualResetEventSlim got = new ManualResetEventSlim();
    public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

    /// <summary>the settings keep the port in a short, so the listener takes one below 32768</summary>
    private static TcpListener Bind()
    {
        // Starts at a random port from 20000 to 24999 and moves up past each port that throws
        // SocketException; the loop has no other exit, so it returns only once a bind succeeds.
        for (int port = 20000 + new Random().Next(5000); ; port++)
        {
            try { var l = new TcpListener(IPAddress.Loopback, port); l.Start(); return l; }
            catch (SocketException) { }
        }
    }

    public static int FreePort()
    {
        var l = Bind();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public SmtpListener()
    {
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public string Received()
    {
        // Fails the test if no session finishes within 20 seconds; the reset and the log clear
        // prepare for the next message.
        Assert.True(got.Wait(TimeSpan.FromSeconds(20)), "no message reached the SMTP server");
        got.Reset();
        lock (log) { string s = log.ToString(); log.Clear(); return s; }
    }

    private void Serve()
    {
        while (true)
        {
            // Serves one client at a time, because the next accept only happens after this session
            // ends by QUIT or a closed stream.
            using (TcpClient client = listener.AcceptTcpClient())
            {
                Stream stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 localhost");
                string line;
                bool data = false;
                int auth = 0;
                while ((line = reader.ReadLine()) != null)
                {
                    lock (log) log.AppendLine(line);
                    // In DATA mode each line is logged but not answered until a lone dot ends the
                    // message.
                    if (data) { if (line == ".") { data = false; writer.WriteLine("250 queued"); } continue; }
                    string cmd = line.ToUpperInvariant();
                    // Handles the AUTH LOGIN exchange. Trace: AUTH sets auth to 1; on the next
                    // line auth++ == 1 holds, so the second 334 prompt is sent and auth becomes 2;
                    // on the line after that it fails, 235 is sent, auth becomes 3, which is over
                    // 2, so it goes back to 0.
                    if (auth > 0) { writer.WriteLine(auth++ == 1 ? "334 UGFzc3dvcmQ6" : "235 ok"); if (auth > 2) auth = 0; continue; }
                    if (cmd.StartsWith("EHLO")) { writer.WriteLine("250-localhost"); writer.WriteLine("250-STARTTLS"); writer.WriteLine("250 AUTH LOGIN"); }
                    else if (cmd.StartsWith("STARTTLS"))
                    {
                        writer.WriteLine("220 ready");
                        // After the 220 reply the raw stream is wrapped in TLS and the reader and
                        // writer are rebuilt on it, so every later line is read and written
                        // through the encrypted stream.
                        var tls = new SslStream(stream);
                        tls.AuthenticateAsServer(certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                        stream = tls;
                        reader = new StreamReader(stream, Encoding.ASCII);
                        writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                    }
                    else if (cmd.StartsWith("AUTH")) { auth = 1; writer.WriteLine("334 VXNlcm5hbWU6"); }
                    else if (cmd.StartsWith("DATA")) { data = true; writer.WriteLine("354 go on"); }
                    else if (cmd.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 ok");
                }
            }
            // Set only after the using block, so Received returns once the connection has been
            // disposed.
            got.Set();
        }
    }
}
