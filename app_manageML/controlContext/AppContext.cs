using System;
using System.Windows.Forms;
using System.IO;
using storageUtils;
using storageUtils.Properties;
using app_manageML.dataAndGUI;
using System.Collections.Generic;

namespace app_manageML.controlContext
{
    /// <summary>
    /// kontroler instancji programu, centralny punkt oddzialu danych do widokow
    /// </summary>
    class AppContext
    {
        /// <summary>
        /// teoretyczny max adres
        /// </summary>
        public const uint MAX_ADDR = 4294967294;
        /// <summary>
        /// znak rozdzielajacy formularze importu .dat
        /// </summary>
        public const char CHAR_SEMICOLON_SEPARATOR = ';';
        /// <summary>
        /// jest to string, ktory wyswietla sie zamiast adresu
        /// </summary>
        public const string STRING_HIDE_CODED_ADDR = "********";
        /// <summary>
        /// Minimum password length. STRING_PASSWORD_SHORT below hard-codes the same 4 in its
        /// message text, so change both together.
        /// </summary>
        public const int PASSWD_MIN_LENGTH = 4;
        public const string CODE_ID_COMMON = "C.1";
        public const string IMPORTED_FILE_MANAGE_APP = "imports.dat";
        public const string STR_ENCRYPTED = "encrypted";
        public static readonly string STRING_BAD_VALUE = LangTags.WrongValue;
        public static readonly string STRING_BAD_FORMAT = LangTags.WrongFormat;
        public static readonly string STRING_CLOSE = LangTags.Close;
        public static readonly string STRING_SEND_CODE = LangTags.SendAppManufacturerFollowingCode;
        public static readonly String STRING_ENTER_CODE = LangTags.InsertCodeToFieldAfterReceiving;
        public static readonly string STRING_PASSWORD_SET = LangTags.InsertPassword1;
        public static readonly string STRING_PASSWORD_SHORT = ". " + LangTags.PasswordMustAtLeast4Chars;
        public static readonly string STRING_COPY_TO_CLIPBOARD = LangTags.CopyToClipboard;
        public static readonly String STRING_INSERT = LangTags.InsertCode;
        public static readonly String STRING_OVERWRITE = LangTags.OverwriteThis;
        public static readonly String STRING_OVERWRITE_ALL = LangTags.OverwriteAll;
        public static readonly String STRING_SKIP = LangTags.KeepFormer;
        public static readonly String STRING_SKIP_ALL = LangTags.KeepFormerAll;
        public static readonly String STRING_ENTER_PASSWORD = LangTags.InsertPassword;
        public static readonly String STRING_PASSWORD = LangTags.Password;
        public static readonly String STR_FILL = LangTags.Fill;
        public static readonly String STR__FILE_IMPORTS_UPDATE = "import_update";
        public static readonly String STR__FILE_IMPORTS_CURRENT = "import_actual";
        public static readonly String APP_NAME = LangTags.ManageApp + " EC";
        public static readonly string STRING_INSERT_CONFIRMATION_CODE = LangTags.InsertValidationCode;
        /// <summary>
        /// Static, so Is_melbelio reads and writes one value shared by every reader, not
        /// per-instance state.
        /// </summary>
        private static bool IS_MELBELIO = true;
        /// <summary>
        /// Static like IS_MELBELIO; Is_ReadPlaceOn exposes this one shared value.
        /// </summary>
        private static bool IS_READPLACEON = true;
        public static readonly string STRING_ENTER_NOTE = LangTags.InsertNote;
        public static readonly string STRING_NOTE = LangTags.Note;
        /// <summary>
        /// Tooltip widget
        /// </summary>
        public static ToolTip toolTip = new ToolTip();
        /// <summary>
        /// tooltip, displayed when mouse over active note
        /// </summary>
        public static readonly string STRING_TOOLTIP_NOTE = LangTags.EditInsertNoteWithClick;
        /// <summary>
        /// tooltip, displayed when mouse over erase note image
        /// </summary>
        public static readonly string STRING_TOOLTIP_DELETE = LangTags.RemoveNoteWithClick;
        /// <summary>
        /// tooltip, displayed when mouse over non active note
        /// </summary>
        public static readonly string STRING_TOOLTIP_INFO = LangTags.InsertNoteByRightClickRemoveWithEraseClick;

        public EmailUtilsMy.DestinationEmailInfo DestinationEmailInfo { get; set; }

        private FileInfo updateImpStatFI;

        private FileInfo actualImpStatFI;

