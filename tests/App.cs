using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using app_manageML;
using app_manageML.controlContext;
using app_manageML.dataAndGUI;
using Microsoft.Win32;
using AppContext = app_manageML.controlContext.AppContext;

/// <summary>
/// The program's window as Form1 builds it (MainPanel, tree, input panel, AppControl), without
/// showing it: the licence check runs in Form1's Shown handler, so tests begin behind it.
/// </summary>
class App
{
    public const string LicenceKey = "LIC-TEST-0001";
    public readonly Form1 Form;
    public readonly MainPanel Panel;
    public readonly TreeViewStore Tree;

    static App()
    {
        File.WriteAllText(Ui.Temp("keys.txt"), "00001234;1234567890\n00005678;2345678901\n");
        Environment.SetEnvironmentVariable("IFLUX_KEY_FILE", Ui.Temp("keys.txt"));
    }

    public App()
    {
        Form = new Form1();
        Panel = (MainPanel)Ui.Get(Form, "mp");
        Tree = (TreeViewStore)Ui.Get(Panel, "leftTV");
        AppControl.InstanceAC.clearDevIdAddrHT();
        AppControl.InstanceAC.DataChanged = false;
        AppControl.InstanceAC.FileSaveInfo.unset();
        AppContext.InstanceACtx.DestinationEmailInfo = new EmailUtilsMy.DestinationEmailInfo();
    }

    public MenuItem Menu(string field)
    {
        return (MenuItem)Ui.Get(Form, field);
    }

    /// <summary>the window of this type that a handler opened (not modal)</summary>
    public static T Opened<T>() where T : Form
    {
        T found = null;
        foreach (Form f in Application.OpenForms) if (f is T) found = (T)f;
        return found;
    }

    /// <summary>shows a part of the window in a window of its own (Form1 itself would start the licence check)</summary>
    public static Form Show(Control part)
    {
        var host = new Form { Size = new System.Drawing.Size(1200, 700) };
        host.Controls.Add(part);
        host.Show();
        Application.DoEvents();
        return host;
    }

    public static string Grid(DGViewAndPrint view)
    {
        var sb = new System.Text.StringBuilder();
        foreach (DataGridViewRow row in ((DataGridView)Ui.Get(view, "dataGV")).Rows)
        {
            foreach (DataGridViewCell cell in row.Cells) sb.Append(cell.Value).Append('|');
            sb.Append('\n');
        }
        view.Close();
        return sb.ToString();
    }

    /// <summary>the licence key as the activation in Form1 stores it</summary>
    public void Licensed(string key)
    {
        RegistryKey reg = Registry.CurrentUser.CreateSubKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\EncryptedDate");
        if (key == null) reg.DeleteValue(Form.keyNameLicense, false); else reg.SetValue(Form.keyNameLicense, key);
    }

    /// <summary>fills the new-address fields and presses the add button's action</summary>
    public void AddAddress(params string[] v)
    {
        InputAddrPanel iap = (InputAddrPanel)Ui.Get(Panel, "iap");
        string[] boxes = { "cityTB", "townTB", "streetNameTB", "streetNumTB", "stairwayTB", "flatNumTB", "floorNumTB", "firstNameTB", "lastNameTB" };
        for (int i = 0; i < boxes.Length; i++) ((TextBox)Ui.Get(iap, boxes[i])).Text = i < v.Length ? v[i] : "";
        Panel.addNewAddress();
    }

    public AddressMO Address(int index)
    {
        return (AddressMO)Tree.getAddressMOList()[index];
    }

    /// <summary>types the device id and type into the address panel and presses its add button</summary>
    public void AddDevice(AddressMO amo, string id, string type)
    {
        object panel = Ui.Get(amo, "addressP");
        panel.GetType().GetProperty("devIdTB_Val").SetValue(panel, id);
        panel.GetType().GetProperty("devTypeTB_Val").SetValue(panel, type);
        Ui.Call(amo, "addDevice_Click", null, EventArgs.Empty);
    }

    /// <summary>a saved file's XML with one flat (Opole, Polna 1, Jan Nowak) holding these device elements</summary>
    public static string FlatXml(string devices)
    {
        return "<measure_list allowPlainExport=\"0\"><measures city=\"Opole\"><address town=\"Opole\" street=\"Polna\" no=\"1\" stairway=\"0\">"
            + "<subject flat_no=\"1\" floor_no=\"0\" first_name=\"Jan\" last_name=\"Nowak\">" + devices + "</subject></address></measures></measure_list>";
    }

    /// <summary>loads that flat into the tree as an unencrypted file is loaded</summary>
    public void Load(string devices)
    {
        AppControl.InstanceAC.Password = null;
        Tree.loadXmlData(FlatXml(devices));
    }

    public static string Xml(AddressMO amo)
    {
        var doc = new System.Xml.XmlDocument();
        doc.AppendChild(doc.CreateElement("m"));
        amo.store(doc, doc.DocumentElement, null);
        return doc.OuterXml;
    }
}
