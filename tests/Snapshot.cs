using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Writes a readings snapshot in the DataSerializeMy_Lib format (devices, addresses, locations), as the
/// measuring app does; the library's own classes can only be read from such a stream.
/// </summary>
static class Snapshot
{
    /// <summary>device: id, type, status, values; address: flat, last name, device ids</summary>
    public static byte[] Write(string[][] devices, string[][] addresses)
    {
        var ms = new MemoryStream();
        var bw = new BinaryWriter(ms);
        bw.Write(devices.Length);
        foreach (var d in devices)
        {
            bw.Write(d[0]);
            foreach (string s in new[] { d[0], d[0], "Polna", "3", "1", "1", "radio", "", "", "f.txt" }) bw.Write(s);
            bw.Write(0L); bw.Write(0u); bw.Write(d[1]); bw.Write(int.Parse(d[2]));
            var values = new List<string[]>();
            for (int i = 3; i + 1 < d.Length; i += 2) values.Add(new[] { d[i], d[i + 1] });
            bw.Write(values.Count);
            foreach (var v in values) { bw.Write(v[0]); bw.Write(v[1]); }
        }
        bw.Write(addresses.Length);
        for (int i = 0; i < addresses.Length; i++)
        {
            bw.Write(i + 1);
            WriteAddress(bw, addresses[i]);
        }
        bw.Write(0);
        return ms.ToArray();
    }

    /// <summary>
    /// a measured-data file as the measuring app writes it: the snapshot's first byte twice at
    /// its start, encrypted like SecurityLib_AES (AES-CBC, key MD5 of the password, IV first)
    /// </summary>
    public static void WriteMeasuredFile(string path, string password, byte[] snapshot)
    {
        var plain = new byte[snapshot.Length + 1];
        plain[0] = snapshot[0];
        snapshot.CopyTo(plain, 1);
        using (Aes aes = Aes.Create())
        {
            aes.Padding = PaddingMode.Zeros;
            aes.Key = SecurityLib_AES.CryptoUtils.getMD5Hash(password);
            var ms = new MemoryStream();
            ms.Write(aes.IV, 0, 16);
            byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
            ms.Write(cipher, 0, cipher.Length);
            File.WriteAllBytes(path, ms.ToArray());
        }
    }

    private static void WriteAddress(BinaryWriter bw, string[] a)
    {
        foreach (string s in new[] { "Opole", "Opole", "Polna", "3", "1", a[0], "M1", "Jan", a[1], "" }) bw.Write(s);
        bw.Write(0); bw.Write(a.Length - 2); bw.Write(a.Length - 2);
        for (int i = 2; i < a.Length; i++) { bw.Write(a[i]); bw.Write(0); }
    }
}
