// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): the application, its
// session, the contacts folders and their items, over the contact files of OutlookStore. Only what
// src/OutlookContacts2010.cs calls is here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using OutlookStore;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderContacts = 10
    }

    public enum OlItemType
    {
        olContactItem = 2
    }

    public enum OlGender
    {
        olUnspecified = 0,
        olFemale = 1,
        olMale = 2
    }

    /// <summary>
    /// A COM object to Mono (see ComBase.il), so Marshal.ReleaseComObject takes it and leaves it usable.
    /// </summary>
    public class Application : ComBase
    {
        static Application()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(a => Marshal.GetIUnknownForObject(new object()));
        }

        public NameSpace Session
        {
            get { return new NameSpace(); }
        }
    }

    public class NameSpace
    {
        /// <summary>
        /// The store's default contacts folder; olFolderContacts is the only folder there is.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return new Folder(StoreFolder.Default);
        }
    }

    public interface MAPIFolder
    {
        string Name { get; }
        Folders Folders { get; }
        Items Items { get; }
    }

    public class Folder : MAPIFolder
    {
        private readonly StoreFolder store;

        internal Folder(StoreFolder Store)
        {
            store = Store;
        }

        public string Name
        {
            get { return store.Name; }
        }

        public Folders Folders
        {
            get { return new Folders(store); }
        }

        public Items Items
        {
            get { return new Items(store); }
        }
    }

    /// <summary>
    /// The direct subfolders of a folder.
    /// </summary>
    public class Folders : IEnumerable
    {
        private readonly StoreFolder parent;

        internal Folders(StoreFolder Parent)
        {
            parent = Parent;
        }

        /// <summary>
        /// An unknown name throws.
        /// </summary>
        public MAPIFolder this[string Name]
        {
            get { return new Folder(parent.SubFolder(Name)); }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (StoreFolder sub in parent.SubFolders)
            {
                yield return new Folder(sub);
            }
        }
    }

    /// <summary>
    /// The items of a folder, read from disk when enumerated or searched. Contacts come as ContactItem;
    /// any other item comes as the store's own item.
    /// </summary>
    public class Items : IEnumerable
    {
        private readonly StoreFolder folder;

        internal Items(StoreFolder Folder)
        {
            folder = Folder;
        }

        /// <summary>
        /// A new, unsaved contact of this folder; olContactItem is the only item type there is.
        /// </summary>
        public object Add(OlItemType Type)
        {
            return new ContactItem(folder.NewItem(ContactItem.ContactClass));
        }

        public IEnumerator GetEnumerator()
        {
            foreach (StoreItem item in folder.Items)
            {
                yield return Wrap(item);
            }
        }

        /// <summary>
        /// Takes "[Property] = 'value'" terms joined by " And ", a quote inside a value written twice,
        /// and returns the first item whose properties all equal the values (ignoring case; a property
        /// never set equals ''), or null.
        /// </summary>
        public object Find(string Filter)
        {
            List<KeyValuePair<string, string>> terms = ParseFilter(Filter);
            foreach (StoreItem item in folder.Items)
            {
                if (terms.TrueForAll(t => string.Equals(item[t.Key] ?? string.Empty, t.Value, StringComparison.OrdinalIgnoreCase)))
                {
                    return Wrap(item);
                }
            }
            return null;
        }

        private static object Wrap(StoreItem Item)
        {
            if (ContactItem.IsContact(Item))
            {
                return new ContactItem(Item);
            }
            return Item;
        }

        private static List<KeyValuePair<string, string>> ParseFilter(string Filter)
        {
            List<KeyValuePair<string, string>> terms = new List<KeyValuePair<string, string>>();
            int pos = 0;
            while (true)
            {
                int open = Filter.IndexOf('[', pos);
                int close = open < 0 ? -1 : Filter.IndexOf(']', open);
                int quote = close < 0 ? -1 : Filter.IndexOf('\'', close);
                if (quote < 0 || Filter.Substring(close + 1, quote - close - 1).Trim() != "=")
                {
                    throw new ArgumentException("Cannot parse the filter: " + Filter);
                }
                StringBuilder value = new StringBuilder();
                pos = quote + 1;
                while (true)
                {
                    if (pos >= Filter.Length)
                    {
                        throw new ArgumentException("Unterminated value in the filter: " + Filter);
                    }
                    char c = Filter[pos++];
                    if (c == '\'' && pos < Filter.Length && Filter[pos] == c)
                    {
                        pos++;
                    }
                    else if (c == '\'')
                    {
                        break;
                    }
                    value.Append(c);
                }
                terms.Add(new KeyValuePair<string, string>(Filter.Substring(open + 1, close - open - 1).Trim(), value.ToString()));
                string rest = Filter.Substring(pos).TrimStart();
                if (rest.Length == 0)
                {
                    return terms;
                }
                if (!rest.StartsWith("And ", StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Cannot parse the filter: " + Filter);
                }
                pos = Filter.Length - rest.Length + 4;
            }
        }
    }
}
