// Stand-in for the MAPI33 library's folders, messages and tables (Outlook's store through MAPI),
// working on the shared Outlook store on disk (stubs/OutlookStore).
using System;
using System.Collections.Generic;
using System.Linq;
using MAPI33.MapiRestrictions;
using MAPI33.MapiTypes;
using OutlookStore;

namespace MAPI33
{
    public class MAPIFolder : IMAPIFolder
    {
        public enum FLAGS
        {
            NONE = 0
        }

        internal StoreFolder Folder { get; private set; }

        internal MAPIFolder(StoreFolder folder)
        {
            Folder = folder;
        }

        internal static Value Property(StoreFolder folder, Tags tag)
        {
            if (tag == Tags.PR_DISPLAY_NAME)
            {
                return new Value(tag, folder.Name);
            }
            if (tag == Tags.PR_ENTRYID)
            {
                return new Value(tag, new ENTRYID(folder, null));
            }
            return new Value(tag, Error.NotFound);
        }

        public Error GetProps(Tags[] tags, MAPIProp.FLAGS flags, out Value[] values)
        {
            values = tags.Select(tag => Property(Folder, tag)).ToArray();
            return Error.Success;
        }

        /// <summary>A row per direct subfolder.</summary>
        public Error GetHierarchyTable(MAPIContainer.FLAGS flags, out IMAPITable table)
        {
            table = new MAPITable(() => Folder.SubFolders.Select(folder => (Func<Tags, Value>)(tag => Property(folder, tag))).ToList());
            return Error.Success;
        }

        /// <summary>A row per item of the folder.</summary>
        public Error GetContentsTable(MAPIContainer.FLAGS flags, out IMAPITable table)
        {
            table = new MAPITable(() => Folder.Items.Select(item => (Func<Tags, Value>)(tag => Message.Property(item, tag))).ToList());
            return Error.Success;
        }

        /// <summary>Opens an item of this folder.</summary>
        public Error OpenEntry(ENTRYID entryId, Guid interfaceId, MAPIContainer.FLAGS flags, out MAPI.TYPE type, out IUnknown unknown)
        {
            type = MAPI.TYPE.MAPI_MESSAGE;
            unknown = new Message(Folder.Open(entryId.ItemId));
            return Error.Success;
        }

        /// <summary>A new item with no message class yet; it is written on SaveChanges.</summary>
        public Error CreateMessage(Guid interfaceId, FLAGS flags, out IMessage message)
        {
            message = new Message(Folder.NewItem(null));
            return Error.Success;
        }

        public void Dispose()
        {
        }
    }

    internal class Message : IMessage
    {
        /// <summary>The store property that keeps each tag's value (PR_ENTRYID is the item's entry id).</summary>
        private static readonly Dictionary<Tags, string> Names = new Dictionary<Tags, string>
        {
            { Tags.PR_DISPLAY_NAME, "FullName" },
            { Tags.PR_MESSAGE_CLASS, "MessageClass" },
            { Tags.PR_LAST_MODIFICATION_TIME, "LastModificationTime" },
            { Tags.PR_HOME_ADDRESS_COUNTRY, "HomeAddressCountry" },
            { Tags.PR_OTHER_ADDRESS_COUNTRY, "OtherAddressCountry" },
            { (Tags)0x3A26001E, "BusinessAddressCountry" },
            { (Tags)0x8074001E, "User3" }
        };

        internal StoreItem Item { get; private set; }

        internal Message(StoreItem item)
        {
            Item = item;
        }

        internal static Value Property(StoreItem item, Tags tag)
        {
            if (tag == Tags.PR_ENTRYID)
            {
                return new Value(tag, new ENTRYID(null, item.EntryId));
            }
            string name;
            string text = Names.TryGetValue(tag, out name) ? item[name] : null;
            return new Value(tag, text == null ? (object)Error.NotFound : text);
        }

        public Error GetProps(Tags[] tags, MAPIProp.FLAGS flags, out Value[] values)
        {
            values = tags.Select(tag => Property(Item, tag)).ToArray();
            return Error.Success;
        }

        /// <summary>A value with no text removes the property.</summary>
        public Error SetProps(Value[] values, out Tags[] problems)
        {
            List<Tags> notSet = new List<Tags>();
            foreach (Value value in values)
            {
                string name;
                if (Names.TryGetValue(value.PropTag, out name))
                {
                    Item[name] = value.Data as string;
                }
                else
                {
                    notSet.Add(value.PropTag);
                }
            }
            problems = notSet.ToArray();
            return Error.Success;
        }

        public Error SaveChanges(MAPIProp.FLAGS flags)
        {
            Item.Save();
            return Error.Success;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Rows are read from the store when the table is made and again on each Restrict, which
    /// also goes back to the first row. QueryRows reads on from the current row; it yields null
    /// when no row is left.
    /// </summary>
    public class MAPITable : IMAPITable
    {
        public enum FLAGS
        {
            NONE = 0
        }

        private readonly Func<List<Func<Tags, Value>>> readRows;
        private List<Func<Tags, Value>> rows;
        private Tags[] columns = { Tags.PR_ENTRYID };
        private int position;

        internal MAPITable(Func<List<Func<Tags, Value>>> readRows)
        {
            this.readRows = readRows;
            Restrict(null, FLAGS.NONE);
        }

        public Error SetColumns(Tags[] columns, FLAGS flags)
        {
            this.columns = columns;
            return Error.Success;
        }

        public Error GetRowCount(out int count)
        {
            count = rows.Count;
            return Error.Success;
        }

        /// <summary>Keeps only the rows that meet the restriction; null keeps every row.</summary>
        public Error Restrict(Compare restriction, FLAGS flags)
        {
            rows = readRows().Where(row => restriction == null || restriction.IsMetBy(row)).ToList();
            position = 0;
            return Error.Success;
        }

        public Error QueryRows(int count, FLAGS flags, out Value[,] result)
        {
            int taken = Math.Max(0, Math.Min(count, rows.Count - position));
            result = taken == 0 ? null : new Value[taken, columns.Length];
            for (int row = 0; row < taken; row++)
            {
                for (int column = 0; column < columns.Length; column++)
                {
                    result[row, column] = rows[position + row](columns[column]);
                }
            }
            position += taken;
            return Error.Success;
        }

        public void Dispose()
        {
        }
    }
}
