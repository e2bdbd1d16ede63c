// Stand-in for the host CRM's SDK (the CRM cannot be had here): the framework object, its
// in-memory database and the field descriptors, written from the plug-in's calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Activities;
using Act.Framework.ActivitySeries;
using Act.Framework.Companies;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.MutableEntities;
using Act.Framework.Notes;
using Act.Framework.Opportunities;
using Act.Framework.Roles;
using Act.Framework.SupplementalFiles;
using Act.Framework.Users;
using Act.Shared.Licensing;

namespace Act.Framework
{
    public enum DatabaseLockType { None, Exclusive }

    public class SortCriteria { }

    /// <summary>A new database: every record, note, history and activity lives in Records.</summary>
    public class ActFramework
    {
        internal readonly List<MutableEntity> Records = new List<MutableEntity>();
        internal readonly List<DBFieldDescriptor> FieldList = new List<DBFieldDescriptor>();

        public ContactManager Contacts { get; }
        public CompanyManager Companies { get; }
        public GroupManager Groups { get; }
        public OpportunityManager Opportunities { get; }
        public StageManager StageManager { get; } = new StageManager();
        public NoteManager Notes { get; }
        public HistoryManager Histories { get; }
        public ActivityManager Activities { get; }
        public ActivitySeriesManager ActivitySeries { get; } = new ActivitySeriesManager();
        public UserManager Users { get; } = new UserManager();
        public SupplementalFileManager SupplementalFileManager { get; } = new SupplementalFileManager();
        public FieldManager Fields { get; }
        public DatabaseManager Database { get; }
        public LicenseManager LicenseManager { get; } = new LicenseManager();
        public User CurrentUser { get; internal set; }

        /// <summary>Creates a new database holding the standard fields and the user userName.</summary>
        public ActFramework(string databaseName, string userName)
        {
            Contacts = new ContactManager(this);
            Companies = new CompanyManager(this);
            Groups = new GroupManager(this);
            Opportunities = new OpportunityManager(this);
            Notes = new NoteManager(this);
            Histories = new HistoryManager(this);
            Activities = new ActivityManager(this);
            Fields = new FieldManager(this);
            Database = new DatabaseManager { Name = databaseName };

            string[] contactFields = { "FULLNAME:Contact", "FIRSTNAME:First Name", "LASTNAME:Last Name",
                "SALUTATION:Salutation", "COMPANYNAME:Company", "TITLE:Title", "CITY:City", "PHONE:Phone",
                "EMAIL:E-mail" };
            foreach (string f in contactFields)
                Fields.Add("TBL_CONTACT", f.Split(':')[0], f.Split(':')[1], FieldDataType.Character, 64);
            Fields.Add("TBL_CONTACT", "PHOTO", "Photo", FieldDataType.Image, 0);
            Fields.Add("TBL_COMPANY", "NAME", "Company", FieldDataType.Character, 64);
            Fields.Add("TBL_COMPANY", "CITY", "City", FieldDataType.Character, 64);
            Fields.Add("TBL_COMPANY", "PARENTID", "Parent ID", FieldDataType.Character, 38);
            Fields.Add("TBL_GROUP", "NAME", "Group", FieldDataType.Character, 64);
            Fields.Add("TBL_GROUP", "DESCRIPTION", "Description", FieldDataType.Character, 128);

            Contact own = Contacts.CreateContact();
            own.FullName = userName;
            own.Update();
            Users.CreateUser(userName, "", new Role("Administrator"), own, Status.Current, false, false);
        }
    }
}

namespace Act.Framework.Database
{
    public enum FieldDataType
    {
        Character, Memo, MultilineText, Decimal, Currency, MonetaryNumber = Currency, Integer,
        IntegerNumber = Integer, Date, NormalDate = Date, DateTime, SmallDateTime, Timestamp, Bit,
        ACTImage, Image = ACTImage, File
    }

    public delegate void DatabaseLockHandler(object obj, DatabaseLockInformation LockInfo);

    public class DatabaseLockInformation
    {
        public DatabaseLockType LockType { get; internal set; }
    }

    public class DatabaseManager
    {
        public string Name { get; internal set; }
        public event DatabaseLockHandler BeforeDatabaseLock;

        /// <summary>Host side: announces a lock of the given type (None releases it).</summary>
        public void Lock(DatabaseLockType lockType)
        {
            BeforeDatabaseLock?.Invoke(this, new DatabaseLockInformation { LockType = lockType });
        }
    }

