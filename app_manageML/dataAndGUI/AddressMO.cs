/*
 * Shows one address with its residents' data and the metering devices fitted there, and writes
 * them into an XML document. An AddressMO built from a nine-element string array owns an
 * AddressPanel (address labels plus device id and type inputs) stacked above a DevicesPanel that
 * holds one Device row per added device; the other constructors build no panels. Adding a device
 * starts at the Add button or Enter in the type box and goes through addDevice(). That method
 * looks up the radio key with the native GetRadioNumberP call or asks the user for one, then calls
 * addDevice(id, key, ...), which registers the id with AppControl and appends the row to both
 * devicesP and devicesAL. A device leaves devicesAL only through its Disposed event, and store()
 * writes address, subject and device elements in that nesting, reusing the previous record's
 * address element when the address matches.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Drawing;
using System.ComponentModel;
using Microsoft.VisualBasic;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using app_manageML.controlContext;
using AppContext = app_manageML.controlContext.AppContext;
using storageUtils.Properties;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using DataSerializeMy_Lib;

namespace app_manageML.dataAndGUI
{
    /// <summary>
    /// Panel for one address record; IComparable orders records by floor through CompareTo. Its own
    /// fields hold the values given at construction, while the labels shown and edited on screen
    /// live in addressP, and AddrParametersLB reads from there.
    /// </summary>
    class AddressMO : Panel, IComparable
    {
        /// <summary>
        /// One tooltip component shared by every AddressMO; each AddressPanel registers its eight
        /// address labels on it.
        /// </summary>
        private static ToolTip addressTT = new ToolTip(new Container());
        /// <summary>
        /// Tooltip texts are the field name, a line break, then the double-click hint, matching
        /// label_DoubleClick, which opens the editor.
        /// </summary>
        public static readonly string STR_CITY_TT = LangTags.City + "\r\n" + LangTags.DoubleclickToEdit;
        public static readonly string STR_TOWN_TT = LangTags.TownArea + "\r\n" + LangTags.DoubleclickToEdit;
        public static readonly string STR_STREETNAME_TT = LangTags.Street + "\r\n" + LangTags.DoubleclickToEdit;
        public static readonly string STR_STREETNUM_TT = LangTags.StreetNum + "\r\n" + LangTags.DoubleclickToEdit;
        public static readonly string STR_STAIRWAYNAME_TT = "Klatka" + "\r\n" + LangTags.DoubleclickToEdit;
        public static readonly string STR_FLATNUM_TT = LangTags.FlatNum + "\r\n" + LangTags.DoubleclickToEdit;
        public static readonly string STR_FLOOR_TT = LangTags.Floor + "\r\n" + LangTags.DoubleclickToEdit;
        public static readonly string STR_FIRSTNAME_TT = LangTags.FirstName + "\r\n" + LangTags.DoubleclickToEdit;
        public static readonly string STR_LASTNAME_TT = LangTags.LastnameC + "\r\n" + LangTags.DoubleclickToEdit;
        /// <summary>
        /// Name of the registry value read in addDevice() and passed as the first argument to
        /// GetRadioNumberP.
        /// </summary>
        public string keyNameLicense = "AppPathSettingsLicECOMA1911v30017";
        /// <summary>
        /// Opened, and created when absent, under the current user's hive each time an AddressMO is
        /// constructed, because it is a field initializer; addDevice() reads keyNameLicense from
        /// it.
        /// </summary>
        RegistryKey EncryptedKey = Registry.CurrentUser.CreateSubKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\EncryptedDate");


        /// <summary>
        /// Copies of the address values taken at construction. compareAddr reads these, while
        /// labels edited on screen update the copies inside addressP instead.
        /// </summary>
        string city, town, streetName, streetNum, stairwayName, flatNum, floorNum;
        /// <summary>
        /// Floor as a number for CompareTo. It is set only by the string[] constructor, so
        /// instances made by the other constructors stay at 0.
        /// </summary>
        int floorNumInt;
        string firstName, lastName;

        /// <summary>
        /// Devices of this address in the order added; kept in step with devicesP.Controls by
        /// addDevice and device_Disposed.
        /// </summary>
        private List<Device> devicesAL;
        private Button addDeviceBT;
        private TextBox devIdTB, devAddrRF_TB, devTypeTB;

        private AddressPanel addressP;
        private DevicesPanel devicesP;
        /// <summary>
        /// Address element used by the last store() call; a later record's store() reuses it when
        /// the addresses match.
        /// </summary>
        private XmlElement addrElm;
        /// <summary>
        /// Tree node set from outside; AddressPanel compares it before and after an address edit to
        /// decide whether the edit stays.
        /// </summary>
        private TreeNodeWithMembers tnws;

        /// <summary>
        /// Native lookup of a device's radio key from a client value, the device serial and a
        /// password, with ANSI strings and stdcall. addDevice() treats an empty or null result as
        /// an unknown id and any exception as a lost connection.
        /// </summary>
        [DllImport("IFluxGetRadio.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern string GetRadioNumberP(string AClientID, string ASerial, string APass);

        /// <summary>
        /// Builds only the device list. It makes no panels, so members that use addressP or
        /// devicesP need the string[] constructor.
        /// </summary>
        public AddressMO()
        {
            this.devicesAL = new List<Device>();
        }

        /// <summary>
        /// Copies the nine values from the input panel but builds no panels and leaves floorNumInt
        /// at 0.
        /// </summary>
        public AddressMO(InputAddrPanel iap)
        {
            this.city = iap.City;
            this.town = iap.Town;
            this.streetName = iap.StreetName;
            this.streetNum = iap.StreetNum;
            this.stairwayName = iap.StairwayName;
            this.flatNum = iap.FlatNum;
            this.floorNum = iap.FloorNum;
            this.firstName = iap.FirstName;
            this.lastName = iap.LastName;

            this.devicesAL = new List<Device>();
        }

        public AddressMO(string city, string town, string streetName, string streetNum, string flatNum, string floorNum, string firstName, string lastName)
        {
        }

        /// <summary>
        /// Main constructor. parameters needs at least nine entries in the order city, town, street
        /// name, street number, stairway, flat, floor, first name, last name, or the indexing
        /// throws IndexOutOfRangeException. The same array goes to AddressPanel, which later writes
        /// edited values back into it.
        /// </summary>
        public AddressMO(string[] parameters)
        {
            this.devicesAL = new List<Device>();

            this.city = parameters[0];
            this.town = parameters[1];
            this.streetName = parameters[2];
            this.streetNum = parameters[3];
            this.stairwayName = parameters[4];
            this.flatNum = parameters[5];
            this.floorNum = parameters[6];
            // Non-numeric floors become 0: "3" gives 3, while an empty string gives 0.
            this.floorNumInt = getFloorNum(floorNum);
            this.firstName = parameters[7];
            this.lastName = parameters[8];

            // Both panels must exist before setPanel(), which docks them and adds them.
            this.addressP = new AddressPanel(this, parameters);
            this.devicesP = new DevicesPanel();
            addressP.MouseMove += delegate (Object o, MouseEventArgs e)
            {
                return;
            };

            setPanel();
        }

        /// <summary>
        /// Moves focus to the device id box of addressP.
        /// </summary>
        public void focusIdTb()
        {
            this.addressP.focusIdTb();
        }

        /// <summary>
        /// Read by AddressPanel around an address edit; the value changes only through this setter.
        /// </summary>
        public TreeNodeWithMembers Node
        {
            set
            {
                this.tnws = value;
            }
            get
            {
                return this.tnws;
            }
        }

        /// <summary>
        /// Stacks the parts. devicesP is added before addressP, and WinForms lays top-docked
        /// controls out from the last added, so addressP ends up above the device rows. p1 is a
        /// 10-pixel strip docked at the bottom as a separator between records.
        /// </summary>
        public void setPanel()
        {
            this.Dock = DockStyle.Top;
            this.AutoSize = true;

            devicesP.Dock = DockStyle.Top;
            addressP.Dock = DockStyle.Top;

            Panel p1 = new Panel();
            p1.Height = 10;
            p1.BackColor = SystemColors.InactiveBorder;
            p1.Dock = DockStyle.Bottom;
            p1.MouseMove += delegate (Object o, MouseEventArgs e) 
            { 
                return; 
            };

            this.Controls.Add(devicesP);
            this.Controls.Add(addressP);
            this.Controls.Add(p1);
            this.BackColor = Color.LightGoldenrodYellow;

        }

        /// <summary>
        /// Adds a device row once the id passes AppControl's duplicate check. It returns false when
        /// that check refuses the id, and when id is null after showing a message. addrRF goes
        /// through validateAddr first, so a key that doesn't parse as UInt32 or exceeds
        /// AppContext.MAX_ADDR reaches the Device as null. This method doesn't set DataChanged;
        /// addDevice() does that after a true result.
        /// </summary>
        public bool addDevice(string id, string addrRF, string type, string readPlace, bool isCoded)
        {
            // Runs before any other check, so the duplicate check sees the raw id.
            if (!AppControl.InstanceAC.addAndCheckDevIDuplicity(id, this))
                return false;

            addrRF = validateAddr(addrRF);
            // Only a null id is refused here; its format isn't checked.
            if (id == null)
            {

                MessageBox.Show(LangTags.FieldWithFactoryNumberNotCountainValidValue);
                return false;
            }

            Device d = new Device(id, addrRF, type, readPlace, isCoded);
            d.BackColor = Color.AliceBlue;
            d.Dock = DockStyle.Top;
            // This hook removes the row from devicesAL later, whether the row is disposed by its
            // remove button or by removeIfIdExist.
            d.Disposed += new EventHandler(device_Disposed);

            // The row goes into devicesP for display and into devicesAL for showReadPlaces,
            // hideReadPlaces and storeDevices; both must be updated together.
            devicesP.Controls.Add(d);
            devicesAL.Add(d);
            return true;
        }

        /// <summary>
        /// Same steps as addDevice, but also passes the note. The note button exists only when
        /// Is_melbelio is set.
        /// </summary>
        public bool addDeviceMelbelio(string id, string addrRF, string type, string noteP, string readPlace, bool isCoded)
        {
            if (!AppControl.InstanceAC.addAndCheckDevIDuplicity(id, this))
                return false;

            addrRF = validateAddr(addrRF);
            if (id == null)
            {

                MessageBox.Show(LangTags.FieldWithFactoryNumberNotCountainValidValue);
                return false;
            }

            Device d = new Device(id, addrRF, type, noteP, readPlace, isCoded);
            d.BackColor = Color.AliceBlue;
            d.Dock = DockStyle.Top;
            d.Disposed += new EventHandler(device_Disposed);

            devicesP.Controls.Add(d);
            devicesAL.Add(d);

            return true;
        }

        private bool checkIdExist(string id)
        {
            return false;
        }

        /// <summary>
        /// Disposes the first device whose Id equals id and returns 1, or returns 0 when none
        /// matches. The break must stay: Dispose raises Disposed, device_Disposed removes the
        /// device from devicesAL, and going on with the foreach over the changed list would throw
        /// InvalidOperationException.
        /// </summary>
        private int removeIfIdExist(string id)
        {

            int ret = 0;

            foreach (Device d in this.devicesAL)
            {
                // Ordinal, case-sensitive match.
                if (d.Id.Equals(id))
                {

                    d.Dispose();
                    ret = 1;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Checks a device id as an unsigned number of at most eight digits and returns it
        /// zero-padded to eight characters. A value over 99999999 writes the bad-value marker into
        /// the id box and returns null. Text that doesn't parse, such as letters, an empty string,
        /// a negative number or a value beyond UInt32, writes the bad-format marker and returns
        /// null.
        /// </summary>
        private string validateId(string idStr)
        {
            try
            {
                UInt32 val = UInt32.Parse(idStr);
                if (val > 99999999u)
                {
                    addressP.devIdTB_Val = AppContext.STRING_BAD_VALUE;
                    return null;
                }

                // Pads, then keeps the last eight characters: "00000000" + 1234 is "000000001234",
                // whose last eight are "00001234".
                string adrStr = "00000000" + val;
                adrStr = adrStr.Substring(adrStr.Length - 8);
                return adrStr;
            }
            catch (Exception e)
            {
                addressP.devIdTB_Val = AppContext.STRING_BAD_FORMAT;
                return null;
            }
        }

        /// <summary>
        /// Accepts a radio key that parses as UInt32 and is at most AppContext.MAX_ADDR, returning
        /// it trimmed; anything else returns null. UInt32.Parse allows surrounding spaces, so " 123
        /// " passes and comes back as "123". Values past 4294967295, such as the ten-digit
        /// "9999999999", fail to parse and return null whatever MAX_ADDR is. Only the over-maximum
        /// case writes a marker, into the radio address property of addressP.
        /// </summary>
        private string validateAddr(string addrStr)
        {
            try
            {
                UInt32 val = UInt32.Parse(addrStr);

                if (val > AppContext.MAX_ADDR)
                {
                    addressP.devAddrRF_TB_Val = AppContext.STRING_BAD_VALUE;
                    return null;
                }

                return addrStr.Trim();
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Applies read-place visibility to every device row; a new row takes its starting state
        /// from AppContext.Is_ReadPlaceOn in Device.setPanel.
        /// </summary>
        public void showReadPlaces()
        {
            foreach (Device d in devicesAL)
            {
                d.showReadPlace();
            }
        }
        public void hideReadPlaces()
        {
            foreach (Device d in devicesAL)
            {
                d.hideReadPlace();
            }
        }

        /// <summary>
        /// Handler wired to the Add button in AddressPanel.
        /// </summary>
        private void addDevice_Click(Object obj, EventArgs ea)
        {
            addDevice();
        }

        /// <summary>
        /// Adds a device from the id and type boxes. GetRadioNumberP looks up the radio key, and a
        /// non-empty result adds the device as coded. An empty result opens Prompt: its left
        /// button, also Enter, returns "" and adds nothing, so the user can correct the id; its
        /// right button, also Escape, leads to manual key entry. Every exception inside the try,
        /// including a failed cast of the registry value, ends with the no-connection message, and
        /// focus then returns to the id box.
        /// </summary>
        private void addDevice()
        {
            // Whitespace-only ids count as empty. The message is shown and nothing else runs, not
            // even the focus reset.
            if (addressP.devIdTB_Val.Trim().Length == 0)
            {
                MessageBox.Show("ID urządzenia nie może być pusty");
                return;
            }
            AppControl.InstanceAC.mainPanelApp.runTestConnection();
            // Null when the registry value is absent; the string cast below then passes null, and
            // a non-string value makes that cast throw inside the try.
            Object o = EncryptedKey.GetValue(keyNameLicense);
            // The trimmed id is both the serial sent to the lookup and the stored device id.
            string id = addressP.devIdTB_Val.Trim();
            try
            {
                // The first argument is the registry value; the result is the device's radio key,
                // or empty when the id is not found.
                string radioNum = GetRadioNumberP((string)o, id, "<RADIO_KEY_SERVICE_PASSWORD>");
                AppControl.InstanceAC.mainPanelApp.runTestConnection();
                string type = addressP.devTypeTB_Val.Trim();
                bool isCoded = true;
                // An empty or null lookup result means the id is unknown.
                if (string.IsNullOrEmpty(radioNum))
                    isCoded = false;
                if (isCoded)
                {
                    // A null readPlace gives the new row an empty read place. The boxes are
                    // cleared only when the device was really added, so a refused duplicate leaves
                    // the input in place for correction.
                    if (addDevice(id, radioNum, type, null, isCoded))
                    {
                        AppControl.InstanceAC.DataChanged = true;
                        addressP.devIdTB_Val = "";
                        addressP.devTypeTB_Val = "";
                    }
                }
                else
                {
                    // Set to 1 when the key dialog is cancelled; that is the only way out of the
                    // loop below other than a valid key.
                    int conditionAnulowanie = 0;
                    string answerNumer = AddressMO.Prompt.ShowDialog("Podany ID urządzenia nie został znaleziony w bazie. " +
                        "\nSprawdź i wprowadź ponownie ID urządzenia lub wprowadź klucz radiowy ręcznie.", "");
                    // The other answer, the empty string from the left button, leaves the method
                    // with nothing added.
                    if (answerNumer == "wprowadzklucz")
                    {
                        string key;
                        // Repeats until the key is exactly 10 characters and a number the radio key
                        // check takes (validateAddr), or the user cancels. A manually typed key is
                        // added with isCoded false.
                        do
                        {
                            // PromptKey returns the typed text on Ok and the literal "false" on
                            // cancel, so typing "false" also counts as cancelling.
                            key = AddressMO.PromptKey.ShowDialog("Wpisz klucz radiowy", "");
                            if (key == "false")
                            {
                                conditionAnulowanie = 1;
                            }
                            else
                            {
                                // For example, "12345" fails on length, and "9999999999" has ten
                                // characters but overflows UInt32 in validateAddr. A ten-digit
                                // value up to AppContext.MAX_ADDR passes.
                                if (key.Length != 10 || validateAddr(key) == null)
                                    MessageBox.Show("Klucz radiowy musi mieć 10 cyfr", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                        } while ((key.Length != 10 || validateAddr(key) == null) && conditionAnulowanie == 0);
                        // Reached with a ten-character key that validateAddr accepts, unless the
                        // user cancelled.
                        if (conditionAnulowanie == 0)
                        {
                            if (addDevice(id, key, type, null, isCoded))
                            {
                                AppControl.InstanceAC.DataChanged = true;
                                addressP.devIdTB_Val = "";
                                addressP.devTypeTB_Val = "";
                            }
                        }
                    }

                }

            }
            catch(Exception e)
            {
                // The message covers every exception in the block, including ones from addDevice
                // or the dialogs, not only a failed lookup.
                MessageBox.Show("Brak połączenia z bazą kluczy");
            }

            // Puts the caret back into the id box for the next entry.
            addressP.setInitFocus();
        }

        /// <summary>
        /// Runs for every disposed device row and is the only place devicesAL shrinks; Update
        /// repaints the panel at once.
        /// </summary>
        private void device_Disposed(Object obj, EventArgs ea)
        {
            this.devicesAL.Remove((Device)obj);
            this.Update();
        }

        public string City { set { city = value; } get { return city; } }
        public string Town { set { town = value; } get { return town; } }
        public string StreetName { set { streetName = value; } get { return streetName; } }
        public string StreetNum { set { streetNum = value; } get { return streetNum; } }
        public string StairWayName { set { stairwayName = value; } get { return stairwayName; } }
        public string FlatNum { set { flatNum = value; } get { return flatNum; } }
        public string FloorNum { set { floorNum = value; } get { return floorNum; } }
        public string FirstName { set { firstName = value; } get { return firstName; } }
        public string LastName { set { lastName = value; } get { return lastName; } }
        public XmlElement AddrElm { get { return addrElm; } }

        /// <summary>
        /// True when city, town, street name, street number and stairway match ignoring case. Flat,
        /// floor and names are not compared, so two flats in one stairway count as the same
        /// address. It compares the other instance's properties with this instance's fields, and
        /// label edits in AddressPanel change neither. Two nulls compare equal; null against text
        /// does not.
        /// </summary>
        public bool compareAddr(AddressMO addrMO)
        {
            if (String.Compare(addrMO.City, city, true) != 0)
                return false;
            if (String.Compare(addrMO.Town, town, true) != 0)
                return false;
            if (String.Compare(addrMO.StreetName, streetName, true) != 0)
                return false;
            if (String.Compare(addrMO.StreetNum, streetNum, true) != 0)
                return false;
            if (String.Compare(addrMO.StairWayName, stairwayName, true) != 0)
                return false;

            return true;
        }

        /// <summary>
        /// Creates an address element with town, street, no and stairway attributes from addressP's
        /// current values (entries 1 to 4), appends it to elmOut and returns it. Entry 0, the city,
        /// isn't written here.
        /// </summary>
        private XmlElement storeAddrElm(XmlDocument doc, XmlElement elmOut)
        {
            XmlAttribute attr;
            XmlElement elm;
            elm = doc.CreateElement("address");

            attr = doc.CreateAttribute("town");
            attr.Value = AddrParametersLB[1];
            elm.Attributes.Append(attr);

            attr = doc.CreateAttribute("street");
            attr.Value = AddrParametersLB[2];
            elm.Attributes.Append(attr);

            attr = doc.CreateAttribute("no");
            attr.Value = AddrParametersLB[3];
            elm.Attributes.Append(attr);

            attr = doc.CreateAttribute("stairway");
            attr.Value = AddrParametersLB[4];
            elm.Attributes.Append(attr);

            elmOut.AppendChild(elm);
            return elm;
        }

        /// <summary>
        /// Writes this record under elmOut. When addrMO has the same address by compareAddr and
        /// already holds an element, the new subject goes under that existing address element;
        /// otherwise a new one is created under elmOut. The element used is kept in addrElm, and
        /// returning this lets a caller pass it as addrMO next time. For example, two flats in one
        /// stairway stored one after the other share one address element with two subject children.
        /// </summary>
        public AddressMO store(XmlDocument doc, XmlElement elmOut, AddressMO addrMO)
        {
            // Order matters here: the null check guards compareAddr, and a matching record that
            // was never stored has no element to reuse.
            if ((addrMO != null) && compareAddr(addrMO) && (addrMO.AddrElm != null))
                elmOut = addrMO.AddrElm;
            else elmOut = storeAddrElm(doc, elmOut);

            this.addrElm = elmOut;
            storeSubject(elmOut, doc);

            return this;
        }

        /// <summary>
        /// Appends a subject element with flat_no, floor_no, first_name and last_name from
        /// addressP's entries 5 to 8 to the address element, then writes the devices beneath it.
        /// </summary>
        private void storeSubject(XmlElement elmOut, XmlDocument doc)
        {
            XmlAttribute attr;
            XmlElement elm;
            elm = doc.CreateElement("subject");

            attr = doc.CreateAttribute("flat_no");
            attr.Value = this.AddrParametersLB[5];
            elm.Attributes.Append(attr);

            attr = doc.CreateAttribute("floor_no");
            attr.Value = this.AddrParametersLB[6];
            elm.Attributes.Append(attr);

            attr = doc.CreateAttribute("first_name");
            attr.Value = this.AddrParametersLB[7];
            elm.Attributes.Append(attr);

            attr = doc.CreateAttribute("last_name");
            attr.Value = this.AddrParametersLB[8];
            elm.Attributes.Append(attr);

            elmOut.AppendChild(elm);
            storeDevices(elm, doc);
        }

        /// <summary>
        /// Writes one device element per entry of devicesAL, in the order added. isAddrCoded is
        /// written as "True" or "False", noteP only when non-empty (never without Is_melbelio,
        /// where NoteP is null), and readPlace always. An exception while filling attributes is
        /// swallowed, and the element is still appended with the attributes set before it.
        /// </summary>
        private void storeDevices(XmlElement elmOut, XmlDocument doc)
        {
            XmlAttribute attr;
            XmlElement elm;
            foreach (Device d in devicesAL)
            {
                elm = doc.CreateElement("device");
                try
                {
                    attr = doc.CreateAttribute("id");
                    attr.Value = d.Id;
                    elm.Attributes.Append(attr);

                    attr = doc.CreateAttribute("addrRF");
                    attr.Value = d.AddrRF;
                    elm.Attributes.Append(attr);

                    attr = doc.CreateAttribute("type");
                    attr.Value = d.Type;
                    elm.Attributes.Append(attr);

                    attr = doc.CreateAttribute("isAddrCoded");
                    attr.Value = d.IsAddrCoded.ToString();
                    elm.Attributes.Append(attr);

                    if (!string.IsNullOrEmpty(d.NoteP))
                    {
                        attr = doc.CreateAttribute("noteP");
                        attr.Value = d.NoteP;
                        elm.Attributes.Append(attr);
                    }

                    attr = doc.CreateAttribute("readPlace");
                    attr.Value = d.ReadPlaceMy;
                    elm.Attributes.Append(attr);
                }
                catch (Exception e)
                {
                }
                elmOut.AppendChild(elm);
            }
        }

        /// <summary>
        /// Current values from addressP in the constructor's nine-entry order; the getter refills
        /// the same array and returns it each time.
        /// </summary>
        public string[] AddrParametersLB { get { return addressP.ParametersLB; } }

        /// <summary>
        /// Orders by floor, highest first: comparing a floor-2 record with a floor-5 one returns 5
        /// - 2 = 3, so the floor-2 record sorts after. obj must be an AddressMO or the cast throws.
        /// Uses floorNumInt from construction, not edited floor labels.
        /// </summary>
        public int CompareTo(Object obj)
        {
            AddressMO x = (AddressMO)obj;
            return (x.floorNumInt - floorNumInt);
        }

        /// <summary>
        /// Int32.Parse with every failure, null included, mapped to 0: "-1" gives -1 and "x" gives
        /// 0.
        /// </summary>
        private static int getFloorNum(string floorStr)
        {
            try
            {
                return Int32.Parse(floorStr);
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        private void getFlatNum()
        {
        }

        /// <summary>
        /// Address label style with a white fill and a sunken border, used for each editable
        /// address field.
        /// </summary>
        private class LabelMy : Label
        {
            public LabelMy()
            {
                this.BackColor = Color.White;
                this.BorderStyle = BorderStyle.Fixed3D;
            }
        }

        /// <summary>
        /// One device row: fixed-position labels and buttons, optional note controls, and a
        /// read-place editor. Id, key, type and coded flag are fixed after construction; only the
        /// note and the read place can change.
        /// </summary>
        private class Device : Panel
        {
            Label idLB, addrRF_LB, typeLB;
            bool isAddrCoded;
            Button noteBT;
            ReadPlaceMy readPlaceMy;

            private string id, addrRF, type;
            private Button removeBT;

            int lbSizeH = 110, lbSizeV = 50, spaceH = 10, yCoord = 2;

            /// <summary>
            /// Builds a 55-pixel-high row (lbSizeV 50 plus 5). Both AddressMO callers then replace
            /// the DarkCyan colour and bottom docking set here with AliceBlue and Top.
            /// </summary>
            public Device(string id, string addrRF, string type, string readPlace, bool isCoded)
            {
                this.id = id;
                this.addrRF = addrRF;
                this.type = type;
                this.isAddrCoded = isCoded;

                this.Height = lbSizeV + 5;
                this.BackColor = Color.DarkCyan;
                this.Dock = DockStyle.Bottom;

                this.MouseMove += delegate (Object o, MouseEventArgs e)
                {
                    return;
                };

                setPanel(readPlace);
            }

            /// <summary>
            /// NoteP is set after the base constructor has built the controls. Its setter writes to
            /// noteBT, which exists only when Is_melbelio is true.
            /// </summary>
            public Device(string id, string addrRF, string type, string noteP, string readPlace, bool isCoded) : this(id, addrRF, type, readPlace, isCoded)
            {
                this.NoteP = noteP;
            }

            /// <summary>
            /// Fixed layout in 110-pixel columns: id, key status, type and the remove button. The
            /// key label always shows "Klucz OK" and never the key itself. The note controls are
            /// added only in Is_melbelio mode. The read place sits below them at the 25-pixel row
            /// offset.
            /// </summary>
            private void setPanel(string readPlace)
            {
                // Columns sit at spaceH + n * 110: id at 10, key status at 120, type at 230 and 5
                // pixels narrower, and the remove button at 3*110+10-5 = 335.
                idLB = new Label();
                idLB.Text = id;
                idLB.Size = new Size(lbSizeH, lbSizeV);
                idLB.Location = new Point(spaceH, yCoord);

                addrRF_LB = new Label();
                addrRF_LB.Text = "Klucz OK";
                addrRF_LB.ForeColor = Color.Green;
                addrRF_LB.Size = new Size(lbSizeH, lbSizeV);
                addrRF_LB.Location = new Point(lbSizeH + spaceH, yCoord);

                typeLB = new Label();
                typeLB.Text = type;
                typeLB.Size = new Size(lbSizeH - 5, lbSizeV);
                typeLB.Location = new Point(2 * lbSizeH + spaceH, yCoord);

                removeBT = new Button();
                removeBT.Text = LangTags.Remove;
                removeBT.Size = new Size(lbSizeH, lbSizeV);
                removeBT.Location = new Point(3 * lbSizeH + spaceH - 5, yCoord);
                removeBT.BackColor = SystemColors.ButtonFace;
                removeBT.Click += new EventHandler(remove_Click);

                // Note controls on the top row: the label at x 460, the clear button at 500, and
                // the note button from 525, 300 pixels wide.
                if (AppContext.InstanceACtx.Is_melbelio)
                {
                    Label lblHelpNote = new Label();
                    lblHelpNote.Text = "U.U.";
                    lblHelpNote.Location = new Point(4 * lbSizeH + 2 * spaceH, 7);
                    lblHelpNote.AutoSize = true;
                    AppContext.toolTip.SetToolTip(lblHelpNote, AppContext.STRING_TOOLTIP_INFO);

                    Button btn = new Button();
                    btn.Text = "X";
                    btn.Font = new Font("Times New Roman", 14);
                    btn.ForeColor = Color.Red;
                    btn.BackColor = SystemColors.ButtonFace;
                    btn.Location = new Point(4 * lbSizeH + 60, yCoord);
                    btn.Size = new Size(25, 25);
                    AppContext.toolTip.SetToolTip(btn, AppContext.STRING_TOOLTIP_DELETE);
                    // Setting Text to null leaves it empty, so storeDevices then leaves out noteP
                    // for this device.
                    btn.Click += new EventHandler((s, ee) =>
                    {
                        this.noteBT.Text = null;
                        AppControl.InstanceAC.DataChanged = true;
                    });

                    noteBT = new Button();
                    noteBT.BackColor = SystemColors.ButtonHighlight;
                    noteBT.Location = new Point(5 * lbSizeH - 25, yCoord);
                    noteBT.Text = "";
                    noteBT.Size = new Size(300, 25);
                    noteBT.AutoSize = false;
                    AppContext.toolTip.SetToolTip(noteBT, AppContext.STRING_TOOLTIP_NOTE);
                    noteBT.Click += new EventHandler((s, ee) =>
                    {
                        // InputBox returns an empty string when cancelled, so cancelling or
                        // submitting nothing keeps the old note; only the X button clears it.
                        string value = Interaction.InputBox(AppContext.STRING_ENTER_NOTE, AppContext.STRING_NOTE, this.noteBT.Text, 10, 10);
                        if (!string.IsNullOrEmpty(value))
                        {
                            noteBT.Text = value;
                            AppControl.InstanceAC.DataChanged = true;
                        }

                    }
                        );

                    this.Controls.Add(btn);
                    this.Controls.Add(lblHelpNote);
                    this.Controls.Add(noteBT);
                }

                // Read-place editor at x 6*110-200 = 460, 25 pixels below the top row, 450 pixels
                // wide.
                readPlaceMy = new ReadPlaceMy(readPlace);
                readPlaceMy.Location = new Point(6 * lbSizeH - 200, yCoord + 25);
                readPlaceMy.Size = new Size(450, 25);
                this.Controls.Add(readPlaceMy);

                // The starting visibility follows the global setting; showReadPlaces and
                // hideReadPlaces switch it later.
                if (AppContext.InstanceACtx.Is_ReadPlaceOn)
                    showReadPlace();
                else
                    hideReadPlace();

                this.Controls.Add(idLB);
                this.Controls.Add(addrRF_LB);
                this.Controls.Add(typeLB);
                this.Controls.Add(removeBT);
            }

            public void showReadPlace() { this.readPlaceMy.enableComponent(); }
            public void hideReadPlace() { this.readPlaceMy.disableComponent(); }

            public bool IsAddrCoded
            {
                get { return isAddrCoded; }
            }

            public string Id
            {
                get { return id; }
            }

            public string AddrRF
            {
                get { return addrRF; }
            }

            public string Type
            {
                get { return type; }
            }

            /// <summary>
            /// Null without Is_melbelio, so storeDevices then omits noteP.
            /// </summary>
            public string NoteP
            {
                get {
                    if (noteBT != null)
                        return noteBT.Text;
                    else return null;
                }

                set { noteBT.Text = value;  }
            }

            /// <summary>
            /// The read place is stored as the text of ReadPlaceMy's edit button.
            /// </summary>
            public string ReadPlaceMy
            {
                get { return this.readPlaceMy.getReadPlace(); }
                set { this.readPlaceMy.setReadPlace(value); }
            }


            /// <summary>
            /// Releases the id in AppControl, then disposes the row. Dispose raises Disposed,
            /// through which the owning AddressMO drops the row from devicesAL.
            /// </summary>
            private void remove_Click(Object obj, EventArgs ea)
            {
                AppControl.InstanceAC.removeFromDevIdHT(id);
                this.Dispose();
                AppControl.InstanceAC.DataChanged = true;
            }
        }

        /// <summary>
        /// Read-place editor inside a device row: a label, a clear button and a button that shows
        /// the current place. Clicking the place swaps in the combo box shared through AppContext;
        /// choosing an entry or pressing Escape swaps the buttons back.
        /// </summary>
        private class ReadPlaceMy : Panel
        {
            Button editBT;
            Label noteLB;
            Button deleteBT;
            

            /// <summary>
            /// A non-empty starting place is also offered to the shared collection. addNewReadPlace
            /// adds it only when checkNewReadPlace finds it missing, so loading many rows with one
            /// place adds it once.
            /// </summary>
            public ReadPlaceMy(string readPlace)
            {
                noteLB = new Label();
                noteLB.Text = "U.M.O.";
                noteLB.Location = new Point(0, 5);
                noteLB.AutoSize = true;
                AppContext.toolTip.SetToolTip(noteLB, AppContext.STRING_TOOLTIP_INFO);

                deleteBT = new Button();
                deleteBT.Text = "X";
                deleteBT.Font = new Font("Times New Roman", 14);
                deleteBT.ForeColor = Color.Red;
                deleteBT.BackColor = SystemColors.ButtonFace;
                deleteBT.Location = new Point(40, 0);
                deleteBT.Size = new Size(25, 25);
                deleteBT.Click += new EventHandler( (s, ee) => { this.editBT.Text = null; AppControl.InstanceAC.DataChanged = true; });
                AppContext.toolTip.SetToolTip(deleteBT, AppContext.STRING_TOOLTIP_DELETE);

                editBT = new Button();
                editBT.Text = "";
                editBT.Location = new Point(65, 0);
                editBT.Click += new EventHandler(editBT_Clicked);
                editBT.Size = new Size(300, 25);
                editBT.BackColor = SystemColors.ButtonHighlight;
                AppContext.toolTip.SetToolTip(editBT, AppContext.STRING_TOOLTIP_DELETE);

                if (!string.IsNullOrEmpty(readPlace))
                {
                    editBT.Text = readPlace;
                    // When the place is new to the collection, this also sets DataChanged, even
                    // while rows are still being built.
                    addNewReadPlace(readPlace, false);
                }

                this.Controls.Add(deleteBT);
                this.Controls.Add(noteLB);
                this.Controls.Add(editBT);
            }

            public string getReadPlace()
            {
                return editBT.Text;
            }
            public void setReadPlace(string readPlace)
            {
                this.editBT.Text = readPlace;
            }
            /// <summary>
            /// Show and hide switch input and visibility together.
            /// </summary>
            public void enableComponent() { this.Enabled = true;  this.Show(); }
            public void disableComponent() { this.Enabled = false; this.Hide(); }
            /// <summary>
            /// Turns the row's editor into the shared combo box. It hides the label and buttons,
            /// preselects the entry that matches the current place ignoring case (entry 0 when none
            /// matches), and moves the combo box into this panel; adding it to Controls takes it
            /// away from whichever row held it before. Handlers are attached after the
            /// preselection, so setting SelectedIndex and SelectedItem here doesn't trigger
            /// comboBox_SelectedValueChanged.
            /// </summary>
            public void editComponent(ComboBox comboBox)
            {

                this.editBT.Enabled = false;
                this.editBT.Hide();
                this.deleteBT.Enabled = false;
                this.deleteBT.Hide();
                this.noteLB.Hide();

                string readPlaceTextInAddr = this.editBT.Text;
                comboBox.SelectedIndex = 0;
                foreach (string readPlace in comboBox.Items)
                {
                    if (string.Compare(readPlace, readPlaceTextInAddr, true) == 0)
                        comboBox.SelectedItem = readPlace;
                }

                this.Controls.Add(comboBox);
                comboBox.Location = new Point(2, 2);
                comboBox.Enabled = true;
                comboBox.SelectedValueChanged += new EventHandler(comboBox_SelectedValueChanged);
                comboBox.KeyUp += new KeyEventHandler(comboBox_KeyUp);
            }

            /// <summary>
            /// Fires once per edit. Both handlers are detached first, so the shared combo box won't
            /// call back into this row after it moves to another row. Entry 0 asks for a new place
            /// and adds it through addNewReadPlace; any other entry copies the shared combo's
            /// SelectedValue into the place button. Either way the combo box is removed and the
            /// row's own controls come back.
            /// </summary>
            private void comboBox_SelectedValueChanged(Object sender, EventArgs e)
            {
                ComboBox comboBox = (ComboBox)sender;
                comboBox.SelectedValueChanged -= new EventHandler(comboBox_SelectedValueChanged);
                comboBox.KeyUp -= new KeyEventHandler(comboBox_KeyUp);

                // BeginUpdate and EndUpdate bracket the change so the combo box isn't redrawn in
                // between.
                comboBox.BeginUpdate();

                // Index 0 is the entry for adding a new place. An empty or duplicate answer
                // changes nothing, because addNewReadPlace then skips the update.
                if (comboBox.SelectedIndex == 0)
                {
                    string newReadPlace = Interaction.InputBox("W oknie należy wprowadzić nowe miejsce odczytu liczników", "Dodawanie lokalizacji odczytów", "", 10, 10);
                    addNewReadPlace(newReadPlace, true);
                }
                else
                {
                    editBT.Text = AppContext.InstanceACtx.ReadPlaceCollectionSelectCB.SelectedValue.ToString();
                    AppControl.InstanceAC.DataChanged = true;
                }

                this.Controls.Remove(comboBox);

                comboBox.EndUpdate();
                this.noteLB.Show();
                this.deleteBT.Show();
                this.deleteBT.Enabled = true;
                this.editBT.Show();
                this.editBT.Enabled = true;
            }

            private void comboBox_KeyUp(object sender, KeyEventArgs e)
            {
                // to remove of control on ESCC
                if (e.KeyData == Keys.Escape)
                {

                    // Cancels without changing the place. Both handlers are detached, so the next
                    // row that uses the shared combo box starts clean.
                    this.SuspendLayout();
                    ((ComboBox)sender).SelectedValueChanged -= new EventHandler(comboBox_SelectedValueChanged);
                    ((ComboBox)sender).KeyUp -= new KeyEventHandler(comboBox_KeyUp);

                    this.Controls.Remove((ComboBox)sender);
                    this.noteLB.Show();
                    this.deleteBT.Show();
                    this.deleteBT.Enabled = true;
                    this.editBT.Show();
                    this.editBT.Enabled = true;

                    this.ResumeLayout(); 
                }
            }

            /// <summary>
            /// Starts editing with the combo box that AppContext shares among all rows.
            /// </summary>
            private void editBT_Clicked(Object sender, EventArgs e)
            {
                this.editComponent(AppContext.InstanceACtx.ReadPlaceCollectionSelectCB);
            }

            /// <summary>
            /// Adds the place to the shared collection, shows it and marks data as changed, only
            /// when checkNewReadPlace returns no message.
            /// </summary>
            private void addNewReadPlace(string newReadPlace, bool verbose)
            {
                if (String.IsNullOrEmpty(this.checkNewReadPlace(AppContext.InstanceACtx.BindingSourceSelect, newReadPlace, verbose)))
                {
                    AppContext.InstanceACtx.addToPlaceCollectionSelect(newReadPlace);
                    this.editBT.Text = newReadPlace;
                    AppControl.InstanceAC.DataChanged = true;
                }
            }

            /// <summary>
            /// Returns an error message for an empty place or for one already in iListItems
            /// ignoring case, and null when the place may be added. The caller only tests for null
            /// or empty, and the foreach casts every item to string.
            /// </summary>
            public string checkNewReadPlace(System.Collections.IList iListItems, string newReadPlace, bool verbose)
            {
                if (string.IsNullOrEmpty(newReadPlace))
                    return "Miasto nie może być puste";

                foreach (string readPlace in iListItems)
                {
                    if (String.Compare(readPlace, newReadPlace, true) == 0)
                    {
                        return "Wprowadzone miasto już istnieje";
                    }
                }

                return null;
            }

        }

        /// <summary>
        /// Top part of an address record: device id and type inputs with the Add button on the
        /// left, and the address and name labels on the right, each editable by double-click
        /// through one shared overlay text box. It holds its own copies of the nine values, which
        /// edits change and ParametersLB returns.
        /// </summary>
        private class AddressPanel : Panel
        {
            Label cityLB, townLB, streetNameLB, streetNumLB, stairwayNameLB, flatNumLB, floorNumLB;
            Label firstNameLB, lastNameLB;
            string city, town, streetName, streetNum, stairwayName, flatNum, floorNum;
            string firstName, lastName;

            string[] parametersLB;

            private Button addDeviceBT;
            private TextBox devIdTB, devAddrRF_TB, devTypeTB;

            int lbSizeH = 60, lbSizeV = 15, spaceH = 10, yCoord = 2;
            private Label idDigitsCountLB;
            Label devIdLB, devAddrRF_LB, devTypeLB;

            TextBoxMy modifyTB;
            private AddressMO addrMO;

            /// <summary>
            /// parameters needs at least nine entries; the array is kept and overwritten by
            /// ParametersLB.
            /// </summary>
            public AddressPanel(AddressMO addrMO, string[] parameters)
            {
                this.addrMO = addrMO;
                this.parametersLB = parameters;
                this.city = parameters[0];
                this.town = parameters[1];
                this.streetName = parameters[2];
                this.streetNum = parameters[3];
                this.stairwayName = parameters[4];
                this.flatNum = parameters[5];
                this.floorNum = parameters[6];
                this.firstName = parameters[7];
                this.lastName = parameters[8];

                this.BackColor = Color.LightGreen;
                this.AutoSize = true;

                MouseMove += delegate (Object o, MouseEventArgs e)
                {
                    return;
                };

                setPanel();
            }

            /// <summary>
            /// Inputs sit on the first row at x 5 + n * 110: the id box at 5, a gap at 115, the
            /// type box at 225 and the Add button at 335, with captions one row lower at y 31.
            /// Address labels start at x 502 in two 160-pixel columns, the second at 662: names at
            /// y 10, flat and floor (90 wide) at 31, street and number at 52, and city and town at
            /// 73. Stairway has no label.
            /// </summary>
            private void setPanel()
            {

                int widthForText = 160;
                int lbHeight = 16;
                int leftSpace = 10, topSpace = 10, widthNextLb = widthForText + 10;
                int rowSpace = 20;
                int lbNr = 0;

                widthNextLb = 110;
                leftSpace = 5;
                // One text box reused for every label edit; its Source tells which label it is
                // editing.
                modifyTB = new TextBoxMy();
                modifyTB.KeyUp += new KeyEventHandler(modifyTB_KeyUp);
                modifyTB.LostFocus += new EventHandler(modifyTB_LostFocus);

                devIdTB = new TextBox();
                // Takes up to 13 characters. Reaching 13 turns the box green, and a live character
                // count shows next to it while typing.
                devIdTB.MaxLength = 13;
                devIdTB.Location = new Point(leftSpace + (lbNr++) * widthNextLb, topSpace);
                devIdTB.GotFocus += new EventHandler(devIdTB_GotFocus);
                devIdTB.KeyPress += new KeyPressEventHandler(tb_KeyPress);
                devIdTB.KeyUp += new KeyEventHandler(
                                                        (s, ee) => 
                                                        {
                                                            if (devIdTB.Text.Length >= 13)
                                                                devIdTB.BackColor = Color.LawnGreen;
                                                            else
                                                                devIdTB.BackColor = Color.White;
                                                            
                                                            // The count label is created on the first key
                                                            // release and removed when focus leaves, so it only
                                                            // shows during entry.
                                                            if (idDigitsCountLB == null)
                                                            {
                                                                idDigitsCountLB = new Label();
                                                                idDigitsCountLB.Location = new Point(devIdTB.Location.X + devIdTB.Width + 10, devIdTB.Location.Y);
                                                                this.Controls.Add(idDigitsCountLB);
                                                            }
                                                            idDigitsCountLB.Text = (devIdTB.Text.Length).ToString();
                                                        }
                                                     );
                devIdTB.LostFocus += new EventHandler(
                                                        (s, ee) =>
                                                        {
                                                            if (idDigitsCountLB != null)
                                                            {
                                                                this.Controls.Remove(idDigitsCountLB);
                                                                idDigitsCountLB = null;
                                                            }
                                                        } 
                                                      );
                devIdTB.TabIndex = 0;

                // Skips one column, which gets a caption (devAddrRF_LB) but no input box.
                lbNr++;

                devTypeTB = new TextBox();
                devTypeTB.Location = new Point(leftSpace + (lbNr++) * widthNextLb, topSpace);
                devTypeTB.KeyPress += new KeyPressEventHandler(tb_KeyPress);

                addDeviceBT = new Button();
                addDeviceBT.Text = LangTags.Add;
                addDeviceBT.Size = new Size(110, 60);
                addDeviceBT.Location = new Point(leftSpace+ (lbNr++) * widthNextLb, topSpace);
                // Clicking calls the owning AddressMO's addDevice_Click, the same path as Enter in
                // the type box.
                addDeviceBT.Click += new EventHandler(addrMO.addDevice_Click);

                lbNr = 0;
                // rowSpace becomes 21, so every later row is 21 pixels apart.
                rowSpace++;

                devIdLB = new Label();
                devIdLB.Text = LangTags.FactoryNumber;
                devIdLB.Location = new Point(leftSpace + (lbNr++) * widthNextLb, topSpace + rowSpace);

                devAddrRF_LB = new Label();
                devAddrRF_LB.Text = LangTags.RadioAddress;
                devAddrRF_LB.Location = new Point(leftSpace + (lbNr++) * widthNextLb, topSpace + rowSpace);

                devTypeLB = new Label();
                devTypeLB.Text = LangTags.DeviceType; 
                devTypeLB.Location = new Point(leftSpace + (lbNr++) * widthNextLb, topSpace + rowSpace);

                leftSpace = 502;
                widthNextLb = widthForText + 10;
                lbNr = 0;
                cityLB = new LabelMy();
                cityLB.Text = city;
                cityLB.Location = new Point(leftSpace, topSpace + 3 * rowSpace);
                cityLB.Size = new Size(widthForText, lbHeight);
                cityLB.DoubleClick += new EventHandler(label_DoubleClick);
                addressTT.SetToolTip(cityLB, STR_CITY_TT);

                townLB = new LabelMy();
                townLB.Text = town;
                townLB.Location = new Point(leftSpace + widthForText, topSpace + 3 * rowSpace);
                townLB.Size = new Size(widthForText, lbHeight);
                townLB.DoubleClick += new EventHandler(label_DoubleClick);
                addressTT.SetToolTip(townLB, STR_TOWN_TT);

                streetNameLB = new LabelMy();
                streetNameLB.Text = streetName;
                streetNameLB.Location = new Point(leftSpace , topSpace + 2 * rowSpace);
                streetNameLB.Size = new Size(widthForText, lbHeight);
                streetNameLB.DoubleClick += new EventHandler(label_DoubleClick);
                addressTT.SetToolTip(streetNameLB, STR_STREETNAME_TT);

                streetNumLB = new LabelMy();
                streetNumLB.Text = streetNum;
                streetNumLB.Size = new Size(widthForText, lbHeight);
                streetNumLB.Location = new Point(leftSpace + widthForText, topSpace + 2 * rowSpace);
                streetNumLB.DoubleClick += new EventHandler(label_DoubleClick);
                addressTT.SetToolTip(streetNumLB, STR_STREETNUM_TT);


                flatNumLB = new LabelMy();
                flatNumLB.Text = flatNum;
                flatNumLB.Location = new Point(leftSpace, topSpace + rowSpace);
                flatNumLB.Size = new Size(widthForText-70, lbHeight);
                flatNumLB.DoubleClick += new EventHandler(label_DoubleClick);
                addressTT.SetToolTip(flatNumLB, STR_FLATNUM_TT);

                floorNumLB = new LabelMy();
                floorNumLB.Text = floorNum;
                floorNumLB.Location = new Point(leftSpace + widthForText, topSpace + rowSpace);
                floorNumLB.Size = new Size(widthForText-70, lbHeight);
                floorNumLB.DoubleClick += new EventHandler(label_DoubleClick);
                addressTT.SetToolTip(floorNumLB, STR_FLOOR_TT);

                firstNameLB = new LabelMy();
                firstNameLB.Text = firstName;
                firstNameLB.Location = new Point(leftSpace, topSpace);
                firstNameLB.Size = new Size(widthForText, lbHeight);
                firstNameLB.DoubleClick += new EventHandler(label_DoubleClick);
                addressTT.SetToolTip(firstNameLB, STR_FIRSTNAME_TT);

                lastNameLB = new LabelMy();
                lastNameLB.Text = lastName;
                lastNameLB.Location = new Point(leftSpace+ widthForText, topSpace);
                lastNameLB.Size = new Size(widthForText, lbHeight);
                lastNameLB.DoubleClick += new EventHandler(label_DoubleClick);
                addressTT.SetToolTip(lastNameLB, STR_LASTNAME_TT);

                this.Controls.Add(cityLB);
                this.Controls.Add(townLB);
                this.Controls.Add(streetNameLB);
                this.Controls.Add(streetNumLB);
                this.Controls.Add(floorNumLB);
                this.Controls.Add(flatNumLB);
                this.Controls.Add(firstNameLB);
                this.Controls.Add(lastNameLB);

                this.Controls.Add(devIdTB);
                this.Controls.Add(idDigitsCountLB);
                this.Controls.Add(devTypeTB);
                this.Controls.Add(addDeviceBT);

                this.Controls.Add(devIdLB);
                this.Controls.Add(devAddrRF_LB);
                this.Controls.Add(devTypeLB);

            }

            /// <summary>
            /// Setting a value shorter than 13 characters, such as "" after a successful add,
            /// resets the green colour, because the KeyUp handler only runs while typing.
            /// </summary>
            public string devIdTB_Val
            {
                get { return devIdTB.Text; }
                set { devIdTB.Text = value; if (devIdTB.Text.Length < 13) devIdTB.BackColor = Color.White; }
            }
            public string devAddrRF_TB_Val
            {
                get { return devAddrRF_TB.Text; }
                set { devAddrRF_TB.Text = value; }
            }
            public string devTypeTB_Val
            {
                get { return devTypeTB.Text; }
                set { devTypeTB.Text = value; }
            }

            /// <summary>
            /// Copies the current fields into the array the constructor received and returns that
            /// same array, so the caller's array and every earlier result also show later edits.
            /// </summary>
            public string[] ParametersLB
            {
                get {
                    this.parametersLB[0] = this.city;
                    this.parametersLB[1] = this.town;
                    this.parametersLB[2] = this.streetName;
                    this.parametersLB[3] = this.streetNum;
                    this.parametersLB[4] = this.stairwayName;
                    this.parametersLB[5] = this.flatNum;
                    this.parametersLB[6] = this.floorNum;
                    this.parametersLB[7] = this.firstName;
                    this.parametersLB[8] = this.lastName; 
                    return this.parametersLB; }
            }

            /// <summary>
            /// Opens the overlay box on the double-clicked label with its text and position.
            /// DataChanged is set here already, before any change is confirmed.
            /// </summary>
            private void label_DoubleClick(Object obj, EventArgs ea)
            {
                if (obj is Label)
                {
                    // Removing it first lets the single overlay move from a label still being
                    // edited to the one just clicked.
                    if (this.Controls.Contains(modifyTB))
                        this.Controls.Remove(modifyTB);

                    AppControl.InstanceAC.DataChanged = true;
                    modifyTB.Text = ((Label)obj).Text;
                    modifyTB.Location = ((Label)obj).Location;
                    modifyTB.Source = obj;
                    this.Controls.Add(modifyTB);
                    modifyTB.Focus();
                    modifyTB.BringToFront();
                }
            }

            public void focusIdTb()
            {
                this.devIdTB.Focus();
            }

            /// <summary>
            /// Escape drops the overlay with no change. Return with non-blank text copies the text
            /// into the label and the matching field and closes the overlay. It then sets
            /// addrMO.Enabled to false and compares addrMO.Node with the node taken before the
            /// edit. If setting Enabled leads to a new node, the new text stays.
            /// </summary>
            private void modifyTB_KeyUp(Object sender, KeyEventArgs e)
            {
                if ((e.KeyData == Keys.Escape) && this.Controls.Contains(modifyTB))
                {
                    this.Controls.Remove(modifyTB);
                    modifyTB.Source = null;
                }

                // Blank or whitespace-only text doesn't confirm, and the overlay stays open.
                if ((e.KeyData == Keys.Return) && this.Controls.Contains(modifyTB) && (modifyTB.Text != null) && (!modifyTB.Text.Trim().Equals("")))
                {
                    Label sourceLB = (Label)modifyTB.Source;
                    string oldText = sourceLB.Text;
                    // Node before the edit, for the comparison below.
                    TreeNodeWithMembers oldNode = addrMO.Node;
                    sourceLB.Text = modifyTB.Text;
                    setString(sourceLB, modifyTB.Text);
                    this.Controls.Remove(modifyTB);
                    modifyTB.Source = null;

                    addrMO.Enabled = false;
                    // The tree keeps a record whose new address exists already or is not valid
                    // where it was: the edit is taken back.
                    if (addrMO.Node == oldNode)
                    {
                        sourceLB.Text = oldText;
                        setString(sourceLB, oldText);
                    }
                }
            }

            /// <summary>
            /// Clears the bad-value or bad-format marker written by validateId or validateAddr, so
            /// the user starts with an empty box.
            /// </summary>
            private void devIdTB_GotFocus(Object obj, EventArgs ea)
            {
                if (obj is TextBox)
                {
                    if (((TextBox)obj).Text.Equals(AppContext.STRING_BAD_VALUE) || ((TextBox)obj).Text.Equals(AppContext.STRING_BAD_FORMAT))
                        ((TextBox)obj).Text = "";
                }
            }

            /// <summary>
            /// Maps the edited label back to its field by reference; a label that isn't one of the
            /// eight leaves every field unchanged.
            /// </summary>
            private void setString(Label source, string text)
            {

                if (source == cityLB)
                    city = text;
                else 
                    if (source == townLB)
                    town = text;
                else 
                    if (source == streetNameLB)
                    streetName = text;
                else 
                    if (source == streetNumLB)
                    streetNum = text;
                else
                    if (source == flatNumLB)
                    flatNum = text;
                else 
                    if (source == floorNumLB)
                    floorNum = text;
                else
                    if (source == firstNameLB)
                    firstName = text;
                else 
                    if (source == lastNameLB)
                    lastName = text;
            }

            /// <summary>
            /// Leaving the overlay discards the edit; only Return confirms it.
            /// </summary>
            private void modifyTB_LostFocus(Object obj, EventArgs ea)
            {
                if (this.Controls.Contains(modifyTB))
                    this.Controls.Remove(modifyTB);
                modifyTB.Source = null;
            }

            /// <summary>
            /// Enter in the id box moves to the type box; Enter in the type box adds the device,
            /// like the Add button.
            /// </summary>
            private void tb_KeyPress(Object obj, KeyPressEventArgs ea)
            {
                if (ea.KeyChar == '\r')
                {
                    if (obj == devIdTB)
                        this.devTypeTB.Focus();
                    else 
                        if (obj == devTypeTB)
                        addrMO.addDevice();
                }
            }

            public void setInitFocus()
            {
                this.devIdTB.Focus();
            }
        }

        /// <summary>
        /// Container for Device rows; AutoSize lets it grow as rows are added. Rows are docked Top,
        /// so the most recently added row appears first.
        /// </summary>
        private class DevicesPanel : Panel
        {
            int lbSizeH = 60, lbSizeV = 15, spaceH = 10, yCoord = 2;

            public DevicesPanel()
            {
                this.BackColor = Color.DarkCyan;
                this.AutoSize = true;
                this.Dock = DockStyle.Top;

                setPanel();
            }

            private void setPanel()
            {
            }
        }

        /// <summary>
        /// Text box that remembers in Source which label it is editing; AddressPanel casts Source
        /// to Label on Return.
        /// </summary>
        private class TextBoxMy : TextBox
        {
            private Object source;

            public TextBoxMy() : base() { }
            public Object Source { get { return source; } set { source = value; } }

        }

        /// <summary>
        /// Two-button message dialog: the left button closes with OK and returns ""; the right
        /// button, Escape, or any other close returns "wprowadzklucz".
        /// </summary>
        public static class Prompt2
        {
            public static string ShowDialog(string text, string caption)
            {
                Form prompt = new Form()
                {
                    Width = 500,
                    Height = 150,
                    FormBorderStyle = FormBorderStyle.FixedDialog,
                    Text = caption,
                    StartPosition = FormStartPosition.CenterScreen

                };
                Label textLabel = new Label() { Left = 50, Width = 500, Top = 20, Height = 80, Text = text };
                Button confirmation = new Button() { Text = "Zrezygnuj", Left = 20, Width = 220, Top = 90, DialogResult = DialogResult.OK };
                confirmation.Click += (sender, e) => { prompt.Close();};
                Button cancel = new Button() { Text = "OK", Left = 260, Width = 220, Top = 90, DialogResult = DialogResult.Cancel };
                cancel.Click += (sender, e) => { prompt.Close(); };

                prompt.Controls.Add(confirmation);
                prompt.Controls.Add(cancel);
                prompt.Controls.Add(textLabel);
                prompt.AcceptButton = confirmation;
                prompt.CancelButton = cancel;
                prompt.ControlBox = false;
                if (prompt.ShowDialog() != DialogResult.OK)
                {
                    return "wprowadzklucz";
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Dialog shown when the lookup finds no key. The left button, also Enter, returns ""; the
        /// right button, also Escape, returns "wprowadzklucz", the answer addDevice() tests for
        /// manual key entry. The result is read before the form is disposed.
        /// </summary>
        public static class Prompt
        {
            public static string ShowDialog(string text, string caption)
            {
                Form prompt = new Form()
                {
                    Width = 500,
                    Height = 150,
                    FormBorderStyle = FormBorderStyle.FixedDialog,
                    Text = caption,
                    StartPosition = FormStartPosition.CenterScreen

                };
                Label textLabel = new Label() { Left = 50, Width = 500, Top = 20, Height = 80, Text = text };
                Button confirmation = new Button() { Text = "Wprowadź ponownie nr seryjny", Left = 20, Width = 220, Top = 90, DialogResult = DialogResult.OK };
                confirmation.Click += (sender, e) => { prompt.Close(); };
                Button cancel = new Button() { Text = "Wprowadź ręcznie klucz radiowy", Left = 260, Width = 220, Top = 90, DialogResult = DialogResult.Cancel };
                cancel.Click += (sender, e) => { prompt.Close(); };

                prompt.Controls.Add(confirmation);
                prompt.Controls.Add(cancel);
                prompt.Controls.Add(textLabel);
                prompt.AcceptButton = confirmation;
                prompt.CancelButton = cancel;
                prompt.ControlBox = false;
                DialogResult ret = prompt.ShowDialog();
                prompt.Dispose();
                if (ret != DialogResult.OK)
                    {
                        return "wprowadzklucz";
                    }
                else
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// Text-entry dialog for a radio key: Ok or Enter returns the typed text, which may be
        /// empty, and the cancel button returns the literal "false". No CancelButton is set and the
        /// control box is hidden, so only the two buttons close it.
        /// </summary>
        public static class PromptKey
        {
            public static string ShowDialog(string text, string caption)
            {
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
                confirmation.Click += (sender, e) => { prompt.Close(); };
                Button cancel = new Button() { Text = "Zrezygnuj", Left = 60, Width = 100, Top = 70, DialogResult = DialogResult.Cancel };
                cancel.Click += (sender, e) => { prompt.Close(); };
                prompt.Controls.Add(textBox);
                prompt.Controls.Add(confirmation);
                prompt.Controls.Add(cancel);
                prompt.Controls.Add(textLabel);
                prompt.AcceptButton = confirmation;
                prompt.ControlBox = false;
                DialogResult ret = prompt.ShowDialog();
                // The text is read before Dispose, while the text box still belongs to a live
                // form.
                string key = textBox.Text;
                prompt.Dispose();
                if (ret == DialogResult.OK)
                {
                    return key;
                }
                return "false";
            }
        }
    }
}
