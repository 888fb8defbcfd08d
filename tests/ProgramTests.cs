/*
 * Covers the main panel through the App helper. It saves the tree to an encrypted file and opens
 * it again with the right password and with a wrong one. It adds addresses and validates their
 * fields. It also obtains device radio keys from the key database, from manual entry or from
 * imported addresses. The tests that take keys from the database first pass App.LicenceKey, and
 * the addrRF value and isAddrCoded flag in the stored XML show where each key came from.
 */
using System;
using System.IO;
using System.Windows.Forms;
using app_manageML.controlContext;
using app_manageML.dataAndGUI;
using AppContext = app_manageML.controlContext.AppContext;
using Xunit;

public class ProgramTests
{
    [Fact]
    public void SavedTreeOpensAgainWithItsPasswordAndWrongPasswordIsRefused()
    {
        string file = Ui.Temp("opole.bin");
        Ui.Run(() =>
        {
            var app = new App();
            app.Licensed(App.LicenceKey);
            app.AddAddress("Opole", "Opole", "Polna", "3", "A", "12", "1", "Jan", "Kowalski");
            app.AddDevice(app.Address(0), "00001234", "WM");
            // Export asks for a password and then a file, matching the order of the replies; the
            // first message quotes the saved town.
            app.Panel.export_Click(null, EventArgs.Empty);
        }, Ui.Type("haslo1"), Ui.File(file), Ui.Ok);
        Assert.Contains("\"Opole\"", Ui.Messages[0]);
        Assert.True(new FileInfo(file).Length > 0);

        App opened = null;
        Ui.Run(() => { opened = new App(); opened.Panel.loadEncryptedXml_Click_action(); }, Ui.File(file), Ui.Type("haslo1"));
        // The node path runs six levels deep: town, locality, street, house number, staircase, and
        // apartment with the name.
        Assert.Equal(@"Opole\Opole\Polna\3\A\12 - Jan Kowalski", opened.Tree.Nodes[0].Nodes[0].Nodes[0].Nodes[0].Nodes[0].Nodes[0].FullPath);
        // The key for this serial came from the key database and is marked as coded.
        Assert.Contains("id=\"00001234\" addrRF=\"1234567890\" type=\"WM\" isAddrCoded=\"True\"", App.Xml(opened.Address(0)));

        // A wrong password leaves the tree empty and shows FileCouldNotBeLoaded.
        Ui.Run(() => { opened = new App(); opened.Panel.loadEncryptedXml_Click_action(); }, Ui.File(file), Ui.Type("zlehaslo"), Ui.Ok);
        Assert.Equal(storageUtils.Properties.LangTags.FileCouldNotBeLoaded, Ui.Messages[0]);
        Assert.Empty(opened.Tree.Nodes);
    }

    [Fact]
    public void NewAddressGoesUnderItsNodesAndBadValuesAreRefused()
    {
        Ui.Run(() =>
        {
            var app = new App();
            app.AddAddress("Opole", "Grudzice", "Leśna", "7", "", "2", "0", "Anna", "Nowak");
            // An empty staircase appears as 0 in the node path.
            Assert.Equal(@"Opole\Grudzice\Leśna\7\0\2 - Anna Nowak", app.Tree.SelectedNode.FullPath);
            Assert.Same(app.Address(0), ((TreeNodeWithMembers)app.Tree.SelectedNode).getMembers()[0]);
            Assert.True(AppControl.InstanceAC.DataChanged);

            // None of these three adds an address: a non-numeric house number, a four-character
            // staircase over the limit of 3, and a missing locality and names. The first two raise
            // the two messages checked after the run, and the third leaves the STR_FILL prompt in
            // the empty fields.
            app.AddAddress("Opole", "Grudzice", "Leśna", "siedem", "", "3", "0", "Ewa", "Nowak");
            app.AddAddress("Opole", "Grudzice", "Leśna", "7", "ABCD", "4", "0", "Ewa", "Nowak");
            app.AddAddress("Opole", "", "Leśna", "7", "", "", "0", "", "");
            Assert.Single(app.Tree.getAddressMOList());
            InputAddrPanel iap = (InputAddrPanel)Ui.Get(app.Panel, "iap");
            Assert.Equal(AppContext.STR_FILL, iap.Town);
            Assert.Equal(AppContext.STR_FILL, iap.LastName);
            app.Panel.addNewAddress(); // the prompts are no values
            Assert.Single(app.Tree.getAddressMOList());

            iap.setContent("Opole", "Grudzice", "Leśna", "8", "", "0", "5", "Ewa", "Kos", "00001234", "1234567890", "WM");
            // getAllValues gives nine address values; the device fields are not among them and are
            // read through their own properties below.
            Assert.Equal(new[] { "Opole", "Grudzice", "Leśna", "8", "0", "5", "0", "Ewa", "Kos" }, iap.getAllValues());
            Assert.Equal("00001234 1234567890 WM", iap.DeviceId + " " + iap.DeviceAddr + " " + iap.DeviceType);
        }, Ui.Ok, Ui.Ok);
        Assert.Equal(new[] { storageUtils.Properties.LangTags.HouseNumMustBeNaturalNumber, "Pole numer klatki może mieć maksymalnie 3 znaki" }, Ui.Messages);
    }

