using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Act.UI;
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.MutableEntities;

namespace CS_ACTXNet2006
{
    public partial class ACTXNetClass1 : IPlugin
    {
        // The host's application and its state, kept by OnLoad.
        private ActApplication ACTAPP = null;
        private ApplicationState ACTAPPState = null;

        // bLoaded: the Organizer tab is in place, so data calls work.
        private bool bLoaded = false;
        private bool bViewLoaded = false;
        private bool bTabDestroyed = false;
        private bool bLoggedOn = false;
        private bool bSuppressEvent = false;
        private bool bReloadFields = false;
        // False while the database is locked (BeforeDatabaseLock).
        private bool bUnLocked = true;

        private string sViewName = "";
        private string sCurTab = "";
        private string sActivityID = "";
        private string sActivityFN = "";

        private TabControl ACTTabControl = null;
        private List<TabPage> TabArray = new List<TabPage>();
        private int iContactTab = 0;
        private int iGroupTab = 0;
        private int iCompanyTab = 0;
        private int iOpportunityTab = 0;

        private ActivityList CurActivityList = null;
        // Lower-case extensions of the attachments that count as pictures.
        private List<string> ExtArray = new List<string>(new string[] { "jpg", "jpeg", "gif", "bmp", "png", "tif" });

        // Names of the memo fields that hold each table's picture references.
        private string sContactPicRefsField = "";
        private string sGroupPicRefsField = "";
        private string sCompanyPicRefsField = "";

        // CS_ACTXNet2006.ini in the plug-in's folder, set by OnLoad.
        private IniFile MasterIni = null;

        /// <summary> Keeps the host's application and wires the plug-in's handlers to its events </summary>
        public void OnLoad(ActApplication app)
        {
            SafeDebugWriteln("OnLoad " + "\r\n");
            ACTAPP = app;
            ACTAPPState = app.ApplicationState;
            globalvars.g_ACTXNetClass1 = this;
            MasterIni = new IniFile(Path.Combine(GetAppPath(), "CS_ACTXNet2006.ini"));

            ACTAPP.AfterLogon += new EventHandler(AfterLogon);
            ACTAPP.BeforeLogoff += new EventHandler(BeforeLogoff);
            ACTAPP.ShutDown += new EventHandler(ShutDown);
            ACTAPP.DatabaseChanged += new EventHandler(DatabaseChanged);
            ACTAPP.Activated += new EventHandler(Activated);
            ACTAPP.ViewLoaded += new ViewEventHandler(ViewLoaded);
            ACTAPP.ViewUnloaded += new ViewEventHandler(ViewUnloaded);
            ACTAPPState.CurrentContactChanged += new EventHandler(CurrentContactChanged);
            ACTAPPState.CurrentContactChanging += new EventHandler(CurrentContactChanging);
            ACTAPPState.CurrentGroupChanged += new EventHandler(CurrentGroupChanged);
            ACTAPPState.CurrentGroupChanging += new EventHandler(CurrentGroupChanging);
            ACTAPPState.CurrentCompanyChanged += new EventHandler(CurrentCompanyChanged);
            ACTAPPState.CurrentCompanyChanging += new EventHandler(CurrentCompanyChanging);
            ACTAPP.ActFramework.Database.BeforeDatabaseLock += new DatabaseLockHandler(BeforeDatabaseLock);
        }

        /// <summary> Unwires the handlers and takes the plug-in's tabs away </summary>
        public void OnUnLoad()
        {
            SafeDebugWriteln("OnUnLoad " + "\r\n");
            if (ACTAPP == null) return;
            ACTAPP.AfterLogon -= new EventHandler(AfterLogon);
            ACTAPP.BeforeLogoff -= new EventHandler(BeforeLogoff);
            ACTAPP.ShutDown -= new EventHandler(ShutDown);
            ACTAPP.DatabaseChanged -= new EventHandler(DatabaseChanged);
            ACTAPP.Activated -= new EventHandler(Activated);
            ACTAPP.ViewLoaded -= new ViewEventHandler(ViewLoaded);
            ACTAPP.ViewUnloaded -= new ViewEventHandler(ViewUnloaded);
            ACTAPPState.CurrentContactChanged -= new EventHandler(CurrentContactChanged);
            ACTAPPState.CurrentContactChanging -= new EventHandler(CurrentContactChanging);
            ACTAPPState.CurrentGroupChanged -= new EventHandler(CurrentGroupChanged);
            ACTAPPState.CurrentGroupChanging -= new EventHandler(CurrentGroupChanging);
            ACTAPPState.CurrentCompanyChanged -= new EventHandler(CurrentCompanyChanged);
            ACTAPPState.CurrentCompanyChanging -= new EventHandler(CurrentCompanyChanging);
            ACTAPP.ActFramework.Database.BeforeDatabaseLock -= new DatabaseLockHandler(BeforeDatabaseLock);
            ClearTabArray(true);
            bLoaded = false;
        }

