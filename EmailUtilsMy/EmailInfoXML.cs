/*
 * Reads and writes a DestinationEmailInfo as an XML fragment. An emailInfo element carries the
 * enabled and filled flags. Inside it, a senderInfo element holds the SMTP server, port, sender
 * address, login and password attributes. Inside that, a recipient element holds the address,
 * subject and file name attributes, and its text content is the message body. parseEmailInfoElm
 * walks down this nesting, fills a new DestinationEmailInfo, sets addresses through EmailSend's
 * setters, and collects labels of missing entries for a message box. storeEmailInfoElm builds the
 * same nesting, so a stored object can be parsed back.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows.Forms;

using storageUtils.Properties;

namespace EmailUtilsMy
{
    public class EmailInfoXML
    {
        /// <summary>
        /// Parsing and storing share these element and attribute names. Renaming one changes the
        /// stored format, and files written with the old name will no longer be read for that
        /// field.
        /// </summary>
        public const String ELM_EMAILINFO = "emailInfo";
        public const String ATTR_EMAILINFO_ENABLED = "enabled";
        public const String ATTR_EMAILINFO_FILLED = "filled";

        public const String ELM_SENDERINFO = "senderInfo";
        public const String ATTR_SENDER_SMTP = "smtp";
        public const String ATTR_SENDER_PORT = "port";
        public const String ATTR_SENDER_ADDRESS = "senderAddress";
        public const String ATTR_SENDER_LOGIN = "login";
        public const String ATTR_SENDER_PASS = "pass";

        public const String ELM_RECIPIENT = "recipient";
        public const String ATTR_RECIPIENT_ADDRESS = "recipientAddress";

        public const String ATTR_MESSAGE_SUBJECT = "subject";

        public const String ATTR_MESSAGE_FILENAME = "fileName";

        /// <summary>
        /// Labels added one per line to the missing-entries list built in parseEmailInfoElm.
        /// </summary>
        public static readonly String MSG_MISSINGENTRIES_SMTP = LangTags.SmtpServer;
        public static readonly String MSG_MISSINGENTRIES_PORT = LangTags.Port;
        public static readonly String MSG_MISSINGENTRIES_SENDER_ADDRESS = LangTags.SenderEmail;
        public static readonly String MSG_MISSINGENTRIES_LOGIN = LangTags.LoginName;
        public static readonly String MSG_MISSINGENTRIES_PASS = LangTags.Password;
        public static readonly String MSG_MISSINGENTRIES_RECIPIENT_ADDRESS = LangTags.RecepientAddress;
        public static readonly String MSG_MISSINGENTRIES_RECIPIENT_FILENAME = LangTags.FileName;

        /// <summary>
        /// Separates the missing-entry labels from each other, and the heading from the first
        /// label, in the message box.
        /// </summary>
        public const String MSG_MISSINGENTRIES_SEPARATOR = "\r\n";
        public const String MSG_MISSINGENTRIES = "Chyb\u00ed\u0020" +
            "n\u00e1sleduj\u00edc\u00ed\u0020" +
            "\u00fadaje:";

        /// <summary>
        /// The passed destinationEmailInfo is returned unchanged when the document has no emailInfo
        /// element or has more than one. Otherwise a fresh object replaces it, so no field of the
        /// passed object is kept. Each of emailInfo, senderInfo and recipient is read only when
        /// exactly one is found. With several, a message box is shown and nothing below that level
        /// is read. With none, that level is skipped without any report. GetElementsByTagName
        /// searches all descendants, not only direct children.
        /// </summary>
        public static DestinationEmailInfo parseEmailInfoElm(
            XmlDocument doc, DestinationEmailInfo destinationEmailInfo)
        {
            XmlElement xmlElement;
            StringBuilder emailMissingSB = new StringBuilder();
            String attributeValue = null;

            XmlNodeList nodeList;

            //"emailInfo"
            if ((nodeList = doc.GetElementsByTagName(EmailInfoXML.ELM_EMAILINFO)) != null)
            {
                if (nodeList.Count > 1)
                {
                    MessageBox.Show(
                        "Zwielokrotnienie\u0020" +
                        "informacji\u0020" +
                        "o\u0020" +
                        "emailu\u002e\u0020" +
                        "Skontaktuj\u0020" +
                        "si\u0119\u0020" +
                        "z\u0020" +
                        "pomoc\u0105\u0020" +
                        "techniczn\u0105" );
                }
                else if (nodeList.Count > 0)
                {
                    xmlElement = (XmlElement)nodeList[0];

                    destinationEmailInfo = new DestinationEmailInfo();

                    // A missing or empty enabled attribute counts as enabled, and so does "1". Any
                    // other value leaves Active at the false set by the constructor. Example:
                    // enabled="0" gives false, and no attribute gives true.
                    if (!string.IsNullOrEmpty(attributeValue = xmlElement.GetAttribute(EmailInfoXML.ATTR_EMAILINFO_ENABLED)) && attributeValue.Equals(Convert.ToString(1)) || string.IsNullOrEmpty(attributeValue))
                    {
                        destinationEmailInfo.Active = true;
                    }

                    // Only an exact "1" sets Filled. A missing attribute leaves it false.
                    if (!string.IsNullOrEmpty(attributeValue = xmlElement.GetAttribute(EmailInfoXML.ATTR_EMAILINFO_FILLED)) && attributeValue.Equals(Convert.ToString(1)))
                    {
                        destinationEmailInfo.Filled = true;
                    }

                    //"senderInfo"
                    nodeList = ((System.Xml.XmlElement)nodeList[0]).GetElementsByTagName(EmailInfoXML.ELM_SENDERINFO);

                    if (nodeList != null)
                    {
                        if (nodeList.Count > 1)
                        {
                            MessageBox.Show(
                                "Zdefiniowane\u0020" +
                                "wi\u0119cej\u0020" +
                                "nadawc\u00f3w\u002e\u0020" +
                                "To\u0020" +
                                "nie\u0020" +
                                "jest\u0020" +
                                "obecnie\u0020" +
                                "obs\u0142ugiwana\u0020" +
                                "i\u0020" +
                                "b\u0119dzie\u0020" +
                                "wykorzystywany\u0020" +
                                "jedynie\u0020" +
                                "w\u0020" +
                                "pierwszej\u0020" +
                                "kolejno\u015bci\u002e\u0020" +
                                "Kontakt\u0020" +
                                "z\u0020" +
                                "pomoc\u0105\u0020" +
                                "techniczn\u0105"
                            );
                        }
                        else if (nodeList.Count > 0)
                        {
                            xmlElement = ((System.Xml.XmlElement)nodeList[0]);

                            // Each required attribute follows the same pattern. When it is missing
                            // or empty, its label goes to the missing list, and the value,
                            // possibly empty, is still assigned.
                            if (string.IsNullOrEmpty(attributeValue = xmlElement.GetAttribute(EmailInfoXML.ATTR_SENDER_SMTP)))
                            {
                                emailMissingSB.Append(MSG_MISSINGENTRIES_SMTP).Append(MSG_MISSINGENTRIES_SEPARATOR);
                            }
                            destinationEmailInfo.SmtpServer = attributeValue;

                            // Int16.Parse throws on an empty, non-numeric or out-of-range value.
                            // That falls back to 25 and reports the port as missing. Example:
                            // "587" gives 587, while "70000" does not fit a short and gives 25.
                            short port = 25;
                            try
                            {
                                port = Int16.Parse(attributeValue = xmlElement.GetAttribute(EmailInfoXML.ATTR_SENDER_PORT));
                            }
                            catch (Exception)
                            {
                                port = 25;

                                emailMissingSB.Append(MSG_MISSINGENTRIES_PORT).Append(MSG_MISSINGENTRIES_SEPARATOR);
                            }
                            destinationEmailInfo.Port = port;

                            if (string.IsNullOrEmpty(attributeValue = xmlElement.GetAttribute(EmailInfoXML.ATTR_SENDER_ADDRESS)))
                            {
                                emailMissingSB.Append(MSG_MISSINGENTRIES_SENDER_ADDRESS).Append(MSG_MISSINGENTRIES_SEPARATOR);
                            }
                            // The setter stores null when the MailAddress constructor throws. A
                            // value that is present but malformed is therefore not added to the
                            // missing list.
                            EmailSend.setSenderEmailAddress(destinationEmailInfo, attributeValue);

                            if (string.IsNullOrEmpty(attributeValue = xmlElement.GetAttribute(EmailInfoXML.ATTR_SENDER_LOGIN)))
                            {
                                emailMissingSB.Append(MSG_MISSINGENTRIES_LOGIN).Append(MSG_MISSINGENTRIES_SEPARATOR);
                            }
                            destinationEmailInfo.Login = attributeValue;

                            if (string.IsNullOrEmpty(attributeValue = xmlElement.GetAttribute(EmailInfoXML.ATTR_SENDER_PASS)))
                            {
                                emailMissingSB.Append(MSG_MISSINGENTRIES_PASS).Append(MSG_MISSINGENTRIES_SEPARATOR);
                            }
                            destinationEmailInfo.Password = attributeValue;

                            // The recipient is searched inside senderInfo, matching how
                            // storeEmailInfoElm nests it.
                            nodeList = xmlElement.GetElementsByTagName(EmailInfoXML.ELM_RECIPIENT);

                            if (nodeList != null)
                            {
                                if (nodeList.Count > 1)
                                {
                                    MessageBox.Show(
                                        "Zdefiniowane\u0020" +
                                        "wielu\u0020" +
                                        "odbiorc\u00f3w\u002e\u0020" +
                                        "To\u0020" +
                                        "nie\u0020" +
                                        "jest\u0020" +
                                        "obecnie\u0020" +
                                        "obs\u0142ugiwana\u0020" +
                                        "i\u0020" +
                                        "b\u0119dzie\u0020" +
                                        "wykorzystywany\u0020" +
                                        "jedynie\u0020" +
                                        "w\u0020" +
                                        "pierwszej\u0020" +
                                        "kolejno\u015bci\u002e\u0020" +
                                        "Skontaktuj\u0020" +
                                        "si\u0119\u0020" +
                                        "z\u0020" +
                                        "pomoc\u0105\u0020" +
                                        "techniczn\u0105"
                                    );
                                }
                                else if (nodeList.Count > 0)
                                {
                                    xmlElement = ((System.Xml.XmlElement)nodeList[0]);

                                    if (string.IsNullOrEmpty(attributeValue = xmlElement.GetAttribute(EmailInfoXML.ATTR_RECIPIENT_ADDRESS)))
                                    {
                                        emailMissingSB.Append(MSG_MISSINGENTRIES_RECIPIENT_ADDRESS).Append(MSG_MISSINGENTRIES_SEPARATOR);
                                    }
                                    EmailSend.setRecipientEmailAddress(destinationEmailInfo, attributeValue);

                                    if (string.IsNullOrEmpty(attributeValue = xmlElement.GetAttribute(EmailInfoXML.ATTR_MESSAGE_FILENAME)))
                                    {
                                        emailMissingSB.Append(MSG_MISSINGENTRIES_RECIPIENT_FILENAME).Append(MSG_MISSINGENTRIES_SEPARATOR);
                                    }
                                    destinationEmailInfo.MsgFileName = attributeValue;

                                    // The subject is optional and never reported missing. The body
                                    // is the element's InnerText, which reads back the text node
                                    // that storeEmailInfoElm writes.
                                    attributeValue = xmlElement.GetAttribute(EmailInfoXML.ATTR_MESSAGE_SUBJECT);
                                    destinationEmailInfo.MsgSubject = attributeValue;

                                    destinationEmailInfo.MsgBody = xmlElement.InnerText;
                                }
                            }
                        }
                    }
                }
            }

            // With sending switched on, the entries that are missing are reported.
            if (emailMissingSB.Length > 0 && destinationEmailInfo.Active)
            {
                MessageBox.Show(MSG_MISSINGENTRIES + MSG_MISSINGENTRIES_SEPARATOR + emailMissingSB.ToString());
            }

            return destinationEmailInfo;
        }

        /// <summary>
        /// Appends an emailInfo subtree under rootElm. The rootElm parameter is reused as a cursor,
        /// so each new element is appended into the previous one, giving emailInfo, then
        /// senderInfo, then recipient, then the body text. Flags are written as "1" or "0", and a
        /// missing sender or recipient address as an empty string.
        /// </summary>
        public static void storeEmailInfoElm(
            DestinationEmailInfo destinationEmailInfo, 
            XmlDocument doc, XmlElement rootElm)
        {
            //"emailInfo"
            XmlElement xmlElement = doc.CreateElement(EmailInfoXML.ELM_EMAILINFO);

            addAttribute(doc, xmlElement, EmailInfoXML.ATTR_EMAILINFO_ENABLED,
                destinationEmailInfo.Active ? "1" : "0");

            addAttribute(doc, xmlElement, EmailInfoXML.ATTR_EMAILINFO_FILLED,
                destinationEmailInfo.Filled ? "1" : "0");

            // Each element is appended before the cursor moves onto it, so every element stays
            // attached to its parent.
            rootElm.AppendChild(xmlElement); 
            rootElm = xmlElement;

            //"senderInfo"
            xmlElement = doc.CreateElement(EmailInfoXML.ELM_SENDERINFO);

            addAttribute(doc, xmlElement, EmailInfoXML.ATTR_SENDER_SMTP,
                destinationEmailInfo.SmtpServer);

            addAttribute(doc, xmlElement, EmailInfoXML.ATTR_SENDER_PORT,
                destinationEmailInfo.Port.ToString());

            addAttribute(doc, xmlElement, EmailInfoXML.ATTR_SENDER_ADDRESS,
                destinationEmailInfo.SenderMA != null ? destinationEmailInfo.SenderMA.Value : "");

            addAttribute(doc, xmlElement, EmailInfoXML.ATTR_SENDER_LOGIN,
                destinationEmailInfo.Login);

            addAttribute(doc, xmlElement, EmailInfoXML.ATTR_SENDER_PASS,
                destinationEmailInfo.Password);

            rootElm.AppendChild(xmlElement); 
            rootElm = xmlElement;

            xmlElement = doc.CreateElement(EmailInfoXML.ELM_RECIPIENT);

            addAttribute(doc, xmlElement, EmailInfoXML.ATTR_RECIPIENT_ADDRESS,
                destinationEmailInfo.RecipientMA != null ? destinationEmailInfo.RecipientMA.Value : "");

            addAttribute(doc, xmlElement, EmailInfoXML.ATTR_MESSAGE_SUBJECT, 
                destinationEmailInfo.MsgSubject);

            addAttribute(doc, xmlElement, EmailInfoXML.ATTR_MESSAGE_FILENAME,
                destinationEmailInfo.MsgFileName);

            rootElm.AppendChild(xmlElement); 
            rootElm = xmlElement;

            // The body is written as a text node inside recipient, where parseEmailInfoElm reads
            // it back through InnerText.
            XmlNode textNode = doc.CreateNode(XmlNodeType.Text, "message", null);
            textNode.Value = destinationEmailInfo.MsgBody;
            rootElm.AppendChild(textNode);
        }

        /// <summary>
        /// The attribute is created through doc so it belongs to the same document.
        /// Attributes.Append replaces any existing attribute with the same name.
        /// </summary>
        private static void addAttribute(XmlDocument doc, 
            XmlElement xmlElement, String attrName, String attrValue)
        {
            XmlAttribute xmlAttr = doc.CreateAttribute(attrName);
            xmlAttr.Value = attrValue;
            xmlElement.Attributes.Append(xmlAttr);
        }

        /// <summary>
        /// Returns null, rather than an empty string, for a missing or empty attribute.
        /// </summary>
        private static String validateAttribute(String attribute, XmlElement xmlElement)
        {
            String attributeValue = null;
            if (string.IsNullOrEmpty(attributeValue = xmlElement.GetAttribute(attribute)))
            {
                return null;
            }
            return attributeValue;
        }

    }
}
