// Stand-in for the host CRM's SDK (the CRM cannot be had here): notes, histories and attached
// files, kept in memory, written from the plug-in's calls only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.SupplementalFiles;

namespace Act.Framework.SupplementalFiles
{
    public enum AttachmentMate { File, SupplementalDocument, Activity }

    public class Attachment
    {
        /// <summary>The file's path as it was given.</summary>
        public string FileName { get; internal set; }
        internal AttachmentMate Mate;
        public string FileType => Mate.ToString();
        /// <summary>The extension without its dot.</summary>
        public string FileExtension => Path.GetExtension(FileName).TrimStart('.');
    }

    public class SupplementalFileManager
    {
        /// <summary>
        /// Here copyFile and displayName are ignored, no file is copied and the attachment keeps
        /// the path as given; the SDK copies the file into the database's attachment folder when
        /// copyFile is true.
        /// </summary>
        public Attachment CreateAttachment(AttachmentMate mate, string fileName, string displayName, bool copyFile) =>
            new Attachment { Mate = mate, FileName = fileName };
    }
}

namespace Act.Framework.Notes
{
    public enum SystemNoteType { NoteEntry }

    public class NoteType
    {
        public NoteType(SystemNoteType type) { Name = type.ToString(); }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class Note : MutableEntity
    {
        internal Note(ActFramework framework) : base(framework) { }
        internal MutableEntity[] Owners;

        public string Text { get; set; }
        public DateTime DisplayDate { get; set; }
        public DateTime CreateDate { get; } = DateTime.Now;
        public bool IsPrivate { get; set; }
        public Attachment Attachment { get; set; }
        public Guid ManageUserID { get; set; }
    }

    public class NoteManager
    {
        private readonly ActFramework framework;
        internal NoteManager(ActFramework framework) { this.framework = framework; }

        public Note CreateNote(NoteType type, string text, DateTime date, bool isPrivate, Contact contact) => Create(type, text, date, isPrivate, null, contact);
        public Note CreateNote(NoteType type, string text, DateTime date, bool isPrivate, Company company) => Create(type, text, date, isPrivate, null, company);
        public Note CreateNote(NoteType type, string text, DateTime date, bool isPrivate, Group group) => Create(type, text, date, isPrivate, null, group);
        public Note CreateNote(NoteType type, string text, DateTime date, bool isPrivate, ContactList contacts, Attachment attachment) =>
            Create(type, text, date, isPrivate, attachment, contacts.Cast<MutableEntity>().ToArray());

        /// <summary>The notes of a contact, company or group, oldest first.</summary>
        public Note[] GetNotes(MutableEntity entity) => framework.Records.OfType<Note>().Where(n => n.Owners.Contains(entity)).ToArray();

        private Note Create(NoteType type, string text, DateTime date, bool isPrivate, Attachment attachment, params MutableEntity[] owners)
        {
            Note note = new Note(framework)
            {
                Owners = owners, Text = text, DisplayDate = date, IsPrivate = isPrivate,
                Attachment = attachment, ManageUserID = framework.CurrentUser?.ID ?? Guid.Empty
            };
            note.Update();
            return note;
        }
    }
}

namespace Act.Framework.Histories
{
    public enum SystemHistoryType { Note, File, NoteFile }

    public class HistoryType
    {
        public HistoryType(SystemHistoryType type) { Name = type.ToString(); }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class History : MutableEntity
    {
        internal History(ActFramework framework) : base(framework) { }
        internal MutableEntity[] Owners;

        public HistoryType HistoryType { get; internal set; }
        public string Regarding { get; set; }
        public string Details { get; set; }
        public DateTime StartTime { get; set; }
        public bool IsPrivate { get; set; }
        public Attachment Attachment { get; set; }
        public Guid ManageUserID { get; set; }
        public ContactList ContactList => new ContactList(Owners.OfType<Contact>());
    }

    public class HistoryManager
    {
        public delegate void CreateHistoryCompleteDelegate(History history);
        public event CreateHistoryCompleteDelegate CreateHistoryComplete;

        private readonly ActFramework framework;
        internal HistoryManager(ActFramework framework) { this.framework = framework; }

        public History CreateHistory(ContactList contacts, GroupList groups, CompanyList companies, Guid activityId, HistoryType type, bool isPrivate,
            DateTime start, DateTime end, string regarding, string details, Attachment attachment, Guid sourceId, Guid actionId) =>
            CreateHistory(contacts, groups, companies, activityId, type, isPrivate, start, end, regarding, details, attachment);

        public History CreateHistory(ContactList contacts, GroupList groups, CompanyList companies, Guid activityId, HistoryType type, bool isPrivate,
            DateTime start, DateTime end, string regarding, string details, Attachment attachment)
        {
            IEnumerable<MutableEntity> owners = Enumerable.Empty<MutableEntity>();
            foreach (System.Collections.IEnumerable list in new System.Collections.IEnumerable[] { contacts, groups, companies })
                if (list != null) owners = owners.Concat(list.Cast<MutableEntity>());
            History history = new History(framework)
            {
                Owners = owners.ToArray(), HistoryType = type, IsPrivate = isPrivate, StartTime = start,
                Regarding = regarding, Details = details, Attachment = attachment, ManageUserID = framework.CurrentUser?.ID ?? Guid.Empty
            };
            history.Update();
            CreateHistoryComplete?.Invoke(history);
            return history;
        }

        public History CreateHistory(ContactList contacts, Guid activityId, HistoryType type, bool isPrivate, DateTime start, DateTime end,
            string regarding, string details, Attachment attachment) =>
            CreateHistory(contacts, null, null, activityId, type, isPrivate, start, end, regarding, details, attachment);

        public History CreateHistory(Contact contact, Guid activityId, HistoryType type, bool isPrivate, DateTime start, DateTime end,
            string regarding, string details, Attachment attachment) =>
            CreateHistory(framework.Contacts.GetContactAsContactList(contact), activityId, type, isPrivate, start, end, regarding, details, attachment);

        public History CreateHistory(Contact contact, Guid activityId, HistoryType type, bool isPrivate, DateTime start, DateTime end,
            string regarding, string details) =>
            CreateHistory(contact, activityId, type, isPrivate, start, end, regarding, details, null);

        /// <summary>The histories of a contact, company or group, oldest first.</summary>
        public History[] GetHistories(MutableEntity entity) => framework.Records.OfType<History>().Where(h => h.Owners.Contains(entity)).ToArray();
    }
}
