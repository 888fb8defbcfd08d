/*
 * Command-line examples for three libraries, chosen by the first argument. One builds a binary
 * snapshot by hand, deserializes it, serializes it again and reads the copy back. Another sends an
 * e-mail with an attachment through the given host and port, and the last runs the two
 * installation checks. The exit code is 0 on success, 1 when the e-mail is not sent and 2 after
 * the usage message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using confirmInstall.InstallerLib;
using DataSerializeMy_Lib;
using EmailUtilsMy;

static class Program
{
    static int Main(string[] args)
    {
        switch (args.Length > 0 ? args[0] : "")
        {
            case "snapshot": Snapshot(); return 0;
            // The email command needs both a host and a port, and a port above 32767 or one that
            // is not a number makes short.Parse throw.
            case "email": return Email(args[1], short.Parse(args[2])) ? 0 : 1;
            case "install": Install(); return 0;
        }
        Console.WriteLine("usage: Examples.exe snapshot | email HOST PORT | install");
        return 2;
    }

    /// <summary>DataSerializeMy_Lib: a snapshot (one device reading, no addresses) written by SerializeMethods and read back</summary>
    static void Snapshot()
    {
        var stream = new MemoryStream();
        var bw = new BinaryWriter(stream);
        // The order of these writes has to match what deserialize reads, because BinaryWriter
        // writes no field names: strings go out length-prefixed, ints as 4 bytes, and the date as
        // its tick count.
        bw.Write(1);
        bw.Write("00001234");
        foreach (string field in new[] { "00001234", "", "Polna", "3", "12", "1", "radio", "1234567890", "", "odczyt.txt" }) bw.Write(field);
        bw.Write(new DateTime(2024, 2, 1).Ticks); bw.Write(1u); bw.Write("WM"); bw.Write(0);
        bw.Write(1); bw.Write("1.8.0"); bw.Write("12.5");
        bw.Write(0); bw.Write(0);

        var reader = new SerializeMethods();
        reader.deserialize(new BinaryReader(new MemoryStream(stream.ToArray())));
        var copy = new MemoryStream();
        // Serializing what was read and then reading that copy shows that the reading survives a
        // round trip, and the loop below prints each measured value of each device.
        reader.serialize(new BinaryWriter(copy), reader.HtDO, reader.HtAMO, reader.AllDevicesLocationHT);

        var back = new SerializeMethods();
        back.deserialize(new BinaryReader(new MemoryStream(copy.ToArray())));
        foreach (DeviceMO_Data device in back.HtDO.Values)
            foreach (KeyValuePair<string, string> value in device.MeasureValues)
                Console.WriteLine(device.DeviceID + " " + device.DeviceType + " " + device.DateTimeO.ToString("yyyy-MM-dd") + " " + value.Key + "=" + value.Value);
    }

    /// <summary>EmailUtilsMy: an e-mail with a data attachment through EmailSend</summary>
    static bool Email(string host, short port)
    {
        var info = new DestinationEmailInfo { SmtpServer = host, MsgSubject = "Odczyty", MsgBody = "Odczyty w załączniku" };
        info.Port = port;
        EmailSend.setSenderEmailAddress(info, "odczyty@example.org");
        EmailSend.setRecipientEmailAddress(info, "biuro@example.org");
        bool sent = EmailSend.Instance.sendEmail(info, Encoding.UTF8.GetBytes("00001234;12.5\r\n"));
        Console.WriteLine(sent ? "wysłano" : "nie wysłano");
        return sent;
    }

    /// <summary>confirmInstall.InstallerLib: the installation checks; each asks for its confirmation code in a window</summary>
    static void Install()
    {
        Console.WriteLine("validateInstall: " + ValidateInstall.validateInstall());
        Console.WriteLine("validate_reconfigRITN: " + ValidateInstall.validate_reconfigRITN());
    }
}
