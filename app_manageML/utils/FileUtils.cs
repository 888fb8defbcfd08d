/*
 * Provides static file helpers for the management app: writing an XmlDocument next to the app's
 * data path, reading plain text, reading and AES-decrypting a file with the app password,
 * exporting the decrypted coded-address file and loading raw bytes. Most helpers report failure by
 * returning null or false instead of throwing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using SecurityLib_AES;
using storageUtils;
using storageUtils.Properties;
using System.Text;
using app_manageML.controlContext;

namespace app_manageML.utils
{
  internal class FileUtils
  {
    private static string fileName;
    private static string fileNameDest;

    #region testExport
    /// <summary>
    /// Overwrites AppControl.InstanceAC.FilePath plus ".xml"; it returns true whenever it returns,
    /// and write errors propagate to the caller.
    /// </summary>
    public static bool exportXml(XmlDocument doc)
    {
      String toWrite = FileUtils.getStringFromXml(doc);
      // UTF-8 as the declaration says; the text's own leading byte order mark is the file's
      using (StreamWriter sr = new StreamWriter(AppControl.InstanceAC.FilePath + ".xml", false, new System.Text.UTF8Encoding(false)))
      {
        sr.Write(toWrite);
        sr.Flush();
        sr.Close();
      }

      return true;
    }

    /// <summary>
    /// Encoding.UTF8 writes a preamble into the stream and GetString keeps it, so the returned
    /// string starts with U+FEFF.
    /// </summary>
    public static String getStringFromXml(XmlDocument doc)
    {
      MemoryStream mems = new MemoryStream();
      XmlTextWriter xmlTextW = new XmlTextWriter(mems, System.Text.Encoding.UTF8);
      doc.Save(xmlTextW);
      return System.Text.Encoding.UTF8.GetString(mems.ToArray());
    }

    ///<summary>Returns null on error</summary>
    public static String getFileContent(String fileName)
    {
      // Any failure, including a missing file, yields null.
      try
      {
        StreamReader sr = new StreamReader(fileName);
        String toRet = sr.ReadToEnd();
        sr.Close();
        return toRet;
      }catch(Exception e)
      {
        return null;
      }
    }
    #endregion

    ///<summary>Catches exceptions connected with cripted text processing, data format error</summary>
    public static String getCodedFile(String filePath)
    {
      // Reads the whole file into one buffer and decrypts it with the current app password; every
      // exception branch closes the stream and falls through to return null.
      FileStream fsr = null;
      try 
	    {	        
		    fsr = new System.IO.FileStream(filePath, FileMode.Open);
        Byte[] b;
        Int32 dataLength = (Int32)fsr.Length;
        b = new byte[dataLength];
        fsr.Read(b,0, dataLength);
        fsr.Flush();
        fsr.Close();
        return SecurityLib_AES.CryptoUtils.decryptAES(b, AppControl.InstanceAC.Password);
	    }
	    catch (OutOfMemoryException oome)
	    {
        if(fsr!=null) 
          fsr.Close();
	    }
       catch (System.IO.IOException ioe)
	    {
        if(fsr!=null) 
          fsr.Close();
	    }
	    catch (System.Security.Cryptography.CryptographicException ce)
	    {
        if(fsr!=null) 
          fsr.Close();
	    }
       catch (UnauthorizedAccessException uae)
	    {
        if(fsr!=null) 
          fsr.Close();
	    }
	    catch (Exception e)
	    {
        if(fsr!=null) 
          fsr.Close();
	    }
      return null;
    }

    /// <summary>
    /// Finds the default coded-address file, decrypts it to fileDestPath with a key made by
    /// MD5-hashing a fixed string, and reports access, not-found and other errors by message box,
    /// logging the stack trace in the last case.
    /// </summary>
    public static bool exportCodedAddress(string fileDestPath)
    {
      try
      {
        FileInfo codedAddr = FileUtilsLib.prepareImporsDefaultFI();
        DecryptEncrypt_Lib.InstanceDE_L.codedAddrDecryptAndSave(codedAddr.FullName, fileDestPath, SecurityLib_AES.CryptoUtils.getMD5Hash("CODED_ADDRESS_KEY_PLACEHOLDER"));
        return true;
      }catch(UnauthorizedAccessException uae)
      {
        MessageBox.Show(LangTags.NoRightsForOperation);
        return false;
      }catch(FileNotFoundException fnfe)
      {
        MessageBox.Show(LangTags.CodedAddressFileNotFound + ".");
        return false;
      }catch(Exception stck)
      {
        MessageBox.Show(LangTags.OperationNotSucc + ":\r\n" + stck.StackTrace);
        FileUtilsLib.logManageApp(stck.StackTrace);
        return false;
      }
    }
    public static byte[] getBytesFromFile(FileInfo fi)
    {    
      try
      {
         // Any load failure is logged and turned into a null result.
         return FileUtilsLib.loadBytes(fi);
      }catch(Exception e)
      {
        FileUtilsLib.logManageApp(e.StackTrace);
      }
      return null;
    }
    /// <summary>
    /// Static, so the destination path is shared by every user of FileUtils.
    /// </summary>
    public static string FileDestination { get => fileNameDest; set => fileNameDest = value; }
  }
}
