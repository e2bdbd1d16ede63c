// Stand-in for the host CRM's SDK (the CRM cannot be had here): activities, their types and
// priorities, and activity series templates, written from the plug-in's calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Entities;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.SupplementalFiles;
using Act.Shared.Collections;

namespace Act.Framework.Activities
{
    public enum FirstInstanceRestriction { Activities, All_Scheduled }
    public enum StandardActivityType { Reminder, Call, Task, Appointment }

    public class ActivityType
    {
        internal StandardActivityType Standard;
        public string Description { get; internal set; }
    }

    public class ActivityPriority
    {
        public string Name { get; internal set; }
        public override string ToString() => Name;
    }

    public class Activity : MutableEntity
    {
        internal Activity(ActFramework framework) : base(framework) { ActivityContacts = new ContactList(new Contact[0]); }

        public Guid ActivityId => ID;
        public ContactList ActivityContacts { get; }
        internal ActivityType Type;
        public string TypeName => Type.Description;
        public string Regarding { get; set; } = "";
        public string Details { get; set; } = "";
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int DurationDaysUp => (int)Math.Ceiling((EndTime - StartTime).TotalDays);
        public DateTime CreateDate { get; } = DateTime.Now;
        public DateTime EditDate => LastModified;
        public ActivityPriority Priority { get; set; }
        public Attachment Attachment { get; set; }
        public bool HasAttachment => Attachment != null;
        public string AssociatedWith { get; set; } = "";
        public string ScheduledWith => string.Join(", ", ActivityContacts.Cast<Contact>().Select(c => c.FullName));
        public string ScheduledWithEmail => First("TBL_CONTACT.EMAIL");
        public string ScheduledWithCompany => First("TBL_CONTACT.COMPANYNAME");
        public string ScheduledWithPhone => First("TBL_CONTACT.PHONE");
        public string ScheduledBy => UserName(CreateUserID);
        public string ScheduledFor => UserName(RecordManagerID);
        public string AccessorName => ScheduledFor;
        public string EventName { get; set; } = "";
        public string Location { get; set; } = "";
        public bool IsPrivate { get; set; }
        public bool IsTimeless { get; set; }
        public bool IsCleared { get; set; }
        public bool IsAlarmCleared { get; set; }
        public int LeadMinutes { get; set; }
        public bool IsRecurringEvent => RecurFreq > 0;
        public int RecurFreq { get; set; }
        public int RecurDay { get; set; }
        public string RecurDayType { get; set; } = "";
        public DateTime RecurEndDate { get; set; }
        public string BannerColor { get; set; } = "";
        public string CalendarAccessLevel { get; set; } = "";
        public string InvitationStatus { get; set; } = "";
        public Guid SourceId { get; set; }

        internal Guid CreateUserID, RecordManagerID;
        private string First(string field) => ActivityContacts.Count > 0 ? ActivityContacts[0].FieldText(field) : "";
        private string UserName(Guid id) => Framework.Users.Users.FirstOrDefault(u => u.ID == id)?.DisplayName ?? "";
    }

    /// <summary>An activity being scheduled; its Update stores it.</summary>
    public class ActivityTemplate : Activity
    {
        internal ActivityTemplate(ActFramework framework) : base(framework) { }
        public void SetCreateUserID(Guid userId) => CreateUserID = userId;
        public void SetRecordManagerID(Guid userId) => RecordManagerID = userId;
    }

    public class ActivityList : DataList<IData>
    {
        internal ActivityList(IEnumerable<Activity> activities) : base(activities) { }
        public new Activity this[int index] => (Activity)base[index];
    }

    public class ActivityManager
    {
        private readonly ActFramework framework;
        private readonly ActivityType[] types =
            new[] { StandardActivityType.Reminder, StandardActivityType.Call, StandardActivityType.Task, StandardActivityType.Appointment }
            .Select(t => new ActivityType { Standard = t, Description = t.ToString() }).ToArray();
        private readonly ActivityPriority[] priorities = { new ActivityPriority { Name = "Low" }, new ActivityPriority { Name = "High" } };

        internal ActivityManager(ActFramework framework) { this.framework = framework; }

        /// <summary>
        /// includeHidden is ignored in this stub, which always returns the same four standard
        /// types; the Act! SDK lists the database's activity types, including custom ones, and uses
        /// includeHidden to decide whether hidden types are included.
        /// </summary>
        public ActivityType[] GetActivityTypes(bool includeHidden) => types.ToArray();
        public ActivityPriority[] GetActivityPriorities(bool includeHidden) => priorities.ToArray();

        public ActivityTemplate CreateActivity(ActivityType type, DateTime start, DateTime end, Guid scheduledForUserId)
        {
            ActivityTemplate activity = CreateActivity(type.Standard, start);
            activity.EndTime = end;
            activity.RecordManagerID = scheduledForUserId;
            return activity;
        }

        public ActivityTemplate CreateActivity(StandardActivityType type, DateTime start)
        {
            Guid user = framework.CurrentUser?.ID ?? Guid.Empty;
            return new ActivityTemplate(framework)
            {
                Type = types.First(t => t.Standard == type), StartTime = start, EndTime = start, Priority = priorities[0],
                CreateUserID = user, RecordManagerID = user
            };
        }

        /// <summary>
        /// This stub ignores restriction and returns every stored activity the contact is scheduled
        /// with; the Act! SDK uses restriction to choose which instances of recurring or scheduled
        /// activities come back. The company and group lookups below ignore it the same way.
        /// </summary>
        public ActivityList GetActivitiesForContact(Contact contact, FirstInstanceRestriction restriction) =>
            With(a => a.ActivityContacts.Cast<Contact>().Contains(contact));
        public ActivityList GetActivitiesForCompany(Company company, FirstInstanceRestriction restriction) =>
            With(a => a.ActivityContacts.Cast<Contact>().Intersect(company.StaticContacts).Any());
        public ActivityList GetActivitiesForGroups(Group group, FirstInstanceRestriction restriction) =>
            With(a => a.ActivityContacts.Cast<Contact>().Intersect(group.StaticContacts).Any());
        public ActivityList GetActivityInstancesByActivityId(Guid[] activityIds) => With(a => activityIds.Contains(a.ActivityId));

        private ActivityList With(Func<Activity, bool> match) => new ActivityList(framework.Records.OfType<Activity>().Where(match));
    }
}

namespace Act.Framework.ActivitySeries
{
    public class ActivitySeries : IData
    {
        public string Name { get; internal set; }
        public override string ToString() => Name;
    }

    public class ActivitySeriesList : DataList<IData>
    {
        internal ActivitySeriesList(IEnumerable<ActivitySeries> series) : base(series) { }
    }

    public class ActivitySeriesManager
    {
        private readonly List<ActivitySeries> templates = new List<ActivitySeries>();

        /// <summary>Host side: adds an activity series template.</summary>
        public ActivitySeries CreateTemplate(string name)
        {
            ActivitySeries series = new ActivitySeries { Name = name };
            templates.Add(series);
            return series;
        }

        public ActivitySeriesList GetActivitySeriesTemplates() => new ActivitySeriesList(templates);
    }
}
