// Stand-in for the MAPI33 library's property values, restrictions and entry id helpers
// (Outlook's store through MAPI), working on the shared Outlook store on disk (stubs/OutlookStore).
using OutlookStore;

namespace MAPI33.MapiTypes
{
    /// <summary>A property value tagged with its property. A missing property holds Error.NotFound.</summary>
    public class Value
    {
        internal Value(Tags tag, object data)
        {
            PropTag = tag;
            Data = data;
        }

        public Tags PropTag { get; private set; }

        /// <summary>The text, an ENTRYID for PR_ENTRYID, or Error.NotFound.</summary>
        internal object Data { get; private set; }

        public static Value Create(Tags tag, string text)
        {
            return new Value(tag, text);
        }

        /// <summary>The value as text; a missing property prints "NotFound".</summary>
        public override string ToString()
        {
            return Data == null ? string.Empty : Data.ToString();
        }
    }
}

namespace MAPI33.MapiRestrictions
{
    using System;
    using MAPI33.MapiTypes;

    /// <summary>Compares one property of a row with a value; a row without the property fails.</summary>
    public class Compare
    {
        public enum TYPES
        {
            EQ
        }

        private readonly Tags tag;
        private readonly Value value;

        public Compare(Tags tag, TYPES type, Value value)
        {
            this.tag = tag;
            this.value = value;
        }

        internal bool IsMetBy(Func<Tags, Value> row)
        {
            Value cell = row(tag);
            return !(cell.Data is Error) && cell.ToString() == value.ToString();
        }
    }
}

namespace MAPI33.Helpers
{
    public static class EntryIds
    {
        public static class Stores
        {
            /// <summary>The private store, the only one: the store folder on disk.</summary>
            public static ENTRYID Private(IMAPISession session)
            {
                return new ENTRYID(null, null);
            }
        }

        public static class Folders
        {
            /// <summary>The default contacts folder.</summary>
            public static ENTRYID Contacts(IMsgStore store)
            {
                return new ENTRYID(StoreFolder.Default, null);
            }

            /// <summary>
            /// A folder below the given one, its path written with the separator between folder
            /// names; an unknown name throws.
            /// </summary>
            public static ENTRYID Get(IMAPIFolder folder, char separator, string path)
            {
                StoreFolder found = ((MAPIFolder)folder).Folder;
                foreach (string name in path.Split(separator))
                {
                    found = found.SubFolder(name);
                }
                return new ENTRYID(found, null);
            }
        }
    }
}
