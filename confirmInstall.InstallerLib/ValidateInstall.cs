/*
 * Runs two activation checks, each bound to the serial number of the volume that the current
 * directory sits on. validateInstall looks for a confirmation code in a per-user registry key and
 * compares it with an MD5-derived code built from that serial; when none matches, it shows
 * VerifyInstallDialog, checks what the user typed and writes it back to the registry.
 * validate_reconfigRITN follows the same steps but keeps the code in the hidden marker file
 * described by AppDistinct, and gets its hashing and storing steps as delegates. The serial is
 * read again on every check, so a stored code passes only while the current drive reports the same
 * serial.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using confirmInstall.InstallerLib;
using System.IO;

namespace confirmInstall.InstallerLib {    
    /// <summary>
    /// //wyciągnięta z klasy installationConfirmHelper
    /// potrzebne opcje dla aplikacji managadget(Hladinomier)
    /// </summary>
    public class ValidateInstall    {

        /// <summary>
        /// Win32 volume query: of its outputs, GetVolumeSerial returns only the serial number; the
        /// label and file system buffers are passed because the signature requires them.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern long GetVolumeInformation(
          string PathName,
          StringBuilder VolumeNameBuffer,
          UInt32 VolumeNameSize,
          ref UInt32 VolumeSerialNumber,
          ref UInt32 MaximumComponentLength,
          ref UInt32 FileSystemFlags,
          StringBuilder FileSystemNameBuffer,
          UInt32 FileSystemNameSize);


        public static void validateInstallVoid() { }

        /// <summary>
        /// Returns true without any dialog when the stored code matches; returns false with a
        /// message when the key or its "installed" value is missing; any other case leads to the
        /// confirmation dialog.
        /// </summary>
        public static bool validateInstall()
        {
            // Substring(0, 1) takes the drive letter of the current directory, e.g. "C" from
            // "C:\Apps\Tool".
            string volumeSerial = GetVolumeSerial(Environment.CurrentDirectory.Substring(0, 1));
            // The id shown to the user, e.g. "MNG1_439041101".
            string idStr = PREFIX_MNG1 + volumeSerial;
            RegistryKey managegg = null;            
            RegistryKey softwareREDASkey = Registry.CurrentUser.OpenSubKey(@"Software\BRALENOR\manageML");
            managegg = softwareREDASkey;
            if (managegg == null || managegg.GetValue("installed") == null)
            {
                MessageBox.Show("Nie znaleziono instalacji.");
                return false;
            }
            string confirmNumAsStrFromReg;
            // A code is accepted when it was computed from either the prefixed id or the bare
            // serial, and the comparison ignores case.
            if (!String.IsNullOrEmpty((confirmNumAsStrFromReg = (String)managegg.GetValue("confirmNum")))) {
                if (((String.Compare(confirmNumAsStrFromReg, generateIdFromId(idStr), true)) == 0) ||
                    (String.Compare(confirmNumAsStrFromReg, generateIdFromId(volumeSerial), true) == 0)                    
                    )
                {
                    return true;
                }
            }
            // A stored code that is missing or does not match ends in the confirmation dialog,
            // whatever "installed" holds.
            if (String.Compare(managegg.GetValue("installed").ToString(), "0", true) == 0)
            {
                return confirmInstallationDialog();
            }
            return (confirmInstallationDialog());
        }

        /// <summary>
        /// The serial and id are computed again here rather than passed in, so the dialog shows the
        /// same id that validateInstall hashes.
        /// </summary>
        private static bool confirmInstallationDialog()
        {
            string volumeSerial = GetVolumeSerial(Environment.CurrentDirectory.Substring(0, 1));
            string idStr = PREFIX_MNG1 + volumeSerial;
            VerifyInstallDialog vid = new VerifyInstallDialog(idStr);
            DialogResult ret = vid.ShowDialog();
            if (ret == DialogResult.OK)
            {
                // The entered text is trimmed only for this comparison; the raw text box value is
                // what gets stored.
                if (String.Compare(generateIdFromId(idStr), vid.Text2.Trim(), true) == 0)
                {

                    //working confirmation scenario
                    return insertConfirmInstallationNum(vid.Text2);
                }
                else { MessageBox.Show("Kod potwierdzenia nie jest poprawny"); return false; }
            }
            else { return false; }
           
        }

        /// <summary>
        /// Opens the per-user key for writing and stores the accepted code; returns false when the
        /// key is absent or a SecurityException is raised while opening or writing.
        /// </summary>
        private static bool insertConfirmInstallationNum(string valueToConfirm)
        {
            RegistryKey confirmKey =  null;
            try
            {
             confirmKey = Registry.CurrentUser.OpenSubKey(@"Software\BRALENOR\manageML",true);
             if (confirmKey == null) { return false; }
                confirmKey.SetValue("confirmNum", valueToConfirm);
                // "installed" is overwritten with today's date as text, so it no longer holds a
                // marker such as "0".
                confirmKey.SetValue("installed", DateTime.Now.Date.ToShortDateString());
                Registry.LocalMachine.Flush();
            }
            catch (System.Security.SecurityException)
            {
                MessageBox.Show("Nie masz uprawnień do wykonania instalacji.\r\nAby potwierdzić instalację, należy zalogować się jako użytkownik z prawami administratora");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the code under the machine-wide key, but only when "installed" there equals
        /// "true", ignoring case; a missing key or any other value returns false with nothing
        /// written.
        /// </summary>
        private static bool confirmInstallation(string valueToConfirm)
        {
            RegistryKey managegg = null;
            managegg = Registry.LocalMachine.OpenSubKey(@"Software\BRALENOR\manageML",true);            
            if (managegg == null) { return false; }
            string installConfirmed = (String)managegg.GetValue("installed");
            if (String.Compare(installConfirmed, "true",true)!= 0) {
                return false;                
            }
            managegg.SetValue("confirmNum",valueToConfirm);
            Registry.LocalMachine.Flush();
            return true;
        }


        /// <summary>
        /// Appends ":\" to build the root path, e.g. "C" becomes "C:\", and returns the serial as
        /// unsigned decimal text, e.g. 0x1A2B3C4D becomes "439041101".
        /// </summary>
        private static string GetVolumeSerial(string strDriveLetter)
        {
            UInt32 serNum = 0;
            UInt32 maxCompLen = 0;
            StringBuilder VolLabel = new StringBuilder(256); // Label
            UInt32 VolFlags = 0;
            StringBuilder FSName = new StringBuilder(256); // File System Name
            strDriveLetter += @":\";
            GetVolumeInformation(
              strDriveLetter, VolLabel, (UInt32)VolLabel.Capacity,
                  ref serNum, ref maxCompLen, ref VolFlags,
              FSName, (UInt32)FSName.Capacity);
            return Convert.ToString(serNum);
        }

        /// <summary>
        /// Every ASCII byte of the id is raised by one, the result is hashed with MD5, and the 16
        /// hash bytes are joined as unpadded decimal numbers, so the code is 16 to 48 digits long.
        /// </summary>
        private static String generateIdFromId(string idStr)
        {
            // Characters outside ASCII become '?' (63) under this encoding; bytes are at most 127,
            // so adding one cannot wrap.
            Byte[] passes = ASCIIEncoding.ASCII.GetBytes(idStr);
            for (int i = 0; i < passes.Length; i++)
            {
                passes[i] = (Byte)(passes[i] + 1);
            }

            MD5CryptoServiceProvider md5Service = new MD5CryptoServiceProvider();

            Byte[] passes2 = md5Service.ComputeHash(passes);

            StringBuilder sb = new StringBuilder();

            foreach (Byte bb in passes2)
            {
                // Append(Byte) writes decimal without padding or separators, e.g. bytes 5 and 255
                // give "5255".
                sb.Append(bb);
            }
            return sb.ToString();

        }

        private static readonly string PREFIX_RekonfigRITN = "RCFG_";
        /// <summary>
        /// Wires the file-based storage and the two-step hash into the shared validation flow.
        /// </summary>
        public static bool validate_reconfigRITN()
        {
            InsertConfirmNumDelegate insertConfirmNumDelegate = new InsertConfirmNumDelegate(insertConfirmInstallationNum_Elrolin);
            GenerateIdFromIdDelegate generateIdFromIdDelegate = new GenerateIdFromIdDelegate(generateIdFromId_Elrolin);
            return validateLicenence_Elrolin(insertConfirmNumDelegate, generateIdFromIdDelegate);
        }


        private static readonly string PREFIX_MNG1 = "MNG1_";

        /// <summary>
        /// A missing marker file sends the user straight to the dialog; otherwise only its first
        /// line is compared with codes built from "RCFG_" plus the serial or from the bare serial.
        /// </summary>
        private static bool validateLicenence_Elrolin(
                InsertConfirmNumDelegate insertConfirmNumDelegate,
                GenerateIdFromIdDelegate generateIdFromIdDelegate
            ) {
            FileInfo licenceFile = null;
            if (!(licenceFile = getFile_Elrolin()).Exists) {
                return confirmInstallationDialog_Elrolin(insertConfirmNumDelegate, generateIdFromIdDelegate);
            }
            string volumeSerial = GetVolumeSerial(Environment.CurrentDirectory.Substring(0, 1));
            string idStr = PREFIX_RekonfigRITN + volumeSerial;
            StreamReader reader = licenceFile.OpenText();
            // ReadLine returns null for an empty file, and String.Compare ranks any non-null hash
            // above null, so an empty file counts as a mismatch.
            string codeAsStr = reader.ReadLine();
            reader.Close();
            if (((String.Compare(generateIdFromIdDelegate(idStr), codeAsStr, true)) == 0) || (String.Compare(generateIdFromIdDelegate(volumeSerial), codeAsStr, true) == 0)) {
                return true;
            }
            // Yes reopens the entry dialog; No or closing the box returns false and leaves the
            // file as it is.
            DialogResult reaction = MessageBox.Show("Kod potwierdzenia nie jest poprawna, czy chcesz wprowadzić nowy?","Chybný licenční klíč",MessageBoxButtons.YesNo);
            if (reaction == DialogResult.Yes) {
                return (confirmInstallationDialog_Elrolin(insertConfirmNumDelegate, generateIdFromIdDelegate));
            }
            return false;
        }


        private delegate string GenerateIdFromIdDelegate(string sourceId);
        private delegate bool InsertConfirmNumDelegate(string valueToConfirm);


        /// <summary>
        /// A new FileInfo is made on each call, so Exists is read fresh each time rather than
        /// reusing a cached state.
        /// </summary>
        private static FileInfo getFile_Elrolin() {
            return (new FileInfo(AppDistinct.testFilePath));
        }

        /// <summary>
        /// Same dialog flow as confirmInstallationDialog with the "RCFG_" prefix; an exception from
        /// the storing delegate is shown with its message and stack trace, and false is returned.
        /// </summary>
        private static bool confirmInstallationDialog_Elrolin(
            InsertConfirmNumDelegate insertConfirmNumDelegate,
            GenerateIdFromIdDelegate generateIdFromIdDelegate
            ) {
            string volumeSerial = GetVolumeSerial(Environment.CurrentDirectory.Substring(0, 1));
            string idStr = PREFIX_RekonfigRITN + volumeSerial;
            VerifyInstallDialog vid = new VerifyInstallDialog(idStr);
            DialogResult ret = vid.ShowDialog();
            if (ret == DialogResult.OK) {
                if (String.Compare(generateIdFromIdDelegate(idStr), vid.Text2.Trim(), true) == 0) {
                    try {
                        return insertConfirmNumDelegate(vid.Text2);
                    } catch (Exception ex) {
                        MessageBox.Show("Najwyraźniej nie udało się wprowadzić klawisz potwierdzenia. Chyba:\r\n" + ex.Message+"\r\n\r\nszczegóły:\r\n"+ex.StackTrace);
                    }
                }
                else { MessageBox.Show("Kod potwierdzenia nie jest poprawna"); }
            }
            return false;
        }

        /// <summary>
        /// Creates the folder when needed, writes the code as a single line and hides the file;
        /// only file system exceptions can stop it, and the calling dialog catches those.
        /// </summary>
        private static bool insertConfirmInstallationNum_Elrolin(string valueToConfirm) {
            StreamWriter fWriter = null;
            FileInfo licenceFile = null;
            if (!(AppDistinct.CADFolderDI.Exists)) { AppDistinct.CADFolderDI.Create(); }
            if (!(licenceFile = getFile_Elrolin()).Exists) { fWriter = File.CreateText(licenceFile.FullName); } 
            else {
                // The attributes are reset to Normal first because Windows refuses to open a
                // hidden file for overwriting.
                File.SetAttributes(licenceFile.FullName, FileAttributes.Normal);
                fWriter = licenceFile.CreateText();
            }
            fWriter.WriteLine(valueToConfirm);
            fWriter.Close();
            // This replaces every attribute with Hidden alone.
            File.SetAttributes(licenceFile.FullName, FileAttributes.Hidden);
            return true;
        }


        /// <summary>
        /// Differs from generateIdFromId only in raising each byte by two, e.g. 'R' (82) becomes
        /// 84, so the two schemes never accept each other's codes for the same id.
        /// </summary>
        private static string generateIdFromId_Elrolin(string idStr) {
            Byte[] passes = ASCIIEncoding.ASCII.GetBytes(idStr);
            for (int i = 0; i < passes.Length; i++) {
                passes[i] = (Byte)(passes[i] + 1);
                passes[i] = (Byte)(passes[i] + 1);
            }

            MD5CryptoServiceProvider md5Service = new MD5CryptoServiceProvider();

            Byte[] passes2 = md5Service.ComputeHash(passes);

            StringBuilder sb = new StringBuilder();

            foreach (Byte bb in passes2) {
                sb.Append(bb);
            }
            return sb.ToString();

        }
    }
}