        #region Sejf for data
        /// <summary>
        /// struktura danych przechowujaca sciezke pliku i haslo dla miejscowosci
        /// </summary>
        public struct FileSaveInfo{
            /// <summary>
            /// slownik: miejscowosc -> [sciezka pliku, haslo]
            /// </summary>
            private Dictionary<string, Object[]> dict;
            /// <summary>
            /// czy dodano przynajmniej 1 rekord
            /// </summary>
            private bool set;
            /// <summary>
            /// czy dodano przynajmniej 1 rekord
            /// </summary>
            public bool Set { get { return this.set; } }
            /// <summary>
            /// inicjalizacja slownika
            /// </summary>
            public void init()
            {
                // Replaces any previous dictionary, so records added through an earlier copy are
                // no longer reachable from this one.
                dict = new Dictionary<string, Object[]>();
                set = false;
            }
            /// <summary>
            /// czysci slownik
            /// </summary>
            public void unset()
            {
                // The dictionary is emptied in place rather than replaced, so copies sharing it
                // see the records removed too.
                set = false;
                if (dict != null)
                {
                    dict.Clear();
                }
                else
                {
                    dict = new Dictionary<string, Object[]>();
                }
            }
            /// <summary>
            /// sprawdza, czy jest rekord dla miejscowosci
            /// </summary>
            /// <param name="city"></param>
            /// <returns></returns>
            public bool containsRecord(string city)
            {
                // A default struct has a null dict and simply reports no record. Once dict exists,
                // a null city makes Dictionary throw ArgumentNullException.
                return dict != null && dict.ContainsKey(city);
            }
            /// <summary>
            /// wez rekord wszystkiego, czyli: fp i haslo, gdy brak - zwroc nulla
            /// </summary>
            /// <param name="city"></param>
            /// <returns></returns>
            public Object[] getRecord(string city)
            {
                if (containsRecord(city))
                {
                    return dict[city];
                }
                else
                {
                    return null;
                }
            }
            /// <summary>
            /// wez rekord fp, gdy brak - zwroc nulla
            /// </summary>
            /// <param name="city"></param>
            /// <returns></returns>
            public string getFilePath(string city)
            {
                if (containsRecord(city))
                {
                    // Slot 0 holds the file path. It can be null when the record was first created
                    // by setPasswd.
                    return ((String)dict[city][0]);
                }
                else
                {
                    return null;
                }
            }
            /// <summary>
            /// dodaj rekord fp
            /// </summary>
            /// <param name="city"></param>
            /// <returns></returns>
            public bool setFilePath(string city, string filePath)
            {
                return addRecord(city, filePath, null);
            }
            /// <summary>
            /// wez rekord hasla, gdy brak - zwroc nulla
            /// </summary>
            /// <param name="city"></param>
            /// <returns></returns>
            public byte[] getPasswd(string city)
            {
                if (containsRecord(city))
                {
                    // Slot 1 holds the password bytes. It can be null when the record was first
                    // created by setFilePath.
                    return ((Byte[])dict[city][1]);
                }
                else
                {
                    return null;
                }
            }
            /// <summary>
            /// dodaj rekord hasla
            /// </summary>
            /// <param name="city"></param>
            /// <returns></returns>
            public bool setPasswd(string city, byte[] password)
            {
                return addRecord(city, null, password);
            }
            /// <summary>
            /// dodanie lub aktualizacja rekordu okreslonej miejscowosci
            /// </summary>
            /// <param name="city"></param>
            /// <param name="filePath"></param>
            /// <param name="password"></param>
            /// <returns></returns>
            public bool addRecord(string city, string filePath, byte[] password)
            {
                // With neither value given, nothing is stored and set is left unchanged.
                if (filePath == null && password == null)
                {
                    return false;
                }
                if (dict == null)
                {
                    dict = new Dictionary<string, Object[]>();
                }
                // On update, an empty path or an empty password keeps the stored value, so a field
                // cannot be cleared through this method. For example, setFilePath("A","x") then
                // setPasswd("A",pw) leaves ["x", pw].
                if (dict.ContainsKey(city))
                {
                    if (!String.IsNullOrEmpty(filePath))
                    {
                        dict[city][0] = filePath;
                    }
                    if (password != null && password.Length > 0)
                    {
                        dict[city][1] = password;
                    }
                }
                else
                {
                    // A new record stores both values as given, so the missing one stays null
                    // until a later call fills it.
                    dict.Add(city, new Object[] { filePath, password });
                }
                // Set only ever turns true here, and only unset() or init() turn it back to false.
                set = true;
                return true;
            }
        }
        #endregion
        /// <summary>
        /// pojedyncza instancja programu
        /// </summary>
        private static AppContext instance = null;
        public TreeViewStore TreeViewStore { get; set; }
        public static AppContext InstanceACtx
        {
            get
            {
                // The single instance is created on the first read of InstanceACtx, not at type
                // load.
                if (instance == null)
                {
                    instance = new AppContext(); 
                }
                return instance;
            }
        }
        /// <summary>
        /// prywatny, gdyz musi istniec tylko jedna instancja programu
        /// </summary>
        private AppContext()
        {
            DestinationEmailInfo = new EmailUtilsMy.DestinationEmailInfo();
            bindingSourceSelect = new BindingSource();
            bindingSourceSelect.DataSource = readPlaceCollectionSelect;
            // Added before any place name, so the add-new entry is always the first item in the
            // select list.
            bindingSourceSelect.Add(storageUtils.Properties.LangTags.AddNew);
            bindingSourceInfo = new BindingSource();
            bindingSourceInfo.DataSource = readPlaceCollectionInfo;
            readPlaceCollectionSelectCB = new ComboBox();
            readPlaceCollectionSelectCB.DropDownStyle = ComboBoxStyle.DropDownList;
            readPlaceCollectionSelectCB.DataSource = bindingSourceSelect;
            // The combo box is not placed on a form here, so it is given its own BindingContext.
            // Without one, the DataSource binding would not populate its items.
            readPlaceCollectionSelectCB.BindingContext = new BindingContext();
            // Forces the combo box to re-read the list, including the add-new entry just added.
            bindingSourceSelect.ResetBindings(true);
            // Starts as an empty string rather than null.
            AllowMaxResetCMD = "";
        }
        private List<string> readPlaceCollectionInfo = new List<string>();
        private List<string> readPlaceCollectionSelect = new List<string>();
        /// <summary>
        /// binding source
        /// </summary>
        private BindingSource bindingSourceSelect;
        private BindingSource bindingSourceInfo;
        private ComboBox readPlaceCollectionSelectCB;
        public FileInfo ImpStatUpdateFI
        {
            get { return updateImpStatFI; }
            set { updateImpStatFI = value; }
        }
        public FileInfo ImpStatActualFI
        {
            get { return actualImpStatFI; }
            set { actualImpStatFI = value; }
        }
        public bool Is_melbelio
        {
            get
            {
                return IS_MELBELIO;
            }
            set
            {
                IS_MELBELIO = value;
            }
        }
        public bool Is_ReadPlaceOn
        {
            get
            {
                return IS_READPLACEON;
            }
            set
            {
                IS_READPLACEON = value;
            }
        }
        public bool AllowPlainTextSaveMeasureApp { get; set; }
        public string AllowMaxResetCMD { get; set; }

