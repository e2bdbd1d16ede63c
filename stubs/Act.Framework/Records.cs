// Stand-in for the host CRM's SDK (the CRM cannot be had here): contacts, companies, groups,
// opportunities and users, kept in memory, written from the plug-in's calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Entities;
using Act.Framework.MutableEntities;
using Act.Framework.Roles;
using Act.Shared.Collections;

namespace Act.Framework.Contacts
{
    public class ContactFieldDescriptor : DBFieldDescriptor { }

    public class Contact : MutableEntity
    {
        internal Contact(ActFramework framework) : base(framework) { }
        internal Contact Primary;

        public string FullName { get => FieldText("TBL_CONTACT.FULLNAME"); set => Values["TBL_CONTACT.FULLNAME"] = value; }
        public Guid ManageUserID { get; set; }
    }

    public class ContactList : DataList<IData>
    {
        internal Contact Primary;
        internal ContactList(IEnumerable<Contact> contacts) : base(contacts) { }

        public new Contact this[int index] => (Contact)base[index];
        public void Add(Contact contact) => List.Add(contact);

        /// <summary>Adds a new secondary contact of this list's primary contact; Update stores it.</summary>
        public object AddNew()
        {
            Contact contact = new Contact(Primary.Framework) { Primary = Primary };
            List.Add(contact);
            return contact;
        }
    }

    public class ContactManager
    {
        private readonly ActFramework framework;
        internal ContactManager(ActFramework framework) { this.framework = framework; }

        internal IEnumerable<Contact> All => framework.Records.OfType<Contact>();

        /// <summary>A new contact, stored by its first Update.</summary>
        public Contact CreateContact() => new Contact(framework);
        /// <summary>
        /// The sort criteria are ignored here and contacts come in the order they were first
        /// stored, whereas the SDK orders them by the given criteria.
        /// </summary>
        public ContactList GetContacts(SortCriteria[] sort) => new ContactList(All.Where(c => c.Primary == null));
        public ContactList GetContactsByID(SortCriteria[] sort, Guid[] ids) => new ContactList(All.Where(c => ids.Contains(c.ID)));
        public ContactList GetContactAsContactList(Contact contact) => new ContactList(new[] { contact });
        public ContactList GetSecondaryContacts(SortCriteria[] sort, Contact contact) =>
            new ContactList(All.Where(c => c.Primary == contact)) { Primary = contact };
        public ContactFieldDescriptor[] GetContactFieldDescriptors() => framework.Fields.Of<ContactFieldDescriptor>();
        public ContactFieldDescriptor[] GetSecondaryContactFieldDescriptors() => framework.Fields.Of<ContactFieldDescriptor>();
        public ContactFieldDescriptor GetContactFieldDescriptor(string name, bool ignoreCase) =>
            framework.Fields.Find<ContactFieldDescriptor>(name, ignoreCase);
    }
}

namespace Act.Framework.Companies
{
    public class CompanyFieldDescriptor : DBFieldDescriptor { }

    public class Company : MutableEntity
    {
        internal Company(ActFramework framework) : base(framework) { }

        public string Name { get => FieldText("TBL_COMPANY.NAME"); set => Values["TBL_COMPANY.NAME"] = value; }
        /// <summary>The company this one is a division of, Guid.Empty for none.</summary>
        public Guid ParentCompanyID
        {
            get => Values.TryGetValue("TBL_COMPANY.PARENTID", out object id) && id is Guid g ? g : Guid.Empty;
            set => Values["TBL_COMPANY.PARENTID"] = value;
        }
        public readonly List<Contact> StaticContacts = new List<Contact>();
        public void AppendStaticContacts(ContactList contacts) => StaticContacts.AddRange(contacts.Cast<Contact>().Except(StaticContacts));
    }

    public class CompanyList : DataList<IData>
    {
        internal CompanyList(IEnumerable<Company> companies) : base(companies) { }
        public new Company this[int index] => (Company)base[index];
    }

    public class CompanyManager
    {
        private readonly ActFramework framework;
        internal CompanyManager(ActFramework framework) { this.framework = framework; }

        public Company CreateCompany() => new Company(framework);
        public CompanyList GetCompanies(SortCriteria[] sort) => new CompanyList(framework.Records.OfType<Company>());
        public CompanyList GetCompaniesByID(SortCriteria[] sort, Guid[] ids) =>
            new CompanyList(framework.Records.OfType<Company>().Where(c => ids.Contains(c.ID)));
        public CompanyFieldDescriptor[] GetCompanyFieldDescriptors() => framework.Fields.Of<CompanyFieldDescriptor>();
        public CompanyFieldDescriptor GetCompanyFieldDescriptor(string name) => GetCompanyFieldDescriptor(name, false);
        public CompanyFieldDescriptor GetCompanyFieldDescriptor(string name, bool ignoreCase) =>
            framework.Fields.Find<CompanyFieldDescriptor>(name, ignoreCase);
    }
}