        /// <summary> Puts the Organizer tab into the four detail views while logged on </summary>
        private void ViewLoaded(object Sender, ViewEventArgs e)
        {
            SafeDebugWriteln("ViewLD " + "\r\n");
            bViewLoaded = true;
            if (ACTAPP == null) return;
            sViewName = ACTAPP.CurrentViewName;
            if (bLoggedOn && (sViewName == "Act.UI.IContactDetailView" || sViewName == "Act.UI.IGroupDetailView" ||
                sViewName == "Act.UI.ICompanyDetailView" || sViewName == "Act.UI.IOpportunityDetailView"))
            {
                CreateOrgTab(Sender);
            }
        }

        /// <summary>
        /// Adds the "Organizer" tab page, holding a WebBrowser, to the tab control of the view shown
        /// now, at the position that ViewUnloaded stored for sViewName.
        /// </summary>
        private void CreateOrgTab(object Sender)
        {
            SafeDebugWriteln("CreateOrgTab " + sViewName + "\r\n");
            if (ACTAPP == null || ACTAPP.CurrentView == null) return;
            try
            {
                TabControl tc = FindTabControl(ACTAPP.CurrentView);
                if (tc == null) return;
                ClearTabArray(true);
                if (ACTTabControl != null) ACTTabControl.ControlAdded -= new ControlEventHandler(Control_Added);
                ACTTabControl = tc;
                ACTTabControl.ControlAdded += new ControlEventHandler(Control_Added);

                TabPage tp = new TabPage("Organizer");
                tp.Name = "Organizer";
                WebBrowser wb = new WebBrowser();
                wb.Dock = DockStyle.Fill;
                tp.Controls.Add(wb);

                int i;
                if (!int.TryParse(MasterIni.ReadValue(sViewName, "Index"), out i) || i < 0 || i > tc.TabPages.Count)
                    i = tc.TabPages.Count;
                tc.TabPages.Insert(i, tp);
                TabArray.Add(tp);
                tp.Disposed += new EventHandler(OrgTab_Disposed);
                if (int.TryParse(MasterIni.ReadValue(sViewName, "SelectedIndex"), out i) && i >= 0 && i < tc.TabPages.Count)
                    tc.SelectedIndex = i;

                bLoaded = true;
                bTabDestroyed = false;
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT CreateOrgTab: " + ex.Message + "\r\n");
            }
        }

        private TabControl FindTabControl(Control ctl)
        {
            if (ctl is TabControl) return (TabControl)ctl;
            foreach (Control child in ctl.Controls)
            {
                TabControl tc = FindTabControl(child);
                if (tc != null) return tc;
            }
            return null;
        }

        /// <summary> The host disposed the tab: the Changing handlers rebuild it </summary>
        private void OrgTab_Disposed(object sender, EventArgs e)
        {
            SafeDebugWriteln("OrgTab Disposed " + "\r\n");
            bLoaded = false;
            bTabDestroyed = true;
        }

        /// <summary> Takes the plug-in's pages off the tab control and forgets them </summary>
        private void ClearTabArray(bool bDispose)
        {
            SafeDebugWriteln("ClearTabArray " + "\r\n");
            foreach (TabPage tp in TabArray.ToArray())
            {
                if (ACTTabControl != null && ACTTabControl.Controls.Contains(tp))
                    ACTTabControl.Controls.Remove(tp);
                if (bDispose) tp.Dispose();
            }
            TabArray.Clear();
        }

        /// <summary> Removes the host's menu item keyed sCaption, if present </summary>
        private void RemoveMenuItem(string sCaption)
        {
            SafeDebugWriteln("RemoveMenuItem " + sCaption + "\r\n");
            if (ACTAPP == null) return;
            foreach (ToolStripItem mi in ACTAPP.MainMenu.Items.Find(sCaption, true))
                mi.Owner.Items.Remove(mi);
        }

