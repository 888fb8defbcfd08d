/*
 * Keeps address records in a six-level tree (city, town, street, house number, stairway, flat) and
 * converts that tree to and from the XML of the files. Loading copies the measure_list and
 * measures settings into AppContext, then builds each address and subject record. It finds or
 * creates the record's path through checkAndGetNode, attaches it with addAddressMO and reads its
 * devices. Saving walks the top-level nodes and writes one XmlDocument for each. Attached records
 * are watched through EnabledChanged: disabling one moves it to the path matching its current
 * values and prunes an emptied branch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using storageUtils;
using app_manageML.controlContext;
using AppContext = app_manageML.controlContext.AppContext;
using EmailUtilsMy;

namespace app_manageML.dataAndGUI
{
    class TreeViewStore : TreeView
    {
        /// <summary>
        /// Tree depth, with one level per key in values[0..5]. Index 5 (NODES_DEPTH_LAST) is the
        /// flat level and index 4 (NODES_DEPTH_LAST2) the stairway level; continueNewTreeView
        /// handles both specially.
        /// </summary>
        const int NODES_DEPTH = 6;
        const int NODES_DEPTH_LAST = NODES_DEPTH - 1;
        const int NODES_DEPTH_LAST2 = NODES_DEPTH - 2;
        private XmlDocument doc;


        public TreeViewStore()
            : base()
        {
            // Assigning a sorter makes the TreeView order its nodes with MyNodeSorter.
            TreeViewNodeSorter = new MyNodeSorter();
        }
        /*
         * zebranie wszystkich odczytow z drzewa oraz pogrupowanie je wedlug grup i converter w postaci dokumentu xml
         * zwracane są listy dokumentów
         */
        public ArrayList storeMultipleDoc()
        {
            ArrayList listAddr = new ArrayList();
            ArrayList listDoc = new ArrayList();
            XmlDocument doc;
            XmlElement node;
            AddressMO am;

            // Each top-level node gets its own document: its members are gathered and written
            // under that document's measures element, then listAddr is cleared before the next
            // node. An empty tree gives an empty list.
            foreach (TreeNodeWithMembers tnc in this.Nodes)
            {
                listAddr.AddRange(tnc.getMembers());

                doc = new XmlDocument();
                node = initXmlDoc(doc, tnc.Text);

                if (AppContext.InstanceACtx.DestinationEmailInfo != null)
                    EmailInfoXML.storeEmailInfoElm(AppContext.InstanceACtx.DestinationEmailInfo, doc, node);
                am = null;
                foreach (AddressMO amc in listAddr)
                {
                    // Each store call receives the value the previous call returned (null for the
                    // first record of a document), so the records of one document are written as a
                    // chain.
                    am = amc.store(doc, node, am);

                }
                listDoc.Add(doc);
                listAddr.Clear();
            }
            return listDoc;
        }
        /*
         * iteracja po wszystkich wezlach i zwrocenie kointenr-a z wszystkimi obiektami
         */
        public ArrayList getAddressMOList()
        {
            ArrayList listAddr = new ArrayList();
            foreach (TreeNodeWithMembers tnc in this.Nodes)
            {

                // Members of every top-level node are concatenated in node order, with nothing
                // cleared between nodes, unlike storeMultipleDoc.
                listAddr.AddRange(tnc.getMembers());

            }
            return listAddr;
        }



        /// <summary>
        /// Builds measure_list as the document root with one measures child holding the city, and
        /// returns measures so that callers append records to it; loadXmlData reads these same
        /// attributes back.
        /// </summary>
        private XmlElement initXmlDoc(XmlDocument doc, string cityStr)
        {
            DateTime tNow = System.DateTime.Now;
            DateTime tDNow = tNow.Date;
            XmlElement ml = doc.CreateElement("measure_list");
            XmlElement mes = null;
            XmlAttribute xa;


            xa = doc.CreateAttribute("date");
            // Day, month and year are joined with slashes and no zero padding, so the ninth day of
            // the third month starts as 9/3/.
            xa.Value = tDNow.Day + "/" + tDNow.Month + "/" + tDNow.Year;
            ml.Attributes.Append(xa);

            xa = doc.CreateAttribute("allowPlainExport");
            xa.Value = (AppContext.InstanceACtx.AllowPlainTextSaveMeasureApp ? "1" : "0");
            ml.Attributes.Append(xa);
            // allowMaxResetCMD is written only when the setting has non-blank text, and that text
            // is trimmed.
            if (AppContext.InstanceACtx.AllowMaxResetCMD != null &&
                AppContext.InstanceACtx.AllowMaxResetCMD.Trim().Length > 0)
            {
                xa = doc.CreateAttribute("allowMaxResetCMD");
                xa.Value = AppContext.InstanceACtx.AllowMaxResetCMD.Trim();
                ml.Attributes.Append(xa);
            }

            xa = doc.CreateAttribute("status");
            xa.Value = "";
            ml.Attributes.Append(xa);

            // typeP is written only for Is_melbelio; otherwise the attribute is left out rather
            // than written as 0.
            if (AppContext.InstanceACtx.Is_melbelio)
            {
                xa = doc.CreateAttribute("typeP");
                xa.Value = "1";
                ml.Attributes.Append(xa);
            }
            mes = doc.CreateElement("measures");

            xa = doc.CreateAttribute("city");
            xa.Value = cityStr;
            mes.Attributes.Append(xa);

            ml.AppendChild(mes);
            doc.AppendChild(ml);
            return mes;
        }

        public ArrayList getMembers(TreeNode tnc)
        {
            ArrayList listAddr = new ArrayList();
            // Throws InvalidCastException when tnc is not a TreeNodeWithMembers.
            listAddr.AddRange(((TreeNodeWithMembers)tnc).getMembers());
            return listAddr;
        }
        /// <summary>
        /// Returns a leaf only when the path has to be created. It returns null both for values
        /// that fail validateValues and for a path whose six levels already exist. values needs
        /// nine entries (city, town, street, house number, stairway, flat, floor, first name, last
        /// name), and values[5] is changed in place.
        /// </summary>
        public TreeNodeWithMembers checkAndGetNode(String[] values)
        {

            if (!validateValues(values))
                return null;

            TreeNodeCollection tnc = this.Nodes;
            TreeNode[] tnaArrH = null;
            TreeNode tna = null;
            string flatNum = values[NODES_DEPTH_LAST];
            // The flat key becomes flat, first name and last name: flat "12" with names "A" and
            // "B" gives "12 - A B". flatNum keeps the bare "12" for the numeric value used in
            // continueNewTreeView.
            values[NODES_DEPTH_LAST] += " - " + values[NODES_DEPTH_LAST + 2] + " " + values[NODES_DEPTH_LAST + 3];
            for (int i = 0; i < NODES_DEPTH; i++)
            {
                // Find with false searches only the direct children of the current level, by key;
                // two matches stop the search with an exception.
                if ((tnaArrH = tnc.Find(values[i], false)).Length > 1)
                    throw new Exception("node has more childs of a key-name 1");
                else if (tnaArrH.Length == 0)
                {
                    // At the first missing level, the rest of the path, from level i down to the
                    // flat, is created in one pass and its leaf is returned.
                    tna = continueNewTreeView(tnc, values, i, flatNum);
                    break;
                }
                else
                {
                    tna = tnaArrH[0];
                    tnc = tna.Nodes;
                    // All six levels matched (i is 5), so the address already exists and null is
                    // returned.
                    if (NODES_DEPTH - i == 1)
                    {
                        return null;

                    }
                }

            }
            return (TreeNodeWithMembers)tna;
        }
        /**
         * metoda wypenia drzewo przekazanymi wartosciami w tabeli <i>String<i/><br/>
         * index informuje o miejscu przerwania pustego wstawiania wezla <br/>
         * szukaj w ciągu wartosci dla <i>index<\i> gdzie przerwano wstawianie z wykorzystaniem metody Find
         * i wypelnaniu wezlow napotkanymi wartosciami
         */
        private TreeNodeWithMembers continueNewTreeView(TreeNodeCollection siblingNodes, string[] values, int index, string flatNum)
        {
            // Creates one node for each level from index to 5, each added under the one before, so
            // the returned node is the new flat-level node.
            this.SuspendLayout();
            TreeNodeWithMembers current = null;
            for (int i = index; i < NODES_DEPTH; i++)
            {
                switch (i)
                {
                    // Flat level: the number saved before the label was extended is parsed. "12"
                    // passes 12 along with the label, while "12a" throws FormatException and only
                    // the label is used.
                    case NODES_DEPTH_LAST:
                        try
                        {
                            current = new TreeNodeWithMembers(values[i], int.Parse(flatNum));
                        }
                        catch
                        {
                            current = new TreeNodeWithMembers(values[i]);
                        }
                        break;
                    // Stairway level: a numeric stairway such as "2" is passed as an int, and any
                    // other text goes through the two-string constructor.
                    case NODES_DEPTH_LAST2:
                        try
                        {
                            current = new TreeNodeWithMembers(values[i], int.Parse(values[i]));
                        }
                        catch
                        {
                            current = new TreeNodeWithMembers(values[i], values[i]);
                        }
                        break;
                    default:
                        current = new TreeNodeWithMembers(values[i]);
                        break;
                }
                // The node is added before descending, so each new node becomes the parent of the
                // next level.
                siblingNodes.Add(current);
                siblingNodes = current.Nodes;
            }
            this.ResumeLayout();
            return current;

        }
        /*
         * wkazany element dodanie oraz uwidocznienie w korzystajacych node a
         */
        public void addAddressAndShowMO(TreeNodeWithMembers tnwm, AddressMO addrMO)
        {
            addAddressMO(tnwm, addrMO);
            // Selecting the node makes the TreeView show where the record sits; a null node
            // (rejected or existing path) leaves the selection as it was.
            if (tnwm != null)
                this.SelectedNode = tnwm;

        }
        public void addAddressMO(TreeNodeWithMembers tnwm, AddressMO addrMO)
        {
            // A null node, which checkAndGetNode returns for invalid or existing paths, means
            // nothing is attached and no handler is subscribed.
            if (tnwm != null)
            {
                tnwm.addMember(addrMO);
                // Re-homing a record relies on this handler: turning Enabled off moves the record
                // to the node that matches its current address values. Subscribed once a record.
                addrMO.EnabledChanged -= new EventHandler(addrMO_EnabledChanged);
                addrMO.EnabledChanged += new EventHandler(addrMO_EnabledChanged);
            }
        }
        private bool validateValues(string[] values)
        {
            try
            {
                // The house number (values[3]) must parse with int.Parse. Empty or non-numeric
                // text throws FormatException and null throws ArgumentNullException; either way
                // the message is shown and the values are rejected.
                int.Parse(values[3]);
            }
            catch (Exception ex)
            {
                MessageBox.Show(storageUtils.Properties.LangTags.HouseNumMustBeNaturalNumber);
                return false;
            }
            try
            {
                // The stairway (values[4]) may have at most 3 characters; a null entry throws and
                // is rejected by the catch below without a message.
                if (values[4].Length > 3)
                {
                    MessageBox.Show("Pole numer klatki może mieć maksymalnie 3 znaki");
                    return false;
                }
            }
            catch
            {
                return false;
            }

            return true;

        }
        /*
         * odczyt danych xml
         */
        public void loadXmlData(string fileContent)
        {
            
            AddressMO am = null;
            XmlDocument datafileXM = new XmlDocument();
            // With XmlResolver set to null, no external resources such as DTDs are fetched while
            // parsing.
            datafileXM.XmlResolver = null;
            string cityStr = null;
            string typePStr = null;
            string[] args = new string[9];
            try
            {
                datafileXM.LoadXml(fileContent.Trim());

            }
            catch (Exception ex)
            {
                // After the message, processing goes on with the empty document, so the tag
                // lookups below find nothing and no address is added.
                MessageBox.Show(storageUtils.Properties.LangTags.FileCouldNotBeProcessed);
            }

            XmlNodeList parentNode, templateNodes;
            XmlNode nodeAd;//node address

            AppContext.FileSaveInfo fsi;

            parentNode = datafileXM.GetElementsByTagName("measures");

            // The file city is taken only from exactly one measures element that has a city
            // attribute; it is the fallback for addresses without their own city.
            if ((parentNode.Count == 1) && (parentNode[0].Attributes.GetNamedItem("city") != null))
            {
                cityStr = parentNode[0].Attributes.GetNamedItem("city").Value;
                // With a non-empty city and a password set, the current file path and password are
                // recorded for that city in FileSaveInfo.
                if (!String.IsNullOrEmpty(cityStr) && AppControl.InstanceAC.Password != null)
                {
                    fsi = AppControl.InstanceAC.FileSaveInfo;
                    fsi.addRecord(cityStr, AppControl.InstanceAC.FilePath, AppControl.InstanceAC.Password);
                }
            }
            parentNode = datafileXM.GetElementsByTagName("measure_list");
            if (parentNode.Count == 1 && parentNode[0].Attributes.GetNamedItem("allowPlainExport") != null)
            {
                typePStr = parentNode[0].Attributes.GetNamedItem("allowPlainExport").Value;
                // Any value other than "1" turns plain export off, which matches the "1"/"0" that
                // initXmlDoc writes.
                AppContext.InstanceACtx.AllowPlainTextSaveMeasureApp = typePStr.Equals("1");
                AppControl.InstanceAC.allowPlainExportInMeasureApp();
            }

            // parentNode still holds the measure_list lookup at this point.
            if (parentNode.Count == 1 && parentNode[0].Attributes.GetNamedItem("allowMaxResetCMD") != null)
            {
                AppContext.InstanceACtx.AllowMaxResetCMD = parentNode[0].Attributes.GetNamedItem("allowMaxResetCMD").Value;
            }
            // This runs even when the file holds no email settings; the current
            // DestinationEmailInfo is passed in and replaced by what comes back.
            AppContext.InstanceACtx.DestinationEmailInfo = EmailInfoXML.parseEmailInfoElm(datafileXM, AppContext.InstanceACtx.DestinationEmailInfo);

            templateNodes = datafileXM.GetElementsByTagName("address");


            SuspendLayout();
            // args is reused for every record. Entries 0 to 4 hold the address and 5 to 8 the
            // person, and each record overwrites 5 to 8 before its lookup.
            foreach (XmlNode n1 in templateNodes)
            {
                // GetAttribute returns an empty string for a missing attribute, so an address
                // without its own city falls back to the file city.
                if (String.IsNullOrEmpty(((XmlElement)n1).GetAttribute("city")))
                    args[0] = cityStr;
                else
                    args[0] = ((XmlElement)n1).GetAttribute("city");

                if (!String.IsNullOrEmpty(cityStr) && AppControl.InstanceAC.Password != null)
                    AppControl.InstanceAC.FileSaveInfo.addRecord(cityStr, AppControl.InstanceAC.FilePath, AppControl.InstanceAC.Password);

                args[1] = ((XmlElement)n1).GetAttribute("town");
                args[2] = ((XmlElement)n1).GetAttribute("street");
                args[3] = ((XmlElement)n1).GetAttribute("no");
                args[4] = ((XmlElement)n1).GetAttribute("stairway");

                // An address with a flat number is itself a record; the nested subject elements
                // below add further records that share its address fields.
                if (!String.IsNullOrEmpty(((XmlElement)n1).GetAttribute("flat_no")))
                {
                    args[5] = ((XmlElement)n1).GetAttribute("flat_no");
                    args[6] = ((XmlElement)n1).GetAttribute("floor_no");
                    args[7] = ((XmlElement)n1).GetAttribute("first_name");
                    args[8] = ((XmlElement)n1).GetAttribute("last_name");

                    am = new AddressMO(args);
                    TreeNodeWithMembers tnwm = checkAndGetNode(args);
                    // When checkAndGetNode rejects the values or finds the path already taken, the
                    // record is not attached to the tree, but processDevices still reads its
                    // devices into it.
                    addAddressMO(tnwm, am);
                    processDevices(n1, am);
                }
                parentNode = ((XmlElement)n1).GetElementsByTagName("subject");
                foreach (XmlNode n2 in parentNode)
                {
                    args[5] = ((XmlElement)n2).GetAttribute("flat_no");
                    args[6] = ((XmlElement)n2).GetAttribute("floor_no");
                    args[7] = ((XmlElement)n2).GetAttribute("first_name");
                    args[8] = ((XmlElement)n2).GetAttribute("last_name");

                    am = new AddressMO(args);
                    TreeNodeWithMembers tnwm = checkAndGetNode(args);
                    addAddressMO(tnwm, am);
                    processDevices(n2, am);
                }
            }
            this.ResumeLayout();
        }
        private void processSubject(XmlNode n1)
        {

        }
        /// <summary>
        /// Adds each device child of n1 to addrMO with its id, addrRF, type, readPlace and
        /// address-coded flag; the Is_melbelio variant also passes noteP.
        /// </summary>
        private void processDevices(XmlNode n1, AddressMO addrMO)
        {
            XmlNodeList deviceNodes;

            string device_id, addrRF, type;
            // Only the element's own devices: a nested subject holds its devices itself.
            deviceNodes = ((XmlElement)n1).SelectNodes("device");
            string rp;
            bool isAddrCoded = false;
            String idOld;
            foreach (XmlNode n2 in deviceNodes)
            {
                device_id = ((XmlElement)n2).GetAttribute("id");
                addrRF = ((XmlElement)n2).GetAttribute("addrRF");
                type = ((XmlElement)n2).GetAttribute("type");
                rp = ((XmlElement)n2).GetAttribute("readPlace");


                // Files without a valid isAddrCoded value fall back to a lookup by device id. The
                // flag is true only when the stored address equals addrRF.
                isAddrCoded = false;
                try
                {
                    // Boolean.Parse accepts "true" or "false" in any letter case; a missing
                    // attribute gives an empty string and lands in the catch.
                    isAddrCoded = Boolean.Parse(((XmlElement)n2).GetAttribute("isAddrCoded"));
                }
                catch (Exception ex)
                {
                    idOld = AppControl.InstanceAC.getAddrFromId(device_id);
                    if (!String.IsNullOrEmpty(idOld))
                    {
                        if (String.Compare(idOld, addrRF) == 0)
                            isAddrCoded = true;
                        else
                        {
                            // On a mismatch the error is shown and logged, and the device is still
                            // added with isAddrCoded false.
                            MessageBox.Show(storageUtils.Properties.LangTags.Error + ": " + storageUtils.Properties.LangTags.PossibleAddressDuplicity + ". " + storageUtils.Properties.LangTags.AddressNotCorrespondCodedAddressFile);//not the same address  

                            FileUtilsLib.logManageApp("XML kodowanie błędów danych i adresui nie odpowiada na podstawie identyfikatora i pliku importowanego w nim");
                        }

                    }
                }



                if (AppContext.InstanceACtx.Is_melbelio)
                {
                    addrMO.addDeviceMelbelio(device_id, addrRF, type, ((XmlElement)n2).GetAttribute("noteP"), rp, isAddrCoded);
                }
                else
                {

                    addrMO.addDevice(device_id, addrRF, type, rp, isAddrCoded);
                }


            }

        }

        /// <summary>
        /// When a record is disabled, it is detached, re-attached under a path built from its
        /// current address values (or where it was, when that address exists already or is not
        /// valid), and its emptiest old ancestor branch is pruned. Enabled is then set back on. A
        /// record disabled with its window (a modal dialog disables every open window) stays where
        /// it is.
        /// </summary>
        private void addrMO_EnabledChanged(Object obj, EventArgs ea)
        {
            AddressMO addrMO = (AddressMO)obj;
            // Only a change to disabled is handled, and only when the record has no parent or an
            // enabled one.
            if (!addrMO.Enabled && (addrMO.Parent == null || addrMO.Parent.Enabled))
            {
                // tnwm is the old node. The pruning below expects it at the flat level, so five
                // Parent steps reach the city node. The checks run from the city downward, and
                // only the first node whose getMembers is empty is removed, together with its
                // subtree.
                TreeNodeWithMembers tnwm = addrMO.Node;
                tnwm.removeFromMembers(addrMO);
                // checkAndGetNode yields null for invalid values or an existing path, and the
                // record then goes back to its old node tnwm.
                addAddressMO(checkAndGetNode(addrMO.AddrParametersLB) ?? tnwm, addrMO);

                // The emptiest branch, up to the city, is removed from its own parent.
                if (((TreeNodeWithMembers)tnwm.Parent.Parent.Parent.Parent.Parent).getMembers().Count == 0)
                    tnwm.Parent.Parent.Parent.Parent.Parent.Remove();
                else if (((TreeNodeWithMembers)tnwm.Parent.Parent.Parent.Parent).getMembers().Count == 0)
                    tnwm.Parent.Parent.Parent.Parent.Remove();
                else if (((TreeNodeWithMembers)tnwm.Parent.Parent.Parent).getMembers().Count == 0)
                    tnwm.Parent.Parent.Parent.Remove();
                else if (((TreeNodeWithMembers)tnwm.Parent.Parent).getMembers().Count == 0)
                    tnwm.Parent.Parent.Remove();
                else if (((TreeNodeWithMembers)tnwm.Parent).getMembers().Count == 0)
                    tnwm.Parent.Remove();
                else if (tnwm.getMembers().Count == 0)
                    tnwm.Remove();

                // Re-enabling raises EnabledChanged again, but the !Enabled test above makes that
                // second call do nothing.
                addrMO.Enabled = true;

            }

        }

        private bool checkTag(TreeNodeWithMembers tnwm)
        {
            return false;
        }

        /**
         * @see http://www.codeproject.com/Tips/216332/Make-the-C-TreeView-Sort-Nodes
         * klasa nie gwarantuje stabilności sortwoania <i>unstable comparer<\i>
         */
        class MyNodeSorter : IComparer
        {
            public int Compare(Object x, Object y)
            {
                TreeNodeWithMembers xx = (TreeNodeWithMembers)x;
                TreeNodeWithMembers yy = (TreeNodeWithMembers)y;
                try
                {

                    if (xx.Tag != null && yy.Tag != null)
                    {
                        // Tagged nodes compare by the difference of their int tags: 3 and 12 give
                        // -9, which puts 3 first. A tag that is not an int throws
                        // InvalidCastException, and the catch then yields 0.
                        return (int)xx.Tag - (int)yy.Tag;
                    }
                    else
                    {
                        String.Compare(yy.ToString(), xx.ToString(), true);
                    }
                }
                catch (Exception ex)
                {

                }
                return 0;
            }
        }
    }
}
