/*
 * Builds the main working panel of a Windows Forms application. A top strip holds an address-input
 * panel and status labels, and below it a split view pairs a tree of address nodes with a
 * scrollable panel that lists the address objects under the selected node. Selecting a node
 * rebuilds the right panel, capped at 50 entries, and fills the input panel from the node path.
 * Menu handlers load encrypted XML into the tree, split the tree into one document per city and
 * save each city after a password and file-path step, and start import, decryption and consumption
 * work held by the AppControl and AppContext singletons. The AppControl DataChanged flag records
 * unsaved edits and sends the clear and close flows through a save-or-cancel prompt.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using System.Xml;

using SecurityLib_AES;

using app_manageML.dataAndGUI;
using app_manageML.measuredDataProcess;

using app_manageML.controlContext;
using AppContext = app_manageML.controlContext.AppContext;

using app_manageML.utils;

using Microsoft.Win32;
using Microsoft.VisualBasic;


using storageUtils;

namespace app_manageML.dataAndGUI
{
    class MainPanel : Panel
    {
		private Panel toolsP;
		private Panel rightP;
		private TreeViewStore leftTV;
		
		private MainMenu mainMenu1;
	    private MenuItem menuItem1;
	
	    private MenuItem close;

	    private MenuItem switchTV;
	
	    private SaveFileDialog saveXmlFD;
	    private SaveFileDialog saveCodedAddrFD;
		
		/// <summary>
		/// Static, so it is shared by every MainPanel; initPanelTV replaces it with a new no-op
		/// handler each time a tree is built.
		/// </summary>
		private static MouseEventHandler h;
		
		private Form1 form1;
		private InputAddrPanel iap;
		private ComboBox readPlaceCB;
		private Label readPlaceLB;
		private Label codedAddressLB;
		private Label onlineLB;

		private OpenFileDialog openNewAddrFD;
		private OpenFileDialog openLoadCodedAddrFD;
		private OpenFileDialog openLoadDataFD;
		
		/// <summary>
		/// Holds the result of whichever dialog was shown last; each handler reads it right after
		/// its own ShowDialog or MessageBox call.
		/// </summary>
		private DialogResult tempDR;

		private SplitContainer splitContainer1;
		
		/// <summary>
		/// Native lookup taking a client id, a serial and a password; checkCodedAddr_Click treats a
		/// non-empty result as the serial having a coded address.
		/// </summary>
		[DllImport("IFluxGetRadio.dll", EntryPoint="GetRadioNumberP", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern String GetRadioNumberP(String AClientID, String ASerial, String APass);
		
		/// <summary>
		/// Native reachability check for the key database; runTestConnection maps true, false and a
		/// thrown exception onto the online label.
		/// </summary>
		[DllImport("IFluxGetRadio.dll", EntryPoint="GetRadioTest", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern bool GetRadioTest();
		
		/// <summary>
		/// Registry value name under which checkCodedAddr_Click reads the client id it passes to
		/// GetRadioNumberP.
		/// </summary>
		public string keyNameLicense = "AppPathSettingsLicECOMA1911v30017";
		
		/// <summary>
		/// CreateSubKey opens the subkey, or creates it if absent, under the current user's hive
		/// while the field initializers run, before the constructor body.
		/// </summary>
		Microsoft.Win32.RegistryKey EncryptedKey =
			Microsoft.Win32.Registry.CurrentUser.CreateSubKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\EncryptedDate");
		
		/// <summary>
		/// All controls are built first, and only then is the form handed to AppControl, so code
		/// reached during initPanel cannot yet get this form from AppControl.
		/// </summary>
		public MainPanel (Form1 form1)
		{
			this.form1 = form1;
			initPanel();
			
			AppControl.InstanceAC.Form1_my = form1;
		}
		
		
		public void setTitle(string title)
		{
			codedAddressLB.Text = title;
		}
		
		/// <summary>
		/// Layout is suspended while the controls are created. The split container is added before
		/// the top strip, and WinForms docks the last-added control first, so the top strip takes
		/// the top edge and the Fill split container takes the space below it.
		/// </summary>
		private void initPanel()
		{
			SuspendLayout();
			
			this.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom
			         | AnchorStyles.Left | AnchorStyles.Right);
			this.Dock = DockStyle.Fill;
			this.AutoScroll = true;
			this.Name = "MainPanel";
			this.Text = "MainPanel";
			
			Panel top = new Panel();
			top.BackColor = Color.LightGray;
			top.Margin = new Padding(3);
			top.BorderStyle = BorderStyle.Fixed3D;
			top.Dock = DockStyle.Top;
			
			initMI();
			// The input panel is 790 by 160 pixels and docked to the left of the top strip, so the
			// labels at x = 850 sit to its right.
			iap = new InputAddrPanel(this, 790, 160);
			iap.Dock = DockStyle.Left;
			
			readPlaceCB = new ComboBox();
			readPlaceCB.Size = new System.Drawing.Size(300, 100);
			// Bound to the shared BindingSourceInfo and set to DropDownList, so the user can only
			// pick existing entries; showReadPlace and hideReadPlace toggle it together with its
			// caption.
			readPlaceCB.DataSource = AppContext.InstanceACtx.BindingSourceInfo;
			readPlaceCB.DropDownStyle = ComboBoxStyle.DropDownList;
			readPlaceCB.Location = new System.Drawing.Point(850, 25);
			readPlaceLB = new Label();
			readPlaceLB.Size = new System.Drawing.Size(300, 100);
			readPlaceLB.Text = "Uwagi o miejscu odczytu U.M.0.";
			readPlaceLB.Location = new System.Drawing.Point(850, 10);
			
			codedAddressLB = new Label();
			// One font instance is shared by both status labels.
			Font f = new Font("", 11, FontStyle.Regular);
			codedAddressLB.Font = f;
			codedAddressLB.Location = new System.Drawing.Point(850, 50);
			codedAddressLB.AutoSize = true;
			
			onlineLB = new Label();
			onlineLB.Font = f;
			onlineLB.Location = new System.Drawing.Point(850, 20);
			onlineLB.AutoSize = true;
			
			splitContainer1 = new SplitContainer();
			
			splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			splitContainer1.BorderStyle = BorderStyle.Fixed3D;
			

			// Sets the left pane, which holds the tree, to 30 pixels wide.
			splitContainer1.SplitterDistance = 30;
			splitContainer1.Panel1.Controls.Add(initPanelTV());
			splitContainer1.Panel2.Controls.Add(initRightPanel());

			this.Controls.Add(splitContainer1);
			String x = null;
			// Any exception from the native call, for example when the library cannot be loaded,
			// is swallowed here because the connection check just below reports the state in the
			// label.
			try
			{
				x = GetRadioNumberP("CLIENT_ID_PLACEHOLDER", "2000024", "PASSWORD_PLACEHOLDER");
			}
			catch (Exception)
			{
				// no key database: runTestConnection shows it
			}
			

			runTestConnection();
			
			top.Controls.Add(onlineLB);
			top.Controls.Add(codedAddressLB);
			top.Controls.Add(iap);
			this.Controls.Add(top);
			this.ResumeLayout(false);
			
			// The save dialogs start in the directory AppControl remembers; with AddExtension, a
			// typed name without an extension gets the default one added.
			saveXmlFD = new SaveFileDialog();
			saveXmlFD.InitialDirectory = AppControl.InstanceAC.getInitDir();
			saveXmlFD.AddExtension = true;
			saveXmlFD.DefaultExt = "bin";
			saveXmlFD.Filter = "(*.bin)|*bin|wszystkie pliki(*.*)|*.*";
			saveCodedAddrFD = new SaveFileDialog();
			saveCodedAddrFD.InitialDirectory = AppControl.InstanceAC.getInitDir();
			saveCodedAddrFD.AddExtension = true;
			saveCodedAddrFD.DefaultExt = "txt";
			saveCodedAddrFD.Filter = "(*.txt)|*txt|wszystkie pliki(*.*)|*.*";
			openNewAddrFD = new OpenFileDialog();
			openLoadCodedAddrFD = new OpenFileDialog();
			openLoadCodedAddrFD.InitialDirectory = AppControl.InstanceAC.getInitDir();
			openLoadDataFD = new OpenFileDialog();
			
			
			// Picking a file in the import dialog runs newCodedAddrFile_FileOk, so
			// importCodedAddr_Click_action does not need to check the dialog result.
			openNewAddrFD.FileOk += (new System.ComponentModel.CancelEventHandler(newCodedAddrFile_FileOk));

		}
		
		/// <summary>
		/// Runs at start-up and again before each new address is added, so the label shows the
		/// latest check; a thrown exception is displayed the same way as a false result.
		/// </summary>
		public void runTestConnection()
		{
			try
			{
				if (GetRadioTest())
				{
					onlineLB.Text = "Połączenie z bazą kluczy - OK";
					onlineLB.ForeColor = Color.Green;
				}
				else
				{
					onlineLB.Text = "Brak połączenia z bazą kluczy";
					onlineLB.ForeColor = Color.Black;
				}
			}
			catch (Exception e)
			{
	    		onlineLB.Text = "Brak połączenia z bazą kluczy";
				onlineLB.ForeColor = Color.Black;
			}
		}
		
		/// <summary>
		/// Creates a new menu with one empty item on each call and returns it.
		/// </summary>
		public MainMenu initMI()
		{
			mainMenu1 = new MainMenu();
			menuItem1 = new MenuItem();
			mainMenu1.MenuItems.Add(menuItem1);
			
			return mainMenu1;
		}
		
		/// <summary>
		/// Registers the tree in AppContext so other code can reach it there. AfterSelect fires
		/// after the selection changes by mouse or keyboard and triggers the rebuild of the right
		/// panel.
		/// </summary>
		private TreeViewStore initPanelTV()
		{
			leftTV = new TreeViewStore();
			
			h = new MouseEventHandler(((o, arg) => {}));

			leftTV.MouseMove += h;
			
			AppContext.InstanceACtx.TreeViewStore = leftTV;
			
			leftTV.Dock = DockStyle.Fill;
			leftTV.BackColor = Color.LightGray;

			leftTV.BorderStyle = BorderStyle.Fixed3D;
			leftTV.AfterSelect += new TreeViewEventHandler(nodeMouseClicked_Click);
			
			
			return leftTV;
		}
		
		/// <summary>
		/// The right panel is scrollable because displaySelectedNodes can stack up to 50 address
		/// objects in it.
		/// </summary>
		private Panel initRightPanel()
		{
			rightP = new Panel();
			rightP.Dock = DockStyle.Fill;
			rightP.AutoSize = true;
			rightP.BackColor = Color.LightGray;
			rightP.AutoScroll = true;
			rightP.BorderStyle = BorderStyle.Fixed3D;
			return rightP;
		}
		
		/// <summary>
		/// The four buttons and a new InputAddrPanel, which replaces the iap field, are added to
		/// this panel itself; the returned toolsP holds none of them.
		/// </summary>
		private Panel initToolsPanel()
		{
			
			
			toolsP = new Panel();
			toolsP.Location = new System.Drawing.Point(5, 5);
			toolsP.Size = new System.Drawing.Size(790, 200);
			toolsP.BackColor = Color.Plum;
			
			Button addSemi = new Button();
			addSemi.Text = storageUtils.Properties.LangTags.AddChosenAddress;
			addSemi.Location = new System.Drawing.Point(20, 180);
			addSemi.Click += (new System.EventHandler(addSemi_Click));
			
			Button addNew = new Button();
			addNew.Text = storageUtils.Properties.LangTags.AddAllNew;
			addNew.Location = new System.Drawing.Point(120, 180);
			addNew.Click += (new System.EventHandler(addNew_Click));
			
			Button removeSelected = new Button();
			removeSelected.Text = storageUtils.Properties.LangTags.RemoveChosenAddress;
			removeSelected.Location = new System.Drawing.Point(300, 180);
			removeSelected.Click += (new System.EventHandler(removeAll_Click));
			
			Button removeAll = new Button();
			removeAll.Text = storageUtils.Properties.LangTags.RemoveAddress;
			removeAll.Location = new System.Drawing.Point(400, 180);
			removeAll.Click += (new System.EventHandler(removeSelected_Click));
			
			iap = new InputAddrPanel(this, 790, 160);

			this.Controls.Add(iap);
			
			this.Controls.Add(addSemi);
			this.Controls.Add(addNew);
			this.Controls.Add(removeSelected);
			this.Controls.Add(removeAll);
			
			return toolsP;
		}
		
		public void addNewAddrPanel()
		{
		}
		
		public void addSemi_Click (Object obj, EventArgs ea)
		{
		}
		
		public void removeAll_Click (Object obj, EventArgs ea)
		{
		}
		
		/// <summary>
		/// Nodes at tree levels 0 and 1 (the root is level 0) are refused. A deeper node is removed
		/// with its whole subtree after OK is clicked, which marks the data as changed. The right
		/// panel is rebuilt afterwards in every case, including when nothing is selected.
		/// </summary>
		public void removeSelected_Click (Object obj, EventArgs ea)
		{
			SuspendLayout();
			if (leftTV.SelectedNode != null && leftTV.SelectedNode.Level < 2)
			{
				MessageBox.Show("Nie można usunąć wybranego elementu.");
			}
			else if (leftTV.SelectedNode != null)
			{
				tempDR = MessageBox.Show("Usuń wybrany element (wraz z podelementami)", "Usuwanie adresów", MessageBoxButtons.OKCancel);
				if (tempDR == DialogResult.OK)
				{
					AppControl.InstanceAC.DataChanged = true;
					leftTV.SelectedNode.Remove();
				}
			}
			ResumeLayout();
			displaySelectedNodes();
			Update();
		}
		
        /// <summary>
        /// Gives the edit form three AppControl callbacks (save, send test mail, toggle sending)
        /// and the current destination info, and shows the form modeless so the main window stays
        /// usable.
        /// </summary>
        public void editEmailInfo_Click (Object obj, EventArgs ea)
        {
			SaveEmailInfoDelegate saveEmailInfoDelegate = new SaveEmailInfoDelegate(AppControl.InstanceAC.saveEditEmailInfoForm);
			SendTestEmailDelegate sendTestEmailDelegate = new SendTestEmailDelegate(AppControl.InstanceAC.sendTestEmail);
			ReloadAndChangeActivenessDelegate reloadAndChangeActivenessDelegate =
				new ReloadAndChangeActivenessDelegate(AppControl.InstanceAC.activateOrDeactivateEmailSending);
        	
			EmailInfoEdit eie = new EmailInfoEdit(saveEmailInfoDelegate, sendTestEmailDelegate, reloadAndChangeActivenessDelegate, AppContext.InstanceACtx.DestinationEmailInfo);
			
			eie.Show();
        }

		/// <summary>
		/// Passes null where exportContinue passes a per-city caption suffix.
		/// </summary>
		public void setPassword_Click (Object obj, EventArgs ea)
		{
			AppControl.InstanceAC.setPasswordBox(null);
		}
		
        public void loadEncryptedXml_Click (Object obj, EventArgs ea)
        {
			loadEncryptedXml_Click_action();
        }
		
		/// <summary>
		/// Asks for a file, then a password. The MD5 hash of the entered text is stored as
		/// AppControl.Password before the empty check, and the file is read only when the input is
		/// not empty.
		/// </summary>
		public void loadEncryptedXml_Click_action()
		{
			tempDR = openLoadCodedAddrFD.ShowDialog(); 
			
			if (tempDR == DialogResult.OK)
			{
				String enteredPass = Microsoft.VisualBasic.Interaction.InputBox(AppContext.STRING_ENTER_PASSWORD,
					AppContext.STRING_PASSWORD, "", 10, 10);
				
				AppControl.InstanceAC.Password = CryptoUtils.getMD5Hash(enteredPass);
				
				if (!String.IsNullOrEmpty(enteredPass))
				{
					String xml = FileUtils.getCodedFile(openLoadCodedAddrFD.FileName);
					
					AppControl.InstanceAC.setInitDir(openLoadCodedAddrFD.FileName);
					
					// A successful decode is recognised only by the text starting with an XML
					// declaration, case-insensitive. Otherwise the stored password is cleared and
					// a load-failed message is shown, while the initial directory has already
					// moved to the chosen file.
					if (!String.IsNullOrEmpty(xml) && xml.StartsWith("<?xml", StringComparison.InvariantCultureIgnoreCase))
					{
						AppControl.InstanceAC.FilePath = openLoadCodedAddrFD.FileName;
						
						leftTV.loadXmlData(xml);
					}
					else
					{
						AppControl.InstanceAC.Password = null;
						MessageBox.Show(storageUtils.Properties.LangTags.FileCouldNotBeLoaded);
					}
				}
			}
		}
		
		public void export_Click (Object obj, EventArgs ea)
		{
			storedDataToFile();
		}
		
        /// <summary>
        /// Differs from export_Click only by calling FileSaveInfo.unset before saving.
        /// </summary>
        public void exportAs_Click (Object obj, EventArgs ea)
        {
			AppControl.InstanceAC.FileSaveInfo.unset();
			storedDataToFile();
        }
        
        /// <summary>
        /// Returns false to stop the whole multi-city save. It first makes sure the city has a
        /// password, prompting when none is stored and stopping if the prompt fails. It then stores
        /// AppControl's current password for the city and, unless FileUtils.FileDestination is set,
        /// resolves the target path from the saved per-city path or a save dialog. Example: for
        /// city "North" the dialog is prefilled "North_", and an accepted "North_2" is saved as
        /// "North_2.bin".
        /// </summary>
        public bool exportContinue(String cityName)
        {
			bool result;
			if (AppControl.InstanceAC.FileSaveInfo.getPasswd(cityName) == null ||
				AppControl.InstanceAC.FileSaveInfo.getPasswd(cityName).Length == 0)
			{
				if (!AppControl.InstanceAC.setPasswordBox(" dla grupy: " + cityName))
				{
					return false;
				}
			}
			
			try
			{
				// Runs whether or not the prompt was shown, so the city always takes AppControl's
				// current password.
				AppControl.InstanceAC.FileSaveInfo.setPasswd(cityName, AppControl.InstanceAC.Password);

				// A non-empty FileDestination skips every path step, leaving FilePath and the
				// remembered directories as they were.
				if (!string.IsNullOrEmpty(FileUtils.FileDestination))
				{
					result = true;
				}
				else
				{
					string path;
					
					path = AppControl.InstanceAC.FileSaveInfo.getFilePath(cityName);
					
					if (String.IsNullOrEmpty(path))
					{
						saveXmlFD.Title = "Miasto: " + cityName;
						saveXmlFD.FileName = cityName + "_";
						
						tempDR = saveXmlFD.ShowDialog();
						
						if (tempDR == DialogResult.OK)
						{
							path = saveXmlFD.FileName;
							if (!path.EndsWith(".bin", StringComparison.InvariantCultureIgnoreCase))
							{
								path += ".bin";
							}
							
							AppControl.InstanceAC.FileSaveInfo.setFilePath(cityName, path);
						}
						else
						{
							return false;
						}
					}
					else
					{
						path = AppControl.InstanceAC.FileSaveInfo.getFilePath(cityName);
					}
					
					AppControl.InstanceAC.FilePath = path;
					// Remembers the file's directory as the default application directory; a path
					// without a resolvable directory throws here and is reported by the catch
					// below.
					AppControl.InstanceAC.AppProperties.setProperty("default_ml_ManageApp_dir",
					                                                new FileInfo(path).Directory.FullName);
					
					saveXmlFD.InitialDirectory = path;
					
					// The save dialog and AppControl both start the next time from this file's
					// location.
					AppControl.InstanceAC.setInitDir(path);

					result = true;
				}
			}
			catch (Exception ex)
			{
				// Any failure in the password or path steps shows an export-failed message and
				// stops the save.
				MessageBox.Show(storageUtils.Properties.LangTags.ExportNotSucc);
				return false;
			}
			
			return result;
        }
		
		private void storedDataToNewFile()
		{
			
		}
		
		/// <summary>
		/// storeMultipleDoc splits the tree into one XmlDocument per city. DataChanged is cleared
		/// up front and set back on any failure, so exportYesNoCancelDialog can read it as the
		/// outcome. Cancelling one city's steps returns at once and leaves later cities unsaved,
		/// while a write failure or an empty document is only reported and the loop moves on.
		/// </summary>
		private void storedDataToFile()
		{
			ArrayList arr = leftTV.storeMultipleDoc();
			
			AppControl.InstanceAC.DataChanged = false;
			
			foreach (XmlDocument xmlDoc in arr)
			{
				
				if (xmlDoc != null && xmlDoc.HasChildNodes)
				{
					// The city comes from the "city" attribute of the first child of the
					// document's first node; if that child or attribute is missing, the resulting
					// exception propagates to the caller.
					string cityName = xmlDoc.ChildNodes[0].FirstChild.
					Attributes.GetNamedItem("city").Value;
					
					if (!exportContinue(cityName))
					{
						AppControl.InstanceAC.DataChanged = true;
						return;
					}
					

					// The success message names AppControl.FilePath, which exportContinue just set
					// for this city unless FileDestination was in use.
					if (AppControl.InstanceAC.exportMeasureList(xmlDoc))
					{
						MessageBox.Show(storageUtils.Properties.LangTags.SaveDataForCity + " \"" + cityName +
						                "\" " + storageUtils.Properties.LangTags.WasSuccToFileP + ": "
						                + AppControl.InstanceAC.FilePath);
						
					}
					else
					{
						AppControl.InstanceAC.DataChanged = true;
						MessageBox.Show(storageUtils.Properties.LangTags.SaveFileOnDiskFailed);
					}
				}
				else
				{
					AppControl.InstanceAC.DataChanged = true;
					MessageBox.Show(storageUtils.Properties.LangTags.DcoumentWasNotExported);
				}
				
			}
		}
		
		
		
        public void exportImportedAddress_Click (Object obj, EventArgs ea)
        {
			tempDR = saveCodedAddrFD.ShowDialog();
			
			if (tempDR == DialogResult.OK)
			{
				string path = saveCodedAddrFD.FileName;
				FileUtils.exportCodedAddress(path);
			}
        }
        
        public void clearImportedAddress_Click (Object obj, EventArgs ea)
        {
			tempDR = MessageBox.Show(storageUtils.Properties.LangTags.ThisActionEraseAllCodedAddresses + "\r\n" +
			       storageUtils.Properties.LangTags.WishToContinueQ, storageUtils.Properties.LangTags.Warning, MessageBoxButtons.YesNo);
			if (tempDR == DialogResult.Yes)
			{
				// 0 means the addresses were erased and -1 means the erase failed; any other value
				// is shown as the current readings count, for example 3.
				int res = AppControl.InstanceAC.clearImports();
				
				switch (res)
				{
					case 0:
						MessageBox.Show(storageUtils.Properties.LangTags.ErasingCodedAddressesSucc);
						break;
					case -1:
						MessageBox.Show(storageUtils.Properties.LangTags.ErasingCodedAddressNotSucc);
						break;
					default:
						MessageBox.Show(storageUtils.Properties.LangTags.ErasingCodedAddressNotSucc + ". " +
						                storageUtils.Properties.LangTags.CurrentReadingsNumberIs + ": " + res);
						break;
				}
			}
        }
        
        public void decryptFile_Click (Object obj, EventArgs ea)
        {
			// Mode 1 is the full decryption; the data grid is brought to the front afterwards.
			DecryptEncrypt_Lib.InstanceDE_L.decryptInit(1);
			AppControl.InstanceAC.bringToFrontDGV();
        }
        
        public void decryptFileShortened_Click (Object obj, EventArgs ea)
        {
			// This local key shadows the field of the same name. Mode 2 runs only when the value
			// "measure_value" is the string "1"; a missing or non-string value shows the
			// missing-permissions message. The grid is brought to the front either way.
			Microsoft.Win32.RegistryKey EncryptedKey = 
			Microsoft.Win32.Registry.CurrentUser.CreateSubKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\EncryptedDate");
								
			object regkeyValue = EncryptedKey.GetValue("measure_value");
			
			string mValue = regkeyValue as string;
			
			if (mValue != null && mValue.Equals("1"))
			{
				DecryptEncrypt_Lib.InstanceDE_L.decryptInit(2); 
			}
			else
			{
				MessageBox.Show("Brak uprawnień. Uruchom ponownie aplikację będąc podłączonym do internetu aby zaktualizować uprawnienia.");
			}
			
			AppControl.InstanceAC.bringToFrontDGV();
        }
        
        public void showDecryptedFile_Click (Object obj, EventArgs ea)
        {
			AppControl.InstanceAC.loadAndDisplayDataGV();   	
        }
        
        public void clear_Click (Object obj, EventArgs ea)
        {
			// Runs only when the save prompt allows going on. It then resets the change flag, the
			// pending reset command, the device table, the right panel, the input fields and the
			// tree.
			if (exportYesNoCancelDialog())
			{
				AppControl.InstanceAC.DataChanged = false;
				AppContext.InstanceACtx.AllowMaxResetCMD = null;
				AppControl.InstanceAC.clearDevIdAddrHT();
				rightP.Controls.Clear();
				iap.clearAllTFs();
				leftTV.Nodes.Clear();
			}
        }
        
        public void importCodedAddr_Click (Object obj, EventArgs ea)
        {
			importCodedAddr_Click_action();
        }
        
        public void importCodedAddr_Click_action()
        {
			// The dialog result is not checked because the FileOk handler performs the import.
			openNewAddrFD.ShowDialog();
        }
        
		public void checkCodedAddr_Click (Object obj, EventArgs ea)
		{
			string factoryNumber = Microsoft.VisualBasic.Interaction.InputBox(
				storageUtils.Properties.LangTags.InsertFactoryNumberOfIndicatorToValidateIfCodedAddress,
				storageUtils.Properties.LangTags.CodedAddressPresenceValidation,
				"", 20, 20);
			
			// An empty entry, which is also what InputBox returns on Cancel, ends the check
			// without a lookup.
			if (String.IsNullOrEmpty(factoryNumber)) return;

			object regkeyValue = EncryptedKey.GetValue(keyNameLicense);
			
			try
	        {
				// The registry value is cast to string inside the try, so a non-string value ends
				// in the same no-connection message as a failed native call; a missing value is
				// passed on as null.
				string result = GetRadioNumberP((String) regkeyValue, factoryNumber, "PASSWORD_PLACEHOLDER");
				
				if (!String.IsNullOrEmpty(result))
				{ 
					MessageBox.Show(storageUtils.Properties.LangTags.IndicatorWithFactoryNum + " " + factoryNumber + " " +
					                storageUtils.Properties.LangTags.HasAssignedCodedAddress);
				}
				else
				{
					MessageBox.Show(storageUtils.Properties.LangTags.IndicatorWithFactoryNum + " " + factoryNumber + " " +
					                storageUtils.Properties.LangTags.HasNotAssignedCodedAddress);
				}
			}
			catch (Exception f)
			{
				MessageBox.Show("Brak połączenia z bazą kluczy");
			}
		}
        
        public void listUnCodedAddr_Click (Object obj, EventArgs ea)
        {
			String result = AppControl.InstanceAC.getDevUnCodedAddr(); 
			
			if (String.IsNullOrEmpty(result))
			{
				MessageBox.Show(storageUtils.Properties.LangTags.NoDevicesWithoutCodedAddress);
			}
			else
			{
				AppControl.InstanceAC.displayDataGV(result);
			}
        }
		
        /// <summary>
        /// Returns true when the caller may proceed. Unchanged data proceeds without a prompt, No
        /// proceeds without saving, Cancel stops, and Yes saves and proceeds as described in the
        /// comment below.
        /// </summary>
        public bool exportYesNoCancelDialog()
        {
			if (AppControl.InstanceAC.DataChanged)
			{
				tempDR = MessageBox.Show(storageUtils.Properties.LangTags.WishToSaveQ,
				                         storageUtils.Properties.LangTags.Warning, MessageBoxButtons.YesNoCancel);
				if (tempDR == DialogResult.Yes)
				{
					storedDataToFile();
					// a save that failed or was cancelled leaves the data changed
					return !AppControl.InstanceAC.DataChanged;
				}
				else if (tempDR == DialogResult.No)
				{
					return true;
				}
				else if (tempDR == DialogResult.Cancel)
				{
					return false;
				}
			}
			
			return true;
        }
        
        /// <summary>
        /// Cancels the form's closing when the prompt says to stop, so unsaved data keeps the
        /// window open.
        /// </summary>
        public void formClosing (Object sender, FormClosingEventArgs e)
        {
			if (AppControl.InstanceAC.DataChanged)
			{
				if (!exportYesNoCancelDialog())
				{
					e.Cancel = true;
				}
			}
        }
        
        /// <summary>
        /// Has no Cancel option, and a failed save is not reported back to the caller.
        /// </summary>
        public void exportYesNoDialog()
        {
			if (AppControl.InstanceAC.DataChanged)
			{
				tempDR = MessageBox.Show(storageUtils.Properties.LangTags.WishToSaveQ,
				                         storageUtils.Properties.LangTags.Warning, MessageBoxButtons.YesNo);
				if (tempDR == DialogResult.Yes)
				{
					storedDataToFile();
				}
			}
        }

        /// <summary>
        /// Reads the file as plain text with getFileContent, unlike the encrypted load, and clears
        /// the stored password before loading it into the tree.
        /// </summary>
        public void loadXmlFileOk_Event (Object sender, System.ComponentModel.CancelEventArgs e)
        {

        	String fPath = ((OpenFileDialog)sender).FileName;
        	
        	AppControl.InstanceAC.setInitDir(fPath);
			
			form1.setTitle(fPath);
			
			String xml = FileUtils.getFileContent(fPath); 
			
			AppControl.InstanceAC.Password = null;			
			leftTV.loadXmlData(xml);
        }
        
        /// <summary>
        /// Asks for the password, then uses checkPasswdSet to confirm one is set before loading.
        /// After a successful load, exports a reduced file named after the data file without its
        /// extension, for example "data_01.bin" gives "data_01".
        /// </summary>
        public void loadMeasuredData_Event(Object obj, EventArgs ea)
        {
			tempDR = openLoadDataFD.ShowDialog();
			
			if (tempDR == DialogResult.OK)
			{
				FileInfo f1 = new FileInfo(openLoadDataFD.FileName);
				
				if (f1.Exists)
				{
					AppControl.InstanceAC.setPasswordBox(null);
					
					if (!AppControl.InstanceAC.checkPasswdSet())
					{
						MessageBox.Show(storageUtils.Properties.LangTags.PasswordNotSetSoFileNotLoaded);
						return;
					}
					
					if (!AppControl.InstanceAC.loadMeasuredData(f1))
					{
						MessageBox.Show(storageUtils.Properties.LangTags.FileCouldNotBeLoaded);
					}
					else
					{
						String shortName = Path.GetFileNameWithoutExtension(f1.FullName);
						AppControl.InstanceAC.exportReduced_Click(shortName);
					}					
				}
				else
				{
					MessageBox.Show(storageUtils.Properties.LangTags.FileCannotBeOpen);
				}
			}
        }
        

        

        
        /// <summary>
        /// Loads two measurement files in turn, the first into md0 and the second into md1, and
        /// exports the consumption between them. A cancelled dialog, a failed password prompt or a
        /// failed load stops before the export. Load errors are prefixed 1 or 2 to show which file
        /// failed.
        /// </summary>
        public void computeConsumptionMI_Event(Object obj, EventArgs ea)
        {
			// These initial objects are replaced by the loaded data before they are used.
			MeasuredData md0 = new MeasuredData();
			MeasuredData md1 = new MeasuredData();
			
			tempDR = openLoadDataFD.ShowDialog();
			
			if (tempDR == DialogResult.OK)
			{
				FileInfo f1 = new FileInfo(openLoadDataFD.FileName);
				
				if (f1.Exists)
				{
					if (!AppControl.InstanceAC.setPasswordBox(null))
					{
						MessageBox.Show("Hasło zostało ustawione pomyślnie złożyć i dlatego nie są rejestrowane");
						return;
					}
					
					if ((md0 = AppControl.InstanceAC.loadMeasuredDataRet(f1)) == null)
					{
						MessageBox.Show(1 + ". " + storageUtils.Properties.LangTags.FileCouldNotBeLoaded);
						return;
					}
				}
				else
				{
					MessageBox.Show(storageUtils.Properties.LangTags.FileCannotBeOpen);
					return;
				}
			}
			else
			{
				return;
			}
        	
			// Cancelling this second dialog returns silently with nothing exported.
			tempDR = openLoadDataFD.ShowDialog();
							
			if (tempDR == DialogResult.OK)
			{
				FileInfo f1 = new FileInfo(openLoadDataFD.FileName);
				
				if (f1.Exists)
				{
					if (!AppControl.InstanceAC.setPasswordBox(null))
					{
						MessageBox.Show("Hasło zostało ustawione pomyślnie złożyć i dlatego nie są rejestrowane");
						return;
					}
					
					if ((md1 = AppControl.InstanceAC.loadMeasuredDataRet(f1)) == null)
					{
						MessageBox.Show(2 + ". " + storageUtils.Properties.LangTags.FileCouldNotBeLoaded);
						return;
					}
					
					AppControl.InstanceAC.exportConsumption(md0, md1);
				}
				else
				{
					MessageBox.Show(storageUtils.Properties.LangTags.FileCannotBeOpen);
				}
				
				
			}
			
        }
        
		/// <summary>
		/// The right panel is taken out of its container while it is rebuilt and then put back, so
		/// it is laid out once with all its new children.
		/// </summary>
		private void nodeMouseClicked_Click(Object obj, EventArgs ea)
		{
			splitContainer1.Panel2.Controls.Remove(rightP);
			displaySelectedNodes();
			rightP.PerformLayout();
			splitContainer1.Panel2.Controls.Add(rightP);
		}
		
		/// <summary>
		/// Sets FilePath and remembers the chosen directory before the save, so exportContinue can
		/// use them.
		/// </summary>
		private void saveXmlFileOk_Event(Object obj, EventArgs ea)
		{
			String fName = ((SaveFileDialog)obj).FileName;
			
			AppControl.InstanceAC.FilePath = fName;
			AppControl.InstanceAC.AppProperties.setProperty("default_ml_ManageApp_dir",
	                                                new FileInfo(fName).Directory.FullName);

			saveXmlFD.InitialDirectory = new FileInfo(fName).Directory.FullName;
						
			storedDataToFile();	
		}
		
		/// <summary>
		/// Imports the chosen file, clears the form title and shows how many coded addresses are
		/// now held in ImportsD.
		/// </summary>
		private void newCodedAddrFile_FileOk(Object obj, EventArgs ea)
		{
			String fName = ((OpenFileDialog)obj).FileName;
			AppControl.InstanceAC.importNewData(fName);
			form1.setTitle(null);
			form1.setTitleForMainPanel(storageUtils.Properties.LangTags.CodedAddressCount + ": " +
			                           AppControl.InstanceAC.ImportsD.Count);

		}
		
		public void addNew_Click (Object obj, EventArgs ea)
		{
			runTestConnection();
			addNewAddress();
			
		}
		
		/// <summary>
		/// Needs at least two values from the input panel; null or a single value adds nothing.
		/// checkAndGetNode supplies the tree node for these values, the new object gets focus on
		/// its id box, and the tree is re-sorted.
		/// </summary>
		public void addNewAddress()
		{
			String [] values = getValues();
			
			if (values != null && values.Length > 1)
			{
				AppControl.InstanceAC.DataChanged = true;
				AddressMO amo = new AddressMO(values);
				leftTV.addAddressAndShowMO(leftTV.checkAndGetNode(values), amo);
				amo.focusIdTb();
				leftTV.Sort();
			}
		}
		
		/// <summary>
		/// Rebuilds the right panel from the selected node's address objects, stacked top-down from
		/// y = 10, each followed by a 10-pixel gap. Example: three objects 40 pixels high sit at y
		/// = 10, 60 and 110.
		/// </summary>
		private void displaySelectedNodes()
		{
			rightP.SuspendLayout();
			
			const int BOTTOM_MARGIN = 10;
			int tempTop = BOTTOM_MARGIN;
			int nodeCounter = 0;
			
			// Copies the current child list before the panel is cleared.
			ArrayList alRP = new ArrayList(rightP.Controls);

			rightP.Controls.Clear();

			if (leftTV.SelectedNode != null)
			{
				ArrayList alNodes = leftTV.getMembers(leftTV.SelectedNode);
				
				// Reverses the order getMembers returned, so the panel lists the objects in the
				// opposite order.
				alNodes.Reverse();
				// Fills the input fields from the selected node's path.
				fillAddressPanel(leftTV.SelectedNode.FullPath);
				
				const int MAX_NO_OF_OBJECTS = 50;

				long tick1 = DateAndTime.Now.Ticks;
				
	            Control[] cntrs = new Control[alNodes.Count];

	            int controlsCounter = 0;
	            
				foreach (AddressMO amo in alNodes)
				{
					// The post-increment makes the 51st object (counter 50) trigger the cap. That
					// object gets a location but is not added; the shared warning panel is added
					// in its place, and the array slots after the 50th stay null.
					if (nodeCounter++ >= MAX_NO_OF_OBJECTS)
					{
						amo.Location = new System.Drawing.Point(BOTTOM_MARGIN, tempTop);
						tempTop += amo.Height;
						tempTop += BOTTOM_MARGIN;
						
						rightP.Controls.Add(TooManyObjects.
					 getTooManyObjectsP(MAX_NO_OF_OBJECTS, alNodes.Count));
						break;
					}
					else
					{
						amo.Location = new System.Drawing.Point(BOTTOM_MARGIN, tempTop);
						tempTop += amo.Height;
						tempTop += BOTTOM_MARGIN;
					}
					
					cntrs[controlsCounter++] = amo;
				}
				
	            rightP.Controls.AddRange(cntrs);
	            
	            
				
				long tick2 = DateAndTime.Now.Ticks;
				// Ticks are 100-nanosecond units, so dividing by 10^6 prints whole tenths of a
				// second; for example, 2,500,000 ticks prints 2.
				Console.WriteLine("ticks: " + (tick2 - tick1) / (int) Math.Pow(10, 6));
			}
			
			rightP.ResumeLayout(true);
			
		}

		/// <summary>
		/// Walks every descendant control with an explicit stack and returns the total, building a
		/// per-type tally along the way. Example: this panel with two children, one of which has
		/// three children, returns 5.
		/// </summary>
		private int getControlsCount()
		{
			Stack st = new Stack(32);

			Control tp;

			int controlsCounter = 0;
			int countTmp = 0;
			
			StringBuilder sb = new StringBuilder();
			StringBuilder sb2 = new StringBuilder();
			
			Hashtable controlsTypes = new Hashtable();
			
			for (int i = 0; i < this.Controls.Count; i++)
			{
				controlsCounter++;
				st.Push(this.Controls[i]);
				sb.Append(this.Controls[i].GetType().ToString() + "\r\n");
				
				if (controlsTypes.ContainsKey(this.Controls[i].GetType().ToString()))
				{
					countTmp = (Int32) controlsTypes[this.Controls[i].GetType().ToString()];
					
					controlsTypes[this.Controls[i].GetType().ToString()] = ++countTmp;

				}
				else
				{
					controlsTypes.Add(this.Controls[i].GetType().ToString(), 1);
				}
			}
			
			
			
			while (st.Count > 0)
			{
				if ((tp = (Control)st.Pop()) != null)
				{
					for (int i = 0; i < tp.Controls.Count; i++)
					{
						controlsCounter++;
						st.Push(tp.Controls[i]);
						sb.Append(tp.Controls[i].GetType().ToString() + "\r\n");
						
						if (controlsTypes.ContainsKey(tp.Controls[i].GetType().ToString()))
						{
							countTmp = (Int32) controlsTypes[tp.Controls[i].GetType().ToString()];
							
							controlsTypes[tp.Controls[i].GetType().ToString()] = ++countTmp;
						
						}
						else
						{
							controlsTypes.Add(tp.Controls[i].GetType().ToString(), 1);
						}
					}
				}
			}
			
			foreach (object key in controlsTypes.Keys)
			{
				sb2.Append(key + " \r\nCOUNT: " + controlsTypes[key].ToString() + "\r\n\r\n");
			}
			
			return controlsCounter;
			
		}
		
		/// <summary>
		/// A single static instance is created by the field initializer below; getTooManyObjectsP
		/// rewrites its shared label and returns that same panel on every call.
		/// </summary>
		private class TooManyObjects : Panel
		{
			
			private TooManyObjects()
			{
				setPanel();
			}
			
			private void setPanel()
			{
				warningLB = new Label();
				// Uses the resource text directly because the TOO_MANY strings are declared after
				// tooManyObjectsP, so they are still null while this constructor runs. warningLB
				// has no initializer, so the label set here is kept.
				TooManyObjects.warningLB.Text = storageUtils.Properties.LangTags.NotAllAddressesDisplayedBecauseTooManyP + "\r\n ";
				TooManyObjects.warningLB.TextAlign = ContentAlignment.MiddleCenter;
				warningLB.AutoSize = true;
				this.Controls.Add(TooManyObjects.warningLB);
				this.Height = 30;
				this.BackColor = Color.LightSalmon;
				this.Dock = DockStyle.Top;
				this.AutoSize = true;
			}
			
			public static TooManyObjects getTooManyObjectsP(int accepted, int total)
			{
				// Example: with accepted 50 and total 120, the label gives the 50-address limit on
				// the first line and the node's 120 addresses on the second line.
				TooManyObjects.warningLB.Text = TOO_MANY1_STR + accepted +
					TOO_MANY2_STR + TOO_MANY3_STR + total + TOO_MANY4_STR;

				return TooManyObjects.tooManyObjectsP;
			}

			private static TooManyObjects tooManyObjectsP = new TooManyObjects();
			private static Label warningLB;
			private static readonly String TOO_MANY1_STR = storageUtils.Properties.LangTags.InPanelPossiblyDisplayMaxP + " ";
			private static readonly String TOO_MANY2_STR = storageUtils.Properties.LangTags.Adres;
			private static readonly String TOO_MANY3_STR = "\r\n" + storageUtils.Properties.LangTags.ChosenNodeContainsP +
				" ";
			private static readonly String TOO_MANY4_STR = ". " + storageUtils.Properties.LangTags.
				ForCompleteListingPickAddressInTreeP;
			
		}
		
		private void fillAddressPanel (String nodePath)
		{
            // TreeView FullPath joins node texts with a backslash by default, so "A\B\C" gives
            // three ids to pre-fill the input fields.
            String[] ids = nodePath.Split(new char[] {'\\'});
			iap.fillSemiAddr(ids);
		}
		
		private String[] getValues()
		{
			return iap.getAllValues();
		}
		
		/// <summary>
		/// Enables and shows the read-place combo box together with its caption label.
		/// </summary>
		public void showReadPlace()
		{
			readPlaceCB.Enabled = true;
			readPlaceCB.Show();
			readPlaceLB.Show();
		}
		
		/// <summary>
		/// Disables the combo box as well as hiding it and its caption.
		/// </summary>
		public void hideReadPlace()
		{
			readPlaceCB.Enabled = false;
			readPlaceCB.Hide();
			readPlaceLB.Hide();
		}
		
    }
}