    /// <summary>Defines the fields of the tables TBL_CONTACT, TBL_COMPANY and TBL_GROUP.</summary>
    public class FieldManager
    {
        private readonly ActFramework framework;
        internal FieldManager(ActFramework framework) { this.framework = framework; }

        /// <summary>Adds a field whose column is the display name without blanks, upper case.</summary>
        public DBFieldDescriptor CreateField(string table, string displayName, FieldDataType type, int length)
        {
            string column = new string(displayName.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
            if (column.Length == 0 || framework.FieldList.Any(f => f.Name.Equals(table + "." + column, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("Field exists or has no name: " + displayName);
            return Add(table, column, displayName, type, length);
        }

        internal DBFieldDescriptor Add(string table, string column, string displayName, FieldDataType type, int length)
        {
            DBFieldDescriptor field;
            switch (table)
            {
                case "TBL_CONTACT": field = new ContactFieldDescriptor(); break;
                case "TBL_COMPANY": field = new CompanyFieldDescriptor(); break;
                case "TBL_GROUP": field = new GroupFieldDescriptor(); break;
                default: throw new ArgumentException("Unknown table " + table);
            }
            field.Name = table + "." + column;
            field.DisplayName = displayName;
            field.ACTFieldType = type;
            field.Length = length;
            framework.FieldList.Add(field);
            return field;
        }

        internal T[] Of<T>() where T : DBFieldDescriptor => framework.FieldList.OfType<T>().ToArray();

        internal T Find<T>(string schemaName, bool ignoreCase) where T : DBFieldDescriptor =>
            framework.FieldList.OfType<T>().FirstOrDefault(f => string.Equals(f.Name, schemaName,
                ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
    }
}

namespace Act.Framework.ComponentModel
{
    /// <summary>A field of a table; a record keeps its value under the schema name.</summary>
    public class DBFieldDescriptor
    {
        /// <summary>The schema name, TABLE.COLUMN.</summary>
        public string Name { get; internal set; }
        public string DisplayName { get; internal set; }
        public FieldDataType ACTFieldType { get; internal set; }
        public int Length { get; internal set; }

        public object GetValue(object entity)
        {
            ((MutableEntity)entity).Values.TryGetValue(Name, out object value);
            return value;
        }

        public void SetValue(object entity, object value) => ((MutableEntity)entity).Values[Name] = value;
    }
}

namespace Act.Framework.Entities
{
    public interface IData { }
}

namespace Act.Framework.Actions
{
    public interface IFilterCriteria { }
}

namespace Act.Framework.MutableEntities
{
    /// <summary>A stored item of the database; Update stores it and raises Updated.</summary>
    public class MutableEntity : Act.Framework.Entities.IData
    {
        public delegate void UpdatedEventHandler();
        public event UpdatedEventHandler Updated;

        internal readonly ActFramework Framework;
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal MutableEntity(ActFramework framework) { Framework = framework; }

        public Guid ID { get; } = Guid.NewGuid();
        public DateTime LastModified { get; private set; }

        public void Update()
        {
            // This stub only adds the entity to the in-memory Records list and stamps
            // LastModified; the Act! SDK writes the record to the database.
            if (!Framework.Records.Contains(this)) Framework.Records.Add(this);
            LastModified = DateTime.Now;
            Updated?.Invoke();
        }

        public void Delete() => Framework.Records.Remove(this);

        internal string FieldText(string field) => Values.TryGetValue(field, out object value) ? value as string ?? "" : "";
    }
}

namespace Act.Shared.Collections
{
    public class DataList<T> : System.Collections.CollectionBase
    {
        internal DataList(System.Collections.IEnumerable items)
        {
            foreach (object item in items) List.Add(item);
        }

        public T this[int index] => (T)List[index];
    }
}

namespace Act.Shared.Licensing
{
    public enum State { Unlicensed }
    public enum ProductTier { Standard }

    /// <summary>Reports no serial number and an unlicensed state, always.</summary>
    public class LicenseManager
    {
        /// <summary>
        /// The serial number, state and tier are fixed in this stub; the Act! SDK reports the
        /// license that is actually installed.
        /// </summary>
        public string SerialNumber => "";
        public State State => State.Unlicensed;
        public ProductTier ProductTier => ProductTier.Standard;
    }
}
