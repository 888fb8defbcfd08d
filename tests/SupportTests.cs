/*
 * Checks the support libraries: AES encryption under an MD5-derived key, settings that persist to
 * a copied config file, per-day consumption from two readings, and helpers for logging, text and
 * byte files and XML export. The file tests go through Ui.Home and Ui.Temp, so Ui's first use has
 * already emptied the test home before they write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using app_manageML.measuredDataProcess;
using AppProperties_Lib;
using SecurityLib_AES;
using storageUtils;
using Xunit;

public class SupportTests
{
    [Fact]
    public void EncryptionRoundTripsAndRejectsWhatIsNotItsOutput()
    {
        byte[] key = CryptoUtils.getMD5Hash("haslo1");
        byte[] cipher = CryptoUtils.encryptAES("<?xml?>zażółć", key);
        Assert.Equal("<?xml?>zażółć", CryptoUtils.decryptAES(cipher, key));
        // Raw decryption keeps the block padding, so its length stays a multiple of the 16-byte
        // AES block.
        Assert.Equal(0, CryptoUtils.decryptAES_raw(cipher, key).Length % 16);
        Assert.Throws<CryptographicException>(() => CryptoUtils.decryptAES(cipher, CryptoUtils.getMD5Hash("zle")));
        // The test expects two encryptions of the same text to give different bytes.
        Assert.NotEqual(cipher, CryptoUtils.encryptAES("<?xml?>zażółć", key));
        Assert.Empty(CryptoUtils.decryptAES_raw(new byte[0], key));
        // This 21-byte plain line is not a whole number of 16-byte blocks and is expected to be
        // rejected.
        Assert.Throws<CryptographicException>(() => CryptoUtils.decryptAES_raw(Encoding.ASCII.GetBytes("00001234;1234567890\r\n"), key));
    }

    [Fact]
    public void SettingsSurviveARestartAndDeviceCodesComeFromTheConfig()
    {
        var orig = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "measureAppCfg.xml"));
        var asoc = new FileInfo(Ui.Temp("cfg/measureAppCfg.xml"));
        new AppPropertiesManage(orig, asoc).Properties.setProperty("default_ml_ManageApp_dir", "/data/odczyty");

        var again = new AppPropertiesManage(orig, new FileInfo(asoc.FullName));
        Assert.Equal("/data/odczyty", again.Properties.getProperty("default_ml_ManageApp_dir"));
        Assert.Null(again.Properties.getProperty("other"));
        Assert.Equal(new[] { "C.1", "nr fabryczny" }, again.DeviceReducedCodesD["WM"][0]);
        Assert.Equal("1.8.0", again.ConsumptionD["WM"]);
        // An unknown device type gives null from the reduced-codes lookup, while the full-codes
        // map simply lacks the key.
        Assert.Null(again.DeviceReducedCodesD["?????"]);
        Assert.False(again.DeviceCodesD.ContainsKey("?????"));
    }

    [Fact]
    public void ConsumptionIsPerDaySameDayCountsAsOneAndMissingDataGivesNoValue()
    {
        Func<string, string, Dictionary<string, string>> values = (v, d) => { var x = new Dictionary<string, string> { { "1.8.0", v } }; if (d != null) x["0.9.2"] = d; return x; };
        ConsumptionProcess cp = ConsumptionProcess.InstanceCP;
        // 160 minus 100 is 60, spread over the 10 days between the dates, giving 6; the trailing
        // unit on the older value is ignored.
        Assert.Equal(6, cp.getConsumption(values("160", "11.02.24"), values("100*m3", "01.02.24"), "WM", "WM", null));
        // Equal dates count as one day, so the whole 60 is returned.
        Assert.Equal(60, cp.getConsumption(values("160", "01.02.24"), values("100", "01.02.24"), "WM", "WM", null));
        Assert.Equal(double.NaN, cp.getConsumption(values("160", null), values("100", "01.02.24"), "WM", "WM", null));
        Assert.Equal(double.NaN, cp.getConsumption(values("x", "11.02.24"), values("100", "01.02.24"), "WM", "WM", null));
    }

    [Fact]
    public void ImportsFileLiesInTheDataFolderAndLogsAppend()
    {
        FileInfo imports = FileUtilsLib.prepareImporsDefaultFI();
        Assert.True(imports.Exists);
        Assert.StartsWith(Ui.Home, imports.FullName);
        FileUtilsLib.logManageApp("pierwszy");
        FileUtilsLib.logManageApp("drugi");
        string log = File.ReadAllText(Path.Combine(FileUtilsContext.AppWorkingDir, "manageApp.log"));
        Assert.True(log.IndexOf("pierwszy") < log.IndexOf("drugi"));
        Assert.True(FileUtilsLib.storeStringNewFile(new FileInfo(Ui.Temp("a.txt")), "zażółć"));
        Assert.Equal("zażółć", FileUtilsLib.loadString(new FileInfo(Ui.Temp("a.txt"))));
        // Temp creates only the work folder, so the brak subfolder is missing and storing must
        // report failure instead of throwing.
        Assert.False(FileUtilsLib.storeBytes(new FileInfo(Ui.Temp("brak/a.bin")), new byte[1]));

        // the test export is UTF-8 as its declaration says
        var doc = new System.Xml.XmlDocument();
        doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><measure_list city=\"Łódź\" />");
        // The export path is given without an extension; the file is read back from that path with
        // .xml added.
        app_manageML.controlContext.AppControl.InstanceAC.FilePath = Ui.Temp("eksport");
        Assert.True(app_manageML.utils.FileUtils.exportXml(doc));
        var back = new System.Xml.XmlDocument();
        back.Load(Ui.Temp("eksport.xml"));
        Assert.Equal("Łódź", back.DocumentElement.GetAttribute("city"));
    }
}
