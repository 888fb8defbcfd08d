using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace AppProperties_Lib
{
    /// <summary>
    /// Konfiguracja aplikacji odczytowej (measureAppCfg.xml): oryginal lezy obok programu, a jego
    /// kopia w folderze uzytkownika (asoc) przyjmuje takze ustawienia uzytkownika.
    /// </summary>
    public class AppPropertiesManage
    {
        /// <summary>typ urzadzenia nieznany konfiguracji: eksportowany ze wszystkimi wartosciami</summary>
        public const string UNKNOWN_TYPE = "?????";

        public AppProperties Properties { get; private set; }
        /// <summary>typ urzadzenia -> nazwa</summary>
        public Dictionary<string, string> DeviceCodesD { get; private set; }
        /// <summary>typ urzadzenia -> pary {kod, opis} eksportu skroconego</summary>
        public Dictionary<string, String[][]> DeviceReducedCodesD { get; private set; }
        /// <summary>typ urzadzenia -> kod zuzycia</summary>
        public Dictionary<string, string> ConsumptionD { get; private set; }
        /// <summary>typ urzadzenia -> kod daty odczytu</summary>
        public Dictionary<string, string> DateD { get; private set; }

        public AppPropertiesManage(FileInfo orig, FileInfo asoc)
        {
            if (!asoc.Exists)
            {
                Directory.CreateDirectory(asoc.DirectoryName);
                orig.CopyTo(asoc.FullName);
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(asoc.FullName);
            Properties = new AppProperties(doc, asoc.FullName);

            DeviceCodesD = new Dictionary<string, string>();
            DeviceReducedCodesD = new Dictionary<string, String[][]>();
            ConsumptionD = new Dictionary<string, string>();
            DateD = new Dictionary<string, string>();
            foreach (XmlElement dev in doc.DocumentElement.SelectNodes("devices/device"))
            {
                string type = dev.GetAttribute("type");
                DeviceCodesD.Add(type, dev.GetAttribute("name"));
                ConsumptionD.Add(type, dev.GetAttribute("consumption"));
                DateD.Add(type, dev.GetAttribute("date"));
                List<String[]> codes = new List<String[]>();
                foreach (XmlElement code in dev.SelectNodes("code"))
                {
                    codes.Add(new String[] { code.GetAttribute("id"), code.GetAttribute("desc") });
                }
                DeviceReducedCodesD.Add(type, codes.ToArray());
            }
            DeviceReducedCodesD[UNKNOWN_TYPE] = null;
        }
    }
}
