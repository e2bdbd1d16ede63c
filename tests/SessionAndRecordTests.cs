/*
 * Exercises the plugin object that a Host fixture exposes, with each test building a fresh Host in
 * a using block and driving the plugin through string and integer calls. Results are checked both
 * through the plugin and directly through host.App.ActFramework. Record IDs travel as Guid
 * strings, and an empty ID stands for the current record. In the cases checked, failures come back
 * as an empty string or -1 rather than as exceptions. The query test depends on call order,
 * because each ExecQuery result feeds the later GetRecordCount and GetIDFromIndex calls.
 */
using System.Linq;
using System.Windows.Forms;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Xunit;

namespace CS_ACTXNet2006.Tests
{
    public class SessionAndRecordTests
    {
        /// <summary>
        /// Checks session facts, tab selection and saving; the literal names must match what the
        /// Host fixture sets up.
        /// </summary>
        [Fact]
        public void SessionValuesComeFromTheHost()
        {
            using (Host host = new Host())
            {
                _ACTNetObj obj = host.Plugin;
                Assert.Equal("TestDB", obj.GetDBName());
                Assert.Equal("Pat Owner", obj.GetUserName());
                Assert.Equal("Administrator", obj.GetUserRole());
                // With an empty argument, the plugin yields the logged-on user's Guid in ToString
                // form.
                Assert.Equal(host.App.ActFramework.CurrentUser.ID.ToString(), obj.GetCurrentUser(""));
                Assert.Equal(host.App.Version, obj.GetACTVer());
                Assert.Equal("Act.UI.IContactDetailView", obj.GetCurrentView());
                Assert.Equal(host.Me.ID.ToString(), obj.GetCurrentID("TBL_CONTACT"));
                // A fresh host has a current contact but no current group, so the group ID comes
                // back empty.
                Assert.Equal("", obj.GetCurrentID("TBL_GROUP"));
                Assert.Equal(System.IO.Path.GetDirectoryName(typeof(ACTXNetClass1).Assembly.Location), obj.GetAppPath());

                // SetTabPos returns the index it selected and -1 for an index equal to the tab
                // count, one past the last tab.
                Assert.Equal(0, obj.SetTabPos(0));
                Assert.Equal("Organizer", host.Tabs.TabPages[0].Text);
                Assert.Equal(-1, obj.SetTabPos(host.Tabs.TabPages.Count));

                host.Plugin.SetContactData("", "TBL_CONTACT", "City", "Porto");
                System.DateTime saved = host.Me.LastModified;
                // The 20 ms pause lets the clock move, so the saved LastModified compares strictly
                // greater than the snapshot even with coarse timestamps.
                System.Threading.Thread.Sleep(20);
                obj.SaveCurrentRecord("TBL_CONTACT");
                Assert.True(host.Me.LastModified > saved);
            }
        }

        [Fact]
        public void RecordsAreAddedChangedAndDeleted()
        {
            using (Host host = new Host())
            {
                _ACTNetObj obj = host.Plugin;
                string ann = obj.AddContactRecord("Ann Lee", 0);
                Assert.Equal("Ann Lee", obj.GetContactData(ann, "TBL_CONTACT", "Contact"));
                // An empty contact name is rejected with an empty ID instead of a record.
                Assert.Equal("", obj.AddContactRecord("", 0));

                string parent = obj.AddCompanyRecord("Acme", 0);
                // The division is created under the parent named "Acme" and linked to the contact
                // found by the name "Ann Lee", as the ParentCompanyID and StaticContacts checks
                // confirm.
                string division = obj.AddCompanyRecordFromContact("Ann Lee", "Acme", "Acme East", 0);
                Company east = host.App.ActFramework.Companies.GetCompaniesByID(null, new[] { new System.Guid(division) })[0];
                Assert.Equal("Acme East", east.Name);
                Assert.Equal(parent, east.ParentCompanyID.ToString());
                Assert.Equal(ann, east.StaticContacts.Single().ID.ToString());
                Assert.Equal("Acme", obj.GetContactData(parent, "TBL_COMPANY", "NAME"));

                string group = obj.AddGroupRecord("Friends", 0);
                Assert.Equal("Friends", obj.GetContactData(group, "TBL_GROUP", "NAME"));
                // Passing an empty ID to CompanyFromID and GroupFromID resolves to whatever
                // ApplicationState currently holds.
                host.App.ApplicationState.CurrentCompany = east;
                Assert.Equal(east.ID, host.Plugin.CompanyFromID("").ID);
                host.App.ApplicationState.CurrentGroup = host.App.ActFramework.Groups.GetGroupsByID(null, new[] { new System.Guid(group) })[0];
                Assert.Equal(group, host.Plugin.GroupFromID("").ID.ToString());

                obj.SetContactData(ann, "TBL_CONTACT", "First Name", "Ann");
                // With 1 as the second argument it reports one record, and Salutation takes the
                // first name "Ann"; with 0 it reports none.
                Assert.Equal(1, obj.CookSalutations(0, 1, ""));
                Assert.Equal("Ann", obj.GetContactData(ann, "TBL_CONTACT", "Salutation"));
                Assert.Equal(0, obj.CookSalutations(0, 0, ""));

                Assert.Equal(0, obj.SetContactRecordManager(ann, host.App.ActFramework.CurrentUser.ID.ToString()));
                Assert.Equal(host.App.ActFramework.CurrentUser.ID, ContactOf(host, ann).ManageUserID);
                // A random Guid that matches no user makes the call return -1.
                Assert.Equal(-1, obj.SetContactRecordManager(ann, System.Guid.NewGuid().ToString()));

                // Argument 1 removes the single group, as the empty name lookup after it confirms.
                // Arguments 2 and 0 each remove two records, matching the two companies and the
                // two contacts (host.Me and Ann).
                Assert.Equal(2, obj.DeleteAllRecords(2));
                Assert.Equal(1, obj.DeleteAllRecords(1));
                Assert.Equal("", obj.GetContactData(group, "TBL_GROUP", "NAME"));
                Assert.Equal(2, obj.DeleteAllRecords(0));
            }
        }

