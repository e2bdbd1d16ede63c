/*
 * Answers COM callers' questions about the session (database, user, role, version, view), creates,
 * updates and deletes contact, group and company records, runs simple field queries and adds or
 * looks up fields. A query is built up over several ExecQuery_Multi calls: criteria collect in
 * QueryCriteria until a call with bExec tests them against every record of the table, and the
 * matching IDs are kept in QueryResult, which GetRecordCount and GetIDFromIndex read by index. The
 * create, delete-all, salutation and query methods do nothing until bLoaded is set by the
 * Organizer tab, while the session getters only need OnLoad to have set ACTAPP. Failures are
 * logged and reported as "", 0 or -1.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Act.UI;
using Act.Framework.ComponentModel;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.Entities;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Users;
using Act.Shared.Collections;

namespace CS_ACTXNet2006
{
    public partial class ACTXNetClass1 : IPlugin
    {
        // ExecQuery's criteria, each { display name, operator, value }, and the IDs it found last.
        private List<string[]> QueryCriteria = new List<string[]>();
        /// <summary>
        /// Replaced as a whole by each executed query, even with an empty list, so the readers
        /// always see the latest run; with bNarrow it is also the filter for the next run.
        /// </summary>
        private List<string> QueryResult = new List<string>();

        //***************************************************************************
        //* 
        //* Session 
        //* 
        //***************************************************************************
        public string GetDBName()
        {
            SafeDebugWriteln("GetDBName \r\n");
            // Returns "" before OnLoad has kept the application.
            if (ACTAPP == null) return "";
            return ACTAPP.ActFramework.Database.Name;
        }

        /// <summary> The logged-on user, null when none </summary>
        private User LoggedOnUser()
        {
            // Callers treat null as no user and return "".
            if (ACTAPP == null) return null;
            return ACTAPP.ActFramework.CurrentUser;
        }

        public string GetUserName()
        {
            SafeDebugWriteln("GetUserName \r\n");
            User u = LoggedOnUser();
            if (u == null) return "";
            return u.DisplayName;
        }

        public string GetUserRole()
        {
            SafeDebugWriteln("GetUserRole \r\n");
            User u = LoggedOnUser();
            if (u == null) return "";
            // Returns the name of the user's role rather than its ID.
            return u.Role.Name;
        }

        /// <summary> The logged-on user's ID; sTable is not used </summary>
        public string GetCurrentUser(string sTable)
        {
            SafeDebugWriteln("GetCurrentUser \r\n");
            User u = LoggedOnUser();
            if (u == null) return "";
            return u.ID.ToString();
        }

        public string GetACTVer()
        {
            SafeDebugWriteln("GetACTVer \r\n");
            if (ACTAPP == null) return "";
            return ACTAPP.Version;
        }

        public string GetCurrentView()
        {
            SafeDebugWriteln("GetCurrentView \r\n");
            // This is the same view name that ViewLoaded compares with the four detail views.
            if (ACTAPP == null) return "";
            return ACTAPP.CurrentViewName;
        }

        /// <summary> Moves the Organizer tab to index newpos; -1 when there is no tab or newpos is out of range </summary>
        public int SetTabPos(int newpos)
        {
            SafeDebugWriteln("SetTabPos " + newpos + "\r\n");
            // newpos must be below the page count, which includes the Organizer tab itself; after
            // the removal that count drops by one, so newpos is still a valid place to insert.
            // Example: with five pages, newpos 4 puts the tab last.
            if (ACTTabControl == null || newpos < 0 || newpos >= ACTTabControl.TabPages.Count) return -1;
            // Only the first of the plug-in's pages still on the control is moved, and -1 means
            // none of them is there.
            foreach (TabPage tp in TabArray)
            {
                if (ACTTabControl.TabPages.Contains(tp))
                {
                    ACTTabControl.TabPages.Remove(tp);
                    ACTTabControl.TabPages.Insert(newpos, tp);
                    return 0;
                }
            }
            return -1;
        }

        public void SaveCurrentRecord(string sTable)
        {
            SafeDebugWriteln("SaveCurrentRecord " + sTable + "\r\n");
            try
            {
                MutableEntity me = CurrentRecord(sTable);
                // When there is no current record for the table, nothing is saved and nothing is
                // reported.
                if (me != null) me.Update();
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT SaveCurrentRecord: " + ex.Message + "\r\n");
            }
        }

        //***************************************************************************
        //* 
        //* Records 
        //* 
        //***************************************************************************
        /// <summary> Creates and saves the contact with full name NewName; returns its ID, "" for no name </summary>
        public string AddContactRecord(string NewName, int iDB)
        {
            SafeDebugWriteln("AddContactRecord " + NewName + "\r\n");
            // iDB is not used; a missing or empty name returns "" without creating anything.
            if (!bLoaded || NewName == null || NewName.Length <= 0) return "";
            try
            {
                Contact C = ACTAPP.ActFramework.Contacts.CreateContact();
                C.FullName = NewName;
                C.Update();
                return C.ID.ToString();
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT AddContactRecord: " + ex.Message + "\r\n");
                return "";
            }
        }

        public string AddCompanyRecord(string NewName, int iDB)
        {
            SafeDebugWriteln("AddCompanyRecord " + NewName + "\r\n");
            // Passes null for the contact and parent names, so only the company itself is meant to
            // be created.
            return AddCompanyRecordFromContact(null, null, NewName, iDB);
        }

        public string AddGroupRecord(string NewName, int iDB)
        {
            SafeDebugWriteln("AddGroupRecord " + NewName + "\r\n");
            if (!bLoaded || NewName == null || NewName.Length <= 0) return "";
            try
            {
                Group G = ACTAPP.ActFramework.Groups.CreateGroup();
                G.Name = NewName;
                G.Update();
                return G.ID.ToString();
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT AddGroupRecord: " + ex.Message + "\r\n");
                return "";
            }
        }

        /// <summary>
        /// Creates company NewName, a division of the company named sParentCompany when there is one,
        /// and adds the contact whose full name is sContactName to it; returns the new company's ID.
        /// </summary>
        public string AddCompanyRecordFromContact(string sContactName, string sParentCompany, string NewName, int iDB)
        {
            SafeDebugWriteln("AddCmpFromCon " + sContactName + ", " + sParentCompany + ", " + NewName + "\r\n");
            if (!bLoaded || NewName == null || NewName.Length <= 0) return "";
            try
            {
                Company Cmp = ACTAPP.ActFramework.Companies.CreateCompany();
                Cmp.Name = NewName;
                // The parent is the first company whose name matches exactly; with no match,
                // ParentCompanyID is left unset.
                foreach (Company parent in ACTAPP.ActFramework.Companies.GetCompanies(null))
                {
                    if (parent.Name == sParentCompany)
                    {
                        Cmp.ParentCompanyID = parent.ID;
                        break;
                    }
                }
                // The company is saved before any contact is attached, so if the contact step
                // throws, the company stays saved while the method returns "".
                Cmp.Update();
                // The first contact whose full name matches exactly is added as a static member
                // and saved by a second Update; with no match the company keeps no contacts.
                foreach (Contact C in ACTAPP.ActFramework.Contacts.GetContacts(null))
                {
                    if (C.FullName == sContactName)
                    {
                        Cmp.AppendStaticContacts(ACTAPP.ActFramework.Contacts.GetContactAsContactList(C));
                        Cmp.Update();
                        break;
                    }
                }
                return Cmp.ID.ToString();
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT AddCompanyRecordFromContact: " + ex.Message + "\r\n");
                return "";
            }
        }

        /// <summary> Deletes every record of table 0 (contacts), 1 (groups) or 2 (companies); returns how many </summary>
        public int DeleteAllRecords(int iTable)
        {
            SafeDebugWriteln("DeleteAllRecords " + iTable + "\r\n");
            string sTable;
            int iCnt = 0;
            if (!bLoaded) return 0;
            // 0 is contacts, 1 is groups and 2 is companies; any other number returns 0 without
            // deleting.
            switch (iTable)
            {
                case 0: sTable = "TBL_CONTACT"; break;
                case 1: sTable = "TBL_GROUP"; break;
                case 2: sTable = "TBL_COMPANY"; break;
                default: return 0;
            }
            try
            {
                foreach (MutableEntity me in TableRecords(sTable))
                {
                    me.Delete();
                    iCnt++;
                }
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT DeleteAllRecords: " + ex.Message + "\r\n");
            }
            // If a Delete throws, deleting stops, and the number already deleted is returned.
            return iCnt;
        }

        public int SetContactRecordManager(string sid, string rm_id)
        {
            SafeDebugWriteln("SetContactRecordManager " + sid + ", " + rm_id + "\r\n");
            try
            {
                Contact C = ContactFromID(sid);
                User um = MakeACTUser(rm_id);
                // -1 when either the contact or the user for rm_id cannot be found, before
                // anything is changed.
                if (C == null || um == null) return -1;
                C.ManageUserID = um.ID;
                C.Update();
                return 0;
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT SetContactRecordManager: " + ex.Message + "\r\n");
                return -1;
            }
        }

        /// <summary>
        /// Sets the Salutation of the current contact (iScope 0) or of every contact to its first
        /// name; returns how many were set. iOptions and sidStatus are not used.
        /// </summary>
        public int CookSalutations(int iOptions, int iScope, string sidStatus)
        {
            SafeDebugWriteln("CookSalutations " + iScope + "\r\n");
            int iCnt = 0;
            if (!bLoaded) return 0;
            try
            {
                DBFieldDescriptor fdFirst = FieldByDisplayName("TBL_CONTACT", "First Name");
                DBFieldDescriptor fdSalutation = FieldByDisplayName("TBL_CONTACT", "Salutation");
                ContactList cl;
                // iScope 0 covers the current contact alone, and any other value covers every
                // contact.
                if (iScope == 0)
                    cl = ACTAPP.ActFramework.Contacts.GetContactAsContactList(ACTAPPState.CurrentContact);
                else
                    cl = ACTAPP.ActFramework.Contacts.GetContacts(null);
                foreach (Contact C in cl)
                {
                    string sFirst = Convert.ToString(fdFirst.GetValue(C));
                    // Contacts with an empty first name are skipped and not counted. Example: a
                    // first name of "Sam" becomes the salutation "Sam".
                    if (sFirst.Length <= 0) continue;
                    fdSalutation.SetValue(C, sFirst);
                    C.Update();
                    iCnt++;
                }
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT CookSalutations: " + ex.Message + "\r\n");
            }
            return iCnt;
        }

        //***************************************************************************
        //* 
        //* Queries 
        //* 
        //***************************************************************************
        public string ExecQuery(string sTable, string sFieldName, string sOp, string sFieldValue, bool bInitial, bool bExec)
        {
            // The single-call form never narrows, so each executed query searches the whole table.
            return ExecQuery_Multi(sTable, sFieldName, sOp, sFieldValue, bInitial, bExec, false);
        }

        /// <summary>
        /// Adds the criterion (field by display name, operator, value), a new list when bInitial.
        /// With bExec, the records of sTable that meet all criteria, and with bNarrow were in the
        /// last result too, become the result; returns the first one's ID.
        /// </summary>
        public string ExecQuery_Multi(string sTable, string sFieldName, string sOp, string sFieldValue, bool bInitial, bool bExec, bool bNarrow)
        {
            SafeDebugWriteln("ExecQuery " + sTable + ", " + sFieldName + " " + sOp + " " + sFieldValue + "\r\n");
            // Checked before the criterion is stored, so calls made before the tab exists leave
            // QueryCriteria untouched.
            if (!bLoaded) return "";
            if (bInitial) QueryCriteria.Clear();
            // Criteria pile up across calls. Example: (Last Name, =, Smith, bInitial true, bExec
            // false) returns "", and then (City, =, Boston, false, true) runs both criteria
            // together.
            QueryCriteria.Add(new string[] { sFieldName, sOp, sFieldValue });
            if (!bExec) return "";
            try
            {
                List<string> found = new List<string>();
                List<DBFieldDescriptor> fields = new List<DBFieldDescriptor>();
                // Display names are resolved once per run; an unknown name gives null, that
                // criterion then fails for every record, and the result is empty.
                foreach (string[] crit in QueryCriteria)
                    fields.Add(FieldByDisplayName(sTable, crit[0]));
                foreach (MutableEntity me in TableRecords(sTable))
                {
                    // With bNarrow a record has to be in the previous result as well, and IDs are
                    // compared as strings.
                    bool bMatch = !bNarrow || QueryResult.Contains(me.ID.ToString());
                    for (int i = 0; i < QueryCriteria.Count; i++)
                    {
                        // Because && short-circuits, once one criterion fails the later fields of
                        // that record are not read.
                        bMatch = bMatch && fields[i] != null &&
                            MeetsCriterion(Convert.ToString(fields[i].GetValue(me)), QueryCriteria[i][1], QueryCriteria[i][2]);
                    }
                    if (bMatch) found.Add(me.ID.ToString());
                }
                // Assigned only after the loop, so an exception keeps the previous result in
                // place.
                QueryResult = found;
                if (found.Count <= 0) return "";
                // Only the first ID is returned, and the rest are reached through GetIDFromIndex.
                return found[0];
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT ExecQuery: " + ex.Message + "\r\n");
                return "";
            }
        }

        /// <summary> Text compares without case; numbers, then dates, compare as such when both sides parse </summary>
        private bool MeetsCriterion(string sValue, string sOp, string sCriterion)
        {
            double dValue, dCriterion;
            DateTime dtValue, dtCriterion;
            int iCmp;
            if (sCriterion == null) sCriterion = "";
            // Numbers are tried first, then dates, then text; both sides must parse, using the
            // current culture. Example: "10" against "9" compares as 10 > 9, whereas the text
            // comparison would put "10" before "9".
            if (double.TryParse(sValue, out dValue) && double.TryParse(sCriterion, out dCriterion))
                iCmp = dValue.CompareTo(dCriterion);
            else if (DateTime.TryParse(sValue, out dtValue) && DateTime.TryParse(sCriterion, out dtCriterion))
                iCmp = dtValue.CompareTo(dtCriterion);
            else
                iCmp = String.Compare(sValue, sCriterion, true);
            // The operator is lower-cased, so "Contains" and "contains" both work, and an unknown
            // operator makes the criterion false.
            switch (sOp.ToLower())
            {
                case "=": return iCmp == 0;
                case "<>": return iCmp != 0;
                case "<": return iCmp < 0;
                case ">": return iCmp > 0;
                case "<=": return iCmp <= 0;
                case ">=": return iCmp >= 0;
                // contains and starts with always compare the raw text without case, even when
                // both sides are numbers.
                case "contains": return sValue.ToLower().Contains(sCriterion.ToLower());
                case "starts with": return sValue.ToLower().StartsWith(sCriterion.ToLower());
            }
            return false;
        }

        /// <summary> The number of records the last query found </summary>
        public int GetRecordCount(int iDB)
        {
            SafeDebugWriteln("GetRecordCount \r\n");
            // iDB is not used, and the count is 0 before any query has run.
            return QueryResult.Count;
        }

        /// <summary> The ID at zero-based iRec of the last query's result, "" outside it </summary>
        public string GetIDFromIndex(string sTable, int iRec)
        {
            SafeDebugWriteln("GetIDFromIndex " + iRec + "\r\n");
            // sTable is not used, and an index outside the last result gives "".
            if (iRec < 0 || iRec >= QueryResult.Count) return "";
            return QueryResult[iRec];
        }

        /// <summary> The contacts, groups or companies, by table name </summary>
        private DataList<IData> TableRecords(string sTable)
        {
            // There is no check on ACTAPP here; the callers reach this only after their bLoaded
            // check.
            switch (sTable)
            {
                case "TBL_COMPANY": return ACTAPP.ActFramework.Companies.GetCompanies(null);
                case "TBL_GROUP": return ACTAPP.ActFramework.Groups.GetGroups(null);
                // Any other table name, including TBL_CONTACT, lists the contacts.
                default: return ACTAPP.ActFramework.Contacts.GetContacts(null);
            }
        }

        //***************************************************************************
        //* 
        //* Fields 
        //* 
        //***************************************************************************
        /// <summary> Adds the field sFieldName of type FDType and size FSize to sTable unless it exists </summary>
        public void AddFieldToContactTable(string sTable, string sFieldName, int FDType, int FSize)
        {
            SafeDebugWriteln("AddFieldToContactTable " + sTable + ", " + sFieldName + "\r\n");
            if (ACTAPP == null) return;
            try
            {
                // Works for any table despite its name; the field counts as existing when its
                // display name matches without case, and FDType is cast to FieldDataType without
                // being checked.
                if (FieldByDisplayName(sTable, sFieldName) == null)
                    ACTAPP.ActFramework.Fields.CreateField(sTable, sFieldName, (FieldDataType)FDType, FSize);
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT AddFieldToContactTable: " + ex.Message + "\r\n");
            }
        }

        /// <summary> The display name of the field whose schema name is sSchemaName, "" when none </summary>
        public string GetDisplayName(string sTable, string sSchemaName)
        {
            SafeDebugWriteln("GetDisplayName " + sTable + ", " + sSchemaName + "\r\n");
            foreach (DBFieldDescriptor fd in TableFields(sTable))
            {
                // The schema name is compared without case, and the first match wins.
                if (String.Compare(fd.Name, sSchemaName, true) == 0)
                    return fd.DisplayName;
            }
            return "";
        }
    }
}
