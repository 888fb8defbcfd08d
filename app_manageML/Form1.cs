/*
 * Runs the main window of the application: it builds the menu bar around a MainPanel and, once the
 * window is first shown, runs a licence and expiry check backed by registry values and HTTP POSTs.
 * Form1_Shown calls CreateTrailfunctionality, which reads the stored check date and licence key.
 * It then either sends a last-use report, or goes into checkTrialData, which asks for a key when
 * none is stored or renews the date when it has passed. Any exception that escapes the check
 * closes the application before MainPanel is told to open its encrypted file. Menu items mostly
 * forward their clicks to MainPanel handlers, and some view options sit in the AppContext and
 * AppControl singletons.
 */
using System;
using System.Reflection;

using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using app_manageML.utils;
using properties = storageUtils.Properties;
using app_manageML.controlContext;
using AppContext = app_manageML.controlContext.AppContext;
using app_manageML.dataAndGUI;

using Microsoft.Win32;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace app_manageML {
    /// <summary>
    /// Summary description for Form1.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form {
        /// <summary>
        /// Registry value name under which every licence server reply stores its user_max_action
        /// string.
        /// </summary>
        string keyNameMaxValueDelete = "measure_value";
        /// <summary>
        /// Registry value name for the next check date, stored as Base64 of the UTF-16 bytes of
        /// DateTime.ToString().
        /// </summary>
        string keyName = "AppPathSettingsECOMA1911v30017";
        /// <summary>
        /// Registry value name for the licence key the user typed in; while it is missing,
        /// checkTrialData prompts for a key.
        /// </summary>
        public string keyNameLicense = "AppPathSettingsLicECOMA1911v30017";

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Main panel built in InitializeComponent; it receives most menu clicks and, after a
        /// successful licence check, opens the encrypted data file.
        /// </summary>
        MainPanel mp;
        private MainMenu mainMenu;
        private MenuItem fileMenuItem;
        private MenuItem radioKeysMenuItem;
        private MenuItem helpMenuItem;
        private MenuItem removeSelectedMI;

        private MenuItem editEmailInfoMI;

        private MenuItem dataMI;
        private MenuItem uploadFileMI;
        private MenuItem uploadEncryptedFileMI;
        private MenuItem exportPlainTextMI;
        private MenuItem exportMI;
        private MenuItem exportAsMI;
        private MenuItem clearMI;
        private MenuItem toolsMenuItem;
        private MenuItem exportCodedAddrMI;
        private MenuItem checkCodedAddrMI;
        private MenuItem listUnCodedAddrMI;
        private MenuItem importCodedAddrMI;
        private MenuItem clearImportsMI;
        private MenuItem decryptFileMI;
        private MenuItem showDecryptedFileMI;
        private MenuItem toggleReadPlaceMI;
        private MenuItem toggleAllowPlainTextSaveMeasureAppMI;
        private MenuItem showMI;
        private MenuItem aboutAppMI;

        private MenuItem processDataFileMI;
        private MenuItem loadDataFileMI;
        private MenuItem computeConsumptionMI;
        private MenuItem fullConversionOutputFileMI;
        private OpenFileDialog uploadXmlFD;
        private MenuItem closeMI;
        /// <summary>
        /// Set by initMenu to the same MainPanel instance as mp.
        /// </summary>
        private MainPanel mainPanel;

        /// <summary>
        /// The Shown handler is attached after InitializeComponent, so the licence check runs only
        /// once the menu and panel exist and the window is first displayed.
        /// </summary>
        public Form1() {
            InitializeComponent();
            this.Shown += Form1_Shown;
        }

        public String titleTekst {
            get; set;
        }

        /// <summary>
        /// Gates normal start-up on the licence check; the file-open action runs only if the check
        /// returns without throwing.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            try
            {
                CreateTrailfunctionality();
            }
            catch (Exception ee)
            {
                // Any exception from the registry, the network, parsing or the JSON reply ends up
                // here, so failing the check stops the application instead of opening a file.
                System.Windows.Forms.MessageBox.Show("Nastąpił problem z aktywacją aplikacji. Skontaktuj się z dostawcą oprogramowania.");
                System.Windows.Forms.Application.Exit();
                return;
            }
            // Reached only after the check returns normally; MainPanel then starts its
            // encrypted-file open action.
            mp.loadEncryptedXml_Click_action();
        }

        /// <summary>
        /// Chooses between first run and later runs by whether a check date is already stored, then
        /// hands the stored values to checkTrialData.
        /// </summary>
        private void CreateTrailfunctionality()
        {
            // CreateSubKey opens the key or creates it if absent, and the path string is taken as
            // a subkey relative to the current user hive.
            RegistryKey regKeyLocal = Registry.CurrentUser.CreateSubKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\EncryptedDate");
            object value = regKeyLocal.GetValue(keyName);
            object valueLicence = regKeyLocal.GetValue(keyNameLicense);

            // First run: no date stored yet, so a date three months ahead is written before any
            // check is made.
            if (value is null)
            {
                regKeyLocal = Registry.CurrentUser.CreateSubKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\EncryptedDate");
                DateTime dt = DateTime.Now;
                // AddMonths clamps to the month's last day, e.g. 31 Jan plus 3 months gives 30
                // Apr, at the current time of day.
                dt = dt.AddMonths(3);
                string valueToEncrypted = dt.ToString();

                // The text is culture-formatted, so Convert.ToDateTime in checkTrialData can parse
                // it back only under a compatible culture.
                byte[] encode_byte = Encoding.Unicode.GetBytes(valueToEncrypted);
                String base64Encoded = Convert.ToBase64String(encode_byte);

                regKeyLocal.SetValue(keyName, base64Encoded);
                // Rereads the value just written so checkTrialData gets the Base64 string in the
                // same form as on later runs.
                value = regKeyLocal.GetValue(keyName);
                checkTrialData(value, valueLicence);
            }
            else
            {
                // On later runs the last-use report goes out first; it swallows its own errors, so
                // a failed report never blocks start-up.
                sendLastUsageData((String)valueLicence);
                checkTrialData(value, valueLicence);
            }
        }

        /// <summary>
        /// With a stored licence key, it renews the check date once that date is reached. Without
        /// one, it prompts for a key, registers it and then reports last use.
        /// </summary>
        private void checkTrialData(object value, object valueLicence)
        {
            RegistryKey regKeyLocal = Registry.CurrentUser.CreateSubKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\EncryptedDate");

            // Branch for an existing licence key; it always returns, so the prompt below runs only
            // when no key is stored.
            if (!(valueLicence is null))
            {
                // Reverses the encoding from CreateTrailfunctionality: Base64 to UTF-16 bytes to
                // text to DateTime; a malformed value throws and stops start-up through
                // Form1_Shown.
                var base64EncodedBytes = Convert.FromBase64String(value.ToString());
                var str = Encoding.Unicode.GetString(base64EncodedBytes);

                DateTime appTrailDate = Convert.ToDateTime(str);
                DateTime now = DateTime.Now;

                // DateTime.Compare returns zero or more when now is at or after the stored date,
                // e.g. stored 30 Apr 10:00 and now 30 Apr 10:00 gives 0, which triggers the server
                // check.
                int result = DateTime.Compare(now, appTrailDate);

                if (result >= 0)
                {
                    try
                    {
                        // Before the stored date passes, no network call is made here; once it
                        // passes, the status request below must succeed or the application exits.
                        var httpWebRequest = (HttpWebRequest)WebRequest.Create("http://licencje.telrenor.example/api/v1/licstat");

                        // Body is form-encoded as license=<key>; ASCIIEncoding turns any non-ASCII
                        // character into '?'.
                        string parsedContent = "license=" + valueLicence;
                        ASCIIEncoding encoding = new ASCIIEncoding();
                        Byte[] bytes = encoding.GetBytes(parsedContent);

                        httpWebRequest.Method = "POST";
                        httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                        // HttpWebRequest needs ContentLength set before GetRequestStream is
                        // called; it must equal the byte count written below.
                        httpWebRequest.ContentLength = bytes.Length;

                        using (Stream stream = httpWebRequest.GetRequestStream())
                        {
                            stream.Write(bytes, 0, bytes.Length);
                        }
                        {
                            // The reply body is read whole and parsed as JSON into CMSData; only
                            // user_max_action is used.
                            var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                            var result2 = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                            CMSData data = JsonConvert.DeserializeObject<CMSData>(result2);
                            Console.WriteLine(data.user_max_action);



                            // Stores the server's value for other code to read, then moves the
                            // check date three months ahead so the next runs skip the server until
                            // then.
                            regKeyLocal.SetValue(keyNameMaxValueDelete, data.user_max_action);

                            DateTime dt = DateTime.Now;
                            dt = dt.AddMonths(3);

                            String valueToEncrypted = dt.ToString();

                            byte[] encode_byte = Encoding.Unicode.GetBytes(valueToEncrypted);
                            String base64Encoded = Convert.ToBase64String(encode_byte);

                            regKeyLocal.SetValue(keyName, base64Encoded);
                        }



                    }
                    catch (Exception ex1)
                    {
                        // A failed status request, bad reply or registry error all show the
                        // expired-licence message and request exit.
                        System.Windows.Forms.MessageBox.Show("Twoja licencja straciła ważność. Skontakuj się z dostawcą oprogramowania.");
                        System.Windows.Forms.Application.Exit();
                    }
                    return;
                }
                return;
            }

            // Returns an empty string unless the dialog ends with OK; that empty key is still sent
            // to the server below.
            String prompt = Prompt.ShowDialog("Wprowadz klucz licencyjny", "Weryfikacja licencji");

            // Registration request; unlike the status check, exceptions here are not caught
            // locally and reach Form1_Shown.
            var httpWebRequest2 = (HttpWebRequest)WebRequest.Create("http://licencje.telrenor.example/api/v1/license");

            string parsedContent2 = "license=" + prompt;
            ASCIIEncoding encoding2 = new ASCIIEncoding();
            Byte[] bytes2 = encoding2.GetBytes(parsedContent2);

            httpWebRequest2.Method = "POST";
            httpWebRequest2.ContentType = "application/x-www-form-urlencoded";
            httpWebRequest2.ContentLength = bytes2.Length;

            using (Stream stream = httpWebRequest2.GetRequestStream())
            {
                stream.Write(bytes2, 0, bytes2.Length);
            }

            var httpResponse2 = (HttpWebResponse)httpWebRequest2.GetResponse();
            var result3 = new StreamReader(httpResponse2.GetResponseStream()).ReadToEnd();
            String valuePlusClose = result3.ToString();
            // A reply that is not valid JSON throws; a JSON null gives a null data2, which throws
            // when user_max_action is read.
            CMSData data2 = JsonConvert.DeserializeObject<CMSData>(valuePlusClose);
            Console.WriteLine(data2.user_max_action);

            // Writes the server value, then the key, so the next start takes the stored-key
            // branch.
            regKeyLocal.SetValue(keyNameMaxValueDelete, data2.user_max_action);

            regKeyLocal.SetValue(keyNameLicense, prompt);

            // dt2 starts at now and gains five days only when user_max_action is exactly "1"; a
            // null value throws here.
            DateTime dt2 = DateTime.Now;

            if (data2.user_max_action.Equals("1"))
            {
                dt2 = dt2.AddDays(5);
            }

            String valueToEncrypted2 = dt2.ToString();

            byte[] encode_byte2 = Encoding.Unicode.GetBytes(valueToEncrypted2);
            String base64Encoded2 = Convert.ToBase64String(encode_byte2);

            regKeyLocal.SetValue(keyNameLicense, prompt);

            // Reports first use of the new key; failures are ignored inside sendLastUsageData.
            sendLastUsageData(prompt);
        }

        /// <summary>
        /// Posts the licence key to the last-use endpoint and, on a parseable reply, overwrites the
        /// stored user_max_action; every exception is caught and dropped.
        /// </summary>
        private void sendLastUsageData(object licenseKey)
        {
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create("http://licencje.telrenor.example/api/v1/lastuse");

                // The cast throws for a non-string argument, and null becomes an empty key; either
                // way the catch below absorbs it.
                string parsedContent = "license=" + (string)licenseKey;
                ASCIIEncoding encoding = new ASCIIEncoding();
                Byte[] bytes = encoding.GetBytes(parsedContent);

                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = bytes.Length;

                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                {
                    var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    var result2 = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                    CMSData data = JsonConvert.DeserializeObject<CMSData>(result2);

                    // Registry write happens only after a full reply, so a network failure leaves
                    // the previous stored value in place.
                    RegistryKey regKeyLocal = Registry.CurrentUser.CreateSubKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\EncryptedDate");

                    regKeyLocal.SetValue(keyNameMaxValueDelete, data.user_max_action);
                }
            }
            catch (Exception errr)
            {

            }
        }

        /// <summary>
        /// Minimal modal text-input dialog used to ask for the licence key.
        /// </summary>
        public static class Prompt
        {
            public static string ShowDialog(string text, string caption)
            {
                // Fixed-size dialog centred on screen, so the 500x150 layout of the controls below
                // holds.
                Form prompt = new Form()
                {
                    Width = 500,
                    Height = 150,
                    FormBorderStyle = FormBorderStyle.FixedDialog,
                    Text = caption,
                    StartPosition = FormStartPosition.CenterScreen
                };
                Label textLabel = new Label() { Left = 50, Top = 20, Text = text };
                TextBox textBox = new TextBox() { Left = 50, Top = 50, Width = 400 };
                Button confirmation = new Button() { Text = "Ok", Left = 350, Width = 100, Top = 70, DialogResult = DialogResult.OK };
                // The button's DialogResult already closes a modal dialog; the explicit Close
                // gives the same result.
                confirmation.Click += (sender, e) => { prompt.Close(); };
                prompt.Controls.Add(textBox);
                prompt.Controls.Add(confirmation);
                prompt.Controls.Add(textLabel);
                // Enter triggers the Ok button, giving DialogResult.OK.
                prompt.AcceptButton = confirmation;
                // With no control box, the title-bar close button is removed and Ok is the normal
                // way out.
                prompt.ControlBox = false;
             
                // Any result other than OK, e.g. Alt+F4, yields an empty string.
                return prompt.ShowDialog() == DialogResult.OK ? textBox.Text : "";
             }
        }

        /// <summary>
        /// Shape of the licence server's JSON replies; Json.NET fills properties by name, and
        /// fields missing from the reply stay null.
        /// </summary>
        public class CMSData
        {
            public string status { get; set; }
            public string token { get; set; }
            public string name { get; set; }
            /// <summary>
            /// Only field the code reads; it is stored in the registry, and "1" also gives a
            /// five-day date on registration.
            /// </summary>
            public string user_max_action
            {
                get; set;
            }
        }

        /// <summary>
        /// Loads an XML export from a fixed local path into the tree store, clearing the password
        /// first.
        /// </summary>
        private static void runTest()
        {
            string fqpath = "E:\\odecty\\export.xml";
            string xstr = FileUtils.getFileContent(fqpath);

            // Password is cleared before loading, so the XML is taken as given.
            AppControl.InstanceAC.Password = null;
            AppContext.InstanceACtx.TreeViewStore.loadXmlData(xstr);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // Designer components are released only on explicit disposal, not from the finalizer
            // path.
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 600);
            this.Name = "Form1";
            setTitle(null);

            // more inits
            mp = new MainPanel(this);
            initMenu(mp);
            this.Controls.Add(mp);
            setTitle(null);
            
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Forwards a title to MainPanel; the window caption is set separately by setTitle.
        /// </summary>
        public void setTitleForMainPanel(String title) {
            mp.setTitle(title);
        }


        /// <summary>
        /// Wires the main panel into the form and the AppControl singleton, then builds the menu
        /// tree with MainPanel handlers.
        /// </summary>
        private void initMenu(MainPanel mp) {
            // Must run before any handler that reaches the panel through
            // AppControl.InstanceAC.mainPanelApp.
            this.mainPanel = mp;
            AppControl.InstanceAC.mainPanelApp = mp;
            // Closing the window runs MainPanel's closing logic.
            this.FormClosing += mp.formClosing;


            // 
            // upload xml file dialog
            // 
            uploadXmlFD = new System.Windows.Forms.OpenFileDialog();
            // Loading happens in the FileOk handler, not in loadXml_Click; FileOk is a
            // CancelEventHandler, so the panel can cancel and keep the dialog open.
            uploadXmlFD.FileName = "uploadXmlFD";
            // Start folder comes from AppControl at menu build time, not each time the dialog
            // opens.
            uploadXmlFD.InitialDirectory = AppControl.InstanceAC.getInitDir();
            uploadXmlFD.FileOk += new System.ComponentModel.CancelEventHandler(mp.loadXmlFileOk_Event);

            // 
            // mainMenu
            // 
            this.mainMenu = new System.Windows.Forms.MainMenu();

            // 
            // fileMenuItem
            // 
            this.fileMenuItem = new System.Windows.Forms.MenuItem();
            this.fileMenuItem.Text = "Plik";

            // 
            // radioKeysMenuItem
            // 
            this.radioKeysMenuItem = new System.Windows.Forms.MenuItem();
            this.radioKeysMenuItem.Text = "Klucze radiowe";

            // 
            // removeSelectedMI
            // 
            this.removeSelectedMI = new System.Windows.Forms.MenuItem();
            this.removeSelectedMI.Text = properties.LangTags.RemoveChosenAddress;
            // Each handler is bound to the mp passed in, so the panel must exist before initMenu
            // runs.
            this.removeSelectedMI.Click += new System.EventHandler(mp.removeSelected_Click);

            // 
            // editEmailInfoMI
            // 
            this.editEmailInfoMI = new System.Windows.Forms.MenuItem();
            this.editEmailInfoMI.Text = properties.LangTags.InsertEmailInfo;
            this.editEmailInfoMI.Click += new System.EventHandler(mp.editEmailInfo_Click);

            // 
            // datamenu
            // 
            this.dataMI = new System.Windows.Forms.MenuItem();
            this.dataMI.Text = properties.LangTags.DatumReadApplicationInputFile;


            // 
            // uploadFileMI (XML)
            // 
            this.uploadFileMI = new System.Windows.Forms.MenuItem();
            this.uploadFileMI.Text = properties.LangTags.OpenXml;
            this.uploadFileMI.Click += new System.EventHandler(this.loadXml_Click);

            // 
            // uploadEncryptedFileMI
            // 
            this.uploadEncryptedFileMI = new System.Windows.Forms.MenuItem();
            this.uploadEncryptedFileMI.Text = properties.LangTags.Open;
            this.uploadEncryptedFileMI.Click += new System.EventHandler(mp.loadEncryptedXml_Click);



            // 
            // exportMI
            // 
            this.exportMI = new System.Windows.Forms.MenuItem();
            this.exportMI.Text = "Zapisz";
            this.exportMI.Click += new System.EventHandler(mp.export_Click);

            // 
            // exportAsMI
            // 
            this.exportAsMI = new System.Windows.Forms.MenuItem();
            this.exportAsMI.Text = properties.LangTags.SaveAs;
            this.exportAsMI.Click += new System.EventHandler(mp.exportAs_Click);

            // 
            // clearMI
            // 
            this.clearMI = new System.Windows.Forms.MenuItem();
            this.clearMI.Text = "Zamknij plik";
            this.clearMI.Click += new System.EventHandler(mp.clear_Click);

            // 
            // toolsMenuItem
            // 
            this.toolsMenuItem = new System.Windows.Forms.MenuItem();
            this.toolsMenuItem.Text = "Narzędzia";

            // 
            // checkCodedAddressMI
            // 
            this.checkCodedAddrMI = new System.Windows.Forms.MenuItem();
            this.checkCodedAddrMI.Text = properties.LangTags.CodedAddressPresenceValidate;
            this.checkCodedAddrMI.Click += new System.EventHandler(mp.checkCodedAddr_Click);

            // 
            // listUnCodedAddressMI
            // 
            this.listUnCodedAddrMI = new System.Windows.Forms.MenuItem();
            this.listUnCodedAddrMI.Text = properties.LangTags.DeviceListWithoutCodedAddress;
            this.listUnCodedAddrMI.Click += new System.EventHandler(mp.listUnCodedAddr_Click);

            // 
            // importCodedAddressMI
            // 
            this.importCodedAddrMI = new System.Windows.Forms.MenuItem();
            this.importCodedAddrMI.Text = properties.LangTags.ExportCodedAddress;
            this.importCodedAddrMI.Click += new System.EventHandler(mp.importCodedAddr_Click);

            // 
            // exportCodedAddressMI
            // 
            this.exportCodedAddrMI = new System.Windows.Forms.MenuItem();
            this.exportCodedAddrMI.Text = "Exportuj klucze radiowe";
            this.exportCodedAddrMI.Click += new System.EventHandler(mp.exportImportedAddress_Click);
            // Starts disabled; it is only enabled if some other code sets Enabled.
            this.exportCodedAddrMI.Enabled = false;

            // 
            // clearImportedAddressMI
            // 
            this.clearImportsMI = new System.Windows.Forms.MenuItem();
            this.clearImportsMI.Text = properties.LangTags.ErasingAllCodedAddreeFailed;
            this.clearImportsMI.Click += new System.EventHandler(mp.clearImportedAddress_Click);


            // 
            // processDataFileMI
            // 
            this.processDataFileMI = new System.Windows.Forms.MenuItem();
            this.processDataFileMI.Text = properties.LangTags.ProcessReadData;

            // 
            // decryptFileMI
            // 
            this.decryptFileMI = new System.Windows.Forms.MenuItem();
            this.decryptFileMI.Text = "ODK";
            this.decryptFileMI.Click += new System.EventHandler(mp.decryptFileShortened_Click);

            // 
            // loadDataFileMI
            // 
            this.loadDataFileMI = new System.Windows.Forms.MenuItem();
            this.loadDataFileMI.Text = "Odkoduj i konwertuj do txt";
            this.loadDataFileMI.Click += new System.EventHandler(mp.decryptFile_Click);

            // 
            // showDecryptedFileMI
            // 
            this.showDecryptedFileMI = new System.Windows.Forms.MenuItem();
            this.showDecryptedFileMI.Text = properties.LangTags.DisplayDecryptedFile;
            this.showDecryptedFileMI.Click += new System.EventHandler(mp.showDecryptedFile_Click);
            // Attached to the data-processing menu, which gets two more items further down.
            this.processDataFileMI.MenuItems.Add(this.showDecryptedFileMI);



            // 
            // toggleReadPlaceMI
            // 
            this.toggleReadPlaceMI = new System.Windows.Forms.MenuItem();
            this.toggleReadPlaceMI.Text = "Uwagi o miejscu odczytu U.M.0.";
            // Check mark starts from AppContext, so the menu shows the stored setting when the
            // form is built.
            this.toggleReadPlaceMI.Checked = AppContext.InstanceACtx.Is_ReadPlaceOn;

            // Flips the check and AppContext together, then shows or hides read places in both
            // AppControl and the panel so the two stay in step.
            this.toggleReadPlaceMI.Click += new System.EventHandler(delegate (object obj, EventArgs ea) {
                toggleReadPlaceMI.Checked = !toggleReadPlaceMI.Checked;
                AppContext.InstanceACtx.Is_ReadPlaceOn = toggleReadPlaceMI.Checked;
                this.Invalidate();
                if (AppContext.InstanceACtx.Is_ReadPlaceOn) {
                    AppControl.InstanceAC.showReadPlaces();
                    mp.showReadPlace();
                }
                else {
                    AppControl.InstanceAC.hideReadPlaces();
                    mp.hideReadPlace();
                }

                // Refresh repaints at once, so the new read-place state shows without waiting for
                // other events.
                this.Refresh();
                this.Update();
            });

            // 
            // toggleAllowPlainTextSaveMeasureAppMI
            // 
            this.toggleAllowPlainTextSaveMeasureAppMI = new System.Windows.Forms.MenuItem();
            this.toggleAllowPlainTextSaveMeasureAppMI.Text = properties.LangTags.PermitDecryptedFileExport;
            // Initial check state is read from AppContext once; setAllowPlainTextSaveMeasureApp
            // updates it later.
            this.toggleAllowPlainTextSaveMeasureAppMI.Checked = AppContext.InstanceACtx.AllowPlainTextSaveMeasureApp;

            // Clicking keeps AppContext in step with the check mark.
            this.toggleAllowPlainTextSaveMeasureAppMI.Click += new System.EventHandler(delegate (object obj, EventArgs ea) {
                toggleAllowPlainTextSaveMeasureAppMI.Checked = !toggleAllowPlainTextSaveMeasureAppMI.Checked;
                AppContext.InstanceACtx.AllowPlainTextSaveMeasureApp = toggleAllowPlainTextSaveMeasureAppMI.Checked;
            });

            // 
            // helpMenuItem
            // 
            this.helpMenuItem = new System.Windows.Forms.MenuItem();
            this.helpMenuItem.Text = "Pomoc";

            // 
            // about
            // 
            this.aboutAppMI = new System.Windows.Forms.MenuItem();
            this.aboutAppMI.Text = "O aplikacji";
            this.aboutAppMI.Click += new System.EventHandler(this.showAboutClick);

            // 
            // helpMenuItem
            // 
            this.helpMenuItem.MenuItems.Add(this.aboutAppMI);


            // 
            // showMI
            // 
            this.showMI = new System.Windows.Forms.MenuItem();
            this.showMI.Text = "Widok";

            // 
            // viewMenuItem
            // 
            this.showMI.MenuItems.Add(this.toggleReadPlaceMI);


            // 
            // Close MI
            // 

            this.closeMI = new MenuItem();
            this.closeMI.Text = "Zamknij aplikacje";
            this.closeMI.Click += new System.EventHandler(close_Click);


            // 
            // exportPlainTextMI
            // 
            this.exportPlainTextMI = new System.Windows.Forms.MenuItem();
            this.exportPlainTextMI.Text = "Zapisz jako niekodowany (txt)";


            // 
            // computeConsumptionMI, fullConversionOutputFileMI (measured data files)
            // 
            this.computeConsumptionMI = new System.Windows.Forms.MenuItem();
            this.computeConsumptionMI.Text = "Oblicz zużycie";
            this.computeConsumptionMI.Click += new System.EventHandler(mp.computeConsumptionMI_Event);
            this.fullConversionOutputFileMI = new System.Windows.Forms.MenuItem();
            this.fullConversionOutputFileMI.Text = "Wczytaj plik odczytów";
            this.fullConversionOutputFileMI.Click += new System.EventHandler(mp.loadMeasuredData_Event);
            // Submenu order is: show decrypted file, load readings file, compute consumption.
            this.processDataFileMI.MenuItems.Add(this.fullConversionOutputFileMI);
            this.processDataFileMI.MenuItems.Add(this.computeConsumptionMI);

            // Tools, radio keys and file submenus are filled only after all their items are built.
            this.toolsMenuItem.MenuItems.Add(this.loadDataFileMI);
            this.toolsMenuItem.MenuItems.Add(this.decryptFileMI);
            this.toolsMenuItem.MenuItems.Add(this.removeSelectedMI);
            this.toolsMenuItem.MenuItems.Add(this.editEmailInfoMI);
            this.toolsMenuItem.MenuItems.Add(this.toggleAllowPlainTextSaveMeasureAppMI);
            this.radioKeysMenuItem.MenuItems.Add(this.checkCodedAddrMI);
            this.radioKeysMenuItem.MenuItems.Add(this.listUnCodedAddrMI);
            this.radioKeysMenuItem.MenuItems.Add(this.importCodedAddrMI);
            this.radioKeysMenuItem.MenuItems.Add(this.exportCodedAddrMI);
            this.radioKeysMenuItem.MenuItems.Add(this.clearImportsMI);

            this.fileMenuItem.MenuItems.Add(this.uploadEncryptedFileMI);
            this.fileMenuItem.MenuItems.Add(this.uploadFileMI);
            // A "-" entry is drawn as a separator line by WinForms menus.
            this.fileMenuItem.MenuItems.Add("-");
            this.fileMenuItem.MenuItems.Add(this.exportMI);
            this.fileMenuItem.MenuItems.Add(this.exportAsMI);
            this.fileMenuItem.MenuItems.Add("-");
            this.fileMenuItem.MenuItems.Add(this.clearMI);
            this.fileMenuItem.MenuItems.Add("-");
            this.fileMenuItem.MenuItems.Add(this.closeMI);

              //
              // mainMenu
              //
            this.mainMenu.MenuItems.Add(this.fileMenuItem);
            this.mainMenu.MenuItems.Add(this.toolsMenuItem);
            this.mainMenu.MenuItems.Add(this.radioKeysMenuItem);
            this.mainMenu.MenuItems.Add(this.processDataFileMI);
            this.mainMenu.MenuItems.Add(this.showMI);
            
            this.mainMenu.MenuItems.Add(this.helpMenuItem);
            

            // Assigning Menu attaches the finished menu bar to the form.
            this.Menu = this.mainMenu;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Padding = new System.Windows.Forms.Padding( 5);
        }




        public void setTitle(string title) {
            // Version.ToString() gives all four parts, major.minor.build.revision.
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (title != null) {
                this.Text = AppContext.APP_NAME + " v" + version + ", " + title;
            }
            else {
                this.Text = AppContext.APP_NAME + " v" + version;
            }
        }

        /// <summary>
        /// Sets only the check mark, so code that changes AppContext.AllowPlainTextSaveMeasureApp
        /// elsewhere can update the menu without raising the click handler.
        /// </summary>
        public void setAllowPlainTextSaveMeasureApp(bool allow) {
            this.toggleAllowPlainTextSaveMeasureAppMI.Checked = allow;
        }

        /// <summary>
        /// Only opens the dialog; the chosen file is processed by mp.loadXmlFileOk_Event through
        /// FileOk.
        /// </summary>
        public void loadXml_Click(Object obj, EventArgs ea) {
            this.uploadXmlFD.ShowDialog();
        }

        /// <summary>
        /// Application.Exit closes open forms, so this form's FormClosing and its mp.formClosing
        /// handler still run.
        /// </summary>
        public void close_Click(Object obj, EventArgs ea)
        {
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Shows a message box with the vendor name, a blank line and the localised version label
        /// with the assembly version.
        /// </summary>
        public void showAboutClick(Object obj, EventArgs ea) {

            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            String sf = "Telrenor" + Environment.NewLine
                + Environment.NewLine + properties.LangTags.Version
                + ":" + version + Environment.NewLine;

            System.Windows.Forms.MessageBox.Show(sf);
        }
    }
}
