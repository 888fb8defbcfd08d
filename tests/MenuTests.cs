/*
 * Drives the application's menus end to end through the App test helper. It covers where menu
 * items sit, the email settings dialog, importing, listing and clearing coded radio addresses, and
 * showing a decrypted text file. It also covers toggling read-place remarks and plain-export
 * permission, and turning measured data files into reduced and consumption text files. Each test
 * runs its actions inside Ui.Run, followed by the replies expected for its dialogs in order. The
 * assertions then read the shown messages from Ui.Messages by index. Application state is reached
 * through static properties, so it can carry between runs, which is why the imports test clears
 * imports first.
 */
using System;
using System.IO;
using System.Windows.Forms;
using app_manageML.controlContext;
using app_manageML.dataAndGUI;
using SecurityLib_AES;
using Xunit;
using AppContext = app_manageML.controlContext.AppContext;
using LangTags = storageUtils.Properties.LangTags;

public class MenuTests
{
    [Fact]
    public void EveryHandlerHasItsMenuItem()
    {
        // Each pair names a menu field and the text of its parent menu; the two entries checked
        // after the loop are instead found among the form's top-level menu items.
        Ui.Run(() =>
        {
            var app = new App();
            foreach (var pair in new[] {
                new[] { "editEmailInfoMI", "Narzędzia" }, new[] { "toggleAllowPlainTextSaveMeasureAppMI", "Narzędzia" },
                new[] { "listUnCodedAddrMI", "Klucze radiowe" }, new[] { "importCodedAddrMI", "Klucze radiowe" },
                new[] { "exportCodedAddrMI", "Klucze radiowe" }, new[] { "clearImportsMI", "Klucze radiowe" },
                new[] { "computeConsumptionMI", LangTags.ProcessReadData }, new[] { "fullConversionOutputFileMI", LangTags.ProcessReadData },
                new[] { "toggleReadPlaceMI", "Widok" } })
                Assert.Equal(pair[1], ((MenuItem)app.Menu(pair[0]).Parent).Text);
            Assert.Contains(app.Menu("processDataFileMI"), app.Form.Menu.MenuItems.Cast());
            Assert.Contains(app.Menu("showMI"), app.Form.Menu.MenuItems.Cast());
            Assert.False(app.Menu("exportCodedAddrMI").Enabled);
        });
    }

    [Fact]
    public void EmailSettingsSaveValidateCancelAndSendATestEmail()
    {
        // Created outside Ui.Run so that the test-email click has a port to send to and the
        // received text can be checked after the run.
        var server = new SmtpListener();
        Ui.Run(() =>
        {
            var app = new App();
            app.Menu("editEmailInfoMI").PerformClick();
            EmailInfoEdit edit = App.Opened<EmailInfoEdit>();
            // Switching on takes effect immediately, before any field is filled or OK is pressed.
            Ui.Call(edit, "turnOnOff_Click", null, EventArgs.Empty);
            Assert.True(AppContext.InstanceACtx.DestinationEmailInfo.Active);
            string[][] values = { new[] { "smtpTb", "127.0.0.1" }, new[] { "portTb", server.Port.ToString() }, new[] { "loginTb", "jan" },
                new[] { "passwordTb", "tajne" }, new[] { "senderTb", "jan@example.org" }, new[] { "recipientTb", "zly adres" }, new[] { "msgSubjectTb", "Odczyty" } };
            foreach (var v in values) ((TextBox)Ui.Get(edit, v[0])).Text = v[1];
            // With the recipient invalid, OK stores nothing, so SmtpServer stays null and the
            // first expected message is shown.
            Ui.Call(edit, "okBt_Click", null, EventArgs.Empty);
            Assert.Null(AppContext.InstanceACtx.DestinationEmailInfo.SmtpServer);

            ((TextBox)Ui.Get(edit, "recipientTb")).Text = "biuro@example.org";
            // Once the recipient is valid, OK stores every field and marks the settings as filled.
            Ui.Call(edit, "okBt_Click", null, EventArgs.Empty);
            Assert.Equal("127.0.0.1", AppContext.InstanceACtx.DestinationEmailInfo.SmtpServer);
            Assert.True(AppContext.InstanceACtx.DestinationEmailInfo.Filled);

            ((TextBox)Ui.Get(edit, "smtpTb")).Text = "inny.example.org";
            // Cancel writes the stored value back into the text box, discarding the unsaved server
            // name.
            Ui.Call(edit, "cancelBt_Click", null, EventArgs.Empty);
            Assert.Equal("127.0.0.1", ((TextBox)Ui.Get(edit, "smtpTb")).Text);

            // Sends to the listener; the third expected message is the success text, and the
            // listener log checked after the run holds the test subject.
            Ui.Call(edit, "testEmailBt_Click", null, EventArgs.Empty);
            edit.Close();
        }, Ui.Ok, Ui.Ok, Ui.Ok);
        Assert.Equal(new[] { LangTags.SomeValuesNotValidEntriesNotStored, LangTags.SomeValuesNotValidEntriesNotStored, LangTags.EmailSuccSent }, Ui.Messages);
        Assert.Contains("Odczyty - test email", server.Received());
    }

