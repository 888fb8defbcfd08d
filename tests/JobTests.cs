/*
 * End-to-end tests that drive the main window's menus, panels and handlers through reflection on a
 * window that is never shown. Each test answers dialogs with the handlers passed to Ui.Run and
 * checks the collected message texts, the tree, each address's stored XML and the files written.
 * They cover the licence start-up, loading plain XML, saving per city, prompts about unsaved
 * changes, editing addresses and devices, removal from the tree, and decoding encrypted readings.
 * The tests share the AppControl and AppContext singletons and registry values, which App's
 * constructor or the test itself resets.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using app_manageML.controlContext;
using app_manageML.dataAndGUI;
using Microsoft.Win32;
using SecurityLib_AES;
using Xunit;
using LangTags = storageUtils.Properties.LangTags;
using AppContext = app_manageML.controlContext.AppContext;

public class JobTests
{
    /// <summary>
    /// Two devices for the test flat: the first carries a read place and the second has none, and
    /// tests look up their ids in the stored XML.
    /// </summary>
    const string FlatDevices = "<device id=\"00006001\" addrRF=\"1000006001\" type=\"WM\" isAddrCoded=\"False\" readPlace=\"piwnica nr 6\" />"
        + "<device id=\"00006002\" addrRF=\"1000006002\" type=\"WM\" isAddrCoded=\"False\" />";

    static App Loaded()
    {
        var app = new App();
        app.Load(FlatDevices);
        return app;
    }

    /// <summary>
    /// devicesAL is a private field of the address record, and the tests take its device controls
    /// by index in load order.
    /// </summary>
    static IList Devices(AddressMO amo) { return (IList)Ui.Get(amo, "devicesAL"); }

    static void Press(Control c) { Ui.Call(c, "OnClick", EventArgs.Empty); }

    [Fact]
    public void StartEndsInTheLicenceRefusalWhenTheServerCannotBeReached()
    {
        // The licence check runs only in Form1_Shown, so the test calls it directly after clearing
        // both stored registry values, and no licence may be stored when activation fails.
        Ui.Run(() =>
        {
            var app = new App();
            RegistryKey reg = Registry.CurrentUser.CreateSubKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\EncryptedDate");
            reg.DeleteValue((string)Ui.Get(app.Form, "keyName"), false);
            app.Licensed(null);
            Ui.Call(app.Form, "Form1_Shown", app.Form, EventArgs.Empty);
            Assert.Null(reg.GetValue(app.Form.keyNameLicense));
        }, Ui.Type("KLUCZ-0000"), Ui.Ok);
        Assert.Equal(new[] { "Nastąpił problem z aktywacją aplikacji. Skontaktuj się z dostawcą oprogramowania." }, Ui.Messages);
        Ui.Run(Application.DoEvents); // takes the quit message that Application.Exit left for the next dialog
    }

    [Fact]
    public void PlainXmlFileFillsTheTree()
    {
        // The file is written with a UTF-8 BOM and an XML declaration, so loading has to cope with
        // both.
        string file = Ui.Temp("plain.xml");
        File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + App.FlatXml(FlatDevices), new System.Text.UTF8Encoding(true));
        Ui.Run(() =>
        {
            var app = new App();
            app.Menu("uploadFileMI").PerformClick();
            // The flat sits six levels down, below the city, town, street, house number and one
            // more numeric level.
            Assert.Equal(@"Opole\Opole\Polna\1\0\1 - Jan Nowak", app.Tree.Nodes[0].Nodes[0].Nodes[0].Nodes[0].Nodes[0].Nodes[0].FullPath);
            Assert.Contains("00006002", App.Xml(app.Address(0)));

            // a flat at the address element itself keeps its own devices, its subjects theirs
            app.Tree.Nodes.Clear();
            AppControl.InstanceAC.clearDevIdAddrHT();
            app.Tree.loadXmlData("<measure_list><measures city=\"Opole\"><address town=\"Opole\" street=\"Polna\" no=\"2\" stairway=\"0\" flat_no=\"1\" floor_no=\"0\" last_name=\"Kot\">"
                + "<device id=\"00006101\" addrRF=\"1\" type=\"WM\" isAddrCoded=\"False\" /><subject flat_no=\"2\" floor_no=\"0\" last_name=\"Mak\">"
                + "<device id=\"00006102\" addrRF=\"2\" type=\"WM\" isAddrCoded=\"False\" /></subject></address></measures></measure_list>");
            // Each flat is listed as its last name and device ids, then sorted, so the order in
            // which the loader builds the records does not matter.
            Assert.Equal(new[] { "Kot 00006101", "Mak 00006102" }, app.Tree.getAddressMOList().Cast<AddressMO>().Select(a => a.LastName + " " + string.Join(" ", Devices(a).Cast<Control>().Select(d => (string)Ui.Get(d, "id")))).OrderBy(s => s));
        }, Ui.File(file));
        Assert.Empty(Ui.Messages);
    }

    /// <summary>the save dialog's title names the city: each city goes to a file of its name</summary>
    static Action<Form> CityFile(string suffix)
    {
        // The dialog title is expected to be "Miasto: " followed by the city, so for Brzeg with
        // "_1.bin" the file is Brzeg_1.bin in the temp folder.
        return f => Ui.File(Ui.Temp(f.Text.Replace("Miasto: ", "") + suffix))(f);
    }

    [Fact]
    public void EachCityIsSavedToItsFileAndSaveAsAsksAgain()
    {
        Ui.Run(() =>
        {
            var app = new App();
            app.AddAddress("Brzeg", "Brzeg", "Długa", "2", "", "4", "1", "Ola", "Lis");
            app.AddAddress("Nysa", "Nysa", "Krótka", "5", "", "1", "0", "Jan", "Wilk");
            // The first export asks for a password, a file and a confirmation for each city, and
            // the second only confirms twice. Save-as asks for the password and file for each city
            // again, which gives the answer list below.
            app.Menu("exportMI").PerformClick();
            app.Menu("exportMI").PerformClick();
            app.Menu("exportAsMI").PerformClick();
            Assert.False(AppControl.InstanceAC.DataChanged);
        }, Ui.Type("haslo1"), CityFile("_1.bin"), Ui.Ok, Ui.Type("haslo1"), CityFile("_1.bin"), Ui.Ok, Ui.Ok, Ui.Ok,
           Ui.Type("haslo2"), CityFile("_2.bin"), Ui.Ok, Ui.Type("haslo2"), CityFile("_2.bin"), Ui.Ok);
        // The tests set Password to the MD5 of the password each file was saved with before
        // reading it through getCodedFile, and Brzeg_2.bin must not contain Nysa's flat.
        AppControl.InstanceAC.Password = CryptoUtils.getMD5Hash("haslo2");
        Assert.Contains("last_name=\"Lis\"", app_manageML.utils.FileUtils.getCodedFile(Ui.Temp("Brzeg_2.bin")));
        Assert.Contains("last_name=\"Wilk\"", app_manageML.utils.FileUtils.getCodedFile(Ui.Temp("Nysa_2.bin")));
        Assert.DoesNotContain("Wilk", app_manageML.utils.FileUtils.getCodedFile(Ui.Temp("Brzeg_2.bin")));
        AppControl.InstanceAC.Password = CryptoUtils.getMD5Hash("haslo1");
        Assert.Contains("last_name=\"Lis\"", app_manageML.utils.FileUtils.getCodedFile(Ui.Temp("Brzeg_1.bin")));
    }

    [Fact]
    public void AddressesShownInTheWindowStayThroughDialogsAndSaves()
    {
        string file = Ui.Temp("Opole_shown.bin");
        Ui.Run(() =>
        {
            var app = new App();
            // This panel is shown in a host window, so saving runs with the address controls on
            // screen; the answers are the password, the file, and one confirmation for each
            // export.
            Form window = App.Show(app.Panel);
            app.AddAddress("Opole", "Opole", "Polna", "1", "", "1", "0", "Jan", "Abacki");
            app.Menu("exportMI").PerformClick();
            app.Menu("exportMI").PerformClick();
            Assert.Single(app.Tree.getAddressMOList());
            window.Close();
        }, Ui.Type("haslo12"), Ui.File(file), Ui.Ok, Ui.Ok);
        AppControl.InstanceAC.Password = CryptoUtils.getMD5Hash("haslo12");
        Assert.Contains("last_name=\"Abacki\"", app_manageML.utils.FileUtils.getCodedFile(file));
    }

    [Fact]
    public void ClosingTheFileOrTheWindowAsksToSaveChanges()
    {
        Ui.Run(() =>
        {
            var app = Loaded();
            // With data marked as changed, both clearing and closing ask the save question, four
            // times in all. The first Cancel keeps the tree, and the second Cancel makes the close
            // stay cancelled.
            AppControl.InstanceAC.DataChanged = true;
            app.Menu("clearMI").PerformClick();
            Assert.Single(app.Tree.Nodes);
            var closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
            Ui.Call(app.Form, "OnFormClosing", closing);
            Assert.True(closing.Cancel);
            closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
            Ui.Call(app.Form, "OnFormClosing", closing); // yes, but no password: not saved, the window stays
            Assert.True(closing.Cancel);
            // Answering No clears the tree without saving and resets the changed flag, so the
            // final close goes through without a question.
            app.Menu("clearMI").PerformClick();
            Assert.Empty(app.Tree.Nodes);
            Assert.False(AppControl.InstanceAC.DataChanged);
            closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
            Ui.Call(app.Form, "OnFormClosing", closing);
            Assert.False(closing.Cancel);
        }, Ui.Cancel, Ui.Cancel, Ui.Yes, Ui.Cancel, Ui.No);
        Assert.Equal(new[] { LangTags.WishToSaveQ, LangTags.WishToSaveQ, LangTags.WishToSaveQ, LangTags.WishToSaveQ }, Ui.Messages);
    }

    [Fact]
    public void EnterInTheLastBoxAddsTheAddressAndANodeShowsAtMostFifty()
    {
        Ui.Run(() =>
        {
            var app = new App();
            // Fifty-two flats at one address are added through addNewAddress, and the 53rd is
            // added by Enter ('\r') in the last-name box.
            for (int i = 1; i <= 52; i++) app.AddAddress("Nysa", "Nysa", "Rynek", "1", "", i.ToString(), "0", "Jan", "Nowak" + i);
            InputAddrPanel iap = (InputAddrPanel)Ui.Get(app.Panel, "iap");
            foreach (string box in new[] { "flatNumTB", "lastNameTB" }) ((TextBox)Ui.Get(iap, box)).Text = "53";
            Ui.Call((TextBox)Ui.Get(iap, "lastNameTB"), "OnKeyPress", new KeyPressEventArgs('\r'));
            Assert.Equal(53, app.Tree.getAddressMOList().Count);

            App.Show(app.Panel);
            app.Tree.SelectedNode = app.Tree.Nodes[0];
            Panel right = (Panel)Ui.Get(app.Panel, "rightP");
            // With the city node selected, the right panel is expected to hold 50 address records
            // plus a single TooManyObjects control.
            Assert.Equal(50, right.Controls.OfType<AddressMO>().Count());
            Assert.Single(right.Controls.Cast<Control>(), c => c.GetType().Name == "TooManyObjects");
        });
    }

    [Fact]
    public void DevicesAreRefusedWithoutIdOrTwiceAndCanBeRemoved()
    {
        Ui.Run(() =>
        {
            var app = Loaded();
            app.Licensed(App.LicenceKey);
            // A blank id gives only a message. Adding 00006001 again first opens the radio-key
            // dialog, answered by manual entry, and is then refused as already present, so two
            // devices remain.
            app.AddDevice(app.Address(0), "  ", "WM");
            app.AddDevice(app.Address(0), "00006001", "WM");
            Assert.Equal(2, Devices(app.Address(0)).Count);

            // Removing the first device takes its id out of the stored XML and marks the data as
            // changed, after which the same id can be added again.
            Ui.Call(Devices(app.Address(0))[0], "remove_Click", null, EventArgs.Empty);
            Assert.DoesNotContain("00006001", App.Xml(app.Address(0)));
            Assert.True(AppControl.InstanceAC.DataChanged);
            app.AddDevice(app.Address(0), "00006001", "WM");
            Assert.Contains("00006001", App.Xml(app.Address(0)));
        }, Ui.Ok, Ui.Click("Wprowadź ręcznie klucz radiowy"), Ui.Type("1000006001"), Ui.Ok,
           Ui.Click("Wprowadź ręcznie klucz radiowy"), Ui.Type("1000006001"));
        Assert.Equal("ID urządzenia nie może być pusty", Ui.Messages[0]);
        Assert.StartsWith(LangTags.IndicatorWithFactoryNumAlreadyPresentOnAddress, Ui.Messages[1]);
    }

    [Fact]
    public void EditedLabelMovesTheRecordAndEscDropsTheEdit()
    {
        Ui.Run(() =>
        {
            var app = Loaded();
            App.Show(app.Address(0));
            object panel = Ui.Get(app.Address(0), "addressP");
            var editor = (TextBox)Ui.Get(panel, "modifyTB");
            Label lastName = (Label)Ui.Get(panel, "lastNameLB");

            // Double-clicking a label opens the shared modifyTB editor on it; Escape drops the
            // typed text and Return applies it.
            Ui.Call(panel, "label_DoubleClick", lastName, EventArgs.Empty);
            editor.Text = "Kowal";
            Ui.Call(panel, "modifyTB_KeyUp", editor, new KeyEventArgs(Keys.Escape));
            Assert.Equal("Nowak", lastName.Text);

            Ui.Call(panel, "label_DoubleClick", lastName, EventArgs.Empty);
            editor.Text = "Kowal";
            Ui.Call(panel, "modifyTB_KeyUp", editor, new KeyEventArgs(Keys.Return));
            // Renaming the tenant moves the record to a relabelled flat node rather than adding a
            // second node beside it.
            TreeNodeWithMembers flat = app.Address(0).Node;
            Assert.Equal(@"Opole\Opole\Polna\1\0\1 - Jan Kowal", flat.FullPath);
            Assert.Same(app.Address(0), flat.getMembers()[0]);
            Assert.Single(flat.Parent.Nodes);
            Assert.Contains("last_name=\"Kowal\"", App.Xml(app.Address(0)));

            Ui.Call(panel, "label_DoubleClick", Ui.Get(panel, "cityLB"), EventArgs.Empty);
            editor.Text = "Nysa";
            Ui.Call(panel, "modifyTB_KeyUp", editor, new KeyEventArgs(Keys.Return));
            // Changing the city leaves one city node under the new name, since the only record has
            // moved away from the old one.
            Assert.Equal("Nysa", ((TreeNode)Assert.Single(app.Tree.Nodes)).Text);

            // a house number that is no number is refused: the record and its label stay
            Label number = (Label)Ui.Get(panel, "streetNumLB");
            Ui.Call(panel, "label_DoubleClick", number, EventArgs.Empty);
            editor.Text = "dwa";
            Ui.Call(panel, "modifyTB_KeyUp", editor, new KeyEventArgs(Keys.Return));
            Assert.Equal("1", number.Text);
            Assert.Equal(@"Nysa\Opole\Polna\1\0\1 - Jan Kowal", ((TreeNode)app.Address(0).Node).FullPath);
            Assert.Contains("no=\"1\"", App.Xml(app.Address(0)));
        }, Ui.Ok);
        Assert.Equal(new[] { LangTags.HouseNumMustBeNaturalNumber }, Ui.Messages);
    }

    [Fact]
    public void DeviceNoteAndReadPlaceAreSetAndCleared()
    {
        Ui.Run(() =>
        {
            var app = Loaded();
            Control second = (Control)Devices(app.Address(0))[1];
            // The note button asks for a text, which is stored as noteP, and the X button removes
            // the attribute again.
            Press((Button)Ui.Get(second, "noteBT"));
            Assert.Contains("noteP=\"za szafką\"", App.Xml(app.Address(0)));
            Press(second.Controls.OfType<Button>().First(b => b.Text == "X"));
            Assert.DoesNotContain("noteP", App.Xml(app.Address(0)));

            Control readPlace = (Control)Ui.Get(second, "readPlaceMy");
            ComboBox places = AppContext.InstanceACtx.ReadPlaceCollectionSelectCB;
            // Each press of editBT opens the shared read-place list. Picking an entry shows it on
            // the button, while index 0 leads to the typed "strych nr 6", which joins the list and
            // both AppContext collections.
            Press((Button)Ui.Get(readPlace, "editBT"));
            places.SelectedItem = "piwnica nr 6";
            Assert.Equal("piwnica nr 6", ((Button)Ui.Get(readPlace, "editBT")).Text);
            Press((Button)Ui.Get(readPlace, "editBT"));
            places.SelectedIndex = 0;
            Assert.Equal("strych nr 6", ((Button)Ui.Get(readPlace, "editBT")).Text);
            Assert.Contains("strych nr 6", places.Items.Cast<object>().Select(o => o.ToString()));
            Assert.Contains("strych nr 6", AppContext.InstanceACtx.ReadPlaceCollectionInfo);
            Assert.Contains("strych nr 6", AppContext.InstanceACtx.ReadPlaceCollectionSelect);
            Press((Button)Ui.Get(readPlace, "deleteBT"));
            // deleteBT empties the read place but keeps the attribute as readPlace="".
            Assert.Contains("id=\"00006002\" addrRF=\"1000006002\" type=\"WM\" isAddrCoded=\"False\" readPlace=\"\"", App.Xml(app.Address(0)));
        }, Ui.Type("za szafką"), Ui.Type("strych nr 6"));
    }

    [Fact]
    public void TreeElementsAreRemovedButCitiesAndTownsAreNot()
    {
        Ui.Run(() =>
        {
            var app = Loaded();
            // Removing a town node is refused with a message, while removing a street node asks
            // for confirmation and takes every flat below it.
            app.Tree.SelectedNode = app.Tree.Nodes[0].Nodes[0];
            app.Menu("removeSelectedMI").PerformClick();
            app.Tree.SelectedNode = app.Tree.Nodes[0].Nodes[0].Nodes[0];
            app.Menu("removeSelectedMI").PerformClick();
            Assert.Empty(app.Tree.Nodes[0].Nodes[0].Nodes);
            Assert.Empty(app.Tree.getAddressMOList());
        }, Ui.Ok, Ui.Ok);
        Assert.Equal(new[] { "Nie można usunąć wybranego elementu.", "Usuń wybrany element (wraz z podelementami)" }, Ui.Messages);
    }

    static string Readings()
    {
        // A header line followed by one line of 60 fields: X, the id with extra characters, and
        // then f2 to f59.
        string line = "X;00001234abc";
        for (int k = 2; k < 60; k++) line += ";f" + k;
        return "naglowek\r\n" + line + "\r\n";
    }

    [Fact]
    public void EncryptedReadingsAreDecodedToTextWithNewHeaders()
    {
        string source = Ui.Temp("odczyty.enc"), output = Ui.Temp("odczyty_txt.txt");
        File.WriteAllBytes(source, CryptoUtils.encryptAES(Readings(), CryptoUtils.getMD5Hash("haslo1")));
        Ui.Run(() =>
        {
            // The test expects a new header line and, on the data line, the id cut to 00001234
            // with the X field and f3 dropped, both in the grid and in the saved text.
            new App().Menu("loadDataFileMI").PerformClick();
            Assert.Contains("00001234|f2|f4|", App.Grid(App.Opened<DGViewAndPrint>()));
        }, Ui.File(source), Ui.Type("haslo1"), Ui.File(output), Ui.Yes);
        string text = File.ReadAllText(output);
        Assert.StartsWith("ID urządzenia ; Typ urządzenia", text);
        Assert.Contains("\r\n00001234;f2;f4;f5;", text);

        string wrong = Ui.Temp("odczyty_zle.txt");
        // With a wrong password, only the decryption message is shown and no output file is
        // written.
        Ui.Run(() => new App().Menu("loadDataFileMI").PerformClick(), Ui.File(source), Ui.Type("zlehaslo"), Ui.File(wrong), Ui.Ok);
        Assert.Equal(new[] { LangTags.DecryptingNotSuccessfull + ". " + LangTags.InsertedCorrectPassQ }, Ui.Messages);
        Assert.False(File.Exists(wrong));
    }

    [Fact]
    public void ShortenedDecodingNeedsTheGrantedRight()
    {
        string source = Ui.Temp("odk.enc"), output = Ui.Temp("odk.txt");
        File.WriteAllBytes(source, CryptoUtils.encryptAES(Readings(), CryptoUtils.getMD5Hash("haslo1")));
        RegistryKey reg = Registry.CurrentUser.CreateSubKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\EncryptedDate");
        // Without measure_value under this key, the menu refuses straight away; with "1" it asks
        // for the source file, the password and the output file.
        reg.DeleteValue("measure_value", false);
        Ui.Run(() => new App().Menu("decryptFileMI").PerformClick(), Ui.Ok);
        Assert.StartsWith("Brak uprawnień.", Ui.Messages[0]);

        reg.SetValue("measure_value", "1");
        Ui.Run(() => new App().Menu("decryptFileMI").PerformClick(), Ui.File(source), Ui.Type("haslo1"), Ui.File(output), Ui.No);
        reg.DeleteValue("measure_value", false);
        // Unlike the full decoding, the shortened output keeps every field as read, including X,
        // the uncut id and f3.
        Assert.StartsWith("ECM4WM020.v20_001 ; ID urządzenia", File.ReadAllText(output));
        Assert.Contains("\r\nX;00001234abc;f2;f3;", File.ReadAllText(output));
    }

    [Fact]
    public void AboutShowsTheVersion()
    {
        Ui.Run(() => new App().Menu("aboutAppMI").PerformClick(), Ui.Ok);
        Assert.Contains(LangTags.Version + ":1.0.0.0", Ui.Messages[0]);
    }
}
