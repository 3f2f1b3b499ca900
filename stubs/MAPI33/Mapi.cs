// Stand-in for the MAPI33 library's core (sessions, stores, entry ids, property tags), which
// reaches Outlook's store through MAPI. Outlook is not on these machines: this one works on the
// shared Outlook store on disk (stubs/OutlookStore, $OUTLOOK_STORE, default ~/.outlook-store).
using System;
using OutlookStore;

namespace MAPI33
{
    public enum Error
    {
        Success = 0,
        NotFound = unchecked((int)0x8004010F)
    }

    /// <summary>Property tags: the property id in the high word, its type in the low word.</summary>
    public enum Tags : uint
    {
        PR_MESSAGE_CLASS = 0x001A001E,
        PR_ENTRYID = 0x0FFF0102,
        PR_DISPLAY_NAME = 0x3001001E,
        PR_LAST_MODIFICATION_TIME = 0x30080040,
        PR_HOME_ADDRESS_COUNTRY = 0x3A5A001E,
        PR_OTHER_ADDRESS_COUNTRY = 0x3A60001E
    }

    public static class MAPI
    {
        [Flags]
        public enum FLAGS
        {
            MAPI_NEW_SESSION = 0x2,
            MAPI_EXTENDED = 0x20,
            MAPI_USE_DEFAULT = 0x40,
            MAPI_NO_MAIL = 0x8000
        }

        public enum TYPE
        {
            MAPI_FOLDER = 3,
            MAPI_MESSAGE = 5
        }

        private static int initializations;

        public static Error Initialize(object init)
        {
            initializations++;
            return Error.Success;
        }

        public static void Uninitialize()
        {
            initializations--;
        }

        /// <summary>There is one profile, the store on disk, so every logon opens a session on it.</summary>
        public static Error LogonEx(IntPtr uiParam, string profileName, string password, FLAGS flags, out IMAPISession session)
        {
            if (initializations <= 0)
            {
                throw new InvalidOperationException("MAPI.Initialize was not called.");
            }
            session = new MAPISession();
            return Error.Success;
        }
    }

    public static class MAPIProp
    {
        [Flags]
        public enum FLAGS
        {
            NONE = 0,
            KEEP_OPEN_READWRITE = 0x4
        }
    }

    public static class MAPIContainer
    {
        [Flags]
        public enum FLAGS
        {
            NONE = 0,
            MAPI_MODIFY = 0x1,
            MAPI_BEST_ACCESS = 0x10
        }
    }

    public interface IUnknown : IDisposable
    {
    }

    public interface IMAPISession : IUnknown
    {
        Error OpenMsgStore(IntPtr uiParam, ENTRYID entryId, Guid interfaceId, MAPISession.FLAGS flags, out IMsgStore store);
        Error Logoff(IntPtr uiParam, MAPISession.FLAGS flags);
    }

    public interface IMsgStore : IUnknown
    {
        Error OpenEntry(ENTRYID entryId, Guid interfaceId, MsgStore.FLAGS flags, out MAPI.TYPE type, out IUnknown unknown);
    }

    public interface IMAPIFolder : IUnknown
    {
        Error GetProps(Tags[] tags, MAPIProp.FLAGS flags, out MapiTypes.Value[] values);
        Error GetHierarchyTable(MAPIContainer.FLAGS flags, out IMAPITable table);
        Error GetContentsTable(MAPIContainer.FLAGS flags, out IMAPITable table);
        Error OpenEntry(ENTRYID entryId, Guid interfaceId, MAPIContainer.FLAGS flags, out MAPI.TYPE type, out IUnknown unknown);
        Error CreateMessage(Guid interfaceId, MAPIFolder.FLAGS flags, out IMessage message);
    }

    public interface IMessage : IUnknown
    {
        Error GetProps(Tags[] tags, MAPIProp.FLAGS flags, out MapiTypes.Value[] values);
        /// <summary>Problems lists the tags that have no place in the store and were not set.</summary>
        Error SetProps(MapiTypes.Value[] values, out Tags[] problems);
        Error SaveChanges(MAPIProp.FLAGS flags);
    }

    public interface IMAPITable : IUnknown
    {
        Error SetColumns(Tags[] columns, MAPITable.FLAGS flags);
        Error GetRowCount(out int count);
        Error Restrict(MapiRestrictions.Compare restriction, MAPITable.FLAGS flags);
        Error QueryRows(int count, MAPITable.FLAGS flags, out MapiTypes.Value[,] rows);
    }

    /// <summary>Names the private store (the only one), a folder of it or an item of a folder.</summary>
    public class ENTRYID
    {
        internal StoreFolder Folder { get; private set; }
        internal string ItemId { get; private set; }

        internal ENTRYID(StoreFolder folder, string itemId)
        {
            Folder = folder;
            ItemId = itemId;
        }

        /// <summary>The entry id held by a PR_ENTRYID value.</summary>
        public static ENTRYID Create(MapiTypes.Value value)
        {
            return (ENTRYID)value.Data;
        }

        public override string ToString()
        {
            return Folder != null ? Folder.Path : ItemId;
        }
    }

    public class MAPISession : IMAPISession
    {
        [Flags]
        public enum FLAGS
        {
            NONE = 0,
            MAPI_BEST_ACCESS = 0x10
        }

        internal MAPISession()
        {
        }

        public Error OpenMsgStore(IntPtr uiParam, ENTRYID entryId, Guid interfaceId, FLAGS flags, out IMsgStore store)
        {
            store = new MsgStore();
            return Error.Success;
        }

        public Error Logoff(IntPtr uiParam, FLAGS flags)
        {
            return Error.Success;
        }

        public void Dispose()
        {
        }
    }

    public class MsgStore : IMsgStore
    {
        [Flags]
        public enum FLAGS
        {
            MAPI_BEST_ACCESS = 0x10
        }

        internal MsgStore()
        {
        }

        /// <summary>Opens a folder of the store.</summary>
        public Error OpenEntry(ENTRYID entryId, Guid interfaceId, FLAGS flags, out MAPI.TYPE type, out IUnknown unknown)
        {
            type = MAPI.TYPE.MAPI_FOLDER;
            unknown = new MAPIFolder(entryId.Folder);
            return Error.Success;
        }

        public void Dispose()
        {
        }
    }
}
