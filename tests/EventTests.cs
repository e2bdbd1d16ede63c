/*
 * Drives the host's events through the Host harness and checks two things: what the plug-in writes
 * to the trace, and how it treats its Organizer tab. Each test builds a fresh Host, which loads
 * the plug-in, logs on and opens a contact detail view. The test then plays host actions such as
 * record changes, view reloads, a database lock, log-off and shut-down. Afterwards it reads
 * host.Messages, the collected trace text, or the view's TabControl. The expected messages are
 * lines that begin with doWBScript, an event name and a colon, followed by IDs.
 */
using System.Linq;
using System.Windows.Forms;
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Xunit;

namespace CS_ACTXNet2006.Tests
{
    public class EventTests
    {
        /// <summary>
        /// Returns the view's page titled Organizer, or null when there is none; SingleOrDefault
        /// throws if two pages carry that title, so every lookup also checks that the tab was not
        /// added twice.
        /// </summary>
        private static TabPage Organizer(Host host) => host.Tabs.TabPages.Cast<TabPage>().SingleOrDefault(p => p.Text == "Organizer");

        [Fact]
        public void HostEventsReachThePageAsMessages()
        {
            using (Host host = new Host())
            {
                Contact other = host.NewContact("Sam Sample");
                host.App.ApplicationState.CurrentContact = other;
                Assert.Contains("doWBScript ContactChanged:" + other.ID, host.Messages);

                other.Update();
                Assert.Contains("doWBScript ContactUpdated:" + other.ID, host.Messages);

                // With no date and no attachment, this history is the new contact's only one, so
                // GetHistories(other)[0] is it; the expected message carries the contact ID, a
                // semicolon and that history's ID.
                host.Plugin.AddHistory("TBL_CONTACT", null, "Called", "", other.ID.ToString(), "");
                string historyId = host.App.ActFramework.Histories.GetHistories(other)[0].ID.ToString();
                Assert.Contains("doWBScript NewHistory:" + other.ID + ";" + historyId, host.Messages);

                Group group = host.App.ActFramework.Groups.CreateGroup();
                host.App.ApplicationState.CurrentGroup = group;
                // Only the text up to the colon is checked, so any ID that follows is accepted.
                Assert.Contains("doWBScript GroupChanged:", host.Messages);
                Company company = host.App.ActFramework.Companies.CreateCompany();
                host.App.ApplicationState.CurrentCompany = company;
                Assert.Contains("doWBScript CompanyChanged:", host.Messages);

                // Split('\n') leaves the '\r' of AppendLine's Windows line ends in place, which
                // StartsWith does not mind; the count is taken just before the refresh, so the
                // assert below fails if RefreshView sends another ContactChanged line.
                int sent = host.Messages.Split('\n').Count(l => l.StartsWith("doWBScript ContactChanged:"));
                host.Plugin.RefreshView();
                Assert.Equal(sent, host.Messages.Split('\n').Count(l => l.StartsWith("doWBScript ContactChanged:")));
            }
        }

        [Fact]
        public void TabPositionIsKeptOverUnloadAndDisposedTabIsRebuilt()
        {
            using (Host host = new Host())
            {
                TabPage page = Organizer(host);
                host.Tabs.TabPages.Remove(page);
                host.Tabs.TabPages.Insert(1, page);
                // Moves Organizer to position 1 and selects position 2, the state the plug-in is
                // expected to restore once the view is rebuilt.
                host.Tabs.SelectedIndex = 2;

                // ShowView unloads and disposes the old view and builds a new one with a fresh
                // TabControl, so host.Tabs now reads a different control.
                host.App.ShowView("Act.UI.IContactDetailView");
                Assert.Equal(1, host.Tabs.TabPages.IndexOf(Organizer(host)));
                Assert.Equal(2, host.Tabs.SelectedIndex);

                // Disposing a WinForms control removes it from its parent, so the page vanishes
                // without any view unload; the contact change below is what is expected to bring
                // it back at position 1.
                Organizer(host).Dispose();
                Assert.Null(Organizer(host));
                host.App.ApplicationState.CurrentContact = host.NewContact("Sam Sample");
                Assert.Equal(1, host.Tabs.TabPages.IndexOf(Organizer(host)));
            }
        }

        [Fact]
        public void LockAndLogoffStopMessagesAndDataCalls()
        {
            using (Host host = new Host())
            {
                Contact me = host.Me;
                host.App.ApplicationState.CurrentContact = me;
                // While the database is locked exclusively, an update is expected to give no
                // message and GetContactData an empty string; the whole trace is searched, so any
                // earlier ContactUpdated line would also fail this check.
                host.App.ActFramework.Database.Lock(DatabaseLockType.Exclusive);
                me.Update();
                Assert.DoesNotContain("ContactUpdated:", host.Messages);
                Assert.Equal("", host.Plugin.GetContactData("", "TBL_CONTACT", "Contact"));
                host.App.ActFramework.Database.Lock(DatabaseLockType.None);
                me.Update();
                Assert.Contains("doWBScript ContactUpdated:" + me.ID, host.Messages);

                // The control is kept before LogOff because LogOff closes the view, after which
                // host.Tabs would find no CurrentView to read.
                TabControl tabs = host.Tabs;
                host.App.LogOff();
                Assert.DoesNotContain(tabs.TabPages.Cast<TabPage>(), p => p.Text == "Organizer");
                // Only text written after this point is checked, since the messages from before
                // log-off stay in the trace.
                int before = host.Messages.Length;
                me.Update();
                host.App.ApplicationState.CurrentContact = host.NewContact("Sam Sample");
                Assert.DoesNotContain("doWBScript", host.Messages.Substring(before));
                // A stored note gives 1, so 0 here shows the call had no effect after log-off.
                Assert.Equal(0, host.Plugin.AddNote("TBL_CONTACT", null, "text", "", me.ID.ToString(), ""));
            }
        }

        [Fact]
        public void ShutDownStopsDataCalls()
        {
            using (Host host = new Host())
            {
                // Exit only raises ShutDown; the view stays open and the user stays logged on, so
                // the zero results below are expected from that event alone.
                host.App.Exit();
                Assert.Equal(0, host.Plugin.AddNote("TBL_CONTACT", null, "text", "", host.Me.ID.ToString(), ""));
                Assert.Equal(0, host.Plugin.GetActivityCount("TBL_CONTACT", ""));
            }
        }
    }
}
