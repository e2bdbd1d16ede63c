/*
 * Hooks the plug-in into host application events and writes data into the host database: field
 * values, pictures, notes, and document references on the current or an identified record. The
 * event handlers share the flags bLoaded, bViewLoaded, bSuppressEvent, bTabDestroyed and
 * bUnLocked, which decide whether a handler sends a script call through doWBScript (strings such
 * as "ContactChanged:" followed by an ID) or rebuilds the tab through CreateOrgTab. The write
 * methods pick a target record, either by ID or from ACTAPPState, look up a field descriptor by
 * its table-qualified name, convert the string value to the field's data type, and call Update to
 * store the change. AfterLogon subscribes HistoryCompleted to history creation. The contact change
 * handlers attach ContactUpdated to the current contact's Updated event and detach it from the
 * outgoing contact.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using Act.UI;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.SupplementalFiles;
using Act.Framework.Histories;
using Act.Framework.Groups;
using Act.Framework.Companies;
using Act.Framework.Notes;
using Act.Framework.Users;
using Act.Framework.MutableEntities;

using Act.Shared.Collections;

namespace CS_ACTXNet2006
{
	public partial class ACTXNetClass1 : IPlugin
	{
        /// <summary>
        /// Runs when a view unloads. It saves the tab control's selected index, both in the
        /// per-view field and in MasterIni under a section named by the view, and then, if the
        /// plug-in is loaded, takes the plug-in's own pages out of the host's tab control.
        /// </summary>
        private void ViewUnloaded(object Sender, ViewEventArgs e)
        {
            int i;
            // bViewLoaded is cleared before the null check. The changed handlers that test it
            // therefore stop sending script calls even when there is no tab control.
            bViewLoaded = false;
            SafeDebugWriteln("ViewUN " + "\r\n");
            if (ACTTabControl == null) return;
            // Only the four detail views keep their index in a field of their own. Any other view
            // name still writes SelectedIndex to MasterIni below.
            if (sViewName == "Act.UI.IContactDetailView")
                iContactTab = ACTTabControl.SelectedIndex;
            if (sViewName == "Act.UI.IGroupDetailView")
                iGroupTab = ACTTabControl.SelectedIndex;
            if (sViewName == "Act.UI.ICompanyDetailView")
                iCompanyTab = ACTTabControl.SelectedIndex;
            if (sViewName == "Act.UI.IOpportunityDetailView")
                iOpportunityTab = ACTTabControl.SelectedIndex;

            // The section is the view name, so each view keeps its own saved index. A TabControl
            // with no selected tab reports -1, and that value is written as "-1".
            MasterIni.WriteValue(sViewName, "SelectedIndex", Convert.ToString(ACTTabControl.SelectedIndex));

            if (!bLoaded)
                return;

            // Every page found writes the same "Index" key. When several TabArray pages are
            // present, only the position of the last one found remains in MasterIni.
            foreach (TabPage tp in TabArray)
            {
                if (ACTTabControl.Controls.Contains(tp))
                {
                    i = ACTTabControl.TabPages.IndexOf(tp);
                    // IndexOf returns -1 when the page is not in TabPages, and that value is
                    // stored as 0.
                    if (i < 0) i = 0;
                    MasterIni.WriteValue(sViewName, "Index", Convert.ToString(i));
                    // Removing from ACTTabControl.Controls is allowed inside this loop because the
                    // loop enumerates TabArray, not the control collection.
                    ACTTabControl.Controls.Remove(tp);
                }
            }
        }
        /// <summary>
        /// Removes every tab whose caption equals sTabCaption. The first pass takes the plug-in's
        /// pages, and the second takes any TabPage in the control with that text, including pages
        /// that are not in TabArray. Nothing happens when there is no tab control or the plug-in is
        /// not loaded.
        /// </summary>
        private void RemoveTab(string sTabCaption)
        {
            int i;
            SafeDebugWriteln("RemoveTab " + "\r\n");
            if (ACTTabControl == null) return;

            if (!bLoaded)
                return;

            // TabArray itself is left unchanged. Only the page's place in the host control is
            // removed.
            foreach (TabPage tp in TabArray)
            {
                if (tp.Text == sTabCaption)
                {
                    if (ACTTabControl.Controls.Contains(tp))
                        ACTTabControl.Controls.Remove(tp);
                }
            }
            // This loop enumerates a copy of ACTTabControl.Controls, so removing one matching page
            // does not skip the next.
            foreach (Control ctl in new System.Collections.ArrayList(ACTTabControl.Controls))
            {
                // The caption match is exact and case-sensitive, so a page captioned "Docs" is not
                // removed by a request for "docs".
                if ((ctl is TabPage) && (ctl.Text == sTabCaption))
                {
                    if (ACTTabControl.Controls.Contains(ctl))
                        ACTTabControl.Controls.Remove(ctl);
                }
            }
        }

        /// <summary>
        /// Attaches sDocFN to the current company, group or contact, depending on sTable; any other
        /// value of sTable is treated as TBL_CONTACT. When sDisplay is "PARefs", the file name is
        /// appended with a ';' separator to a memo field instead of being stored as a file
        /// attachment with a NoteFile history. An exception reaches the caller, so a failed attach
        /// is seen there.
        /// </summary>
        public void AddDocToDocumentTab(string sDocFN, string sDisplay, string sTable)
        {
            string currentValue = "";
            string sID = "";

            // RecordField starts as the contact table prefix and is rebuilt in each PARefs branch
            // as "<table>.<field name>".
            string RecordField = "TBL_CONTACT.";
            ContactFieldDescriptor fieldC = null;
            GroupFieldDescriptor fieldG = null;
            CompanyFieldDescriptor fieldO = null;

            Act.Framework.Database.FieldDataType fieldType;
            SafeDebugWriteln("AddDocToDocumentTab " + sDocFN + ", " + sDisplay + ", " + sTable + "\r\n");

            if (ACTAPP == null) return;

            // All three current records are read up front, but only the one that matches sTable is
            // used. The branch that runs dereferences its record without a null check, so a
            // missing current record throws, and the catch below hands that on to the caller.
            Contact aContact = ACTAPPState.CurrentContact;
            Group aGroup = ACTAPPState.CurrentGroup;
            GroupList Gl = null;
            Company aCompany = ACTAPPState.CurrentCompany;
            CompanyList Cl = null;
            Guid[] anIDArray;
            // The framework lookups take an array of IDs, so the one current record ID goes into a
            // single-element array.
            anIDArray = new Guid[1];


            try
            {
                switch (sTable)
                {
                    case "TBL_COMPANY":
                        // A null CurrentCompany throws here, before any lookup, and the outer
                        // catch passes that exception to the caller.
                        sID = aCompany.ID.ToString();
                        anIDArray[0] = new Guid(sID);
                        // The company list built here is handed to CreateHistory in the attachment
                        // branch, which links the new history to this company.
                        Cl = ACTAPP.ActFramework.Companies.GetCompaniesByID(null, anIDArray);

                        if (sDisplay == "PARefs")
                        {
                            // When no field name is stored yet, AddMemoFieldToTable runs first.
                            // The field name is read again after the call to build RecordField.
                            if (sCompanyPicRefsField.Length == 0)
                                AddMemoFieldToTable(sTable);
                            RecordField = sTable + "." + sCompanyPicRefsField;
                            fieldO = null;
                            try
                            {
                                // A failed lookup is swallowed here, so a missing field leads to
                                // the create-and-retry step below instead of an error.
                                fieldO = ACTAPP.ActFramework.Companies.GetCompanyFieldDescriptor(RecordField, true);
                            }
                            catch (Exception ex)
                            {

                            }
                            // The retry has no try of its own, so an exception from it goes to the
                            // outer catch and on to the caller.
                            if (fieldO == null)
                            {
                                AddMemoFieldToTable(sTable);
                                RecordField = sTable + "." + sCompanyPicRefsField;
                                fieldO = ACTAPP.ActFramework.Companies.GetCompanyFieldDescriptor(RecordField, true);
                            }
                            // A field that still cannot be found ends the method without writing
                            // anything and without an error.
                            if (fieldO == null) return;
                            fieldType = fieldO.ACTFieldType;

                            // The "as string" cast gives null for an unset or non-string value, so
                            // such a field is treated as empty.
                            currentValue = fieldO.GetValue(aCompany) as string;
                            // An empty or unset field takes the bare file name, a filled one is
                            // extended, as in the contact branch.
                            currentValue = string.IsNullOrEmpty(currentValue) ? sDocFN : currentValue + ";" + sDocFN;
                            fieldO.SetValue(aCompany, currentValue);
                        }
                        else
                        {
                            // The attachment stores sDocFN as the file and sDisplay as the text
                            // shown for it.
                            Attachment a = ACTAPP.ActFramework.SupplementalFileManager.CreateAttachment(AttachmentMate.File, sDocFN, sDisplay, false);
                            // The company list goes in as the third argument, while the contact
                            // and group arguments stay null. The history is typed NoteFile and
                            // carries the file name as its regarding text.
                            History h = ACTAPP.ActFramework.Histories.CreateHistory(null, null, Cl, Guid.Empty,
                                new HistoryType(SystemHistoryType.NoteFile), false, DateTime.Now, DateTime.Now,
                                sDocFN, string.Empty, a, Guid.Empty, Guid.Empty);
                            // The company is updated after the history is created.
                            aCompany.Update();
                        }
                        break;
                    case "TBL_GROUP":
                        // A null CurrentGroup throws here, and the exception reaches the caller
                        // through the rethrow.
                        sID = aGroup.ID.ToString();
                        anIDArray[0] = new Guid(sID);
                        Gl = ACTAPP.ActFramework.Groups.GetGroupsByID(null, anIDArray);

                        if (sDisplay == "PARefs")
                        {
                            if (sGroupPicRefsField.Length == 0)
                                AddMemoFieldToTable(sTable);
                            RecordField = sTable + "." + sGroupPicRefsField;
                            fieldG = null;
                            try
                            {
                                // As in the company branch, a failed first lookup is swallowed so
                                // that the memo field can be created and the lookup retried.
                                fieldG = ACTAPP.ActFramework.Groups.GetGroupFieldDescriptor(RecordField, true);
                            }
                            catch (Exception ex)
                            {

                            }
                            if (fieldG == null)
                            {
                                AddMemoFieldToTable(sTable);
                                RecordField = sTable + "." + sGroupPicRefsField;
                                fieldG = ACTAPP.ActFramework.Groups.GetGroupFieldDescriptor(RecordField, true);
                            }
                            if (fieldG == null) return;
                            fieldType = fieldG.ACTFieldType;

                            currentValue = fieldG.GetValue(aGroup) as string;
                            // The value is extended with ';' in the same way as the company and
                            // contact branches, so "a.doc" becomes "a.doc;b.doc".
                            currentValue = string.IsNullOrEmpty(currentValue) ? sDocFN : currentValue + ";" + sDocFN;
                            fieldG.SetValue(aGroup, currentValue);
                        }
                        else
                        {
                            Attachment a = ACTAPP.ActFramework.SupplementalFileManager.CreateAttachment(AttachmentMate.File, sDocFN, sDisplay, false);
                            // The group list goes in as the second argument, linking the NoteFile
                            // history to the current group.
                            History h = ACTAPP.ActFramework.Histories.CreateHistory(null, Gl, null, Guid.Empty,
                                new HistoryType(SystemHistoryType.NoteFile), false, DateTime.Now, DateTime.Now,
                                sDocFN, string.Empty, a);
                            aGroup.Update();
                        }
                        break;
                    default:
                        // Any other value of sTable, including null, is overwritten here.
                        // AddMemoFieldToTable and RecordField therefore always use the contact
                        // table in this branch.
                        sTable = "TBL_CONTACT";
                        string sAttachments = GetAttachMents(sTable, "");
                        if (sDisplay == "PARefs")
                        {
                            if (sContactPicRefsField.Length == 0)
                            {
                                string[] sa = { "(", sDisplay, ") sContactPicRefsField: ", sContactPicRefsField, "\r\n" };
                                SafeDebugWriteln(String.Concat(sa));
                                AddMemoFieldToTable(sTable);
                            }
                            RecordField = sTable + "." + sContactPicRefsField;
                            fieldC = null;
                            // Unlike the company and group branches, both lookups here are guarded
                            // and logged. A field that cannot be found or created ends in the
                            // silent return below rather than an exception.
                            try
                            {
                                fieldC = ACTAPP.ActFramework.Contacts.GetContactFieldDescriptor(RecordField, true);
                            }
                            catch (Exception ex)
                            {
                                string[] sa = { "Except: GetContactFieldDescriptor", RecordField, ", ", ex.ToString(), "\r\n" };
                                SafeDebugWriteln(String.Concat(sa));
                            }
                            if (fieldC == null)
                            {
                                SafeDebugWriteln("cField==null" + "\r\n");
                                AddMemoFieldToTable(sTable);
                                RecordField = sTable + "." + sContactPicRefsField;
                                try
                                {
                                    fieldC = ACTAPP.ActFramework.Contacts.GetContactFieldDescriptor(RecordField, true);
                                }
                                catch (Exception ex)
                                {
                                    string[] sa = { "Except: GetContactFieldDescriptor2", RecordField, ", ", ex.ToString(), "\r\n" };
                                    SafeDebugWriteln(String.Concat(sa));
                                }
                            }
                            if (fieldC == null) return;
                            fieldType = fieldC.ACTFieldType; 

                            currentValue = fieldC.GetValue(aContact) as string;
                            // An empty or unset field takes the bare file name, and a filled one
                            // is extended, e.g. "a.doc" becomes "a.doc;b.doc".
                            if (string.IsNullOrEmpty(currentValue))
                                currentValue = sDocFN;
                            else
                                currentValue = currentValue + ";" + sDocFN;
                            fieldC.SetValue(aContact, currentValue);
                        }
                        else
                        {
                            SafeDebugWriteln("AddDocToDocumentTab CreateAttach" + "\r\n");
                            Attachment a = ACTAPP.ActFramework.SupplementalFileManager.CreateAttachment(AttachmentMate.File, sDocFN, sDisplay, false);
                            SafeDebugWriteln("AddDocToDocumentTab CreateHistory" + "\r\n");
                            // The single current contact is wrapped in a contact list for this
                            // CreateHistory overload.
                            ACTAPP.ActFramework.Histories.CreateHistory(
                                ACTAPP.ActFramework.Contacts.GetContactAsContactList(aContact), Guid.Empty,
                                new HistoryType(SystemHistoryType.NoteFile), false, DateTime.Now, DateTime.Now,
                                sDocFN, string.Empty, a);
                            SafeDebugWriteln("AddDocToDocumentTab Update" + "\r\n");
                            // A null CurrentContact throws at GetContactAsContactList or at this
                            // Update, and the caller sees that exception.
                            aContact.Update();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // "throw;" rethrows the exception with its original stack trace.
                throw;
            }
      
        }

        /// <summary>
        /// Logs the table name and returns an empty string for any input.
        /// </summary>
        public string GetAttachMents(string sTable, string ID)
        {
            SafeDebugWriteln("GetAttachMents " + sTable + "\r\n");
            string sResult = "";
            return sResult;
        }
   

        private void Activated(object Sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sets bLoggedOn even when ACTAPP is null. The subscription and checks below run only when
        /// the application object exists.
        /// </summary>
        private void AfterLogon(object Sender, EventArgs e)
        {
            SafeDebugWriteln("AfterLog " + "\r\n");
            bLoggedOn = true;
            if (ACTAPP == null) return;
            try 
            {
                // And also attach the event handler for the new history event
                ACTAPP.ActFramework.Histories.CreateHistoryComplete += new Act.Framework.Histories.HistoryManager.CreateHistoryCompleteDelegate(HistoryCompleted);
                // Any exception in this block is logged. Steps after the one that fails are
                // skipped, but a history subscription already made stays in place.
                bReloadFields = true;
                // This is a good opportunity to see the contact fields available on ACTAPP
                ContactFieldsToTXT(ACTAPP.ActFramework);
                doLicenseCheck();
            }
            catch (Exception ex) 
            {
                SafeDebugWriteln("EXCEPT AfterLogon " + ex.ToString() + "\r\n"); 
            }
        }

        /// <summary>
        /// Reads the current user and the license serial number, state and product tier into
        /// locals. Nothing is stored or returned, and an exception goes to the catch in AfterLogon.
        /// </summary>
        void doLicenseCheck()
        {
            Act.Framework.Users.User uu = null;
            string Globaluser = "";

            Act.Framework.Users.User[] uA = ACTAPP.ActFramework.Users.ActiveUsers;
            // The loop compares each active user's DisplayName with an empty string, but uu is set
            // to CurrentUser afterwards whatever the loop found.
            for (int i = 0; i <= uA.Length - 1; i++)
            {
                uu = uA[i];
                if (uA[i].DisplayName == Globaluser)
                {
                    uu = uA[i];
                    break;
                }
            }
            uu = ACTAPP.ActFramework.CurrentUser;

            Act.Shared.Licensing.LicenseManager LM = ACTAPP.ActFramework.LicenseManager;
            string sM = LM.SerialNumber;
            Act.Shared.Licensing.State mState = LM.State;
            sM = mState.ToString();
            Act.Shared.Licensing.ProductTier pT = LM.ProductTier;
            sM = pT.ToString();

        }
        /// <summary>
        /// Runs on the current contact's Updated event. It sends "ContactUpdated:&lt;id&gt;" only
        /// when the plug-in is loaded, unlocked, and the contact's LastModified is less than 30
        /// seconds old.
        /// </summary>
        void ContactUpdated()
        {
            SafeDebugWriteln("ConUp " + "\r\n");
            if (bLoaded && bUnLocked)
            {
                if (ACTAPPState == null) return;
                try
                {
                    Act.Framework.Contacts.Contact C;
                    DateTime d;
                    C = ACTAPPState.CurrentContact;
                    d = C.LastModified;
                    long l = ((DateTime.Now.Ticks -d.Ticks));
                    TimeSpan ts = (System.DateTime.Now - d);
                    // A TimeSpan of 45 seconds fails on Seconds, and one of 1 minute 10 seconds
                    // fails on Minutes. A LastModified a few seconds in the future gives negative
                    // components and passes.
                    if (ts.Days <= 0 && ts.Hours <= 0 && ts.Minutes <= 0 && ts.Seconds < 30)
                    {
                        doWBScript("ContactUpdated:" + C.ID);
                    }
                }
                catch (Exception ex)
                {
                    SafeDebugWriteln("Except ContactUpdated: " + ex.Message + "\r\n"); 
                }
                
                
            }
        }
        /// <summary>
        /// bSuppressEvent guards the refresh. While it is set, CurrentContactChanged sends no
        /// script call and a nested RefreshView returns at once.
        /// </summary>
        public void RefreshView()
        {
            SafeDebugWriteln("RefreshV " + "\r\n");
            if (!bLoaded || bSuppressEvent)
                return;

            if (ACTAPP == null) return;
            bSuppressEvent = true;
            try
            {
                // An exception from the host refresh is swallowed. The finally block still clears
                // bSuppressEvent, so later refreshes and events are not blocked.
                ACTAPP.CurrentView.RefreshView();
            }
            catch (Exception ex)
            {

            }
            finally
            {
                bSuppressEvent = false;
            }
        }
        /// <summary>
        /// Sends "ContactChanged:&lt;id&gt;" only when the plug-in and view are loaded and no
        /// refresh is running. It always tries to attach ContactUpdated to the new current contact.
        /// </summary>
        private void CurrentContactChanged(object Sender, EventArgs e)
        {
            SafeDebugWriteln("ConX " + "\r\n");
            if (ACTAPPState == null) return;
            if (bLoaded && bViewLoaded && !bSuppressEvent)
            {
                doWBScript("ContactChanged:" + GetCurrentID(""));
            }

             try
             {
                          Act.Framework.Contacts.Contact C = ACTAPPState.CurrentContact;
                          // This subscription pairs with the removal in CurrentContactChanging.
                          // With no current contact, the null dereference is caught and logged.
                          C.Updated += new MutableEntity.UpdatedEventHandler(ContactUpdated);
             }
             catch( Exception ex)
             {
                 SafeDebugWriteln("Except CurrentContactChanged: " + ex.Message + "\r\n");
             }
        }
        /// <summary>
        /// Runs before the current contact changes. It detaches ContactUpdated from the outgoing
        /// contact and may rebuild the plug-in tab.
        /// </summary>
        private void CurrentContactChanging(object Sender, EventArgs e)
        {
            SafeDebugWriteln("ConXn " + "\r\n");
            PaintEventArgs pe;

            try
            {
                Act.Framework.Contacts.Contact C = ACTAPPState.CurrentContact;
                string cname = C.FullName;
                // A new delegate for the same method and target compares equal, so this removes
                // the handler added in CurrentContactChanged. Errors, such as a null contact, are
                // ignored.
                C.Updated -= new MutableEntity.UpdatedEventHandler(ContactUpdated);
            }
            catch
            {
            }
            // The tab is rebuilt only when the plug-in is not loaded, a view is loaded, the tab
            // was destroyed, and the plug-in is unlocked. The current view must also be one of the
            // four detail views.
            if (!bLoaded && bViewLoaded && bTabDestroyed && bUnLocked)
            {
                sViewName = ACTAPP.CurrentViewName;
                if (sViewName == "Act.UI.IContactDetailView" || sViewName == "Act.UI.IGroupDetailView" ||
                    sViewName == "Act.UI.ICompanyDetailView" || sViewName == "Act.UI.IOpportunityDetailView")
                {
                    CreateOrgTab(Sender);
                }
            }
        }
        private void CurrentGroupChanging(object Sender, EventArgs e)
        {
            SafeDebugWriteln("GrpXn " + "\r\n");
            if (ACTAPPState == null) return;
            if (bLoaded && bViewLoaded)
            {
                Act.Framework.Groups.Group G = ACTAPPState.CurrentGroup;
            }
            // Same rebuild rule as for contacts, but bUnLocked is not tested here.
            if (!bLoaded && bViewLoaded && bTabDestroyed)
            {
                sViewName = ACTAPP.CurrentViewName;
                if (sViewName == "Act.UI.IContactDetailView" || sViewName == "Act.UI.IGroupDetailView" ||
                    sViewName == "Act.UI.ICompanyDetailView" || sViewName == "Act.UI.IOpportunityDetailView")
                {
                    CreateOrgTab(Sender);
                }
            }
        }

        private void CurrentContactListChanging(object Sender, EventArgs e)
        {
            SafeDebugWriteln("CurrentContactListChanging " + "\r\n");
        }
        private void CurrentCompanyChanging(object Sender, EventArgs e)
        {
            SafeDebugWriteln("CmpXn " + "\r\n");
            if (ACTAPPState == null) return;
            if (bLoaded && bViewLoaded)
            {
                Act.Framework.Companies.Company Cmp = ACTAPPState.CurrentCompany;
            }
            // Same rebuild rule as for groups, with no bUnLocked test.
            if (!bLoaded && bViewLoaded && bTabDestroyed)
            {
                sViewName = ACTAPP.CurrentViewName;
                if (sViewName == "Act.UI.IContactDetailView" || sViewName == "Act.UI.IGroupDetailView" ||
                    sViewName == "Act.UI.ICompanyDetailView" || sViewName == "Act.UI.IOpportunityDetailView")
                {
                    CreateOrgTab(Sender);
                }
            }
        }
        private void DatabaseChanged(object Sender, EventArgs e)
        {
        }


        /// <summary>
        /// Sends NewHistory with the first linked contact and the history ID, then a ContactUpdated
        /// for the current contact. A history with no contacts sends NewHistory with an empty
        /// contact ID.
        /// </summary>
        private void HistoryCompleted(Act.Framework.Histories.History history)
        {
            // Every exception, including one from doWBScript, is swallowed, so a failure here does
            // not reach the code that raised CreateHistoryComplete.
            try
            {
                // Retrieve the histories first contact's
                // identification number String instance.
                String contactId = (history.ContactList.Count > 0) ? history.ContactList[0].ID.ToString() : "";

                // Retrieve the history's identification number String instance.
                String historyId = history.ID.ToString();
                doWBScript("NewHistory:" + contactId + ";" + historyId);
                // With no current contact, the NullReferenceException here is swallowed after
                // NewHistory has already been sent.
                doWBScript("ContactUpdated:" + ACTAPPState.CurrentContact.ID);
            }
            catch { }
        }

        private void FieldUpdated(string sField)
        {
        }
        /// <summary>
        /// Sends "GroupChanged:" with no ID appended, and only when the plug-in and view are
        /// loaded.
        /// </summary>
        private void CurrentGroupChanged(object Sender, EventArgs e)
        {
            SafeDebugWriteln("GrpX " + "\r\n");
            if (ACTAPPState == null) return;
            if (bLoaded && bViewLoaded)
            {
                Act.Framework.Groups.Group G = ACTAPPState.CurrentGroup;
                doWBScript("GroupChanged:");
            }
  
        }
        /// <summary>
        /// Like CurrentGroupChanged, this sends "CompanyChanged:" with no ID and does not log.
        /// </summary>
        private void CurrentCompanyChanged(object Sender, EventArgs e)
        {
            if (ACTAPPState == null) return;
            if (bLoaded && bViewLoaded)
            {
                doWBScript("CompanyChanged:");
            }

        }
        private void Control_Added(object sender, ControlEventArgs e)
        {
            SafeDebugWriteln("Control Added: " + e.Control.Name + "\r\n");

        }
        /// <summary> Copies the primary or secondary contact field values of srcContact to dstContact </summary>
        public int CopyContactData(Contact srcContact, Contact dstContact, bool bSecondary)
        {
            ContactFieldDescriptor[] myFields;
            ContactFieldDescriptor cField = null;
            try
            {
                // The secondary descriptor set is used when filling a secondary contact, as
                // SetContactData does for "$$SECONDARY$$".
                if (bSecondary)
                    myFields = ACTAPP.ActFramework.Contacts.GetSecondaryContactFieldDescriptors();
                else
                    myFields = ACTAPP.ActFramework.Contacts.GetContactFieldDescriptors();
                for (int i = 0; i < myFields.Length; i++)
                {
                    cField = myFields[i];
                    // Each field is copied in its own try block, so a field that cannot be read or
                    // set is skipped and the remaining fields are still copied.
                    try
                    {
                        cField.SetValue(dstContact, cField.GetValue(srcContact));
                    }
                    catch
                    {
                    }
                }
                // Returns 0 even when every single field failed. The destination is not updated
                // here, so the caller must call Update.
                return 0;
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT CopyContactDataToSecondary: " + ex.Message + "\r\n");
                // -1 comes only from failing to get the descriptor list, for example when ACTAPP
                // is null.
                return -1;
            }

        }

        /// <summary> Sets the value of sField for record sID in sTable (or TBL_CONTACT) </summary>
        public int SetContactData(string sID, string sTable, string sField, string sValue)  
        {
            SafeDebugWriteln("SetCDat " + "\r\n");
            ContactFieldDescriptor cField;
            Contact C;
            Guid[] anIDArray;
            ContactList cCl;

            string RecordField;

            // A missing application state returns 0, the same value as success.
            if (ACTAPPState == null) return 0;
            
            // Group and company tables, including custom tables whose names start with the shown
            // prefixes, are routed to SetGroupData and SetCompanyData unchanged.
            if (sTable == "TBL_GROUP" || sTable.StartsWith("CUST_GroupsTable"))
                return SetGroupData(sID, sTable, sField, sValue);
            if (sTable == "TBL_COMPANY" || sTable.StartsWith("CUST_CompanyTable"))
                return SetCompanyData(sID, sTable, sField, sValue);
            
            cField = null;
            anIDArray = new Guid[1];
            cCl = null;

            // The field is first looked up by its qualified name. For example, table "TBL_CONTACT"
            // and field "CITY" give "TBL_CONTACT.CITY".
            RecordField = sTable + "." + sField;


            Act.Framework.Notes.NoteType noteType;
            string sNote = sValue;
            string sDate = "";
            bool bCurrent = false;
            
            if (sField == null)
                return -1;

            // An empty ID selects the current contact, and that contact is then fetched again by
            // its ID below.
            if (sID == null || sID.Length <= 0)
            {
                C = ACTAPPState.CurrentContact;
                sID = C.ID.ToString();
                bCurrent = true;
            }

            if (sID != null)
            {
                // A malformed sID returns -1.
                if (!Guid.TryParse(sID, out anIDArray[0])) return -1;
                cCl = ACTAPP.ActFramework.Contacts.GetContactsByID(null, anIDArray);
                // An ID that matches no contact returns 0, which callers cannot tell apart from
                // success.
                if (cCl.Count > 0)
                    C = cCl[0];
                else
                    return 0; // not a problem
            }
            else
            {
                C = ACTAPPState.CurrentContact;
            }

            try
            {
                // "$$SECONDARY$$" treats sValue as a contact ID and copies that contact's
                // secondary fields into a new secondary contact under C. It returns 0 whether or
                // not that contact exists, and it does not update C itself.
                if (sField == "$$SECONDARY$$")
                {
                    Contact C2 = ContactFromID(sValue);
                    if (C2 != null)
                    {
                        ContactList cl = ACTAPP.ActFramework.Contacts.GetSecondaryContacts(null, C);
                        Contact C3 = (Contact)cl.AddNew();
                        CopyContactData(C2, C3, true);
                        C3.Update();
                    }
                    return 0;
                }
                // "$$NOTES$$" adds sValue as a note entry on C instead of setting a field.
                // C.Update still runs afterwards.
                if (sField == "$$NOTES$$")
                {

                    noteType = new Act.Framework.Notes.NoteType(SystemNoteType.NoteEntry);
                    ACTAPP.ActFramework.Notes.CreateNote(noteType, sValue, DateTime.Now, false, C);
                }
                else
                {
                    try
                    {
                        cField = ACTAPP.ActFramework.Contacts.GetContactFieldDescriptor(RecordField, true);

                    }
                    catch
                    {
                        cField = null;
                    }
                    // When the qualified name fails, the name returned by GetSchemaName is tried
                    // as the descriptor name.
                    if (cField == null) // try exact
                    {
                        string scheme = GetSchemaName(sTable, sField);
                        try
                        {
                            cField = ACTAPP.ActFramework.Contacts.GetContactFieldDescriptor(scheme, true);
                        }
                        catch 
                        {
                            cField = null;
                        }
                    }
                    if (cField == null) return -1;
                    // The string is converted to the field's type. A FormatException or
                    // OverflowException goes to the catch below and returns -1. For example, "3.5"
                    // for an Integer field returns -1, and numbers are parsed with the current
                    // culture.
                    switch (cField.ACTFieldType)
                    {
                        case Act.Framework.Database.FieldDataType.Currency:
                            decimal dCurrencyValue = Convert.ToDecimal(sValue);
                            cField.SetValue(C, dCurrencyValue);
                            break;
                        case Act.Framework.Database.FieldDataType.Decimal:
                            decimal dDecimalValue = Convert.ToDecimal(sValue);
                            cField.SetValue(C, dDecimalValue);
                            break;
                        case Act.Framework.Database.FieldDataType.Integer:
                            int dIntValue = Convert.ToInt32(sValue);
                            cField.SetValue(C, dIntValue);
                            break;
                        case Act.Framework.Database.FieldDataType.SmallDateTime:
                            // Unlike DateTime and Date, an empty string here throws a
                            // FormatException, so clearing a SmallDateTime field returns -1.
                            DateTime smallDateTime = Convert.ToDateTime(sValue);
                            cField.SetValue(C, smallDateTime);
                            break;
                        case Act.Framework.Database.FieldDataType.DateTime:
                            // A null or empty sValue clears the field.
                            if (string.IsNullOrEmpty(sValue))
                                cField.SetValue(C, "");
                            else
                            {
                                DateTime dateTime = Convert.ToDateTime(sValue);
                                cField.SetValue(C, dateTime);
                            }
                            break;
                        case Act.Framework.Database.FieldDataType.Date:
                            if (string.IsNullOrEmpty(sValue))
                                cField.SetValue(C, "");
                            else
                            {
                                DateTime date = Convert.ToDateTime(sValue);
                                cField.SetValue(C, date);
                            }
                            break;
                        case Act.Framework.Database.FieldDataType.Bit:
                            // Convert.ToBoolean accepts only "true" or "false" in any case, so "1"
                            // or "yes" returns -1.
                            bool bit = Convert.ToBoolean(sValue);
                            cField.SetValue(C, bit);
                            break;
                        case Act.Framework.Database.FieldDataType.ACTImage:
                            if (sValue == null)
                                cField.SetValue(C, null);
                            else
                            {
                                // For image fields, sValue is treated as a file path. The image
                                // is read from the file's bytes, so the file is not kept locked.
                                Image image = Image.FromStream(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(sValue)));
                                cField.SetValue(C, image);
                            }
                            break;
                        default:
                            // Every other field type gets the raw string, including null.
                            cField.SetValue(C, sValue);
                            break;
                    }
                }
                // Field and note changes are stored only by this Update. An exception thrown
                // before it skips the Update and returns -1.
                C.Update();
                return 0;
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("Except SetContactData: " + ex.Message + "\r\n");
                return -1;
            }
        }
        /// <summary>
        /// Unlike SetContactData, this returns 1 on success and 0 for any failure or skipped case.
        /// </summary>
        public int SetPictureData(string sPicName, string sPicFN)
        {
            SafeDebugWriteln("SetPDat " + "\r\n");
            PropertyDescriptorCollection myprops = null;

            ContactFieldDescriptor cField = null;
            Contact C;
            Guid[] anIDArray;
            anIDArray = new Guid[1];
            ContactList cCl;

            if (ACTAPPState == null) return 0;
            C = ACTAPPState.CurrentContact;
            anIDArray = new Guid[1];

            string sName = "", sDisplayName = "", sAlias = "";
            object RecordField = null;

            // The picture goes into the current contact's image field shown as sPicName.
            if (C == null || sPicFN == null || !System.IO.File.Exists(sPicFN)) return 0;
            try
            {
                // The field is found by the name shown to users. The "as" cast gives null when the
                // descriptor is not a contact field.
                cField = FieldByDisplayName("TBL_CONTACT", sPicName) as ContactFieldDescriptor;
                // A field that is missing or is not an image field returns 0 without changing the
                // contact.
                if (cField == null || cField.ACTFieldType != Act.Framework.Database.FieldDataType.ACTImage) return 0;
                cField.SetValue(C, Image.FromStream(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(sPicFN))));
                C.Update();
                return 1;
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("Except SetPictureData: " + ex.Message + "\r\n");
            }
            return 0;
        }

        /// <summary>
        /// Creates a note on the current company or group, or on a contact chosen by sID,
        /// defaulting to the current contact, and attaches sFN when it is given. The return is 0
        /// when the plug-in is not loaded, when ACTAPP is null, when the contact is not found, or
        /// when a step throws; otherwise it returns 1.
        /// </summary>
        public int AddNote(string sTable, string sDate, string sText, string sFN, string sID, string sRM_ID)
        {
            SafeDebugWriteln("AddNote " + "\r\n");
            object id = null;
            User um = null;
            Contact C;
            ContactList cCl = null;
            Guid[] anIDArray;
            anIDArray = new Guid[1];

            Note n;
            Act.Framework.Notes.NoteType noteType = null;
            Attachment a = null;
            DateTime att = DateTime.Now;

            if (!bLoaded)
                return 0;

            SafeDebugWriteln("AddNote Loaded: " + sTable + ", " + sDate + ", " + sText + ", " + sFN + ", " + sID + "\r\n");

            if (ACTAPP == null) return 0;
            try
            {
                noteType = new Act.Framework.Notes.NoteType(SystemNoteType.NoteEntry);
                // An attachment is created only for a non-empty file name, and sText is used as
                // its display text.
                if (!string.IsNullOrEmpty(sFN))
                {
                    // Create a new supplemental file attachment which will be linked with our
                    // note. Specify the attachment link type and the file path.

                    a = ACTAPP.ActFramework.SupplementalFileManager.CreateAttachment(default(AttachmentMate), sFN, sText, false);
                }
                // The note type's Description and Name are set from the file name and the text,
                // and the same type object is used for the note.
                noteType.Description = sFN;
                noteType.Name = sText;
                // A null sDate keeps the current time set at declaration. An unparseable sDate
                // also falls back to the current time instead of failing.
                if (sDate != null)
                {
                    try
                    {
                        att = DateTime.Parse(sDate);
                    }
                    catch (Exception ex)
                    {
                        att = DateTime.Now;
                    }
                }

                switch (sTable)
                {
                    // A null current company throws here, and the catch returns 0. This branch and
                    // the group branch create the note without calling Update or setting a
                    // managing user.
                    case "TBL_COMPANY":
                        id = ACTAPP.ApplicationState.CurrentCompany.ID;
                        Act.Framework.Companies.Company company = ACTAPP.ApplicationState.CurrentCompany;
                        n = ACTAPP.ActFramework.Notes.CreateNote(noteType, sText, att, false, company);
                        if (a != null) n.Attachment = a;
                        break;
                    case "TBL_GROUP":
                        id = ACTAPP.ApplicationState.CurrentGroup.ID;
                        Act.Framework.Groups.Group group = ACTAPP.ApplicationState.CurrentGroup;
                        n = ACTAPP.ActFramework.Notes.CreateNote(noteType, sText, att, false, group);
                        if (a != null) n.Attachment = a;
                        break;
                    default:
                        // An empty ID uses the current contact. A malformed ID makes the Guid
                        // constructor throw, and the method then returns 0.
                        if (sID == null || sID.Length <= 0)
                        {
                            C = ACTAPPState.CurrentContact;
                            sID = C.ID.ToString();
                            cCl = ACTAPP.ActFramework.Contacts.GetContactAsContactList(C);
                        }
                        else
                        {
                            anIDArray[0] = new Guid(sID);
                            cCl = ACTAPP.ActFramework.Contacts.GetContactsByID(null, anIDArray);
                            if (cCl.Count > 0)
                                C = cCl[0];
                            else
                                return 0; // not a problem
                        }
                        SafeDebugWriteln("AddNote CreateNote: " + "\r\n");
                        // With an attachment, the overload taking the contact list and attachment
                        // is used. Without one, the note goes on the single contact.
                        if (a != null)
                            n = ACTAPP.ActFramework.Notes.CreateNote(noteType, sText, att, false, cCl, a);
                        else
                            n = ACTAPP.ActFramework.Notes.CreateNote(noteType, sText, att, false, C);
                        // A non-empty sRM_ID is turned into a host user by MakeACTUser. When a
                        // user is returned, that user's ID becomes the note's managing user.
                        if ((sRM_ID != null) && (sRM_ID.Length > 0))
                            um = MakeACTUser(sRM_ID);
                        if (um != null) n.ManageUserID = um.ID;
                        if (n != null)
                        {
                            SafeDebugWriteln("AddNote Update(): " + "\r\n");
                            // Only the contact branch calls Update on the note, after the managing
                            // user has been set.
                            n.Update();
                        }
                        break;
                }
            }
            catch
            {
                return 0;
            }
            SafeDebugWriteln("AddNote return() " + "\r\n");
            return 1;
        }


    }
}
