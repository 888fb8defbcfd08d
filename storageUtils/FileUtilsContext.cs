using System;
using System.IO;

namespace storageUtils
{
    /// <summary>
    /// Foldery programu: roboczy (ustawiany przy starcie), ustawien aplikacji i danych uzytkownika.
    /// </summary>
    public static class FileUtilsContext
    {
        private const string APP_FOLDER = "manageML";

        public static string CurrentWorkingFolder { get; set; }

        /// <summary>ustawienia i logi aplikacji</summary>
        public static string AppWorkingDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), APP_FOLDER); }
        }

        /// <summary>dokumenty uzytkownika: importy kodowanych adresow i eksporty odczytow</summary>
        public static string CurrentDataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), APP_FOLDER); }
        }
    }
}
