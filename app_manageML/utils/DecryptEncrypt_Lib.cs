/*
 * Decrypts AES-encrypted export files the user picks and saves them as UTF-8 text, reshaping them
 * according to the mode held in typ. The interactive path is event-driven through one lazily
 * created instance. decryptInit stores the mode and opens the open dialog. Its FileOk handler asks
 * for the password and opens the save dialog, whose FileOk handler runs the decryption from
 * fileSrc, fileDest and passwd kept in fields. Mode 1 rewrites each row to a fixed column layout
 * under a new header, mode 2 only replaces the header line, and passwords are turned into bytes
 * with CryptoUtils.getMD5Hash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SecurityLib_AES;
using app_manageML.controlContext;
using AppContext = app_manageML.controlContext.AppContext;
using storageUtils.Properties;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Globalization;

namespace app_manageML.utils
{
  /// <summary>
  /// librare obsahuje funkce pro sifrovani dat a ukladani ve formatu souboru eFile
  /// </summary>
  class DecryptEncrypt_Lib
  {
    /// <summary>
    /// Both dialogs are created once in the constructor and reused, so each FileOk handler is
    /// attached only once.
    /// </summary>
    private SaveFileDialog saveFileString;
    private OpenFileDialog openFileDialog_decrypt;
    /// <summary>
    /// fileSrc, fileDest and passwd carry state between the two dialog handlers; decryptPerform
    /// reads them, so the open and save handlers must have set them first.
    /// </summary>
    private String fileSrc;
    /// <summary>
    /// Mode set by decryptInit. Any value other than 1 or 2 leaves fileStoredOk false, so nothing
    /// is written and the failure message is shown.
    /// </summary>
    private int typ;
    private String fileDest;
    private byte[] passwd;
    private DialogResult tempDR;

    private static DecryptEncrypt_Lib instance;

    /// <summary>
    /// The instance is created on first access and reused afterwards, so the dialogs and stored
    /// fields persist between decryptions.
    /// </summary>
    public static DecryptEncrypt_Lib InstanceDE_L
    {
      get
      {
        if (instance == null)
        {
          instance = new DecryptEncrypt_Lib();
        }
        return instance;
      }
    }

    /// <summary>
    /// Attaching the FileOk handlers is what chains the steps together. AddExtension with
    /// DefaultExt appends ".txt" when the user types a name without an extension.
    /// </summary>
    private DecryptEncrypt_Lib()
    {
      this.openFileDialog_decrypt = new OpenFileDialog();
      this.openFileDialog_decrypt.FileOk += new System.ComponentModel.CancelEventHandler(fileOK_decrypt_event);
      this.openFileDialog_decrypt.Title = "Plik wejściowy (zaszyfrowany)";

      this.saveFileString = new SaveFileDialog();
      this.saveFileString.FileOk += new System.ComponentModel.CancelEventHandler(saveFile_decrypted);
      this.saveFileString.Title = "Plik docelowy (odszyfrowany)";
      this.saveFileString.DefaultExt = "txt";
      this.saveFileString.Filter = "Pliki tekstowe (*.txt)|*.txt|Wszystkie pliki (*.*)|*.*";
      this.saveFileString.AddExtension = true;
    }

    /// <summary>
    /// typ is stored before the dialog opens because the handlers that run while it is open read
    /// it. The initial folder comes from the "default_ml_ManageApp_dir" property when that is set.
    /// </summary>
    public void decryptInit(int i)
    {
      this.typ = i;
      String defaultManageDir = AppControl.InstanceAC.AppProperties.getProperty("default_ml_ManageApp_dir");
      if (!String.IsNullOrEmpty(defaultManageDir))
      {
        this.openFileDialog_decrypt.InitialDirectory = defaultManageDir;
      }
      // FileOk fires before a dialog closes, so the password prompt, the save dialog and the
      // decryption all run nested inside this ShowDialog call.
      this.openFileDialog_decrypt.ShowDialog();
    }

    ///<summary>
    /// file is decrypted and saved according to instance variables
    /// </summary>
    public void decryptPerform()
    {
      fileDecryptAndSave();
    }

    /// <summary>
    /// When setPasswordBox returns null (empty input or Cancel) the handler just returns. e.Cancel
    /// is not set, so the open dialog closes and no save dialog follows.
    /// </summary>
    private void fileOK_decrypt_event(object sender, System.ComponentModel.CancelEventArgs e)
    {
      this.fileSrc = ((OpenFileDialog)sender).FileName;
      this.passwd = setPasswordBox(null);
      if (this.passwd == null || this.passwd.Length < 4)
      {
        return;
      }
      // Remembers the chosen folder, both in the properties and on the dialog, for the next run.
      // The save name defaults to the source name without its extension.
      AppControl.InstanceAC.AppProperties.setProperty("default_ml_ManageApp_dir",
          new FileInfo(fileSrc).Directory.FullName);
      this.openFileDialog_decrypt.InitialDirectory =  new FileInfo(fileSrc).Directory.FullName;
      saveFileString.FileName = Path.GetFileNameWithoutExtension(fileSrc);
      saveFileString.ShowDialog();
    }

    /// <summary>
    /// Runs the whole decryption while the save dialog is still raising FileOk, then brings the
    /// DataGridView window to the front.
    /// </summary>
    private void saveFile_decrypted(object sender, System.ComponentModel.CancelEventArgs e)
    {
      this.fileDest = ((SaveFileDialog)sender).FileName;
      decryptPerform();
      // aktivace okna s okny DataGridViev
      AppControl.InstanceAC.bringToFrontDGV();
    }

    private void fileDecryptAndSave()
    {
      fileDecryptAndSave(this.fileSrc, this.fileDest, this.passwd);
    }

    ///<summary>
    /// zasifrovane textove soubory desifruje a ulozi podle promenne typ,
    /// 1: odstrani hlavicku souboru, 2: zkrati datovy soubor v hlavicce
    /// </summary>
    public void fileDecryptAndSave(String fileSrc, String fileDest, byte[] passwd)
    {
      // A null or empty result ends here without a further message; on a wrong password
      // openAndDecryptFile has already shown one.
      String data = openAndDecryptFile(fileSrc, passwd);
      if (String.IsNullOrEmpty(data))
      {
        return;
      }
      bool fileStoredOk = false;
      // Mode 1 rebuilds each row through updateHeaders, and mode 2 swaps only the header through
      // shrinkData, before writing.
      if (typ == 1)
      {
        data = updateHeaders(data);
        fileStoredOk = storeString(fileDest, data);
      }
      else if (typ == 2)
      {
        data = shrinkData(data);
        fileStoredOk = storeString(fileDest, data);
      }
      if (fileStoredOk)
      {
        // On success the user is asked whether to view the data; Yes passes the reshaped text, not
        // the raw decryption, to displayDataGV.
        tempDR = MessageBox.Show(
            LangTags.File + ":  " + fileSrc + "\n" + LangTags.IsDecryptedToFile + ":\n" + fileDest + "\r\n\r\n"
            + LangTags.WishToDisplayDecryptedDataQ, LangTags.Notification, MessageBoxButtons.YesNo);
        if (tempDR == DialogResult.Yes)
        {
          AppControl.InstanceAC.displayDataGV(data);
        }
      }
      else
      {
        MessageBox.Show(LangTags.File + ":  " + fileDest + "  " + LangTags.NotManagedToSaveP + ".");
      }
    }

    /// <summary>
    /// Keeps only the first two semicolon-separated fields of each line, so "A12;Main St;5" becomes
    /// "A12;Main St", and a line without a semicolon becomes an empty line. typ decides only
    /// whether the result is written.
    /// </summary>
    public void codedAddrDecryptAndSave(String fileSrc, String fileDest, byte[] passwd)
    {
      String data = openAndDecryptFile(fileSrc, passwd);
      if (String.IsNullOrEmpty(data))
      {
        return;
      }
      // The leading marker line is removed case-insensitively; 11 is the length of "encrypted"
      // plus CRLF.
      if (data.StartsWith("encrypted\r\n", true, CultureInfo.InvariantCulture))
      {
        data = data.Remove(0, 11);
      }
      String dataNew = "";
      String[] lines = Regex.Split(data, "\r\n");
      String[] codeAndRest;
      foreach (String line in lines)
      {
        codeAndRest = Regex.Split(line, ";");
        if (codeAndRest.Length == 1)
        {
          dataNew += "\r\n";
        }
        else
        {
          dataNew += codeAndRest[0] + ";" + codeAndRest[1] + "\r\n";
        }
      }
      data = dataNew;
      if (String.IsNullOrEmpty(data))
      {
        return;
      }
      else
      {
        bool fileStoredOk = false;
        if (typ == 1)
        {
          fileStoredOk = storeString(fileDest, data);
        }
        else if (typ == 2)
        {
          fileStoredOk = storeString(fileDest, data);
        }
        if (fileStoredOk)
        {
          tempDR = MessageBox.Show(
             LangTags.CodedAddressesDecodedToFile + ":\n" + fileDest + "\r\n\r\n"
              + LangTags.WishToDisplayDecryptedDataQ, LangTags.Notification, MessageBoxButtons.YesNo);
          if (tempDR == DialogResult.Yes)
          {
            AppControl.InstanceAC.displayDataGV(data);
          }
        }
        else
        {
          MessageBox.Show(LangTags.ExportCodedAddressNotSucc + ".");
        }
      }
    }

    /// <summary>
    /// Replaces the first line with a fixed header and copies every later line. The split leaves an
    /// empty element after a final CRLF, so "H\r\nA\r\n" becomes the header, then "A\r\n", then an
    /// extra "\r\n".
    /// </summary>
    private String shrinkData(String data)
    {
      String outStr = "";
      String[] lines = Regex.Split(data, "\r\n");
      //maping
      outStr += "ECM4WM020.v20_001 ; ID urządzenia ; Typ urządzenia ; Adres radiowy ; Typ (definiowany) ; Data odczytu " +
				"; Kod lokalu ; Adres lokalu ; Nr klatki schodowej ; piętro ; Nr lokalu ; Nieruch./Nazwa ; Nr budynku " +
				"; Miejscowość ; Grupa ; F.F ; 0.0 ; C.1 (nr fabryczny) ; 1.8.1 ; 1.8.2 ; 1.8.0 (Zużycie całkowite) " +
				"; 1.8.99.0 ; 1.8.99.1 ; 1.8.99.2 ; 1.8.99.3 ; 1.8.99.4 ; 1.8.99.5 ; 1.8.99.6 ; 1.8.99.7 ; 1.8.99.8 " +
				"; 1.8.99.9 ; 1.8.99.10 ; 1.8.99.11 ; 1.8.99.12 ; 1.8.99.13 ; 1.8.99.14 ; 1.8.99.15 ; 1.8.99.16 " +
        "; 1.8.99.17 ; 1.8.99.18 ; 0.9.2 ; 0.3.2 ; 0.C.1 ; 0.2.1 ; C.8.1 ; C.8.2 ; C.8.0 ; C.3.8 ; C.3.9 ; 1.6.5 " +
        "; 1.6.0 ; 0.6.0 ; C.42 ; C.43 ; C.44 ; C.47 ; C.49 ; C.50 ; C.77 \r\n";

      //split lines and save
      for (int i = 1; i < lines.Length; i++)
      {
        outStr += lines[i] + "\r\n";
      }
      return outStr;
    }

    /// <summary>
    /// Replaces the header, then rebuilds each row. Field 0 is dropped, and the first cell is field
    /// 1 without its last 3 characters; a field 1 shorter than 3 characters throws.
    /// </summary>
    private String updateHeaders(String data)
    {
      String outStr = "";
      String[] lines = Regex.Split(data, "\r\n");
      //maping
      outStr += "ID urządzenia ; Typ urządzenia ;  Typ (definiowany) ; Data odczytu ; Kod lokalu ; Adres lokalu ; " +
				"Nr klatki schodowej ; piętro ; Nr lokalu ; Nieruch./Nazwa ; Nr budynku ; Miejscowość ; Grupa ; " +
				"0.0 ; C.1 (nr fabryczny) ; 1.8.1 ; 1.8.2 ; 1.8.0 (Zużycie całkowite) ; 1.8.99.0 ; 1.8.99.1 ; " +
				"1.8.99.2 ; 1.8.99.3 ; 1.8.99.4 ; 1.8.99.5 ; 1.8.99.6 ; 1.8.99.7 ; 1.8.99.8 ; 1.8.99.9 ; 1.8.99.10 ; " +
				"1.8.99.11 ; 1.8.99.12 ; 1.8.99.13 ; 1.8.99.14 ; 1.8.99.15 ; 1.8.99.16 ; 1.8.99.17 ; 1.8.99.18 ; 0.9.2 ; " +
        "C.8.1 ; C.8.2 ; C.8.0 ; C.3.8 ; C.3.9 ; 1.6.5 ; C.42 ; C.43 ; C.44 ; C.49 ; C.50 \r\n";

      //split lines and update them and save
      for (int i = 1; i < lines.Length; i++)
      {
        // A line without a semicolon, such as the empty one after a final CRLF, becomes an empty
        // output line.
        String[] fields = Regex.Split(lines[i], ";");
        if (fields.Length == 1)
        {
          outStr += "\r\n";
          continue;
        }
        outStr = outStr + fields[1].Substring(0, fields[1].Length - 3);
        // Fields 2 to 57 are copied except the eight skipped indexes, giving 48 cells each
        // preceded by ";"; missing fields become empty cells so every row has the same count. For
        // example, "a;XYZ123;b" yields "XYZ;b" followed by 47 lone ";".
        for (int k = 2; k < 58; k++)
        {
					if (k == 15 || k == 3 || k == 41 || k == 42 || k == 43 || k == 50 || k == 51 || k == 55){
						continue;
					}
          if (k > fields.Length - 1)
          {
            outStr += ";";
          }
          else
          {
            outStr = outStr + ";" + fields[k];
          }
        }
        outStr += "\r\n";
      }
      return outStr;
    }


    /// <summary>
    /// nacte zasifrovany soubor a odsifruje ho za pouziti hesla
    /// </summary>
    public String openAndDecryptFile(String fileName, byte[] password)
    {
      // Reads the whole file into one buffer. Errors while opening or reading propagate to the
      // caller; only a CryptographicException from decryption is turned into a message and a null
      // result.
      FileStream freader = new FileStream(fileName, FileMode.Open);
      byte[] byteData;
      int fileLen = (int)freader.Length;
      byteData = new byte[fileLen];
      freader.Read(byteData, 0, fileLen);
      freader.Flush();
      freader.Close();

      try
      {
        return CryptoUtils.decryptAES(byteData, password);
      }
      catch (System.Security.Cryptography.CryptographicException)
      {
        MessageBox.Show(LangTags.DecryptingNotSuccessfull + ". " + LangTags.InsertedCorrectPassQ);
      }
      return null;
    }

    /// <summary>
    /// Creates or overwrites the file with a UTF-8 writer. Any exception, including one from
    /// opening the file, returns false instead of propagating.
    /// </summary>
    public bool storeString(String fileName, String data)
    {
      try
      {
        StreamWriter writer = new StreamWriter(new FileStream(fileName, FileMode.Create), System.Text.Encoding.UTF8);
        writer.Write(data);
        writer.Flush();
        writer.Close();
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Re-prompts with the short-password text while non-empty input trimmed is shorter than
    /// PASSWD_MIN_LENGTH. Empty input, which is also what Cancel gives, returns null; otherwise the
    /// untrimmed input is hashed.
    /// </summary>
    public byte[] setPasswordBox(String intro)
    {
      String passwd = showPasswordBox(intro);
      while (!confirmPassword(passwd))
      {
        passwd = showPasswordBox(AppContext.STRING_PASSWORD_SHORT);
      }
      if (String.IsNullOrEmpty(passwd))
      {
        return null;
      }
      else
      {
        return CryptoUtils.getMD5Hash(passwd);
      }
    }

    /// <summary>
    /// The prompt is STRING_PASSWORD_SET followed by intro; a null intro adds nothing to it.
    /// </summary>
    public String showPasswordBox(String intro)
    {
      return Microsoft.VisualBasic.Interaction.InputBox(AppContext.STRING_PASSWORD_SET + intro,
          LangTags.PasswordSet, "", 10, 10);
    }

    /// <summary>
    /// Empty input counts as confirmed so that setPasswordBox can leave the loop and treat it as
    /// cancel.
    /// </summary>
    private bool confirmPassword(String passwd)
    {
      if (!String.IsNullOrEmpty(passwd) && passwd.Trim().Length < AppContext.PASSWD_MIN_LENGTH)
      {
        return false;
      }
      return true;
    }
  }
}
