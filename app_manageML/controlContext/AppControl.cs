/*
 * Provides one lazily created controller shared by the whole application. The constructor resolves
 * the working folder and the properties, then loads an encrypted table of imported coded addresses
 * keyed by device ID. importNewData merges another encrypted file into that table, asking the user
 * about mismatches, writing a status log and re-encrypting the table to the default file.
 * Measured-data files are decrypted with the password hash set through setPasswordBox and then
 * deserialized, and the encrypted exports use the same hash and need FilePath set first. The class
 * also rejects duplicate device-to-address assignments and relays email settings and a data-grid
 * viewer form.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using app_manageML.dataAndGUI;
using System.IO;
using System.Security.Cryptography;
using app_manageML.measuredDataProcess;
using app_manageML.utils;
using System.Xml;
using SecurityLib_AES;
using AppProperties_Lib;
using DataSerializeMy_Lib;
using storageUtils;
using System.Reflection;
using EmailUtilsMy;
using System.Globalization;
using Microsoft.VisualBasic;
using System.Linq;
namespace app_manageML.controlContext
{
    class AppControl
    {

       /// <summary>
       /// Replaced by reference in setContentList and handed out unchanged by AddrL.
       /// </summary>
       List<AddressMO> addrL;
       /// <summary>
       /// This flag and addAddress_skip are kept mutually exclusive by their property setters,
       /// which clear the other flag.
       /// </summary>
       bool addAddress_overwrite;
       bool addAddress_skip;
        

        /// <summary>
        /// Maps a trimmed device ID, the first semicolon field, to the whole stored import line.
        /// The second field of that line is the coded address that getAddrFromId returns.
        /// </summary>
        Dictionary<string, string> importsD;

        /// <summary>
        /// Created on the first read of InstanceAC and then reused.
        /// </summary>
        static AppControl instance;

        AddAddressDuplicateDialog addAddressDuplicateD;

        /// <summary>
        /// MD5 hash of the user's password, used directly as the AES key for loading and exporting
        /// measured data. It stays null until setPasswordBox or the Password setter assigns it.
        /// </summary>
        byte[] password = null;
        

        /// <summary>
        /// Target file for exportMeasureList and exportMeasureListPlain, set through FilePath.
        /// </summary>
        string filePath = null;

        /// <summary>
        /// One dialog instance reused by every call to loadAndDisplayDataGV.
        /// </summary>
        OpenFileDialog tempOFD = new OpenFileDialog();

        public Form1 form1;

        public MainPanel mainPanelApp;

        /// <summary>
        /// Set by loadMeasuredData, even to null when a load fails, and read by
        /// exportReduced_Click.
        /// </summary>
        MeasuredData measuredData;
        
        /// <summary>
        /// A single deserializer reused by every call to loadMeasuredDataRet.
        /// </summary>
        SerializeMethods serializeMethod;
        

        AppProperties properties;
        AppPropertiesManage propertiesManage;

        /// <summary>
        /// Shared status-log writer. importNewData, storeImports and loadImports each open it on
        /// their own status file and close it again. importNewData closes its own writer before
        /// calling storeImports, which reopens the field.
        /// </summary>
        StreamWriter tempSW;

        DialogResult tempDR;

        /// <summary>
        /// Device ID mapped to the AddressMO it is assigned to. Filled by addAndCheckDevIDuplicity
        /// and emptied by clearDevIdAddrHT or removeFromDevIdHT.
        /// </summary>
        Hashtable devIdAddrHT;

        AppContext.FileSaveInfo fileSaveInfo;

        /// <summary>
        /// The first read runs the private constructor, so the default imports file is read and a
        /// status file is written at that moment.
        /// </summary>
        public static AppControl InstanceAC 
        {
            get
            {
                if (instance == null)
                {
                    instance = new AppControl();
                }
                return instance;
            }
        }


        /// <summary>
        /// The order of these steps matters. The working folder must be set before initProperties
        /// builds the config path from it. Both status FileInfos must exist before loadImports,
        /// because loadImports writes to ImpStatActualFI. form1 is still null here, so that first
        /// load does not update any title.
        /// </summary>
        private AppControl()
        {
            devIdAddrHT = new Hashtable();
            fileSaveInfo = new AppContext.FileSaveInfo();
            fileSaveInfo.init();
            setCurrentWorkingDirectory();
            initProperties();
            AppContext.InstanceACtx.ImpStatUpdateFI = new FileInfo(FileUtilsLib.prepareManageDocFold().FullName + Path.DirectorySeparatorChar + AppContext.STR__FILE_IMPORTS_UPDATE);
            AppContext.InstanceACtx.ImpStatActualFI = new FileInfo(FileUtilsLib.prepareManageDocFold().FullName + Path.DirectorySeparatorChar + AppContext.STR__FILE_IMPORTS_CURRENT);
            importsD = loadImports();
            addrL = new List<AddressMO>();
            addAddressDuplicateD = new AddAddressDuplicateDialog();
            measuredData = new MeasuredData();
            serializeMethod = new SerializeMethods();
        }

        /// <summary>
        /// Outside Windows CE the process's current directory is used. On Windows CE the folder of
        /// the calling assembly's CodeBase is used instead.
        /// </summary>
        private void setCurrentWorkingDirectory()
        {
            if(!Environment.OSVersion.Platform.ToString().StartsWith("WinCE"))
            {
                FileUtilsContext.CurrentWorkingFolder = Directory.GetCurrentDirectory();
            }else
            {
                String folderNetCF = Assembly.GetCallingAssembly().GetName().CodeBase;
                folderNetCF.Substring(0, folderNetCF.LastIndexOf("\\"));
                FileUtilsContext.CurrentWorkingFolder = new FileInfo(folderNetCF).Directory.FullName;
            }
        }

        private void initProperties()
        {
            // The config file is expected in the working folder, and a second copy with the same
            // name is looked up under AppWorkingDir. Both are handed to AppPropertiesManage.
            FileInfo fi_orig = new FileInfo(FileUtilsContext.CurrentWorkingFolder + Path.DirectorySeparatorChar + "measureAppCfg.xml");
            FileInfo fi_asoc = new FileInfo(FileUtilsContext.AppWorkingDir + Path.DirectorySeparatorChar + fi_orig.Name);
            propertiesManage = new AppPropertiesManage(fi_orig, fi_asoc);
            properties = propertiesManage.Properties;
        }

        public AppProperties AppProperties
        {
            get
            {
                return properties;
            }
        }

        public AppPropertiesManage AppPropertiesManage
        {
            get
            {
                return propertiesManage;
            }

        }

        public void setContentList(List<AddressMO> list)
        {
            addrL = list;
        }

        public List<AddressMO> AddrL 
        { 
            get 
            {
                return addrL;
            } 
        }


        /// <summary>
        /// Merges records from an encrypted address file into importsD, then re-encrypts the whole
        /// table. allCount counts every line read, addedCount counts new IDs, regainedCount counts
        /// known IDs whose second field matches, and mismatchCount counts known IDs whose second
        /// field differs. A line with fewer than two fields or a blank ID counts only toward
        /// allCount.
        /// </summary>
        public void importNewData(string newAddrFilePath)
        {
            String line;
            String[] lineSplit;

            StreamReader srdr = getImportsStream(new FileInfo( newAddrFilePath), true);

            // A null reader means getImportsStream has already shown a message or the header was
            // missing.
            if (srdr == null) { return;}

            int addedCount = 0;
            int allCount = 0;
            int regainedCount = 0;
            int mismatchCount = 0;


            tempSW = AppContext.InstanceACtx.ImpStatUpdateFI.CreateText();
            tempSW.WriteLine("Update z importu kodowanych adresów: " + DateTime.Now.ToString());
            // Trim(new char[1]) strips only NUL characters. The loop therefore ends at the end of
            // the stream or at the first line that is empty after that trim, and any records after
            // such a line are not read. For a decrypted file, getImportsStream has already
            // consumed the header line.
            while ((line = srdr.ReadLine()) != null && !string.IsNullOrEmpty(line.Trim(new char[1])))
            {
                allCount++;
                try
                {
                    lineSplit = line.Split(AppContext.CHAR_SEMICOLON_SEPARATOR);
                    
                    if (lineSplit.Length > 1 && !string.IsNullOrEmpty(lineSplit[0].Trim()))
                    {
                        string devIdStr = lineSplit[0].Trim();


                        if (importsD.ContainsKey(devIdStr))
                        {
                            // Compares only the second field. For example, stored "7;A;x" and new
                            // "7;A;y" count as regained, and the stored line becomes "7;A;y".
                            string existedStr = importsD[devIdStr].Split(AppContext.CHAR_SEMICOLON_SEPARATOR)[1];
                            if (lineSplit[1].Equals(existedStr))
                            {
                                regainedCount++;
                                importsD[devIdStr] = line;
                                tempSW.WriteLine("již bylo obsaženo, hodnoty souhlasí: " + devIdStr);
                                tempSW.Flush();
                                
                            }
                            else
                            {
                                #region duplicit input

                                mismatchCount++;
                                tempDR = MessageBox.Show(storageUtils.Properties.LangTags.InFormerFileIsRecordForIndicator + " " + 
                                    devIdStr + ", " + storageUtils.Properties.LangTags.ButAddressDifferReplaceQP + "\r\n " +
                                    storageUtils.Properties.LangTags.WithPressingCancelP +
                                    DialogResult.Cancel + " " + storageUtils.Properties.LangTags.StopCodedAddressImport, storageUtils.Properties.LangTags.Duplicit + "!!", MessageBoxButtons.YesNoCancel);
                       
                                // Yes overwrites the stored line and No keeps it. Cancel closes
                                // both streams and returns before storeImports, so changes already
                                // made to importsD stay in memory but are not written back to the
                                // file.
                                switch (tempDR)
                                {
                                    case DialogResult.Yes:
                                        importsD[devIdStr] = line;

                                        tempSW.WriteLine(storageUtils.Properties.LangTags.OverwrittenWithNewAlreadyContainedValuesMismatchedP + ": " + devIdStr);
                                        tempSW.Flush();
                                        break;
                                    case DialogResult.No:
                                        
                                        tempSW.WriteLine(storageUtils.Properties.LangTags.KeptFormerAlreadyContainedValuesMismatched + ": " + devIdStr);
                                        tempSW.Flush();
                                        break;
                                    case DialogResult.Cancel:
                                        srdr.Close();
                                        tempSW.Close();
                                        return;
                    
                                }

                                #endregion
                            }




                        }
                        else 
                        {
                            importsD.Add(devIdStr, line);
                            addedCount++;
                            tempSW.WriteLine(storageUtils.Properties.LangTags.Added + ": " + devIdStr);
                            tempSW.Flush();
                        }
                    }
                
                }
                catch (Exception)
                {
                    FileUtilsLib.logManageApp("wrong line: " + line);
                    MessageBox.Show(storageUtils.Properties.LangTags.InputFileDamaged);
                }
            }
            srdr.Close();
            if (tempSW != null)
            {
                tempSW.Flush();
                tempSW.Close();
                tempSW.Dispose();

            }
            // The table is re-encrypted only after the status writer is closed, because
            // storeImports reuses tempSW. If storing fails, no summary is shown.
            if (!storeImports())
            {
                MessageBox.Show(storageUtils.Properties.LangTags.OperationNotSucc);
                return;
            }
            // Example: with 10 lines, 7 added, 2 regained and 1 mismatched, this branch reports 9
            // added. The final branch is reached when there were no repeats but some lines were
            // skipped for format or errors.
            if (regainedCount != 0 || mismatchCount != 0)
            {
                MessageBox.Show("Z całkowitej liczby " + allCount + " zapisanych dodano " + (addedCount + regainedCount) + " z tego " + regainedCount + " rekordy powtórzyły się (już zostały zapisane w przeszłości) oraz " + mismatchCount + " rekordów różniło się");
            }
            else if (addedCount == allCount)
            {
                MessageBox.Show("Poprawnie dodano " + addedCount + " rekordów z " + allCount);
            }
            else
            {
                MessageBox.Show("Poprawnie dodano " + addedCount + " rekordów z " + allCount + ". " + storageUtils.Properties.LangTags.NotAllRecordsAdded + ", proszę skontaktować się z pomocą techniczną");
            }
        }

        /// <summary>
        /// Turns decryptFile's result into a reader, using the array length as a status code.
        /// Length 1 opens the file as plain text with no header check, so its first line is read as
        /// a record. Length 2 reports a damaged file and returns null. Length 0 returns null and
        /// shows a message only when anounceEmpty is true. Any other length is read as UTF-8 and
        /// accepted only if its first line starts with STR_ENCRYPTED, ignoring case; that header
        /// line is consumed.
        /// </summary>
        private StreamReader getImportsStream(FileInfo newAddrFI, bool anounceEmpty)
        {
            byte[] fileBytesRaw = decryptFile(newAddrFI);
            #region erros
            if (fileBytesRaw.Length == 1)
            {
                return newAddrFI.OpenText();
            }
            else if (fileBytesRaw.Length == 2)
            {
                MessageBox.Show(storageUtils.Properties.LangTags.LoadingCodedAddressFileNotSucc + ". " + storageUtils.Properties.LangTags.FileMightBeDamaged + ". " + storageUtils.Properties.LangTags.CheckIfCorrectFileChosen);
                FileUtilsLib.logManageApp("load coded addr fail: " + newAddrFI.FullName);
                return null;
            }
            else if (fileBytesRaw.Length == 0)
            {
                if (anounceEmpty)
                {
                    MessageBox.Show(storageUtils.Properties.LangTags.LoadingCodedAddressFileNotSucc + ". " + storageUtils.Properties.LangTags.FileMightBeEmpty + ". " + storageUtils.Properties.LangTags.CheckIfCorrectFileChosen);
                }
                return null;
            }
            #endregion
            else
            {
                StreamReader srdr = new StreamReader(new MemoryStream(fileBytesRaw), Encoding.UTF8);
                if (srdr.ReadLine().StartsWith(AppContext.STR_ENCRYPTED, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    return srdr;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The key is the MD5 hash of a fixed string, the same one storeImports encrypts with.
        /// Decrypted bytes are returned when the result is null, empty, or starts with
        /// STR_ENCRYPTED, checking up to the first 32 bytes as UTF-8. Other decrypted content, or a
        /// CryptographicException, yields the one-element array that means plain text. Any other
        /// exception is logged and yields a two-element array that means failure.
        /// </summary>
        private byte[] decryptFile(FileInfo fi)
        {
            try
            {
                byte[] fileBytes = FileUtilsLib.loadBytes(fi);
                byte[] outArr = CryptoUtils.decryptAES_raw(fileBytes, CryptoUtils.getMD5Hash("IMPORTS_KEY_PLACEHOLDER"));
                if (outArr == null || outArr.Length < 1 || Encoding.UTF8.GetString(outArr, 0, Math.Min(32, outArr.Length)).StartsWith(AppContext.STR_ENCRYPTED))
                {
                    outArr = CryptoUtils.decryptAES_raw(fileBytes, CryptoUtils.getMD5Hash("IMPORTS_KEY_PLACEHOLDER"));
                    return outArr;
                }
                else
                {
                    return new byte[]{2};
                }
            }
            catch (CryptographicException)
            {
                return new byte[] { 2 };
            }
            catch (Exception ex)
            {
                FileUtilsLib.logManageApp("load coded ex: " + ex.Message);
                return new byte[2];
            }
        }

        /// <summary>
        /// Writes the list of device IDs to the current-imports status file. It then encrypts a
        /// header line of STR_ENCRYPTED followed by every stored line, each ending in CRLF, and
        /// writes the result to the default imports file. It returns false only when encrypting or
        /// writing throws.
        /// </summary>
        private bool storeImports()
        {

            tempSW = AppContext.InstanceACtx.ImpStatActualFI.CreateText();
            tempSW.WriteLine("Nagrane zakodowane adresy (dodawanie) dla wskaźników z numerem seryjnym:");
            StringBuilder sb = new StringBuilder(importsD.Count * 8);
            sb.Append(AppContext.STR_ENCRYPTED + "\r\n");
            foreach (string key in importsD.Keys)
            {
                sb.Append(importsD[key] + "\r\n");
                tempSW.WriteLine(key);
                tempSW.Flush();
            }

            if (tempSW != null)
            {
                tempSW.Flush();
                tempSW.Close();
                tempSW.Dispose();
            }


            try
            {
                byte[] encrypted = CryptoUtils.encryptAES(sb.ToString(), CryptoUtils.getMD5Hash("IMPORTS_KEY_PLACEHOLDER"));
                FileUtilsLib.storeBytes(FileUtilsLib.prepareImporsDefaultFI(), encrypted);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the table from the default imports file, without the empty-file message, and
        /// always recreates the current-imports status file. Unlike importNewData, it keeps each
        /// line after trimming its NUL characters.
        /// </summary>
        private Dictionary<string, string> loadImports()
        {
            String line;
            String[] lineSplit;
            String devIdStr;

            StreamReader srdr = getImportsStream(FileUtilsLib.prepareImporsDefaultFI(), false);

            tempSW = AppContext.InstanceACtx.ImpStatActualFI.CreateText();
            tempSW.WriteLine("Nahrané kódované adresy pro indikátory s výrobními čisly:");

            Dictionary<string, string> outD = new Dictionary<string, string>();
            if (srdr != null)
            {
                while ((line = srdr.ReadLine()) != null && !String.IsNullOrEmpty(line = line.Trim(new char[1])))
                {
                    try
                    {
                        lineSplit = line.Split(AppContext.CHAR_SEMICOLON_SEPARATOR);
                        devIdStr = lineSplit[0].Trim();
                        // A new ID is added. If an ID repeats with a line that is equal ignoring
                        // case, Add throws ArgumentException and the duplicate message appears;
                        // for example, "5;A" followed by "5;a" does this. If an ID repeats with a
                        // different line, the condition is false and the first line is kept
                        // without any message.
                        if (!outD.ContainsKey(devIdStr) || (outD.ContainsKey(devIdStr) && outD[devIdStr].Equals(line, StringComparison.OrdinalIgnoreCase)))
                        {
                            outD.Add(devIdStr, line);
                            tempSW.WriteLine(devIdStr);
                            tempSW.Flush();
                        }
                    }
                    catch (System.ArgumentNullException)
                    {
                        FileUtilsLib.logManageApp("wrong line: " + line);
                        MessageBox.Show(storageUtils.Properties.LangTags.FormeCodedAddressFileDamaged);
                    }
                    catch (System.ArgumentException)
                    {
                        FileUtilsLib.logManageApp("wrong line: " + line);
                        MessageBox.Show(storageUtils.Properties.LangTags.FormeFileContainsDuplicitRecord + ".\r\n " + storageUtils.Properties.LangTags.IsDeviceWithNumP + ": ");
                    }

                }
                srdr.Close();
            }

            if (tempSW != null)
            {
                tempSW.Flush();
                tempSW.Close();
                tempSW.Dispose();

            }

            // The title is updated only once form1 is set, so the load done in the constructor
            // shows nothing.
            if (form1 != null)
            {
                form1.setTitleForMainPanel(storageUtils.Properties.LangTags.CodedAddressCount + ": " + outD.Count);
                form1.setTitle(null);
            }

            return outD;

        }


        /// <summary>
        /// Truncates the default imports file to zero length and reloads the table, returning the
        /// number of entries the reload finds. If truncating throws, it still reloads and returns
        /// that count.
        /// </summary>
        public int clearImports()
        {
            try
            {
                FileStream fs = FileUtilsLib.prepareImporsDefaultFI().OpenWrite();
                FileUtilsLib.prepareImporsDefaultFI().Refresh();
                fs.SetLength(0);
                fs.Close();
                importsD = loadImports();

                return importsD.Count;
            }
            catch (Exception)
            {
                importsD = loadImports();
                if (importsD!= null)
                {
                    return importsD.Count;
                
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Encrypts the XML text with the password hash and writes it to FilePath. The password
        /// (see checkPasswdSet) and FilePath must both be set before this is called.
        /// </summary>
        public bool exportMeasureList(XmlDocument xmlDocument)
        {
            string xmlStr = FileUtils.getStringFromXml(xmlDocument);
            byte[] encrypted = CryptoUtils.encryptAES(xmlStr, password);
            return FileUtilsLib.storeBytes(new FileInfo(filePath), encrypted);
        }

        /// <summary>
        /// Writes the same XML text to FilePath without encryption.
        /// </summary>
        public bool exportMeasureListPlain(XmlDocument xmlDocument)
        {
            string xmlStr = FileUtils.getStringFromXml(xmlDocument);
            return FileUtilsLib.storeStringNewFile(new FileInfo(filePath), xmlStr);
        }

        /// <summary>
        /// Reads a text file, encrypts it with the current password hash and stores it at the
        /// second path; the parameter hides the filePath field.
        /// </summary>
        public bool testEncryptTest(string inputfilePath, string filePath)
        {
            string xmlStr = FileUtilsLib.loadString(new FileInfo(inputfilePath));
            byte[] encrypted = CryptoUtils.encryptAES(xmlStr, password);
            bool retB = FileUtilsLib.storeBytes(new FileInfo(filePath), encrypted);

            return retB;
        }

        /// <summary>
        /// Returns the trimmed second field of the stored line, or null for an unknown ID. For
        /// example, "12;AB ;x" gives "AB".
        /// </summary>
        public string getAddrFromId(string idStr)
        {
            #region input val chceck
            String returnStr;
            if (importsD.ContainsKey(idStr))
            {
                string[] getS = importsD[idStr].Split(AppContext.CHAR_SEMICOLON_SEPARATOR);
                returnStr = getS[1].Trim();

                return returnStr;
            }
            else
            {
                return null;
            }
            #endregion
        }

        /// <summary>
        /// Base 16 is tried first, so a string of digits such as "10" is read as 16. Only values
        /// from 1 to 0xFFFFFFFE pass, so "0" and "FFFFFFFF" are rejected.
        /// </summary>
        bool validateIsNumber(string str)
        {
            uint val = 0;
            try
            {
                val = Convert.ToUInt32(str, 16);
            }
            catch (Exception)
            {
                try
                {
                    val = UInt32.Parse(str);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            if (val > 0x00 && val < 0xFFFFFFFF)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Prompts only when no password exists or it is shorter than 4 bytes. The 16-byte MD5 hash
        /// set by setPasswordBox always passes this check.
        /// </summary>
        public bool checkPasswdSet()
        {
            if (AppControl.InstanceAC.Password == null || AppControl.InstanceAC.Password.Length < 4)
            {
                if (!setPasswordBox(null))
                {
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Prompts again while the trimmed input is non-empty but shorter than PASSWD_MIN_LENGTH.
        /// Empty input, which is also what InputBox returns on Cancel, ends the loop and returns
        /// false with the password unchanged. Otherwise the MD5 hash of the untrimmed input becomes
        /// the key.
        /// </summary>
        public bool setPasswordBox(string intro)
        {
            String passwdStr = null;
            do
            {
                passwdStr = showPasswordBox(intro);


            } while (!confirmPassword(passwdStr));

            if (String.IsNullOrEmpty(passwdStr))
            {
                return false;
            }
            else
            {
                password = CryptoUtils.getMD5Hash(passwdStr);
                return true;
            }
        }

        public string showPasswordBox(string intro)
        {
            // Opens a VB InputBox near the screen corner with an empty default value; a null intro
            // adds nothing to the prompt.
            return Microsoft.VisualBasic.Interaction.InputBox(AppContext.STRING_PASSWORD_SET + intro, storageUtils.Properties.LangTags.PasswordSet, "", 10, 10);
        }

        public void checkCodedAddr(string devId)
        {
            if (importsD.ContainsKey(devId))
            {
                MessageBox.Show(storageUtils.Properties.LangTags.Yes + "\r\n" + storageUtils.Properties.LangTags.IndicatorWithFactoryNum + " " + devId + " " + storageUtils.Properties.LangTags.HasAssignedCodedAddress);

            }
            else
            {

                MessageBox.Show(storageUtils.Properties.LangTags.No + "\r\n" + storageUtils.Properties.LangTags.IndicatorWithFactoryNum + " " + devId + " " + storageUtils.Properties.LangTags.HasNotAssignedCodedAddress);

            }
        }

        /// <summary>
        /// Rejects only inputs with 1 to PASSWD_MIN_LENGTH-1 characters after trimming. An empty
        /// input is accepted here so that the prompt loop can end.
        /// </summary>
        private bool confirmPassword(String passwd)
        {
            if (passwd.Trim().Length < AppContext.PASSWD_MIN_LENGTH && passwd.Trim().Length > 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Compares the lengths first, then each byte in order, and returns at the first
        /// difference.
        /// </summary>
        public static bool compareByteA(byte[] ba1, byte[] ba2)
        {
            if (ba1.Length != ba2.Length)
            {
                return false;
            }

            for (int i = 0; i < ba2.Length; i++)
            {
                if (ba1[i] != ba2[i]) { return false; }
            }

            return true;
        }



        /// <summary>
        /// Stores the loaded result in measuredData even when it is null. The return value tells
        /// the caller whether the load succeeded.
        /// </summary>
        public bool loadMeasuredData(FileInfo fi)
        {
            #region loadData

            if ((measuredData = loadMeasuredDataRet(fi)) != null)
            {
                return true;
            }
            else
            {
                return false;
            }

            #endregion
        }

        /// <summary>
        /// Decrypts with the current password hash. A CryptographicException is reported as a wrong
        /// password or a damaged file.
        /// </summary>
        public MeasuredData loadMeasuredDataRet(FileInfo fi)
        {
            MeasuredData measDatLoc = new MeasuredData();
            byte[] encrypted = FileUtilsLib.loadBytes(fi);
            byte[] decrypted;
            try
            {
                decrypted = CryptoUtils.decryptAES_raw(encrypted, this.password);
            }
            catch (CryptographicException) // not an encrypted data file
            {
                MessageBox.Show(storageUtils.Properties.LangTags.LoadingNotSucc + ". " + storageUtils.Properties.LangTags.ProbablyBecauseOfWrongPassOrDamagedFileP);
                return null;
            }
            using (BinaryReader reader = new BinaryReader(new MemoryStream(decrypted)))
            {
                byte initByte = reader.ReadByte();
                // The first two decrypted bytes must be equal, which serves as a check on the
                // password. Stepping back one byte makes the deserializer start at the second
                // byte; for example, with bytes 07 07, reading resumes at offset 1.
                if (initByte != reader.ReadByte()) // password incorrect or different initializer
                {
                    MessageBox.Show(storageUtils.Properties.LangTags.LoadingNotSucc + ". " + storageUtils.Properties.LangTags.ProbablyBecauseOfWrongPassOrDamagedFileP);
                    return null;
                }
                else
                {
                    reader.BaseStream.Position = reader.BaseStream.Position - 1;

                    serializeMethod.deserialize(reader);
                    measDatLoc.addData(serializeMethod);
                }

            }
            return measDatLoc;
            
        }

        /// <summary>
        /// Uses the saved default_ml_ManageApp_dir property, or falls back to CurrentDataFolder
        /// when that property is empty.
        /// </summary>
        public String getInitDir()
        {
            String initDir = InstanceAC.AppProperties.getProperty("default_ml_ManageApp_dir");
            if (String.IsNullOrEmpty(initDir))
            {
                initDir = FileUtilsContext.CurrentDataFolder;
            }

            return initDir;
        }

        /// <summary>
        /// Any exception from setting the property is swallowed.
        /// </summary>
        public void setInitDir(String s)
        {
            try
            {

                InstanceAC.AppProperties.setProperty("default_ml_ManageApp_dir", s);
            }catch{ }

        }

        /// <summary>
        /// The setter takes the raw key bytes, which are used as the AES key without any hashing.
        /// </summary>
        public byte[] Password
        {
            set
            {
                password = value;
            }
            get
            {
                return password;
            }
        }

        
        public string FilePath
        {
            set { this.filePath = value; }
            get { return this.filePath; }
        }

      
        public bool AddAddress_overwrite
        {
            set 
            {
                this.addAddress_overwrite = value;
                this.addAddress_skip = false;
            }
            get { return this.addAddress_overwrite; }
        }

      
        public bool AddAddress_skip
        {
            set
            {
                this.addAddress_skip = value;
                this.addAddress_overwrite = false;
            }
            get { return this.addAddress_skip; }
        }
          

        public AddAddressDuplicateDialog AddAddressDuplicateD
        {
            get
            {
                return this.addAddressDuplicateD;
            }
        }



        public Form1 Form1_my
        {

            get
            {
                return form1;
            }
            set
            {
                form1 = value;
            }
        }

        public MainPanel mainPanelApp_my
        {

            get
            {
                return mainPanelApp;
            }
            set
            {
                mainPanelApp = value;
            }
        }

        public Dictionary<string, string> ImportsD
        {
            get
            {
                return importsD;
            }
        }

      
        /// <summary>
        /// Exports the data from the last loadMeasuredData call. An empty returned text counts as
        /// failure, and on success the user may open that text in the grid viewer.
        /// </summary>
        public void exportReduced_Click(string fileName)
        {
            string exportedText = ExportMeasuredData.reducedMeasureToSingleFile(measuredData, fileName);
            if (string.IsNullOrEmpty(exportedText))
            {
                MessageBox.Show(storageUtils.Properties.LangTags.ExportNotSucc);
            }
            else
            {
                tempDR = MessageBox.Show(storageUtils.Properties.LangTags.ExportSucc + " " + fileName + "\r\n\r\n" + storageUtils.Properties.LangTags.WishToDisplayDecryptedDataQ, storageUtils.Properties.LangTags.Notification1, MessageBoxButtons.YesNo);
                if (tempDR == DialogResult.Yes)
                {
                    AppControl.InstanceAC.displayDataGV(exportedText);
                }
            }

        }

        public void exportConsumption(MeasuredData measuredData1, MeasuredData measuredData2)
        {
            if (!ExportMeasuredData.consumptionToSingleFile(measuredData1, measuredData2))
            {
                MessageBox.Show(storageUtils.Properties.LangTags.ExportNotSucc);
            }else
            {
                MessageBox.Show(storageUtils.Properties.LangTags.ExportSucc);
            }

        }
        

        public bool DataChanged { get; set; }

        public void clearDevIdAddrHT()
        {
            devIdAddrHT.Clear();
        }

        /// <summary>
        /// The first assignment of a device ID wins. A later attempt shows the existing address and
        /// returns false until removeFromDevIdHT or clearDevIdAddrHT frees the ID.
        /// </summary>
        public bool addAndCheckDevIDuplicity(String devId, AddressMO addrMO)
        {
            if (devIdAddrHT.ContainsKey(devId))
            {
                AddressMO addrMO_act = (AddressMO)devIdAddrHT[devId];
                MessageBox.Show(storageUtils.Properties.LangTags.IndicatorWithFactoryNumAlreadyPresentOnAddress + ": \r\n" + storageUtils.Properties.LangTags.City + ":    " + addrMO_act.City + "\r\n"
                    + storageUtils.Properties.LangTags.Municipality + ":     " + addrMO_act.Town + "\r\n" + storageUtils.Properties.LangTags.Street + ":    " + addrMO_act.StreetName + "\r\n" + storageUtils.Properties.LangTags.HouseNum + ":     "
                    + addrMO_act.StreetNum + "\r\n" + storageUtils.Properties.LangTags.FlatNumS + ":     " + addrMO_act.FlatNum + "\r\n" + storageUtils.Properties.LangTags.LastName + ": " + addrMO_act.LastName + "\r\n\r\n" + storageUtils.Properties.LangTags.ToAddIndicatorRemoveIndicatorFromSpecifiedAddressFirst);
                return false;
            }
            else
            {
                devIdAddrHT.Add(devId, addrMO);
                return true;
            }
            
        }

        /// <summary>
        /// Applies to every AddressMO currently held in the tree view store.
        /// </summary>
        public void showReadPlaces()
        {
            ArrayList addrMOList = AppContext.InstanceACtx.TreeViewStore.getAddressMOList();
            foreach (AddressMO addrMO in addrMOList)
            {
                addrMO.showReadPlaces();

            }
            
        }


        public void hideReadPlaces()
        {
            ArrayList addrMOList = AppContext.InstanceACtx.TreeViewStore.getAddressMOList();
            foreach (AddressMO addrMO in addrMOList)
            {
                addrMO.hideReadPlaces();

            }

        }

        /// <summary>
        /// Uses the flag stored in AppContext; the overload below takes an explicit value.
        /// </summary>
        public void allowPlainExportInMeasureApp()
        {
            allowPlainExportInMeasureApp(AppContext.InstanceACtx.AllowPlainTextSaveMeasureApp);
        }
        public void allowPlainExportInMeasureApp(bool allow)
        {
            this.Form1_my.setAllowPlainTextSaveMeasureApp(allow);
        }

        /// <summary>
        /// Lists the assigned device IDs that have no coded address or a blank one, one per CRLF
        /// line. It returns an empty string when every assigned device has an address.
        /// </summary>
        public string getDevUnCodedAddr()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string devId in devIdAddrHT.Keys )
            {
                if (string.IsNullOrEmpty(AppControl.InstanceAC.getAddrFromId(devId)))
                {
                    sb.Append(devId).Append("\r\n");
                }
            }
            return sb.ToString();
        }

        public void removeFromDevIdHT(string devId)
        {
            if (devIdAddrHT.ContainsKey(devId))
            {
                devIdAddrHT.Remove(devId);
            }

           
        }

        /// <summary>
        /// Does nothing if the dialog is not confirmed. A missing file and an empty file each get
        /// their own message.
        /// </summary>
        public void loadAndDisplayDataGV()
        {
            tempDR = tempOFD.ShowDialog();
            if (tempDR == DialogResult.OK)
            {
                FileInfo fi = new FileInfo(tempOFD.FileName);
                if (fi.Exists)
                {
                    string fileContent = FileUtilsLib.loadString(fi);
                    if (!string.IsNullOrEmpty(fileContent))
                    {
                        displayDataGV(fileContent);
                        
                    }else
                    {
                        MessageBox.Show(storageUtils.Properties.LangTags.FileEmpty);
                    }

                }else
                {
                    MessageBox.Show(storageUtils.Properties.LangTags.FileCannotBeOpen);
                }

            }
        }

        

        public AppContext.FileSaveInfo FileSaveInfo { get { return fileSaveInfo; } }

        /// <summary>
        /// All text is trimmed before it is stored in the shared DestinationEmailInfo. The sender
        /// and recipient addresses go through EmailSend.
        /// </summary>
        public void saveEditEmailInfoForm(string loginName, string password, string smtp, string emailAddrFrom, string emailAddrTo, string port, string msgSubject, 
            string msgBody, string msgFileName)
        {
            DestinationEmailInfo destinationEmailInfo = AppContext.InstanceACtx.DestinationEmailInfo;

            destinationEmailInfo.Login =loginName.Trim();
            destinationEmailInfo.Password = password.Trim();
            destinationEmailInfo.SmtpServer = smtp.Trim();
            destinationEmailInfo.MsgSubject = msgSubject.Trim();
            destinationEmailInfo.MsgBody = msgBody.Trim();
            destinationEmailInfo.MsgFileName = msgFileName.Trim();
            EmailSend.setSenderEmailAddress(destinationEmailInfo, emailAddrFrom.Trim());
            EmailSend.setRecipientEmailAddress(destinationEmailInfo, emailAddrTo.Trim());


            short port_parse;

            // A failed parse leaves 0, so non-numbers, values below 1, and values beyond the short
            // range all become port 25. For example, "abc", "-5" and "40000" give 25, while "587"
            // stays 587.
            short.TryParse(port, out port_parse);

            destinationEmailInfo.Port = (port_parse < 1 ? (short)25 : port_parse);



        }

        public void turnOffEmailInfo()
        {
        }

        /// <summary>
        /// Sends using the settings currently stored in AppContext.
        /// </summary>
        public bool sendTestEmail()
        {
            return EmailSend.Instance.sendTestEmail(AppContext.InstanceACtx.DestinationEmailInfo);
        }

        /// <summary>
        /// Flips Active only when changeActiveness is true, and returns the shared info object in
        /// either case.
        /// </summary>
        public DestinationEmailInfo activateOrDeactivateEmailSending(Boolean changeActiveness)
        {
            if (changeActiveness)
            {

                AppContext.InstanceACtx.DestinationEmailInfo.Active = !AppContext.InstanceACtx.DestinationEmailInfo.Active;

            }
            return AppContext.InstanceACtx.DestinationEmailInfo;



        }

        #region datagridView
        /// <summary>
        /// Holds only the most recently opened grid form; bringToFrontDGV does nothing while it is
        /// null.
        /// </summary>
        DGViewAndPrint dgvForm;
        public void bringToFrontDGV()
        {
            if (dgvForm != null)
            {
                dgvForm.BringToFront();

            }
        }

        /// <summary>
        /// Opens a new grid form on each call, and the field keeps only the newest one.
        /// </summary>
        public void displayDataGV(string fileStr)
        {
            dgvForm = new DGViewAndPrint(fileStr);


            dgvForm.Show();
            dgvForm.BringToFront();
        }

        #endregion


    }

}
