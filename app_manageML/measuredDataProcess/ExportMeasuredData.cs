/*
 * Writes measured meter readings to a user-chosen text file as semicolon-separated rows grouped by
 * address. reducedMeasureToSingleFile writes the readings themselves, and consumptionToSingleFile
 * writes a consumption figure computed against a second data set. Both exports follow the same
 * path. They check the input tables, ask for a target file through showSaveFD, require that a
 * password is set, then walk each address's devices and buffer rows per device type in a
 * dictionary of StringBuilders. After each address, the buffers that received rows are appended
 * under a header from printUserInfo and then emptied, so the per-type buffers are reused from one
 * address to the next. Column widths come from getMaxChars and padding from complementSize, so
 * values line up under their header cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DataSerializeMy_Lib;
using app_manageML.controlContext;
using app_manageML.utils;
using storageUtils;
using storageUtils.Properties;
using System.Windows.Forms;

namespace app_manageML.measuredDataProcess
{
    /// <summary>
    /// Holds only static members and keeps no state between calls; each export builds its own
    /// buffers and width table.
    /// </summary>
    class ExportMeasuredData
    {
      public static void exportReducedData(){
      }

        /// <summary>
        /// Returns the written text, or null when the data is missing or empty, no file was chosen,
        /// no password is set, or an exception was caught; each of these cases shows a message box
        /// first. fileName only pre-fills the save dialog.
        /// </summary>
        public static String reducedMeasureToSingleFile(MeasuredData measuredData, String fileName)
        {
            // Either table being null or empty stops here, before any dialog is shown.
            if (measuredData == null || measuredData.HtAMO == null || measuredData.HtDO == null 
                || measuredData.HtAMO.Count == 0 || measuredData.HtDO.Count == 0)
            {
                MessageBox.Show(LangTags.ApplicationDoesNotContainReadDataToExport);
                return null;
            }
            Hashtable htAMO = measuredData.HtAMO;
            Hashtable htDO = measuredData.HtDO;
            FileInfo fileInfo= showSaveFD(fileName);
            if (fileInfo == null) {
                MessageBox.Show(LangTags.NoFileForDataExportChosen);
                return null;
            }
            // The password check runs after the file was chosen, so the user can pick a file and
            // still be refused; in that case nothing is written.
            if(!AppControl.InstanceAC.checkPasswdSet()){
              MessageBox.Show(LangTags.PasswordNotSetSoFileCannotBeExported);	
                return null;
                }
            try
              {
                // One buffer per device type known to the properties, plus one under "?????". A
                // device whose DeviceType is not among these keys makes the dictionary indexer
                // throw, which ends in the catch below and aborts the whole export.
                Dictionary<String,StringBuilder> deviceTypeDict=new Dictionary<string, StringBuilder>();
                foreach (string type in AppControl.InstanceAC.AppPropertiesManage.DeviceCodesD.Keys)
                {
                    deviceTypeDict.Add(type, new StringBuilder());
                }
                deviceTypeDict.Add("?????",new StringBuilder());
                Dictionary<string, String[][]> reducedCodes = AppControl.InstanceAC.AppPropertiesManage.DeviceReducedCodesD;
                // Maps type to code to cell width; types whose reduced code list is null get no
                // entry here.
                Dictionary<String, Dictionary<String, int>> maxChars = getMaxChars(reducedCodes);
                int maxcharsInt = 0;
                StringBuilder sbGeneral = new StringBuilder();
                bool printedName = false;
                bool anyDeviceRead = false;
             
                // Each address begins with printedName false, so its name and address header is
                // written once, just before its first device group.
                foreach (AddressMO_Data addrMO in htAMO.Values) {
                    printedName = false;
                    foreach (string devID in addrMO.DevicesHT.Keys){
                        // Hashtable returns null for a missing key, so a device ID listed under
                        // the address but absent from htDO throws on the next line and ends in the
                        // catch.
                        DeviceMO_Data devMO =(DeviceMO_Data) htDO[devID];
                        // Only devices with MeasureStatus below 6 are exported; the others are
                        // skipped without any log entry.
                        if (devMO.MeasureStatus < 6){
                            //save only device with correct value
                            if (string.IsNullOrEmpty(deviceTypeDict[devMO.DeviceType].ToString())){
                                // An empty buffer means this type has no row yet for the current
                                // address, so its header line with the code descriptions comes
                                // first. Because buffers are emptied after each address, the type
                                // header repeats for every address that has such a device.
                                printDeviceInfo(devMO.DeviceType, reducedCodes[devMO.DeviceType],
                                    deviceTypeDict[devMO.DeviceType]);
                                }
                            var sb = deviceTypeDict[devMO.DeviceType];
                            if (sb != null){
                                // Fallback row for the "?????" type or a type without a reduced
                                // code list: device ID padded to 13, measure type padded to 16,
                                // then every measured value as "(code)value", in the order of the
                                // MeasureValues keys. For example, code "1.8.0" with value 42
                                // gives "(1.8.0)42".
                                if (String.Compare(devMO.DeviceType, "?????",true) == 0 ||
                                    reducedCodes[devMO.DeviceType] == null)
                                {
                                    sb.Append("????? ; ");
                                    StringBuilder sbdevID = new StringBuilder(devMO.DeviceID);
                                    complementSize(sbdevID, 13);
                                    sb.Append(sbdevID + " ; ");
                                    StringBuilder sbmeasureType = new StringBuilder(devMO.MeasureType);
                                    complementSize(sbmeasureType, 16);
                                    sb.Append(sbmeasureType + " ; ");
                                    foreach (String code in devMO.MeasureValues.Keys)
                                    {
                                        StringBuilder sbData = new StringBuilder("(" +code + ")" + devMO.MeasureValues[code]);
                                        // The width is looked up by the code's first character
                                        // only, for example "1" for "1.8.0". A type with a null
                                        // code list has no entry in maxChars, so the width comes
                                        // back as 0 and the cell is left unpadded.
                                        maxcharsInt = getMatchSize(maxChars, devMO.DeviceType, code[0]+"");
                                        complementSize(sbData, maxcharsInt);
                                        sb.Append(sbData + " ; ");
                                    }                                    
                                }
                                else
                                {
                                    // Known-type row: cells follow the order of the reduced code
                                    // list, which is also the order printDeviceInfo used for the
                                    // header. This makes each value sit under its own column.
                                    sb.Append(devMO.DeviceType + " ; ");
                                    StringBuilder sbmeasureType = new StringBuilder(devMO.MeasureType);
                                    complementSize(sbmeasureType, 16);
                                    sb.Append(sbmeasureType + " ; ");
                                    String[][] codeDesc = reducedCodes[devMO.DeviceType];
                                    foreach (String[] codeDescPair in codeDesc){
                                        StringBuilder sbData = new StringBuilder();
                                        // A code missing from MeasureValues leaves an empty cell.
                                        // The one exception is status 1 with the common ID code,
                                        // where the device ID is written so that an unread device
                                        // can still be identified.
                                        if (devMO.MeasureValues.ContainsKey(codeDescPair[0])){
                                            sbData.Append(devMO.MeasureValues[codeDescPair[0]]);                                           
                                        }
                                        else if(devMO.MeasureStatus == 1 && String.Compare(codeDescPair[0], controlContext.AppContext.CODE_ID_COMMON, true)==0){
                                            //store unread device ID
                                            sbData.Append(devMO.DeviceID);    
                                        } 
                                        // The width is code length plus description length plus 2,
                                        // the size of the "code(description)" header cell. For a
                                        // 5-character code and a 6-character description the width
                                        // is 13, so a value "42" is followed by 11 spaces.
                                        maxcharsInt = getMatchSize(maxChars, devMO.DeviceType, codeDescPair[0]+"");
                                        complementSize(sbData, maxcharsInt);
                                        sb.Append(sbData + " ; ");
                                    }
                                }
                                sb.Append("\r\n");
                            }

                            else{
                                 FileUtilsLib.logMeasureApp("reduced export, unknown device: " + devMO.DeviceID);
                            }
                            
                        }
                    }
                    // Empties the per-type buffers into the output after each address. The first
                    // non-empty buffer triggers the address header. Setting Length to 0 makes the
                    // next address start empty and get fresh type headers. Groups appear in the
                    // dictionary's enumeration order, not in device order.
                    foreach (StringBuilder sbItem in deviceTypeDict.Values) {
                        if (!String.IsNullOrEmpty(sbItem.ToString())) {
                            if (!printedName){ 
                                 // printedName is still false at this point, so printUserInfo
                                 // writes the header.
                                 printUserInfo(addrMO, sbGeneral,printedName);
                                 printedName = true;
                             }
                            anyDeviceRead = true;
                            sbGeneral.Append(sbItem);
                            sbItem.Length = 0;
                            }
                    }
                    // A blank line follows each address that produced at least one row; an address
                    // with no exported device adds nothing to the output.
                    if (anyDeviceRead) {
                        sbGeneral.Append("\r\n");
                        anyDeviceRead = false;
                    }
                    printedName = true;
                }
                String text = sbGeneral.ToString();
                // The file is written only after every address is processed, and the returned
                // string is the same text that was written.
                FileUtilsLib.storeStringNewFile(fileInfo, text);
                return text;
              }
             catch (Exception ex) {
                 // Any exception while building the text skips the file write, shows the message,
                 // and logs the message with its stack trace; the method then returns null.
                 MessageBox.Show("Wystąpił błąd programu: " + ex.Message);
                 FileUtilsLib.logManageApp("ExportMeasureData - reducedExport"
                     + ex.Message + "\r\n\r\n" + ex.StackTrace);
             }
             return null;
        }
        /// <summary>
        /// Output rows come from measuredData2. measuredData1 is only the reference each device's
        /// values are compared with to get its consumption. Returns true after the file is written,
        /// and false on every refusal or error.
        /// </summary>
        public static bool consumptionToSingleFile(
          MeasuredData measuredData1, 
          MeasuredData measuredData2) {
          if (measuredData1 == null || measuredData1.HtAMO == null || measuredData1.HtDO == null
              || measuredData1.HtAMO.Count == 0 || measuredData1.HtDO.Count == 0)
            {
                MessageBox.Show("Pierwszy zestaw nie zawierał wystarczająco dużo danych, uzyskanych na eksport");
                return false;
            }
            if (measuredData2 == null || measuredData2.HtAMO == null || measuredData2.HtDO == null
                || measuredData2.HtAMO.Count == 0 || measuredData2.HtDO.Count == 0) {
                MessageBox.Show("Drugi zestaw nie zawierał wystarczająco dużo danych, uzyskanych na eksport");
                return false;
            }
            Hashtable htAMO1 = measuredData1.HtAMO;
            Hashtable htDO1 = measuredData1.HtDO;
            Hashtable htAMO2 = measuredData2.HtAMO;
            Hashtable htDO2 = measuredData2.HtDO;
            ConsumptionProcess consVal = ConsumptionProcess.InstanceCP;
            // Index from device ID to the htAMO1 key of the address that lists it. It is built
            // outside the try, so a device ID listed under two addresses, or a key that is not an
            // int, throws straight to the caller.
            Dictionary<String, int> addr1devIdIdxFastSearch = getDevicesAddr(htAMO1);   
            FileInfo fileInfo = showSaveFD(null);
            if (fileInfo == null) {
                MessageBox.Show(LangTags.NoFileForDataExportChosen);
                return false;
            }
            if (!AppControl.InstanceAC.checkPasswdSet()){
                MessageBox.Show(LangTags.PasswordNotSetSoFileCannotBeExported);	
                return false;
            }
            try {
                Dictionary<String, StringBuilder> deviceTypeDict = new Dictionary<string, StringBuilder>();
                foreach (string type in AppControl.InstanceAC.AppPropertiesManage.DeviceCodesD.Keys) {
                    deviceTypeDict.Add(type, new StringBuilder());
                }
                deviceTypeDict.Add("?????", new StringBuilder());
                Dictionary<string, String[][]> reducedCodes =AppControl.InstanceAC.AppPropertiesManage.DeviceReducedCodesD;
                Dictionary<String, Dictionary<String, int>> maxChars = getMaxChars(reducedCodes);
                int maxcharsInt = 0;
                StringBuilder sbGeneral = new StringBuilder();
                bool printedName = false;
                bool anyDeviceRead = false;
                // Same row-building and flushing scheme as reducedMeasureToSingleFile, but driven
                // by the second set's addresses and devices.
                foreach (AddressMO_Data addrMO2 in htAMO2.Values)
                {
                    printedName = false;
                    foreach (string devID in addrMO2.DevicesHT.Keys)
                    {
                        DeviceMO_Data devMO2 = (DeviceMO_Data)htDO2[devID];
                        if (devMO2.MeasureStatus < 6)
                        {
                            //save only device with correct value
                            if (string.IsNullOrEmpty(deviceTypeDict[devMO2.DeviceType].ToString()))
                            {
                                printDeviceInfo(devMO2.DeviceType, reducedCodes[devMO2.DeviceType],
                                    deviceTypeDict[devMO2.DeviceType]);
                            }
                            var sb = deviceTypeDict[devMO2.DeviceType];
                            if (sb != null)
                            {
                                if (String.Compare(devMO2.DeviceType, "?????", true) == 0 ||
                                    reducedCodes[devMO2.DeviceType] == null)
                                {
                                    sb.Append("????? ; ");
                                    StringBuilder sbdevID = new StringBuilder(devMO2.DeviceID);
                                    complementSize(sbdevID, 13);
                                    sb.Append(sbdevID + " ; ");
                                    StringBuilder sbmeasureType = new StringBuilder(devMO2.MeasureType);
                                    complementSize(sbmeasureType, 16);
                                    sb.Append(sbmeasureType + " ; ");
                                    foreach (String code in devMO2.MeasureValues.Keys)
                                    {
                                        StringBuilder sbData = new StringBuilder("(" + code + ")" + devMO2.MeasureValues[code]);
                                        maxcharsInt = getMatchSize(maxChars, devMO2.DeviceType, code[0] + "");
                                        complementSize(sbData, maxcharsInt);
                                        sb.Append(sbData + " ; ");
                                    }
                                }
                                else
                                {
                                    sb.Append(devMO2.DeviceType + " ; ");
                                    StringBuilder sbmeasureType = new StringBuilder(devMO2.MeasureType);
                                    complementSize(sbmeasureType, 16);
                                    sb.Append(sbmeasureType + " ; ");
                                    // A consumption value is written only when the device ID
                                    // exists in set 1 and its set-1 address matches this address
                                    // according to compareAddr. Otherwise the row gets the fixed
                                    // mismatch text instead of a value.
                                    if (addr1devIdIdxFastSearch.ContainsKey(devMO2.DeviceID) && compareAddr(addrMO2, (AddressMO_Data) htAMO1[addr1devIdIdxFastSearch[devMO2.DeviceID]])){
                                      // The device must also be in htDO1; a missing entry gives
                                      // null, the member access throws, and the export ends in the
                                      // catch. getConsumption is handed the row buffer sb along
                                      // with both value sets.
                                      double cons =  consVal.getConsumption(devMO2.MeasureValues,((DeviceMO_Data) htDO1[devMO2.DeviceID]).MeasureValues,
                                          devMO2.DeviceType, devMO2.DeviceType, sb);
                                      sb.Append(" ; spotreba: "
                                          +cons+ " ; ");
                                    }
                                    else{
                                        sb.Append(" ; adresy nesouhlasi ; ");
                                    }
                                }
                                sb.Append("\r\n");
                            }

                            else
                            {
                                FileUtilsLib.logMeasureApp("reduced export, unknown device: " + devMO2.DeviceID);
                            }

                        }
                    }
                    // Same per-address flush as in the other export: the address header comes
                    // before the first non-empty group, and each buffer is then emptied.
                    foreach (StringBuilder sbItem in deviceTypeDict.Values)
                    {
                        if (!String.IsNullOrEmpty(sbItem.ToString()))
                        {
                            if (!printedName)
                            {
                                printUserInfo(addrMO2, sbGeneral, printedName);
                                printedName = true;
                            }
                            anyDeviceRead = true;
                            sbGeneral.Append(sbItem);
                            sbItem.Length = 0;
                        }
                    }
                    if (anyDeviceRead)
                    {
                        sbGeneral.Append("\r\n");
                        anyDeviceRead = false;
                    }
                    printedName = true;
                }
                FileUtilsLib.storeStringNewFile(fileInfo, sbGeneral.ToString());
                return true;
            }
            catch (Exception ex)
            {
                // Shows the message and logs it with the stack trace; no file is written and false
                // is returned.
                MessageBox.Show("V programu došlo k chybě: " + ex.Message);
                FileUtilsLib.logManageApp("ExportMeasureData - reducedExport"
                    + ex.Message + "\r\n\r\n" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Reopens the dialog with the initial name until the user either confirms a non-empty name
        /// or cancels. Returns null only on Cancel. The dialog is disposed when the using block
        /// ends.
        /// </summary>
        private static FileInfo showSaveFD(String fileName) {
          FileInfo fileInfo = null;
          using (SaveFileDialog saveFileDialog = new SaveFileDialog() ) {
          while (fileInfo == null) {
            saveFileDialog.FileName = fileName;
            saveFileDialog.DefaultExt = "txt";
            saveFileDialog.Filter = "Pliki tekstowe (*.txt)|*.txt|Wszystkie pliki (*.*)|*.*";
            DialogResult dres = saveFileDialog.ShowDialog();
            if (dres==DialogResult.OK && !String.IsNullOrEmpty(saveFileDialog.FileName)) {
                fileInfo = new FileInfo(saveFileDialog.FileName);
            } else if (dres==DialogResult.Cancel) {
              return null;
            }
          }
          }
          return fileInfo;
        }

        /// <summary>
        /// Writes one line of first name, last name, flat number, street, street number, town and
        /// city. When printName is true it writes nothing; both callers pass false.
        /// </summary>
        private static void printUserInfo(AddressMO_Data addrMO, StringBuilder sb,bool printName)
        {
            if (!printName)
            {
                sb.Append(addrMO.FirstName + " ; ");
                sb.Append(addrMO.LastName + " ; ");
                sb.Append("(č. bytu) " + addrMO.FlatNumber + " ; ");
                sb.Append(addrMO.StreetName + " ; ");
                sb.Append(addrMO.StreetNumber + " ; ");
                sb.Append(addrMO.Town + " ; ");
                sb.Append(addrMO.City + " ; ");
                sb.Append("\r\n");
            }
        }

        /// <summary>
        /// Writes the header line for one device type: the type, a label, then "code(description)"
        /// for each pair in list order, which is the order the data cells follow. A null list gets
        /// a generic factory-number and values label instead.
        /// </summary>
        private static void printDeviceInfo(String deviceType, String[][] codesAndDesc, StringBuilder sb)
        {
            sb.Append(deviceType + " ; ");
            sb.Append(LangTags.DefinedType + "   ; ");
            if (codesAndDesc == null)
            {
                sb.Append(LangTags.FactoryNumber + " ; " + LangTags.Values + " ...");
            }
            else
            {
                foreach (string[] codePair in codesAndDesc)
                {
                    sb.Append(codePair[0] + "(" + codePair[1] + ") ; ");
                }
            }
            sb.Append("\r\n");
        }

        private static void printUserInfoReduced(AddressMO_Data addrMO, String deviceType, String[][] codesAndDesc, StringBuilder sb, bool printName)
        {
            if (!printName)
            {
                sb.Append(addrMO.FirstName + " ; ");
                sb.Append(addrMO.LastName + " ; ");
                sb.Append("(č. bytu) " + addrMO.FlatNumber + " ; ");
                sb.Append(addrMO.StreetName + " ; ");
                sb.Append(addrMO.StreetNumber + " ; ");
                sb.Append(addrMO.Town + " ; ");
                sb.Append(addrMO.City + " ; ");
                sb.Append("\r\n");
            }
            sb.Append(deviceType + "(typ) ; ");
            if (codesAndDesc == null)
            {
                sb.Append(LangTags.FactoryNumber + " ; " + LangTags.Values + " ...");
            }
            else
            {
                foreach (string[] codePair in codesAndDesc)
                {
                    sb.Append(codePair[0] + "(" + codePair[1] + ") ; ");
                }
            }
            sb.Append("\r\n");
        }
        /// <summary>
        /// For each type with a non-null code list, maps every code to code length + description
        /// length + 2. For example, "1.8.0" with "Total" gives 5 + 5 + 2 = 12. A duplicate code
        /// within one type's list makes Add throw.
        /// </summary>
        private static Dictionary<String, Dictionary<String, int>> getMaxChars(Dictionary<String, String[][]> dict)
        {
            Dictionary<String, Dictionary<String,int>> typeDesc = 
                new Dictionary<String, Dictionary<String, int>>();
            Dictionary<String, int> codeDesc;
            foreach (string typeKey in dict.Keys) {
                var codeDescPairs = dict[typeKey];
                if (codeDescPairs != null)
                {
                    codeDesc=new Dictionary<string,int>();
                    typeDesc.Add(typeKey,codeDesc);
                    foreach (String[] codeDescPair in codeDescPairs) {
                        codeDesc.Add(codeDescPair[0], codeDescPair[0].Length+codeDescPair[1].Length+2);
                    }
                }
            }
            return typeDesc;
        }

        /// <summary>
        /// vrat pocet znaku aby se kody zarovnaly podle nejdelsi
        /// </summary>
        private static int getMatchSize(Dictionary<String, Dictionary<String, int>> dict, string devId, string code) {
            try {
              // A missing type or code throws KeyNotFoundException, which is caught and turned
              // into 0, so complementSize then adds no padding. Both callers pass a device type as
              // devId.
              return dict[devId][code];
            } catch (Exception) {
              return 0;
            }
        }
        /// <summary>
        /// Pads on the right with spaces up to size and never truncates. For example, length 9 with
        /// size 13 appends 4 spaces; content already at or over size is left as it is.
        /// </summary>
        private static void complementSize(StringBuilder sb, int size) {
            if (sb.Length < size) {
                size -= sb.Length;
                for (int i = 0; i < size; i++) {
                    sb.Append(" ");
                }
            }
        }
        /// <summary>
        /// The foreach casts every htAMO1 key to int, so a non-int key throws InvalidCastException.
        /// A device ID listed under more than one address makes Add throw ArgumentException.
        /// </summary>
        private static Dictionary<string, int> getDevicesAddr(Hashtable htAMO1) {
            Dictionary<string, int> dict = new Dictionary<string, int>();
            foreach (int addr1Id in htAMO1.Keys) {
                AddressMO_Data addrMO = (AddressMO_Data)htAMO1[addr1Id];
                foreach (string devId in addrMO.DevicesHT.Keys)
                {
                    dict.Add(devId, addr1Id);
                }
            }
            return dict;
        }

        /// <summary>
        /// Compares city, town, street name, street number, flat number and last name, ignoring
        /// case, and stops at the first difference; the first name is not compared. A null field in
        /// addr1 throws, while a null field in addr2 only yields false.
        /// </summary>
        private static bool compareAddr(AddressMO_Data addr1, AddressMO_Data addr2) {
            if (!addr1.City.Equals(addr2.City, StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            if (!addr1.Town.Equals(addr2.Town, StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            if (!addr1.StreetName.Equals(addr2.StreetName, StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            if (!addr1.StreetNumber.Equals(addr2.StreetNumber, StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            if (!addr1.FlatNumber.Equals(addr2.FlatNumber, StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            if (!addr1.LastName.Equals(addr2.LastName, StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            return true;
        }
    }
}
