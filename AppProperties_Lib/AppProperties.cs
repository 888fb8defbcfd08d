/*
 * Keeps key/value settings as property elements with key and value attributes under a properties
 * element of the XML document's root, and saves the whole document to its file after each set. A
 * lookup scans every properties/property element in order and takes the first one whose key
 * matches. Setting a key that is not there creates the properties element if it is missing, then
 * appends a new property.
 */
using System;
using System.Xml;

namespace AppProperties_Lib
{
    /// <summary>
    /// Ustawienia uzytkownika (np. ostatni folder) w elemencie properties pliku konfiguracji;
    /// kazda zmiana jest od razu zapisywana, wiec przetrwa ponowne uruchomienie.
    /// </summary>
    public class AppProperties
    {
        private readonly XmlDocument doc;
        private readonly string filePath;

        public AppProperties(XmlDocument doc, string filePath)
        {
            this.doc = doc;
            this.filePath = filePath;
        }

        public string getProperty(string key)
        {
            XmlElement elm = find(key);
            // An unknown key gives null, while a property without a value attribute gives an empty
            // string, because GetAttribute returns "" for a missing attribute.
            return elm == null ? null : elm.GetAttribute("value");
        }

        public void setProperty(string key, string value)
        {
            XmlElement elm = find(key);
            if (elm == null)
            {
                XmlNode props = doc.DocumentElement.SelectSingleNode("properties");
                if (props == null)
                {
                    props = doc.DocumentElement.AppendChild(doc.CreateElement("properties"));
                }
                elm = (XmlElement)props.AppendChild(doc.CreateElement("property"));
                elm.SetAttribute("key", key);
            }
            elm.SetAttribute("value", value);
            doc.Save(filePath);
        }

        private XmlElement find(string key)
        {
            foreach (XmlElement elm in doc.DocumentElement.SelectNodes("properties/property"))
            {
                if (elm.GetAttribute("key") == key)
                {
                    return elm;
                }
            }
            return null;
        }
    }
}