        public List<string> ReadPlaceCollectionInfo
        {
            get { return readPlaceCollectionInfo; }
        }
        public BindingSource BindingSourceInfo
        {
            get { return bindingSourceInfo; }
        }

        public List<string> ReadPlaceCollectionSelect
        {
            get { return readPlaceCollectionSelect; }
        }
        public BindingSource BindingSourceSelect
        {
            get { return bindingSourceSelect; }
        }
        public bool addToPlaceCollectionSelect(string str)
        {
            // Each place is added to both sources so the select and info lists stay in step. The
            // select list keeps its extra leading add-new entry.
            bindingSourceSelect.Add(str);
            bindingSourceInfo.Add(str);
            // Always returns true; a failure would surface as an exception from the BindingSource
            // instead.
            return true;
        }
        public ComboBox ReadPlaceCollectionSelectCB
        {
            get { return readPlaceCollectionSelectCB; }
        }
    }
}

namespace app_manageML.dataAndGUI
{
    #region Delegates (ReadPlace, Email related)
    /// <summary>
    /// email, send email related
    /// </summary>
    public delegate EmailUtilsMy.DestinationEmailInfo ReloadAndChangeActivenessDelegate(bool changeActiveness);
    public delegate void ReloadEmailInfoDelegate();
    public delegate void SaveEmailInfoDelegate(string loginName, string password, string smtp, string emailAddrFrom, string emailAddrTo, string port, string msgSubject, string msgBody, string msgFileName);
    public delegate bool SendTestEmailDelegate();
/// <summary>
/// Called by CustomTraversing when Enter is pressed in the last text box, and bound to
/// MainPanel.addNewAddress.
/// </summary>
public delegate void OkBtPressedDelegate();
#endregion
}
