/*
 * Holds one user's fields and converts them to and from the Atom XML that the provisioning calls
 * exchange. getUserXml fills the USER_XML template by string replacement with escaped values,
 * marks the first email as primary and inserts loginElementString raw. The XmlElement overload of
 * parseResult reads emails, the enabled flag, the id and the names from a feed entry, while the
 * string overload reads only the id from a create or update reply. Elements are looked up by
 * prefixed tag names such as "zb:email", so replies must use the same prefixes.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Security;
using System.Web;
using System.Xml;

using System.Windows.Forms;

namespace Provisioning_Utils
{
    public class UserEntry
    {

        static Logger log = Logger.getLogger("Provisioning");

        /// <summary>
        /// Used as the tag prefix in every lookup, so it must match the prefix declared in USER_XML
        /// and used in server replies.
        /// </summary>
        public static String NAMESPACE_SUFFIX = "zb";
        public static String ENTRY_TAG = "entry";
        public static String EMAIL_TAG = "email";
        public static String PROPERTIES_TAG = "properties";
        

        public static String UNIQUE_ID_ATTR = "unique-id";

        public static String LOGIN_ELEMENT = "login";
        public static String ENABLED_ATTR = "enabled";

        public static String FULL_NAME_ATTR  = "fullname";
        public static String DISPLAY_NAME_ATTR  = "displayname";

        public List<String> emailAddresses;
        public string primaryEmail;
        public string fullName;
        public string displayName;
        public string country;
        public string timeZone;
        public string language;
        public bool enabled;

        /// <summary>
        /// Inserted unescaped into the $login_element$ slot; the empty default leaves no login
        /// element in the XML.
        /// </summary>
        public String loginElementString = "";

        public string guid;
        /// <summary>
        /// Null until a reply has been parsed; getUserXml then drops the unique-id attribute.
        /// </summary>
        public string evdezaId;

        public string createdTime;
        public string updatedTime;

        /// <summary>
        /// The $name$ placeholders are replaced by getUserXml; the leading whitespace is trimmed
        /// there, because an XML declaration must come first in the document.
        /// </summary>
        public static String USER_XML = @"
                            <?xml version='1.0' encoding='UTF-8'?>
                            <atom:entry xmlns:zb='http://schemas.api.evdeza.com/accounts/v1' xmlns:atom='http://www.w3.org/2005/Atom'>
                                <atom:category scheme='http://schemas.api.evdeza.com/accounts/v1#category' term='http://schemas.api.evdeza.com/accounts/v1#user'/>
                                $login_element$
                                $email_element$
                                <zb:properties accept-terms='true' country='$country$' displayname='$display_name$' fullname='$full_name$' language='$language$' timezone='$time_zone$' unique-id='$evdezaId$'/>
                            </atom:entry>";

        /// <summary>
        /// Repeated once per address inside $email_element$.
        /// </summary>
        public static string EMAIL_EMENENT = "<zb:email confirmed='true' email='$email$' primary='$primary$'/>";

        /// <summary>
        /// The list is stored by reference, not copied, and emailAddresses[0] becomes primaryEmail,
        /// so an empty list throws ArgumentOutOfRangeException.
        /// </summary>
        public UserEntry(String guid,List<string> emailAddresses, String fullName,String displayName,String country, String timeZone , String language)
        {
            this.guid = guid;
            this.emailAddresses = emailAddresses;
            this.primaryEmail = emailAddresses[0];
            this.fullName = fullName;
            this.displayName = displayName;
            this.country = country;
            this.timeZone = timeZone;
            this.language = language;
        }


        public UserEntry(XmlElement element)
        {
            parseResult(element);
        }

        public void parseResult(XmlElement element)
        {
            // Searches all descendants of the entry, not only its direct children.
            XmlNodeList nodeList = element.GetElementsByTagName(NAMESPACE_SUFFIX + ":" + EMAIL_TAG);
            emailAddresses = new List<string>();

            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlElement email = (XmlElement) nodeList[i];
                string emailAdd = email.GetAttribute("email");
                
                emailAddresses.Add(emailAdd);
                // Compared without regard to case; if several addresses are marked primary, the
                // last one wins, and if none is marked, primaryEmail stays null.
                if ("true".Equals(email.GetAttribute("primary"), StringComparison.CurrentCultureIgnoreCase))
                {
                    primaryEmail = emailAdd;
                }
            }

            nodeList = element.GetElementsByTagName(NAMESPACE_SUFFIX + ":" + LOGIN_ELEMENT);

            if (nodeList.Count > 0) {
                XmlElement loginElement = (XmlElement)nodeList[0];
                string enabledStr = loginElement.GetAttribute(ENABLED_ATTR);

                // Without a login element enabled stays false; a missing or non-boolean attribute
                // makes bool.Parse throw FormatException.
                enabled = bool.Parse(enabledStr);
            }

            nodeList = element.GetElementsByTagName(NAMESPACE_SUFFIX + ":" + PROPERTIES_TAG);

            if (nodeList.Count > 0)
            {
                XmlElement property = (XmlElement)nodeList[0];
                evdezaId = property.GetAttribute(UNIQUE_ID_ATTR);
                fullName = property.GetAttribute(FULL_NAME_ATTR);
                displayName = property.GetAttribute(DISPLAY_NAME_ATTR);

                // An entry whose XML has no email elements logs an empty address.
                log.write("User : " + (emailAddresses.Count > 0 ? emailAddresses[0] : "") + " zohoid : " + evdezaId);
            }
        }

        /// <summary>
        /// Only evdezaId is taken from the reply; the other fields keep the values that were
        /// sent.
        /// </summary>
        public void parseResult(string resultXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(resultXml);
            XmlNodeList nodeList = doc.GetElementsByTagName(NAMESPACE_SUFFIX + ":" + PROPERTIES_TAG);

            if (nodeList.Count > 0)
            {
                XmlElement property = (XmlElement)nodeList[0];
                evdezaId = property.GetAttribute(UNIQUE_ID_ATTR);
                // Needs at least one email address, since element 0 is logged.
                log.write("User : " + emailAddresses[0] + " zohoid : " + evdezaId);
            }
        }


        public string getUserXml()
        {
            String uxml = USER_XML;

            StringBuilder emailElementString = new StringBuilder();
            int count = 0;
            foreach (string email in emailAddresses)
            {
                string emailEle = EMAIL_EMENENT.Replace("$email$", SecurityElement.Escape(email));
                // The first address in the list is always sent as primary, whatever primaryEmail
                // holds; for [a, b], a gets primary='true'.
                if (count == 0) {
                    emailEle = emailEle.Replace("$primary$", "true");
                }
                else {
                    emailEle = emailEle.Replace("$primary$", "false");
                }
                emailElementString.Append(emailEle);
                count++;
            }

            // Not escaped, because it already holds a complete XML element copied from a server
            // reply.
            uxml=uxml.Replace("$login_element$", loginElementString);

            uxml = uxml.Replace("$email_element$", emailElementString.ToString());

            uxml = uxml.Replace("$country$", SecurityElement.Escape(country));
            uxml = uxml.Replace("$display_name$", SecurityElement.Escape(displayName));
            uxml = uxml.Replace("$full_name$", SecurityElement.Escape(fullName));
            uxml = uxml.Replace("$language$", SecurityElement.Escape(language));
            uxml = uxml.Replace("$time_zone$", SecurityElement.Escape(timeZone));

            if (evdezaId != null) { 
                uxml = uxml.Replace("$evdezaId$", SecurityElement.Escape(evdezaId)); 
            }
            else{
                   // Removes the whole attribute text, so a new user being created carries no
                   // unique-id.
                   uxml = uxml.Replace("unique-id='$evdezaId$'", ""); 
            }
            uxml = uxml.Trim();

           log.write("User XML="+uxml);

           return uxml;
        }

        public String  getTimeForSync()
        {
            // Null times become empty text, so an entry with neither time set gives "|||".
            return createdTime + "|||" + updatedTime;
        }


    }
}