    [Fact]
    public void ImportsAreAddedFromPlainAndEncryptedFilesListedAndCleared()
    {
        // Three import files: a plain text file with two serial;address lines, an AES-encrypted
        // file whose text begins with an "encrypted" line, and an encrypted file with short
        // values. Both encrypted files use the MD5 hash of the same key string as their AES key.
        string plain = Ui.Temp("keys_plain.txt"), encrypted = Ui.Temp("keys_encrypted.dat"), shortFile = Ui.Temp("keys_short.dat");
        File.WriteAllText(plain, "00007001;1000000001\r\n00007002;1000000002\r\n");
        File.WriteAllBytes(encrypted, CryptoUtils.encryptAES("encrypted\r\n00007003;1000000003\r\n", CryptoUtils.getMD5Hash("IMPORTS_KEY_PLACEHOLDER")));
        File.WriteAllBytes(shortFile, CryptoUtils.encryptAES("encrypted\r\n7;3\r\n", CryptoUtils.getMD5Hash("IMPORTS_KEY_PLACEHOLDER")));
        Ui.Run(() =>
        {
            var app = new App();
            // Clearing first empties imports left by other tests; the three imports then take the
            // files in the order the replies give them.
            app.Menu("clearImportsMI").PerformClick();
            app.Menu("importCodedAddrMI").PerformClick();
            app.Menu("importCodedAddrMI").PerformClick();
            app.Menu("importCodedAddrMI").PerformClick();
            // The short file's serial 7 maps to address 3 as written, with no padding; two plain
            // and two encrypted records make four entries.
            Assert.Equal("1000000003", AppControl.InstanceAC.getAddrFromId("00007003"));
            Assert.Equal("3", AppControl.InstanceAC.getAddrFromId("7"));
            Assert.Equal(4, AppControl.InstanceAC.ImportsD.Count);

            app.Load("<device id=\"00007001\" addrRF=\"1000000001\" type=\"WM\" /><device id=\"00007999\" addrRF=\"1000000999\" type=\"WM\" />");
            app.Menu("listUnCodedAddrMI").PerformClick();
            // Only the device whose serial is missing from the imports is listed; the grid text
            // ends each cell with | and each row with a newline.
            Assert.Equal("00007999|\n", App.Grid(App.Opened<DGViewAndPrint>()));

            app.Menu("clearImportsMI").PerformClick();
            Assert.Empty(AppControl.InstanceAC.ImportsD);
        }, Ui.Yes, Ui.Ok, Ui.File(plain), Ui.Ok, Ui.File(encrypted), Ui.Ok, Ui.File(shortFile), Ui.Ok, Ui.Yes, Ui.Ok);
        // The counts in the import messages are records added out of records read from each file:
        // 2 of 2, then 1 of 1 for each encrypted file.
        Assert.Equal(new[] { "Poprawnie dodano 2 rekordów z 2", "Poprawnie dodano 1 rekordów z 1", "Poprawnie dodano 1 rekordów z 1", LangTags.ErasingCodedAddressesSucc }, new[] { Ui.Messages[2], Ui.Messages[3], Ui.Messages[4], Ui.Messages[6] });

        // A fresh App with no loaded devices shows a message instead of a grid.
        Ui.Run(() => new App().Menu("listUnCodedAddrMI").PerformClick(), Ui.Ok);
        Assert.Equal(LangTags.NoDevicesWithoutCodedAddress, Ui.Messages[0]);
    }

    [Fact]
    public void DecryptedTextFileShowsInTheGrid()
    {
        string file = Ui.Temp("decrypted.txt");
        // Fields are separated by " ; ", and the grid keeps the header as its first row, with the
        // spaces around each field removed.
        File.WriteAllText(file, "ID ; Typ\r\n00001234 ; WM\r\n");
        Ui.Run(() =>
        {
            new App().Menu("showDecryptedFileMI").PerformClick();
            Assert.Equal("ID|Typ|\n00001234|WM|\n", App.Grid(App.Opened<DGViewAndPrint>()));
        }, Ui.File(file));
    }

    [Fact]
    public void ReadPlaceRemarksHideAndShow()
    {
        Ui.Run(() =>
        {
            var app = new App();
            // The read-place text appears as a button in the first address's view; that button's
            // parent is the control the toggle enables and disables.
            app.Load("<device id=\"00008001\" addrRF=\"1\" type=\"WM\" isAddrCoded=\"False\" readPlace=\"piwnica\" />");
            Control readPlace = Ui.All<Button>(app.Address(0)).Find(b => b.Text == "piwnica").Parent;
            app.Menu("toggleReadPlaceMI").PerformClick();
            Assert.False(AppContext.InstanceACtx.Is_ReadPlaceOn);
            Assert.False(readPlace.Enabled);
            app.Menu("toggleReadPlaceMI").PerformClick();
            Assert.True(readPlace.Enabled);
        });
    }