    [Fact]
    public void DeviceKeyComesFromTheKeyDatabase()
    {
        Ui.Run(() =>
        {
            var app = new App();
            app.Licensed(App.LicenceKey);
            app.AddAddress("Opole", "Opole", "Polna", "5", "", "1", "0", "Jan", "Nowak");
            app.AddDevice(app.Address(0), "00005678", "HCA");
            Assert.Contains("id=\"00005678\" addrRF=\"2345678901\" type=\"HCA\" isAddrCoded=\"True\"", App.Xml(app.Address(0)));
        });
    }

    [Fact]
    public void KeyDatabaseIsAskedWithTheStoredLicenceKey()
    {
        Ui.Run(() =>
        {
            var app = new App();
            app.Licensed(App.LicenceKey);
            // Checking a serial with the stored licence key reports that it already has a coded
            // address.
            app.Panel.checkCodedAddr_Click(null, EventArgs.Empty);
        }, Ui.Type("00001234"), Ui.Ok);
        Assert.Equal(storageUtils.Properties.LangTags.IndicatorWithFactoryNum + " 00001234 " + storageUtils.Properties.LangTags.HasAssignedCodedAddress, Ui.Messages[0]);
    }

    [Fact]
    public void KeyTypedByHandIsTakenAfterOneOk()
    {
        Ui.Run(() =>
        {
            var app = new App();
            app.Licensed(App.LicenceKey);
            app.AddAddress("Opole", "Opole", "Polna", "9", "", "1", "0", "Jan", "Nowak");
            // The first device takes a valid ten-digit key typed by hand and is stored as not
            // coded. The second is given two invalid keys, each refused with the ten-digit
            // message, and the run then cancels, so it is not added.
            app.AddDevice(app.Address(0), "00009999", "WM");
            app.AddDevice(app.Address(0), "00009998", "WM");
            Assert.Contains("id=\"00009999\" addrRF=\"4000000001\" type=\"WM\" isAddrCoded=\"False\"", App.Xml(app.Address(0)));
            Assert.DoesNotContain("00009998", App.Xml(app.Address(0)));
        }, Ui.Click("Wprowadź ręcznie klucz radiowy"), Ui.Type("4000000001"),
           Ui.Click("Wprowadź ręcznie klucz radiowy"), Ui.Type("12345abcde"), Ui.Ok, Ui.Type("123"), Ui.Ok, Ui.Cancel);
        Assert.Equal(new[] { "Klucz radiowy musi mieć 10 cyfr", "Klucz radiowy musi mieć 10 cyfr" }, Ui.Messages);
    }

    [Fact]
    public void DeviceWithoutCodedFlagIsCodedOnlyWhenImportsHoldItsAddress()
    {
        string imports = Ui.Temp("imports_plain.txt");
        File.WriteAllText(imports, "00001111;2222222222\r\n");
        Ui.Run(() =>
        {
            var app = new App();
            // Imports are loaded before the XML because the coded flag is decided while loading: a
            // device without the attribute becomes coded only when the imports hold its serial and
            // key.
            AppControl.InstanceAC.importNewData(imports);
            app.Load("<device id=\"00001111\" addrRF=\"2222222222\" type=\"WM\" /><device id=\"00003333\" addrRF=\"3333333333\" type=\"WM\" />");
            string stored = App.Xml(app.Address(0));
            Assert.Contains("id=\"00001111\" addrRF=\"2222222222\" type=\"WM\" isAddrCoded=\"True\"", stored);
            Assert.Contains("id=\"00003333\" addrRF=\"3333333333\" type=\"WM\" isAddrCoded=\"False\"", stored);
        }, Ui.Ok);
    }
}
