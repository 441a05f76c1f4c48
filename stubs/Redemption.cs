// Stand-in for Outlook's Redemption library (RDO), which is not to be had here.
// A PST store is one XML file at the path the program gives: the folder tree and the saved
// items with their properties. Opening a store loads the file; Save writes it back.
// Logon with an empty profile opens the default profile: the store file named by the
// environment variable OUTLOOK_DEFAULT_STORE (its Contacts folder is the contact book).
// Only the members that the program calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Redemption
{
    /// <summary>
    /// Keeps every store, folder and item in memory as lists and string dictionaries. A folder is
    /// written out as a folder element holding nested folder and item elements. Every typed
    /// property of an item, date or flag included, is held as text: dates in the round-trip "o"
    /// format and flags as "True" or "False", so values loaded from the file go through the same
    /// getters.
    /// </summary>
    public enum rdoDefaultFolders
    {
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderJournal = 11,
        rdoDefaultFolderContacts = 10
    }

    public class RDOSession
    {
        private RDOPstStore m_default;

        public bool LoggedOn { get; private set; }

        public RDOStores Stores { get; private set; }

        public RDOSession()
        {
            Stores = new RDOStores();
        }

        /// <summary>
        /// All six arguments are ignored and only the flag is set; Redemption's Logon opens the
        /// named MAPI profile, while this stub opens no store until GetDefaultFolder first runs.
        /// </summary>
        public void Logon(object profileName, object password, object showDialog, object newSession, object parentWindowHandle, object noMailbox)
        {
            LoggedOn = true;
        }

        public void Logoff()
        {
            LoggedOn = false;
        }

        public RDOPstStore LogonPstStore(string path, int format, string displayName, object password, object encryption)
        {
            LoggedOn = true;
            return Stores.AddPSTStore(path, format, displayName);
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders kind)
        {
            if (!LoggedOn)
            {
                throw new InvalidOperationException("not logged on");
            }
            string path = Environment.GetEnvironmentVariable("OUTLOOK_DEFAULT_STORE");
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidOperationException("no default profile: OUTLOOK_DEFAULT_STORE is not set");
            }
            if (m_default == null)
            {
                m_default = Stores.AddPSTStore(path, 2, "Personal Folders");
            }
            string name = kind == rdoDefaultFolders.rdoDefaultFolderContacts ? "Contacts"
                : kind == rdoDefaultFolders.olFolderJournal ? "Journal"
                : kind == rdoDefaultFolders.olFolderSentMail ? "Sent Items" : "Inbox";
            RDOFolder folder = m_default.IPMRootFolder.Folders[name];
            return folder ?? m_default.IPMRootFolder.Folders.Add(name, kind);
        }
    }

    public class RDOSessionClass : RDOSession
    {
    }

    public class RDOStores
    {
        /// <summary>
        /// Each call builds a new store object from the file and ignores format; Redemption adds
        /// the PST to the profile's store list.
        /// </summary>
        public RDOPstStore AddPSTStore(string path, int format, string displayName)
        {
            return new RDOPstStore(path, displayName);
        }
    }

    public class RDOPstStore
    {
        private readonly string m_path;

        public RDOFolder IPMRootFolder { get; private set; }

        public RDOPstStore(string path, string displayName)
        {
            m_path = path;
            IPMRootFolder = new RDOFolder(displayName, "IPM.Note");
            if (File.Exists(path))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                IPMRootFolder.Load(doc.DocumentElement);
            }
        }

        public void Save()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(IPMRootFolder.ToXml(doc));
            doc.Save(m_path);
        }

        /// <summary>
        /// Does nothing here, whereas Redemption's Remove takes the store out of the profile.
        /// </summary>
        public void Remove()
        {
        }
    }

    public class RDOFolder
    {
        public string Name { get; private set; }

        public object DefaultItemType { get; private set; }

        public RDOFolders Folders { get; private set; }

        public RDOItems Items { get; private set; }

        public RDOFolder(string name, string itemType)
        {
            Name = name;
            DefaultItemType = itemType;
            Folders = new RDOFolders();
            Items = new RDOItems(this);
        }

        internal void Load(XmlElement element)
        {
            foreach (XmlElement child in element.SelectNodes("folder"))
            {
                RDOFolder folder = new RDOFolder(child.GetAttribute("name"), child.GetAttribute("itemtype"));
                Folders.list.Add(folder);
                folder.Load(child);
            }
            foreach (XmlElement child in element.SelectNodes("item"))
            {
                RDOMail item = Items.Add(child.GetAttribute("class"));
                foreach (XmlElement property in child.SelectNodes("property"))
                {
                    item.properties[property.GetAttribute("name")] = property.InnerText;
                }
                Items.list.Add(item);
            }
        }

        internal XmlElement ToXml(XmlDocument doc)
        {
            XmlElement element = doc.CreateElement("folder");
            element.SetAttribute("name", Name);
            element.SetAttribute("itemtype", (string)DefaultItemType);
            foreach (RDOFolder folder in Folders.list)
            {
                element.AppendChild(folder.ToXml(doc));
            }
            foreach (RDOMail item in Items.list)
            {
                XmlElement itemElement = doc.CreateElement("item");
                itemElement.SetAttribute("class", item.MessageClass);
                foreach (KeyValuePair<string, string> property in item.properties)
                {
                    XmlElement propertyElement = doc.CreateElement("property");
                    propertyElement.SetAttribute("name", property.Key);
                    propertyElement.InnerText = property.Value;
                    itemElement.AppendChild(propertyElement);
                }
                element.AppendChild(itemElement);
            }
            return element;
        }
    }

    public class RDOFolders
    {
        internal readonly List<RDOFolder> list = new List<RDOFolder>();

        public RDOFolder this[string name]
        {
            get { return list.Find(f => f.Name == name); }
        }

        public RDOFolder Add(string name, object kind)
        {
            string itemType = rdoDefaultFolders.olFolderJournal.Equals(kind) ? "IPM.Activity"
                : rdoDefaultFolders.rdoDefaultFolderContacts.Equals(kind) ? "IPM.Contact" : "IPM.Note";
            RDOFolder folder = new RDOFolder(name, itemType);
            list.Add(folder);
            return folder;
        }
    }

    public class RDOItems : IEnumerable
    {
        internal readonly List<RDOMail> list = new List<RDOMail>();
        private readonly RDOFolder m_folder;

        internal RDOItems(RDOFolder folder)
        {
            m_folder = folder;
        }

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// The new item belongs to this folder once it is saved.
        /// </summary>
        public RDOMail Add(object type)
        {
            string messageClass = (string)type;
            RDOMail item = messageClass == "IPM.Activity" ? new RDOJournalItem()
                : messageClass == "IPM.Contact" ? new RDOContactItem() : new RDOMail();
            item.MessageClass = messageClass;
            item.items = this;
            return item;
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class RDOMail
    {
        internal readonly Dictionary<string, string> properties = new Dictionary<string, string>();
        internal RDOItems items;

        public RDOMail()
        {
            Recipients = new RDORecipients(this);
            Fields = new RDOFields(properties);
        }

        protected string Get(string name)
        {
            string value;
            return properties.TryGetValue(name, out value) ? value : "";
        }

        protected void Set(string name, string value)
        {
            properties[name] = value ?? "";
        }

        protected DateTime GetTime(string name)
        {
            return properties.ContainsKey(name) ? DateTime.Parse(properties[name], null, System.Globalization.DateTimeStyles.RoundtripKind) : DateTime.MinValue;
        }

        protected void SetTime(string name, DateTime value)
        {
            properties[name] = value.ToString("o");
        }

        public string MessageClass { get { return Get("MessageClass"); } set { Set("MessageClass", value); } }
        public string Categories { get { return Get("Categories"); } set { Set("Categories", value); } }
        public string Subject { get { return Get("Subject"); } set { Set("Subject", value); } }
        public string Body { get { return Get("Body"); } set { Set("Body", value); } }
        public string To { get { return Get("To"); } set { Set("To", value); } }
        public string SenderName { get { return Get("SenderName"); } set { Set("SenderName", value); } }
        public string SenderEmailType { get { return Get("SenderEmailType"); } set { Set("SenderEmailType", value); } }
        public string SenderEmailAddress { get { return Get("SenderEmailAddress"); } set { Set("SenderEmailAddress", value); } }
        public string SentOnBehalfOfName { get { return Get("SentOnBehalfOfName"); } set { Set("SentOnBehalfOfName", value); } }
        public string SentOnBehalfOfEmailAddress { get { return Get("SentOnBehalfOfEmailAddress"); } set { Set("SentOnBehalfOfEmailAddress", value); } }
        public DateTime SentOn { get { return GetTime("SentOn"); } set { SetTime("SentOn", value); } }
        public DateTime ReceivedTime { get { return GetTime("ReceivedTime"); } set { SetTime("ReceivedTime", value); } }
        public bool Sent { get { return Get("Sent") == "True"; } set { Set("Sent", value.ToString()); } }
        public bool UnRead { get { return Get("UnRead") == "True"; } set { Set("UnRead", value.ToString()); } }

        public RDORecipients Recipients { get; private set; }

        public RDOFields Fields { get; private set; }

        public void set_Fields(object propTag, object value)
        {
            Fields[propTag] = value;
        }

        /// <summary>
        /// Only puts the item, once, into its folder's list in memory; Redemption's Save commits
        /// the item to the store, but here nothing reaches the file until RDOPstStore.Save.
        /// </summary>
        public void Save()
        {
            if (items != null && !items.list.Contains(this))
            {
                items.list.Add(this);
            }
        }
    }

    public class RDOJournalItem : RDOMail
    {
        public DateTime Start { get { return GetTime("Start"); } set { SetTime("Start", value); } }
        public int Duration { get { return int.Parse("0" + Get("Duration")); } set { Set("Duration", value.ToString()); } }
    }

    public class RDOContactItem : RDOMail
    {
        public string FullName { get { return Get("FullName"); } set { Set("FullName", value); } }
        public string MobileTelephoneNumber { get { return Get("MobileTelephoneNumber"); } set { Set("MobileTelephoneNumber", value); } }
        public string BusinessTelephoneNumber { get { return Get("BusinessTelephoneNumber"); } set { Set("BusinessTelephoneNumber", value); } }
        public string HomeTelephoneNumber { get { return Get("HomeTelephoneNumber"); } set { Set("HomeTelephoneNumber", value); } }

        // the stand-in keeps no attachments
        public List<RDOAttachment> Attachments = new List<RDOAttachment>();
    }

    public class RDOAttachment
    {
        public RDOFields Fields = new RDOFields(new Dictionary<string, string>());
    }

    public class RDOFields
    {
        private readonly Dictionary<string, string> m_properties;

        internal RDOFields(Dictionary<string, string> properties)
        {
            m_properties = properties;
        }

        /// <summary>
        /// A property tag or name; a numeric tag is kept as "0x" and eight hex digits.
        /// </summary>
        public object this[object propTag]
        {
            get
            {
                string value;
                return m_properties.TryGetValue(Key(propTag), out value) ? value : null;
            }
            set { m_properties[Key(propTag)] = Convert.ToString(value); }
        }

        private static string Key(object propTag)
        {
            return propTag is int ? string.Format("0x{0:X8}", propTag) : propTag.ToString();
        }
    }

    public class RDORecipients
    {
        private readonly RDOMail m_item;

        internal RDORecipients(RDOMail item)
        {
            m_item = item;
        }

        /// <summary>
        /// Appends "name &lt;address&gt;" to one Recipients text field, separated by "; ", and
        /// ignores the address type and entry id; Redemption adds a recipient object.
        /// </summary>
        public void AddEx(string name, string address, string addressType, object entryId)
        {
            string list = (string)m_item.Fields["Recipients"];
            m_item.Fields["Recipients"] = (string.IsNullOrEmpty(list) ? "" : list + "; ") + string.Format("{0} <{1}>", name, address);
        }
    }
}
