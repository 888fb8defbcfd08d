/*
 * File helpers built on the folders of FileUtilsContext. They create the data folder, its export
 * subfolder and an empty imports file on demand, and append time-stamped lines to two log files in
 * the application folder. They also read or write whole files as bytes or UTF-8 text. The store
 * methods log a failure and return false, while the load methods let exceptions pass to the
 * caller.
 */
using System;
using System.IO;
using System.Text;

namespace storageUtils
{
    /// <summary>
    /// Operacje na plikach wspolne dla programu: foldery, plik importow, logi, odczyt i zapis.
    /// </summary>
    public static class FileUtilsLib
    {
        private const string IMPORTS_FILE = "imports.dat";
        private const string MEASURES_EXPORT_FOLDER = "measures_export";

        /// <summary>folder dokumentow programu, tworzony gdy go brak</summary>
        public static DirectoryInfo prepareManageDocFold()
        {
            // Directory.CreateDirectory does nothing when the folder already exists, so each
            // prepare call can be repeated and still returns the folder's info.
            return Directory.CreateDirectory(FileUtilsContext.CurrentDataFolder);
        }

        /// <summary>folder eksportu odczytow, tworzony gdy go brak</summary>
        public static DirectoryInfo prepareMeasureDataMeasuresExport_NEW()
        {
            return Directory.CreateDirectory(Path.Combine(prepareManageDocFold().FullName, MEASURES_EXPORT_FOLDER));
        }

        /// <summary>plik zapisanych kodowanych adresow; przy pierwszym uruchomieniu powstaje pusty</summary>
        public static FileInfo prepareImporsDefaultFI()
        {
            FileInfo fi = new FileInfo(Path.Combine(prepareManageDocFold().FullName, IMPORTS_FILE));
            if (!fi.Exists)
            {
                // Create returns an open stream, and closing it releases the file; Refresh then
                // makes Exists report the new file.
                fi.Create().Close();
                fi.Refresh();
            }
            return fi;
        }

        public static void logManageApp(string message)
        {
            log("manageApp.log", message);
        }

        public static void logMeasureApp(string message)
        {
            log("measureApp.log", message);
        }

        private static void log(string fileName, string message)
        {
            // Every exception is swallowed here, for example a locked or read-only log file, so a
            // log line that cannot be written does not propagate an error to the caller.
            try
            {
                Directory.CreateDirectory(FileUtilsContext.AppWorkingDir);
                File.AppendAllText(Path.Combine(FileUtilsContext.AppWorkingDir, fileName),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine, Encoding.UTF8);
            }
            catch (Exception)
            {
            }
        }

        public static byte[] loadBytes(FileInfo fi)
        {
            return File.ReadAllBytes(fi.FullName);
        }

        public static bool storeBytes(FileInfo fi, byte[] data)
        {
            try
            {
                File.WriteAllBytes(fi.FullName, data);
                return true;
            }
            catch (Exception ex)
            {
                logManageApp("store failed: " + fi.FullName + " " + ex.Message);
                return false;
            }
        }

        public static string loadString(FileInfo fi)
        {
            return File.ReadAllText(fi.FullName, Encoding.UTF8);
        }

        public static bool storeStringNewFile(FileInfo fi, string text)
        {
            try
            {
                // File.WriteAllText with Encoding.UTF8 writes a BOM before the text.
                File.WriteAllText(fi.FullName, text, Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                logManageApp("store failed: " + fi.FullName + " " + ex.Message);
                return false;
            }
        }
    }
}
