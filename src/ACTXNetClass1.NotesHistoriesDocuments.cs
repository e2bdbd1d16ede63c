/*
 * Gives COM callers read access to a record's notes and histories and to a contact's
 * opportunities, and lets them delete notes, edit opportunities, attach documents, remove
 * attachments and open up file permissions. Notes and histories find their record through
 * RecordFromID, which falls back to the current contact, company or group when no ID is given;
 * opportunities go through ContactOpportunities instead. Callers read lists by asking for a count
 * and then fetching one field at a zero-based index per call, and each fetch reloads the list from
 * the framework. Every public method logs its call, and every exception is caught, logged and
 * turned into a fallback return value instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

using Act.UI;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Histories;
using Act.Framework.MutableEntities;
using Act.Framework.Notes;
using Act.Framework.Opportunities;
using Act.Framework.Users;

namespace CS_ACTXNet2006
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public partial class ACTXNetClass1 : IPlugin, _ACTNetObj
    {
        /// <summary> The record of sTable with ID sID, the current one when sID is empty; null when none </summary>
        private MutableEntity RecordFromID(string sTable, string sID)
        {
            // Nothing is looked up until the Organizer tab has been created and bLoaded is set, so
            // before that every caller sees "no record" and returns its empty value.
            if (!bLoaded) return null;
            // A null or empty ID means the record that is current in the host's UI for that table.
            if (sID == null || sID.Length <= 0) return CurrentRecord(sTable);
            switch (sTable)
            {
                case "TBL_COMPANY": return CompanyFromID(sID);
                case "TBL_GROUP": return GroupFromID(sID);
                // Any table name other than TBL_COMPANY and TBL_GROUP, including TBL_CONTACT or a
                // misspelling, is treated as the contact table.
                default: return ContactFromID(sID);
            }
        }

        /// <summary> The user's ID with bRawID, else the user's name </summary>
        private string UserText(Guid userID, bool bRawID)
        {
            // Guid.ToString gives the hyphenated form, the same form the UniqueID fields return.
            if (bRawID) return userID.ToString();
            // Linear scan of all users; an ID that matches no user falls through to the "" below.
            foreach (User u in ACTAPP.ActFramework.Users.Users)
            {
                if (u.ID == userID) return u.DisplayName;
            }
            return "";
        }

        //***************************************************************************
        //* 
        //* Notes 
        //* 
        //***************************************************************************
        public int GetNoteCount(string sTable, string sID)
        {
            SafeDebugWriteln("GetNoteCount " + sTable + ", " + sID + "\r\n");
            try
            {
                MutableEntity me = RecordFromID(sTable, sID);
                // A return of 0 means either that there is no record or that the record has no
                // notes, and an exception also gives 0, so callers cannot tell these cases apart.
                if (me == null) return 0;
                return ACTAPP.ActFramework.Notes.GetNotes(me).Length;
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT GetNoteCount: " + ex.Message + "\r\n");
                return 0;
            }
        }

        /// <summary> Field sField of the record's note at zero-based ndx, oldest first </summary>
        public string GetNoteData(string sTable, string sID, string sField, bool bRawID, int ndx)
        {
            SafeDebugWriteln("GetNoteData " + sField + ", " + ndx + "\r\n");
            try
            {
                MutableEntity me = RecordFromID(sTable, sID);
                if (me == null) return "";
                // The notes are fetched again on every call, so indexes taken from an earlier
                // GetNoteCount shift if notes are added or deleted in between.
                Note[] notes = ACTAPP.ActFramework.Notes.GetNotes(me);
                // An index outside the list gives "" rather than an exception.
                if (ndx < 0 || ndx >= notes.Length) return "";
                Note n = notes[ndx];
                // Field names are matched exactly, with case, and any other name falls out of the
                // switch to the "" at the end.
                switch (sField)
                {
                    case "UniqueID": return n.ID.ToString();
                    case "Regarding": return n.Text;
                    // Dates are formatted with DateTime.ToString, so the text follows the current
                    // culture.
                    case "Date": return n.DisplayDate.ToString();
                    case "Create Date": return n.CreateDate.ToString();
                    case "Edit Date": return n.LastModified.ToString();
                    case "Attachment": return (n.Attachment == null) ? "" : n.Attachment.FileName;
                    case "Record Manager": return UserText(n.ManageUserID, bRawID);
                    // Flags are returned as "1" or "0", the same form SetOpportunityData reads
                    // back.
                    case "Private": return n.IsPrivate ? "1" : "0";
                }
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT GetNoteData: " + ex.Message + "\r\n");
            }
            return "";
        }

        /// <summary> Deletes all the record's notes, or with !bAll the newest; returns how many </summary>
        public int DeleteNotes(string sTable, string sID, bool bAll)
        {
            SafeDebugWriteln("DeleteNotes " + sTable + ", " + sID + "\r\n");
            int iCnt = 0;
            try
            {
                MutableEntity me = RecordFromID(sTable, sID);
                if (me == null) return 0;
                Note[] notes = ACTAPP.ActFramework.Notes.GetNotes(me);
                // Walks from the last note backwards, and without bAll the test iCnt == 0 ends the
                // loop after the first deletion, so only the note at the highest index is deleted.
                // Example: with three notes and bAll false, i = 2 is deleted, iCnt becomes 1, and
                // notes 0 and 1 are kept.
                for (int i = notes.Length - 1; i >= 0 && (bAll || iCnt == 0); i--)
                {
                    notes[i].Delete();
                    iCnt++;
                }
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT DeleteNotes: " + ex.Message + "\r\n");
            }
            // If a Delete throws, the number of notes already deleted is still returned.
            return iCnt;
        }

        //***************************************************************************
        //* 
        //* Histories 
        //* 
        //***************************************************************************
        public int GetHistoryCount(string sTable, string sID)
        {
            SafeDebugWriteln("GetHistoryCount " + sTable + ", " + sID + "\r\n");
            try
            {
                MutableEntity me = RecordFromID(sTable, sID);
                if (me == null) return 0;
                // As with notes, 0 covers no record, no histories and a failed lookup alike.
                return ACTAPP.ActFramework.Histories.GetHistories(me).Length;
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT GetHistoryCount: " + ex.Message + "\r\n");
                return 0;
            }
        }

        /// <summary> Field sField of the record's history at zero-based ndx, oldest first </summary>
        public string GetHistoryData(string sTable, string sID, string sField, bool bRawID, int ndx)
        {
            SafeDebugWriteln("GetHistoryData " + sField + ", " + ndx + "\r\n");
            try
            {
                MutableEntity me = RecordFromID(sTable, sID);
                if (me == null) return "";
                History[] histories = ACTAPP.ActFramework.Histories.GetHistories(me);
                // Histories are re-read on each call, and an index outside the list gives "".
                if (ndx < 0 || ndx >= histories.Length) return "";
                History h = histories[ndx];
                switch (sField)
                {
                    case "UniqueID": return h.ID.ToString();
                    case "Regarding": return h.Regarding;
                    case "Details": return h.Details;
                    case "Date": return h.StartTime.ToString();
                    // Type returns the name of the history's type, not an ID.
                    case "Type": return h.HistoryType.Name;
                    case "Attachment": return (h.Attachment == null) ? "" : h.Attachment.FileName;
                    case "Record Manager": return UserText(h.ManageUserID, bRawID);
                    case "Private": return h.IsPrivate ? "1" : "0";
                }
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT GetHistoryData: " + ex.Message + "\r\n");
            }
            return "";
        }

        //***************************************************************************
        //* 
        //* Opportunities 
        //* 
        //***************************************************************************
        /// <summary> The contact's opportunities, found as CreateOpportunityRecord finds them; null when none </summary>
        private OpportunityList ContactOpportunities(string sID)
        {
            // Only contacts carry opportunities here, so the sTable argument of the opportunity
            // methods is never consulted.
            Contact c = ContactFromID(sID);
            if (c == null) return null;
            OpportunityList opps = GetOpportunityList("Act.Framework.dll", c, "GetContactOpportunities");
            // The second method name is tried only when the first gives null.
            if (opps == null) opps = GetOpportunityList("Act.Framework.dll", c, "GetOpportunitiesByContact");
            return opps;
        }

        /// <summary> The stage named sStage among stgs, null when none </summary>
        private Stage StageFromName(Stage[] stgs, string sStage)
        {
            foreach (Stage stg in stgs)
            {
                // The match is exact and case-sensitive, and the first stage with that name wins.
                if (stg.Name == sStage) return stg;
            }
            return null;
        }

        /// <summary>
        /// Counts the contact's opportunities, and 0 also means that the contact or its list was
        /// not found.
        /// </summary>
        public int GetOpportunityCount(string sTable, string sID)
        {
            SafeDebugWriteln("GetOppCnt " + sID + "\r\n");
            try
            {
                OpportunityList opps = ContactOpportunities(sID);
                if (opps == null) return 0;
                return opps.Count;
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT GetOpportunityCount: " + ex.Message + "\r\n");
                return 0;
            }
        }

        public string GetOpportunityData(string sTable, string sID, string sField, int ndx)
        {
            SafeDebugWriteln("GetOppData " + sField + ", " + ndx + "\r\n");
            try
            {
                OpportunityList opps = ContactOpportunities(sID);
                // A missing list and an out-of-range index both give "".
                if (opps == null || ndx < 0 || ndx >= opps.Count) return "";
                Opportunity opp = opps[ndx];
                switch (sField)
                {
                    case "UniqueID": return opp.ID.ToString();
                    case "Name": return opp.Name;
                    // Status comes back as the enum member's name, which the Enum.Parse in
                    // SetOpportunityData accepts again.
                    case "Status": return opp.Status.ToString();
                    case "Stage": return (opp.Stage == null) ? "" : opp.Stage.Name;
                    case "Probability": return opp.Probability.ToString();
                    case "Close Date": return opp.EstimatedCloseDate.ToString();
                    case "Private": return opp.IsPrivate ? "1" : "0";
                }
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT GetOpportunityData: " + ex.Message + "\r\n");
            }
            return "";
        }

        /// <summary> Sets sField of the contact's opportunity at ndx and saves; returns its ID, "" on failure </summary>
        public string SetOpportunityData(string sTable, string sID, string sField, string sNewValue, int ndx)
        {
            SafeDebugWriteln("SetOppData " + sField + ", " + sNewValue + ", " + ndx + "\r\n");
            try
            {
                OpportunityList opps = ContactOpportunities(sID);
                if (opps == null || ndx < 0 || ndx >= opps.Count) return "";
                Opportunity opp = opps[ndx];
                switch (sField)
                {
                    case "Name": opp.Name = sNewValue; break;
                    // Enum.Parse with ignoreCase accepts a member name in any case or a numeric
                    // string; an unknown name throws, and the catch returns "" without saving.
                    case "Status": opp.Status = (OpportunityStatus)Enum.Parse(typeof(OpportunityStatus), sNewValue, true); break;
                    case "Stage":
                        // Stage names are looked up only among the stages of the first process,
                        // and a name that isn't found returns "" before anything is saved.
                        Stage stg = StageFromName(ACTAPP.ActFramework.StageManager.Processes[0].Stages, sNewValue);
                        if (stg == null) return "";
                        opp.Stage = stg;
                        break;
                    // Convert.ToInt32 here and DateTime.Parse below use the current culture and
                    // throw on text they cannot read, which ends in the catch.
                    case "Probability": opp.Probability = Convert.ToInt32(sNewValue); break;
                    case "Close Date": opp.EstimatedCloseDate = DateTime.Parse(sNewValue); break;
                    // Only exactly "1" makes the opportunity private; any other text clears the
                    // flag.
                    case "Private": opp.IsPrivate = (sNewValue == "1"); break;
                    // An unknown field name returns before Update, so nothing is saved.
                    default: return "";
                }
                // Reached only after one field was set, so each call saves at most one change.
                opp.Update();
                return opp.ID.ToString();
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT SetOpportunityData: " + ex.Message + "\r\n");
                return "";
            }
        }

        //***************************************************************************
        //* 
        //* Documents 
        //* 
        //***************************************************************************
        public int AttachDoc(string sFN, string sTitle, string sTable)
        {
            SafeDebugWriteln("AttachDoc " + sFN + ", " + sTitle + ", " + sTable + "\r\n");
            try
            {
                // The work is done by AddDocToDocumentTab; this returns 0 unless that call throws,
                // in which case it returns -1.
                AddDocToDocumentTab(sFN, sTitle, sTable);
                return 0;
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT AttachDoc: " + ex.Message + "\r\n");
                return -1;
            }
        }

        /// <summary>
        /// Takes sFN out of the current record's PicRefs list and deletes the record's histories
        /// that attach sFN; -1 when nothing held it.
        /// </summary>
        public int RemoveAttachment(string sFN, string sTable)
        {
            SafeDebugWriteln("RemoveAttachment " + sFN + ", " + sTable + "\r\n");
            bool bFound = false;
            // Checked before the try, so an unloaded plug-in reports -1 as if nothing held the
            // file.
            if (!bLoaded) return -1;
            try
            {
                // Works on the current record of sTable, not on a record chosen by ID.
                MutableEntity me = CurrentRecord(sTable);
                if (me == null) return -1;
                // PicRefs is found by display name without regard to case, and a table without
                // that field goes straight on to the histories.
                DBFieldDescriptor fd = FieldByDisplayName(sTable, "PicRefs");
                if (fd != null)
                {
                    // PicRefs holds file names separated by semicolons; Convert.ToString turns a
                    // null value into "", which splits into one empty entry.
                    List<string> refs = new List<string>(Convert.ToString(fd.GetValue(me)).Split(';'));
                    // Every exact, case-sensitive occurrence is removed. Example:
                    // "a.jpg;b.png;a.jpg" with sFN "a.jpg" is stored back as "b.png".
                    if (refs.RemoveAll(delegate(string s) { return s == sFN; }) > 0)
                    {
                        fd.SetValue(me, String.Join(";", refs.ToArray()));
                        bFound = true;
                    }
                }
                // Every history whose attachment has exactly this file name is deleted, not only
                // the first one.
                foreach (History h in ACTAPP.ActFramework.Histories.GetHistories(me))
                {
                    if (h.Attachment != null && h.Attachment.FileName == sFN)
                    {
                        h.Delete();
                        bFound = true;
                    }
                }
                // Update runs only when something was removed, and it saves the new PicRefs value.
                if (!bFound) return -1;
                me.Update();
                return 0;
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT RemoveAttachment: " + ex.Message + "\r\n");
                return -1;
            }
        }

        /// <summary> Gives Everyone full control of sFN; "" on success, else the error's message </summary>
        public string SetFileSecurityEx(string sFN)
        {
            SafeDebugWriteln("SetFileSecurityEx " + sFN + "\r\n");
            try
            {
                FileSecurity fs = File.GetAccessControl(sFN);
                // WorldSid is the well-known Everyone group; the allow rule is added to the file's
                // existing rules, and none of them are removed.
                fs.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    FileSystemRights.FullControl, AccessControlType.Allow));
                File.SetAccessControl(sFN, fs);
                return "";
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT SetFileSecurityEx: " + ex.Message + "\r\n");
                // The exception's message is returned so the caller can show it, while "" means
                // the rule was written.
                return ex.Message;
            }
        }
    }
}