    [Fact]
    public void PlainExportPermissionIsSavedInTheXml()
    {
        Ui.Run(() =>
        {
            var app = new App();
            app.AddAddress("Opole", "Opole", "Polna", "1", "", "1", "0", "Jan", "Nowak");
            // The toggle is checked relative to its starting value because the setting lives in
            // shared context and another test may already have changed it.
            bool before = AppContext.InstanceACtx.AllowPlainTextSaveMeasureApp;
            app.Menu("toggleAllowPlainTextSaveMeasureAppMI").PerformClick();
            string xml = ((System.Xml.XmlDocument)app.Tree.storeMultipleDoc()[0]).OuterXml;
            Assert.Contains("allowPlainExport=\"" + (before ? "0" : "1") + "\"", xml);
            // Reloading XML with the attribute forced to 0 must uncheck the menu item, so loading
            // the tree sets the menu state.
            app.Tree.loadXmlData(xml.Replace("allowPlainExport=\"1\"", "allowPlainExport=\"0\""));
            Assert.False(app.Menu("toggleAllowPlainTextSaveMeasureAppMI").Checked);
        });
    }

    static readonly string[][] addresses = { new[] { "7", "Nowak", "00001234" } };

    [Fact]
    public void MeasuredDataFileLoadsAndItsReducedTextIsExported()
    {
        string data = Ui.Temp("odczyt1.dat"), output = Ui.Temp("odczyt1.txt");
        // This row carries two extra fields before the measure pairs; the file is written with the
        // password that is typed back below.
        Snapshot.WriteMeasuredFile(data, "haslo1", Snapshot.Write(new[] { new[] { "00001234", "WM", "0", "C.1", "00001234", "1.8.0", "100.5", "0.9.2", "01.02.24" } }, addresses));
        Ui.Run(() => new App().Menu("fullConversionOutputFileMI").PerformClick(),
            Ui.File(data), Ui.Type("haslo1"), Ui.File(output), Ui.Yes);
        string text = File.ReadAllText(output);
        // The reduced text puts the name, the apartment label and the device type in " ;
        // "-separated columns, and the value also shows in the opened grid.
        Assert.Contains("Jan ; Nowak ; (č. bytu) 7 ;", text);
        Assert.Contains("WM ; radio", text);
        Assert.Contains("100.5", text);
        Assert.Contains(LangTags.ExportSucc, Ui.Messages[0]);
        Assert.Contains("100.5", App.Grid(App.Opened<DGViewAndPrint>()));

        // A wrong password, and a text file given as data, each end in FileCouldNotBeLoaded as the
        // second message.
        Ui.Run(() => new App().Menu("fullConversionOutputFileMI").PerformClick(), Ui.File(data), Ui.Type("zlehaslo"), Ui.Ok, Ui.Ok);
        Assert.Equal(LangTags.FileCouldNotBeLoaded, Ui.Messages[1]);
        Ui.Run(() => new App().Menu("fullConversionOutputFileMI").PerformClick(), Ui.File(output), Ui.Type("haslo1"), Ui.Ok, Ui.Ok); // a text file
        Assert.Equal(LangTags.FileCouldNotBeLoaded, Ui.Messages[1]);
    }

    [Fact]
    public void TwoMeasuredDataFilesGiveTheConsumptionText()
    {
        string first = Ui.Temp("cons1.dat"), second = Ui.Temp("cons2.dat"), output = Ui.Temp("zuzycie.txt");
        Snapshot.WriteMeasuredFile(first, "haslo1", Snapshot.Write(new[] { new[] { "00001234", "WM", "0", "1.8.0", "100", "0.9.2", "01.02.24" } }, addresses));
        // the second set also holds a device that the first does not
        Snapshot.WriteMeasuredFile(second, "haslo1", Snapshot.Write(new[] { new[] { "00001234", "WM", "0", "1.8.0", "160", "0.9.2", "11.02.24" },
            new[] { "00009999", "WM", "0", "1.8.0", "5", "0.9.2", "11.02.24" } }, new[] { new[] { "7", "Nowak", "00001234", "00009999" } }));
        Ui.Run(() => new App().Menu("computeConsumptionMI").PerformClick(),
            Ui.File(first), Ui.Type("haslo1"), Ui.File(second), Ui.Type("haslo1"), Ui.File(output), Ui.Ok);
        Assert.Equal(LangTags.ExportSucc, Ui.Messages[0]);
        string text = File.ReadAllText(output);
        Assert.Contains("spotreba: 6 ;", text);
        // The second file's extra device and its changed address row make the addresses differ
        // between the two files, and the text marks this.
        Assert.Contains(" ; adresy nesouhlasi ; ", text);

        Ui.Run(() => new App().Menu("computeConsumptionMI").PerformClick(), Ui.Cancel); // no first file: nothing more is asked
        Assert.Empty(Ui.Messages);
    }
}

static class MenuExtensions
{
    /// <summary>
    /// Lets the non-generic MenuItemCollection be passed to Assert.Contains as a typed sequence.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<MenuItem> Cast(this Menu.MenuItemCollection items)
    {
        foreach (MenuItem item in items) yield return item;
    }
}
