/*
 * Checks the state a new Host starts in: an Organizer tab filled by a docked WebBrowser, and
 * contact fields that round-trip through the plugin. An empty ID reads the same contact that
 * host.Me names, and unknown fields fail with -1 on write and an empty string on read.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CS_ACTXNet2006.Tests
{
    public class StartTests
    {
        [Fact]
        public void LogOnAndContactDetailViewPutsOrganizerTabWithBrowser()
        {
            using (Host host = new Host())
            {
                // Single throws unless exactly one tab is titled Organizer, so a duplicate tab
                // also fails the test.
                TabPage page = host.Tabs.TabPages.Cast<TabPage>().Single(p => p.Text == "Organizer");
                Assert.IsType<WebBrowser>(page.Controls[0]);
                Assert.Equal(DockStyle.Fill, page.Controls[0].Dock);
            }
        }

        [Fact]
        public void SetThenGetContactDataRoundTripsAndUnknownFieldFails()
        {
            using (Host host = new Host())
            {
                string id = host.Me.ID.ToString();
                Assert.Equal(0, host.Plugin.SetContactData(id, "TBL_CONTACT", "City", "Lisbon"));
                Assert.Equal("Lisbon", host.Plugin.GetContactData(id, "TBL_CONTACT", "City"));
                // The empty ID reads the host's own contact, which returns the value just written.
                Assert.Equal("Lisbon", host.Plugin.GetContactData("", "TBL_CONTACT", "City"));
                Assert.Equal(-1, host.Plugin.SetContactData(id, "TBL_CONTACT", "No Such Field", "x"));
                Assert.Equal("", host.Plugin.GetContactData(id, "TBL_CONTACT", "No Such Field"));
            }
        }
    }
}
