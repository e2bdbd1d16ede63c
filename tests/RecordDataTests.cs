/*
 * Exercises the plug-in's data calls on notes, histories, activities, opportunities, attached
 * documents and pictures, using a fresh Host for each test. Each test writes records through the
 * plug-in's _ACTNetObj calls, then reads them back field by field by contact ID and index. It also
 * checks the return codes for unknown IDs, out-of-range indexes and missing files. An empty
 * contact ID stands for the host's current contact, which Host sets to Me. Expected dates are
 * built with DateTime.ToString, so the expected text follows the culture the tests run under.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace CS_ACTXNet2006.Tests
{
    public class RecordDataTests
    {
        /// <summary>
        /// Makes an existing one-character file with a unique name ending in name, e.g. ".doc", for
        /// calls that need a real file; the file is left in the temp folder.
        /// </summary>
        private static string TempFile(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name);
            File.WriteAllText(path, "x");
            return path;
        }

        [Fact]
        public void NotesAreReadBackByIndexAndDeleted()
        {
            using (Host host = new Host())
            {
                _ACTNetObj obj = host.Plugin;
                string me = host.Me.ID.ToString(), user = host.App.ActFramework.CurrentUser.ID.ToString();
                // The second note names no contact, so it lands on the current contact, Me, and
                // takes the user's ID as record manager; both notes therefore count for me.
                Assert.Equal(1, obj.AddNote("TBL_CONTACT", "2026-01-02", "first", "", me, ""));
                Assert.Equal(1, obj.AddNote("TBL_CONTACT", null, "second", "/tmp/a.doc", "", user));
                Assert.Equal(2, obj.GetNoteCount("TBL_CONTACT", me));
                Assert.Equal("first", obj.GetNoteData("TBL_CONTACT", me, "Regarding", false, 0));
                // The date string is read as midnight of that day and given back in the local
                // DateTime format; index 0 is the note added first.
                Assert.Equal(new DateTime(2026, 1, 2).ToString(), obj.GetNoteData("TBL_CONTACT", me, "Date", false, 0));
                Assert.Equal("second", obj.GetNoteData("TBL_CONTACT", "", "Regarding", false, 1));
                Assert.Equal("/tmp/a.doc", obj.GetNoteData("TBL_CONTACT", me, "Attachment", false, 1));
                // With false, Record Manager gives the user's display name; with true, it gives
                // the user's ID.
                Assert.Equal("Pat Owner", obj.GetNoteData("TBL_CONTACT", me, "Record Manager", false, 1));
                Assert.Equal(user, obj.GetNoteData("TBL_CONTACT", me, "Record Manager", true, 1));
                Assert.Equal("0", obj.GetNoteData("TBL_CONTACT", me, "Private", false, 1));
                // Index 2 is past the two notes and an unknown contact ID counts zero; neither
                // call throws.
                Assert.Equal("", obj.GetNoteData("TBL_CONTACT", me, "Regarding", false, 2));
                Assert.Equal(0, obj.GetNoteCount("TBL_CONTACT", Guid.NewGuid().ToString()));

                // With false, one of the two notes is removed and "first" stays at index 0; with
                // true, below, both remaining notes go, so the result is 2 and the count then 0.
                Assert.Equal(1, obj.DeleteNotes("TBL_CONTACT", me, false));
                Assert.Equal("first", obj.GetNoteData("TBL_CONTACT", me, "Regarding", false, 0));
                obj.AddNote("TBL_CONTACT", null, "third", "", me, "");
                Assert.Equal(2, obj.DeleteNotes("TBL_CONTACT", me, true));
                Assert.Equal(0, obj.GetNoteCount("TBL_CONTACT", me));
            }
        }

        [Fact]
        public void HistoriesAreReadBack()
        {
            using (Host host = new Host())
            {
                _ACTNetObj obj = host.Plugin;
                string me = host.Me.ID.ToString(), user = host.App.ActFramework.CurrentUser.ID.ToString(), file = TempFile(".doc");
                // As with notes, the second history names no contact and falls to the current one;
                // its attachment is a real temp file whose path comes back unchanged.
                obj.AddHistory("TBL_CONTACT", "2026-03-04", "Called back", "", me, "");
                obj.AddHistory("TBL_CONTACT", null, "Sent offer", file, "", user);
                Assert.Equal(2, obj.GetHistoryCount("TBL_CONTACT", me));
                Assert.Equal("Called back", obj.GetHistoryData("TBL_CONTACT", me, "Regarding", false, 0));
                Assert.Equal(new DateTime(2026, 3, 4).ToString(), obj.GetHistoryData("TBL_CONTACT", me, "Date", false, 0));
                Assert.Equal("", obj.GetHistoryData("TBL_CONTACT", me, "Attachment", false, 0));
                Assert.Equal("Sent offer", obj.GetHistoryData("TBL_CONTACT", me, "Regarding", false, 1));
                Assert.Equal(file, obj.GetHistoryData("TBL_CONTACT", me, "Attachment", false, 1));
                Assert.Equal("Pat Owner", obj.GetHistoryData("TBL_CONTACT", me, "Record Manager", false, 1));
                // A negative index gives an empty string, just as an index past the end does.
                Assert.Equal("", obj.GetHistoryData("TBL_CONTACT", me, "Regarding", false, -1));
                Assert.Equal(0, obj.GetHistoryCount("TBL_CONTACT", Guid.NewGuid().ToString()));
            }
        }

        [Fact]
        public void ActivitiesAreCreatedCountedAndReadBack()
        {
            using (Host host = new Host())
            {
                _ACTNetObj obj = host.Plugin;
                string sam = host.NewContact("Sam Sample").ID.ToString();
                // CreateActivityRecord gives 0 on success and -1 for an unknown contact ID; the
                // second call uses the shorter variant and passes no end time.
                Assert.Equal(0, obj.CreateActivityRecord("TBL_CONTACT", sam, "", "Call Sam", "about the offer", "", "2026-05-06 10:00", "2026-05-06 11:00", "", 1));
                Assert.Equal(0, host.Plugin.CreateActivityRecord_simple("TBL_CONTACT", sam, "", "Send papers", "", "/tmp/scan.JPG", "2026-05-07", null, "", 5));
                Assert.Equal(2, obj.GetActivityCount("TBL_CONTACT", sam));
                // DOCS at index 0 gives the path passed to the second activity, while Regarding at
                // index 0 gives the first one, so DOCS is not read from the indexed activity
                // alone.
                Assert.Equal("/tmp/scan.JPG", obj.GetActivityData("TBL_CONTACT", sam, "DOCS", 0));
                Assert.Equal("Call Sam", obj.GetActivityData("TBL_CONTACT", sam, "Regarding", 0));
                Assert.Equal("Call", obj.GetActivityData("TBL_CONTACT", sam, "Type", 0));
                Assert.Equal("High", obj.GetActivityData("TBL_CONTACT", sam, "Priority", 0));
                // End Time gives the end string parsed to a DateTime; Scheduled With gives the
                // contact's full name.
                Assert.Equal(new DateTime(2026, 5, 6, 11, 0, 0).ToString(), obj.GetActivityData("TBL_CONTACT", sam, "End Time", 0));
                Assert.Equal("Sam Sample", obj.GetActivityData("TBL_CONTACT", sam, "Scheduled With", 0));
                Assert.Equal("Task", obj.GetActivityData("TBL_CONTACT", sam, "Type", 1));
                Assert.Equal("", obj.GetActivityData("TBL_CONTACT", sam, "Regarding", 2));
                Assert.Equal(-1, obj.CreateActivityRecord("TBL_CONTACT", Guid.NewGuid().ToString(), "", "x", "", "", null, null, "", 0));

                // Series names are joined by a comma and a space in creation order; with no series
                // the result is an empty string.
                Assert.Equal("", obj.GetActivitySeriesNames());
                host.App.ActFramework.ActivitySeries.CreateTemplate("Intro");
                host.App.ActFramework.ActivitySeries.CreateTemplate("Follow-up");
                Assert.Equal("Intro, Follow-up", obj.GetActivitySeriesNames());
                // A NEWSERIES call with series Intro returns 0 yet leaves the count at 2 and the
                // first activity's attachment empty, so it adds no activity to this contact and
                // does not put series.txt on the first one.
                Assert.Equal(0, obj.CreateActivityRecord("TBL_CONTACT", sam, "", "NEWSERIES", "", "series.txt", null, null, "Intro", 0));
                Assert.Equal(2, obj.GetActivityCount("TBL_CONTACT", sam));
                Assert.Equal("", obj.GetActivityData("TBL_CONTACT", sam, "Attachment", 0));

                // A record manager ID that is no user's makes a user of that contact, who cannot log on with no password.
                Assert.Equal(0, obj.CreateActivityRecord("TBL_CONTACT", sam, "", "Meet", "", "", null, null, sam, 0));
                // The user made this way takes the contact's full name as its display name.
                Assert.Contains(host.App.ActFramework.Users.Users, u => u.DisplayName == "Sam Sample");
                Assert.False(host.App.LogOn("Sam Sample", ""));
            }
        }

        [Fact]
        public void OpportunityIsCreatedFoundAgainReadAndChanged()
        {
            using (Host host = new Host())
            {
                _ACTNetObj obj = host.Plugin;
                string me = host.Me.ID.ToString();
                // CreateOpportunityRecord gives the opportunity's ID, or an empty string for an
                // unknown contact as the last assert shows; the status is matched regardless of
                // case, so "won" is stored as Won.
                string deal = obj.CreateOpportunityRecord("Deal", me, "won", "Proposal", 50, "2027-01-31", 1);
                Assert.NotEqual("", deal);
                // The same name and contact find the stored opportunity: its ID comes back, the
                // count stays 2, and the reads at index 0 show that the empty status, stage,
                // probability and date given here left the first call's values in place.
                Assert.Equal(deal, obj.CreateOpportunityRecord("Deal", me, "", "", 0, null, 0));
                // An unknown status, stage or date is no error: the record is made with status
                // Open and stage Prospect, the first stage listed by the host's stage manager.
                string other = obj.CreateOpportunityRecord("Other", me, "no such status", "no such stage", 10, "not a date", 0);
                Assert.Equal(2, obj.GetOpportunityCount("TBL_CONTACT", me));

                Assert.Equal(deal, obj.GetOpportunityData("TBL_CONTACT", me, "UniqueID", 0));
                Assert.Equal("Won", obj.GetOpportunityData("TBL_CONTACT", me, "Status", 0));
                Assert.Equal("Proposal", obj.GetOpportunityData("TBL_CONTACT", me, "Stage", 0));
                Assert.Equal("50", obj.GetOpportunityData("TBL_CONTACT", me, "Probability", 0));
                Assert.Equal(new DateTime(2027, 1, 31).ToString(), obj.GetOpportunityData("TBL_CONTACT", me, "Close Date", 0));
                Assert.Equal("1", obj.GetOpportunityData("TBL_CONTACT", me, "Private", 0));
                Assert.Equal("Open", obj.GetOpportunityData("TBL_CONTACT", me, "Status", 1));
                Assert.Equal("Prospect", obj.GetOpportunityData("TBL_CONTACT", me, "Stage", 1));

                // SetOpportunityData gives the changed opportunity's ID; an unknown stage, or an
                // index past the two records, gives an empty string.
                Assert.Equal(other, obj.SetOpportunityData("TBL_CONTACT", me, "Stage", "Closing", 1));
                Assert.Equal("Closing", obj.GetOpportunityData("TBL_CONTACT", me, "Stage", 1));
                Assert.Equal("", obj.SetOpportunityData("TBL_CONTACT", me, "Stage", "no such stage", 1));
                Assert.Equal("", obj.SetOpportunityData("TBL_CONTACT", me, "Name", "x", 2));
                Assert.Equal("", obj.GetOpportunityData("TBL_CONTACT", me, "Name", 2));
                Assert.Equal("", obj.CreateOpportunityRecord("Deal", Guid.NewGuid().ToString(), "", "", 0, null, 0));
            }
        }

        [Fact]
        public void DocumentIsAttachedThenRemoved()
        {
            using (Host host = new Host())
            {
                _ACTNetObj obj = host.Plugin;
                string doc = TempFile(".doc"), pic = TempFile(".jpg");
                // With kind Offer, AttachDoc puts the file on a history of the current contact;
                // with PARefs, the path is added to the contact's PicRefs field, a list split on
                // ';'.
                Assert.Equal(0, obj.AttachDoc(doc, "Offer", "TBL_CONTACT"));
                Assert.Equal(doc, obj.GetHistoryData("TBL_CONTACT", "", "Attachment", false, 0));
                Assert.Equal(0, obj.AttachDoc(pic, "PARefs", "TBL_CONTACT"));
                Assert.Contains(pic, obj.GetContactData("", "TBL_CONTACT", "PicRefs").Split(';'));

                // RemoveAttachment takes away the history or the PicRefs entry and gives 0;
                // removing the same file a second time gives -1.
                Assert.Equal(0, obj.RemoveAttachment(doc, "TBL_CONTACT"));
                Assert.Equal(0, obj.GetHistoryCount("TBL_CONTACT", ""));
                Assert.Equal(0, obj.RemoveAttachment(pic, "TBL_CONTACT"));
                Assert.Equal("", obj.GetContactData("", "TBL_CONTACT", "PicRefs"));
                Assert.Equal(-1, obj.RemoveAttachment(doc, "TBL_CONTACT"));
                // For a file that does not exist, SetFileSecurityEx gives a non-empty string.
                Assert.NotEqual("", obj.SetFileSecurityEx(doc + ".missing"));
            }
        }

        [Fact]
        public void PictureIsStoredAndReadBack()
        {
            using (Host host = new Host())
            {
                _ACTNetObj obj = host.Plugin;
                string png = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
                // A 7 by 5 PNG, so the size read back shows that the stored picture is this image.
                using (Bitmap bmp = new Bitmap(7, 5)) bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                // SetPictureData gives 0 for the field City and for a missing file, and 1 once a
                // Photo is stored; reading Photo afterwards gives a file path rather than image
                // data.
                Assert.Equal(0, obj.SetPictureData("City", png));
                Assert.Equal(0, obj.SetPictureData("Photo", png + ".missing"));
                Assert.Equal(1, obj.SetPictureData("Photo", png));
                string saved = obj.GetContactData("", "TBL_CONTACT", "Photo");
                // Image.FromFile keeps the file open until the image is disposed, hence the using.
                using (Image img = Image.FromFile(saved)) Assert.Equal(new Size(7, 5), img.Size);
            }
        }
    }
}