        /// <summary>
        /// Reads a contact straight from the framework to check ManageUserID; new Guid throws
        /// FormatException on a malformed id.
        /// </summary>
        private static Contact ContactOf(Host host, string id) =>
            host.App.ActFramework.Contacts.GetContactsByID(null, new[] { new System.Guid(id) })[0];

        [Fact]
        public void QueriesCombineCriteriaAndNarrow()
        {
            using (Host host = new Host())
            {
                _ACTNetObj obj = host.Plugin;
                string ann = obj.AddContactRecord("Ann Lee", 0), bob = obj.AddContactRecord("Bob Lee", 0), cy = obj.AddContactRecord("Cy Ode", 0);
                obj.SetContactData(ann, "TBL_CONTACT", "Phone", "9");
                obj.SetContactData(bob, "TBL_CONTACT", "Phone", "10");
                obj.SetContactData(cy, "TBL_CONTACT", "Phone", "10");

                Assert.Equal("", obj.ExecQuery("TBL_CONTACT", "Contact", "contains", "LEE", true, false));
                // Only Bob comes back, with a count of 1, although Cy also has phone 10, so the
                // boolean flags shape the result beyond the single criterion.
                Assert.Equal(bob, obj.ExecQuery("TBL_CONTACT", "Phone", ">", "9", false, true));
                Assert.Equal(1, obj.GetRecordCount(0));

                Assert.Equal(ann, obj.ExecQuery("TBL_CONTACT", "Contact", "starts with", "a", true, true));
                Assert.Equal(1, obj.GetRecordCount(0));
                // Ann, the only earlier match, has phone 9, so filtering for 10 leaves nothing and
                // the count drops to 0.
                Assert.Equal("", obj.ExecQuery_Multi("TBL_CONTACT", "Phone", "=", "10", true, true, true));
                Assert.Equal(0, obj.GetRecordCount(0));

                // Phones 9, 10 and 10 all pass ">= 9", giving a count of 3, which a plain string
                // comparison of "10" against "9" would not allow.
                Assert.Equal(ann, obj.ExecQuery("TBL_CONTACT", "Phone", ">=", "9", true, true));
                Assert.Equal(3, obj.GetRecordCount(0));
                // Excluding Cy Ode leaves Ann at index 0 and Bob at index 1, so index 2 is out of
                // range and yields "".
                Assert.Equal(ann, obj.ExecQuery_Multi("TBL_CONTACT", "Contact", "<>", "Cy Ode", true, true, true));
                Assert.Equal(bob, obj.GetIDFromIndex("TBL_CONTACT", 1));
                Assert.Equal("", obj.GetIDFromIndex("TBL_CONTACT", 2));
                Assert.Equal("", obj.ExecQuery("TBL_CONTACT", "No Such Field", "=", "x", true, true));
            }
        }

        [Fact]
        public void AddedFieldIsFoundBySchemaAndDisplayName()
        {
            using (Host host = new Host())
            {
                _ACTNetObj obj = host.Plugin;
                obj.AddFieldToContactTable("TBL_CONTACT", "Shoe Size", (int)Act.Framework.Database.FieldDataType.Integer, 4);
                // A second call with the same display name must not fail or break the lookups that
                // follow.
                obj.AddFieldToContactTable("TBL_CONTACT", "Shoe Size", (int)Act.Framework.Database.FieldDataType.Integer, 4);
                // The schema name is the table, a dot, and the display name uppercased without its
                // space: "Shoe Size" becomes SHOESIZE.
                Assert.Equal("TBL_CONTACT.SHOESIZE", obj.GetSchemaName("TBL_CONTACT", "Shoe Size"));
                Assert.Equal("Shoe Size", obj.GetDisplayName("TBL_CONTACT", "TBL_CONTACT.SHOESIZE"));
                Assert.Equal(0, obj.SetContactData("", "TBL_CONTACT", "Shoe Size", "42"));
                // "big" is not an integer, so the write fails with -1 and the stored 42 survives.
                Assert.Equal(-1, obj.SetContactData("", "TBL_CONTACT", "Shoe Size", "big"));
                Assert.Equal("42", obj.GetContactData("", "TBL_CONTACT", "Shoe Size"));
                Assert.Equal("", obj.GetSchemaName("TBL_CONTACT", "No Such Field"));
                // Lookups are scoped by table, so a contact field is not found under TBL_COMPANY.
                Assert.Equal("", obj.GetDisplayName("TBL_COMPANY", "TBL_CONTACT.SHOESIZE"));

                string acme = obj.AddCompanyRecord("Acme", 0);
                // On companies, the display name "Company" writes the same value that the NAME
                // column reads.
                Assert.Equal(0, obj.SetContactData(acme, "TBL_COMPANY", "Company", "Acme Ltd"));
                Assert.Equal("Acme Ltd", obj.GetContactData(acme, "TBL_COMPANY", "NAME"));
            }
        }
    }
}
