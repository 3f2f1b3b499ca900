// Stand-in for Outlook's message store (Outlook is not on these machines). One folder on disk,
// named by OUTLOOK_STORE (default ~/.outlook-store), holds the default contacts folder "Contacts";
// each direct subdirectory of it is a contacts subfolder. Each item is one plain text file
// "<entry id>.contact" of "Property=Value" lines, named as on Outlook's ContactItem
// (FullName, Email1Address, User3, ...) plus MessageClass and LastModificationTime.
// The MAPI33 and Microsoft.Office.Interop.Outlook stand-ins both read and write it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace OutlookStore
{
    public class StoreFolder
    {
        public const string DefaultName = "Contacts";

        public string Path { get; private set; }
        public string Name { get { return System.IO.Path.GetFileName(Path); } }

        private StoreFolder(string path)
        {
            Path = path;
        }

        public static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("OUTLOOK_STORE");
                if (string.IsNullOrEmpty(root))
                    root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".outlook-store");
                return root;
            }
        }

        /// <summary>The default contacts folder, made on first use.</summary>
        public static StoreFolder Default
        {
            get { return new StoreFolder(Directory.CreateDirectory(System.IO.Path.Combine(Root, DefaultName)).FullName); }
        }

        public List<StoreFolder> SubFolders
        {
            get { return Directory.GetDirectories(Path).OrderBy(d => d, StringComparer.Ordinal).Select(d => new StoreFolder(d)).ToList(); }
        }

        /// <summary>A direct subfolder by name; an unknown name throws.</summary>
        public StoreFolder SubFolder(string name)
        {
            StoreFolder found = SubFolders.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            if (found == null)
                throw new ArgumentException(string.Format("The folder \"{0}\" does not exist under \"{1}\".", name, Name));
            return found;
        }

        public List<StoreItem> Items
        {
            get { return Directory.GetFiles(Path, "*" + StoreItem.Extension).OrderBy(f => f, StringComparer.Ordinal).Select(f => StoreItem.Load(this, f)).ToList(); }
        }

        /// <summary>A new item of this folder with a fresh entry id; it is written on Save.</summary>
        public StoreItem NewItem(string messageClass)
        {
            StoreItem item = new StoreItem(this, Guid.NewGuid().ToString("N"));
            item["MessageClass"] = messageClass;
            return item;
        }

        public StoreItem Open(string entryId)
        {
            string file = System.IO.Path.Combine(Path, entryId + StoreItem.Extension);
            if (!File.Exists(file))
                throw new FileNotFoundException(string.Format("No item with entry id \"{0}\" in folder \"{1}\".", entryId, Name));
            return StoreItem.Load(this, file);
        }
    }

    public class StoreItem
    {
        public const string Extension = ".contact";
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public StoreFolder Folder { get; private set; }
        public string EntryId { get; private set; }

        internal StoreItem(StoreFolder folder, string entryId)
        {
            Folder = folder;
            EntryId = entryId;
        }

        /// <summary>A property's text, or null when it was never set.</summary>
        public string this[string name]
        {
            get
            {
                string value;
                return properties.TryGetValue(name, out value) ? value : null;
            }
            set
            {
                if (value == null)
                    properties.Remove(name);
                else
                    properties[name] = value;
            }
        }

        public void Save()
        {
            this["LastModificationTime"] = DateTime.UtcNow.ToString("o");
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, string> property in properties)
                text.Append(property.Key).Append('=').Append(property.Value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n")).Append('\n');
            File.WriteAllText(System.IO.Path.Combine(Folder.Path, EntryId + Extension), text.ToString());
        }

        internal static StoreItem Load(StoreFolder folder, string file)
        {
            StoreItem item = new StoreItem(folder, System.IO.Path.GetFileNameWithoutExtension(file));
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                    item[line.Substring(0, equals).Trim()] = Unescape(line.Substring(equals + 1));
            }
            return item;
        }

        private static string Unescape(string text)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    result.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next);
                }
                else
                    result.Append(text[i]);
            }
            return result.ToString();
        }
    }
}