namespace Act.Framework.Groups
{
    public class GroupFieldDescriptor : DBFieldDescriptor { }

    public class Group : MutableEntity
    {
        internal Group(ActFramework framework) : base(framework) { }

        public string Name { get => FieldText("TBL_GROUP.NAME"); set => Values["TBL_GROUP.NAME"] = value; }
        public readonly List<Contact> StaticContacts = new List<Contact>();
        public void AppendStaticContacts(ContactList contacts) => StaticContacts.AddRange(contacts.Cast<Contact>().Except(StaticContacts));
    }

    public class GroupList : DataList<IData>
    {
        internal GroupList(IEnumerable<Group> groups) : base(groups) { }
        public new Group this[int index] => (Group)base[index];
    }

    public class GroupManager
    {
        private readonly ActFramework framework;
        internal GroupManager(ActFramework framework) { this.framework = framework; }

        public Group CreateGroup() => new Group(framework);
        public GroupList GetGroups(SortCriteria[] sort) => new GroupList(framework.Records.OfType<Group>());
        public GroupList GetGroupsByID(SortCriteria[] sort, Guid[] ids) =>
            new GroupList(framework.Records.OfType<Group>().Where(g => ids.Contains(g.ID)));
        public GroupFieldDescriptor[] GetGroupFieldDescriptors() => framework.Fields.Of<GroupFieldDescriptor>();
        public GroupFieldDescriptor GetGroupFieldDescriptor(string name) => GetGroupFieldDescriptor(name, false);
        public GroupFieldDescriptor GetGroupFieldDescriptor(string name, bool ignoreCase) =>
            framework.Fields.Find<GroupFieldDescriptor>(name, ignoreCase);
    }
}

namespace Act.Framework.Opportunities
{
    public enum OpportunityStatus { Open, Won, Lost, Inactive }

    public class Stage
    {
        public string Name { get; internal set; }
    }

    public class Process
    {
        public Stage[] Stages { get; internal set; }
    }

    /// <summary>The database's one sales process and its stages.</summary>
    public class StageManager
    {
        public Process[] Processes { get; } =
        {
            new Process { Stages = new[] { "Prospect", "Proposal", "Negotiation", "Closing" }
                .Select(s => new Stage { Name = s }).ToArray() }
        };
    }

    public class Opportunity : MutableEntity
    {
        internal Opportunity(ActFramework framework, Contact contact) : base(framework) { Contact = contact; }
        internal readonly Contact Contact;

        public string Name { get; set; } = "";
        public OpportunityStatus Status { get; set; }
        public Stage Stage { get; set; }
        public int Probability { get; set; }
        public DateTime EstimatedCloseDate { get; set; }
        public bool IsPrivate { get; set; }
    }

    public class OpportunityList : DataList<IData>
    {
        internal OpportunityList(IEnumerable<Opportunity> opportunities) : base(opportunities) { }
        public new Opportunity this[int index] => (Opportunity)base[index];
    }

    public class OpportunityManager
    {
        private readonly ActFramework framework;
        internal OpportunityManager(ActFramework framework) { this.framework = framework; }

        /// <summary>A new opportunity of the contact, stored by its first Update.</summary>
        public Opportunity CreateOpportunity(Contact contact) => new Opportunity(framework, contact);

        /// <summary>The contact's stored opportunities, oldest first; the store is always current, so reload changes nothing.</summary>
        public OpportunityList GetContactOpportunities(SortCriteria[] sort, Contact contact, bool reload) =>
            new OpportunityList(framework.Records.OfType<Opportunity>().Where(o => o.Contact == contact));
    }
}

namespace Act.Framework.Roles
{
    public class Role
    {
        public Role(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Act.Framework.Users
{
    public enum Status { Current }

    public class User
    {
        /// <summary>A user made from a contact takes that contact's ID.</summary>
        public Guid ID { get; internal set; }
        public string DisplayName { get; internal set; }
        public Role Role { get; internal set; }
        public Status Status { get; internal set; }
        internal string Password { get; set; }
    }

    public class UserManager
    {
        private readonly List<User> users = new List<User>();

        public User[] Users => users.ToArray();
        public User[] ActiveUsers => users.Where(u => u.Status == Status.Current).ToArray();

        public object CreateUser(string name, string password, Role role, Contact contact, Status status, bool canSync, bool mustChangePassword)
        {
            if (users.Any(u => u.DisplayName == name)) throw new ArgumentException("A user named " + name + " exists");
            User user = new User { ID = contact?.ID ?? Guid.NewGuid(), DisplayName = name, Role = role, Status = status, Password = password };
            users.Add(user);
            return user;
        }
    }
}