        /// <summary> Writes to the trace and never throws </summary>
        private void SafeDebugWriteln(string sMsg)
        {
            try
            {
                System.Diagnostics.Trace.Write(sMsg);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hands sMsg to the page in the Organizer tab, through the script function doWBScript of
        /// its loaded document; without a document the message is only logged.
        /// </summary>
        private void doWBScript(string sMsg)
        {
            SafeDebugWriteln("doWBScript " + sMsg + "\r\n");
            try
            {
                foreach (TabPage tp in TabArray)
                {
                    foreach (Control ctl in tp.Controls)
                    {
                        WebBrowser wb = ctl as WebBrowser;
                        if (wb != null && wb.Document != null)
                            wb.Document.InvokeScript("doWBScript", new object[] { sMsg });
                    }
                }
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT doWBScript: " + ex.Message + "\r\n");
            }
        }

        /// <summary> Writes DisplayName, schema name and type of each contact field to ContactFields.txt </summary>
        private void ContactFieldsToTXT(ActFramework fw)
        {
            SafeDebugWriteln("ContactFieldsToTXT " + "\r\n");
            try
            {
                using (StreamWriter sw = new StreamWriter(Path.Combine(GetAppPath(), "ContactFields.txt")))
                {
                    foreach (ContactFieldDescriptor cField in fw.Contacts.GetContactFieldDescriptors())
                        sw.WriteLine(cField.DisplayName + "\t" + cField.Name + "\t" + cField.ACTFieldType);
                }
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT ContactFieldsToTXT: " + ex.Message + "\r\n");
            }
        }

        /// <summary> Makes sure sTable has the memo field PicRefs and keeps its name </summary>
        private void AddMemoFieldToTable(string sTable)
        {
            SafeDebugWriteln("AddMemoFieldToTable " + sTable + "\r\n");
            try
            {
                if (FieldByDisplayName(sTable, "PicRefs") == null)
                    ACTAPP.ActFramework.Fields.CreateField(sTable, "PicRefs", FieldDataType.Memo, 0);
                switch (sTable)
                {
                    case "TBL_COMPANY": sCompanyPicRefsField = "PicRefs"; break;
                    case "TBL_GROUP": sGroupPicRefsField = "PicRefs"; break;
                    default: sContactPicRefsField = "PicRefs"; break;
                }
            }
            catch (Exception ex)
            {
                SafeDebugWriteln("EXCEPT AddMemoFieldToTable: " + ex.Message + "\r\n");
            }
        }

        /// <summary> The current contact, company or group, by table name; null when none </summary>
        private MutableEntity CurrentRecord(string sTable)
        {
            if (ACTAPPState == null) return null;
            switch (sTable)
            {
                case "TBL_COMPANY": return ACTAPPState.CurrentCompany;
                case "TBL_GROUP": return ACTAPPState.CurrentGroup;
                default: return ACTAPPState.CurrentContact;
            }
        }

        /// <summary> The field descriptors of sTable </summary>
        private DBFieldDescriptor[] TableFields(string sTable)
        {
            if (ACTAPP == null) return new DBFieldDescriptor[0];
            switch (sTable)
            {
                case "TBL_COMPANY": return ACTAPP.ActFramework.Companies.GetCompanyFieldDescriptors();
                case "TBL_GROUP": return ACTAPP.ActFramework.Groups.GetGroupFieldDescriptors();
                default: return ACTAPP.ActFramework.Contacts.GetContactFieldDescriptors();
            }
        }

        public string GetCurrentID(string sTable)
        {
            SafeDebugWriteln("GetCurrentID " + sTable + "\r\n");
            MutableEntity me = CurrentRecord(sTable);
            if (me == null) return "";
            return me.ID.ToString();
        }

        /// <summary> The field of sTable shown as sDisplayName, null when none </summary>
        private DBFieldDescriptor FieldByDisplayName(string sTable, string sDisplayName)
        {
            foreach (DBFieldDescriptor fd in TableFields(sTable))
            {
                if (String.Compare(fd.DisplayName, sDisplayName, true) == 0)
                    return fd;
            }
            return null;
        }

        /// <summary> The schema name TABLE.COLUMN of the field shown as sDisplayName, "" when none </summary>
        public string GetSchemaName(string sTable, string sDisplayName)
        {
            SafeDebugWriteln("GetSchemaName " + sTable + ", " + sDisplayName + "\r\n");
            DBFieldDescriptor fd = FieldByDisplayName(sTable, sDisplayName);
            if (fd == null) return "";
            return fd.Name;
        }

        public string GetAppPath()
        {
            return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }
    }
}
