/*
 * Finds or creates users, opportunities and activities through the framework held in ACTAPP, and
 * reads activity counts, fields and series template names for a company, group or contact.
 * CreateOpportunityRecord gets a contact's existing opportunities from GetOpportunityList, which
 * finds the listing method by reflection and calls it on the live opportunity manager; a new
 * opportunity is made only when no name matches. Both activity creators resolve the record-manager
 * ID through MakeACTUser, which may create a user. GetActivityData keeps the last loaded list in
 * CurActivityList, keyed by sActivityID, so repeated calls for one record can index the cached
 * list without reloading it. Most failures are logged through SafeDebugWriteln or turned into an
 * empty string, zero, -1 or null rather than thrown, but several null and Guid parsing cases still
 * throw to the caller.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Act.UI;
using Act.Framework;
using Act.Framework.Entities;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using Act.Framework.Groups;
using Act.Framework.ActivitySeries;
using Act.Framework.Activities;
using Act.Framework.Notes;
using Act.Framework.Actions;
using Act.Framework.Users;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;
using Act.Framework.Roles;
using Act.Shared.Collections;

namespace CS_ACTXNet2006
{
    public partial class ACTXNetClass1: IPlugin
    {
        //***************************************************************************
        //* 
        //* Create ACT User  
        //* 
        //* 
        //***************************************************************************
        private  User  MakeACTUser (string sID)
        {
            // Starts as null, so it is returned unchanged when neither the lookup nor the creation
            // below finds a user.
            User usrACT = null;

            // Matching compares each user's ID string with sID by exact, case-sensitive string
            // equality. Guid.ToString() gives the lowercase, hyphenated form, so an uppercase or
            // brace-wrapped sID for an existing user finds no match and falls through to creation.
            User [] usrs = ACTAPP.ActFramework.Users.Users; 
            for (int i=0; i <= usrs.Length-1; i++)
            {
                if (usrs [i].ID.ToString() == sID) 
                {
                    usrACT = usrs [i]; 
                    break;
                }
            }

            // With no matching user, sID is tried as a contact ID. A user is created only when
            // that contact exists and has a non-empty full name; otherwise null is returned.
            if (usrACT == null)
            {
                string sFullName = "";
                Contact c = ContactFromID(sID);
                if (c != null)
                {
                    sFullName = c.FullName;
                    if (sFullName != null && sFullName.Length > 0 )
                    {
                        try
                        {
                            // The new user takes the contact's full name, a random password that
                            // no one is told, the current user's role and Current status. Any
                            // exception from CreateUser is swallowed and leaves usrACT null.
                            usrACT = (User)ACTAPP.ActFramework.Users.CreateUser(c.FullName, Guid.NewGuid().ToString(), ACTAPP.ActFramework.CurrentUser.Role, c, Status.Current, false, false);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

            }

            // Returns the existing user, the newly created one, or null. The callers in this class
            // treat null as no record manager.
            return usrACT;
        }

        private void MyFoundEventHandler(int index)
        {
            int i = index;
        }


        //***************************************************************************
        //* 
        //* Get Assembly/Type  
        //* 
        //* 
        //***************************************************************************
        private OpportunityList GetOpportunityList( string filename, Contact contact, string sMethodName)
        {
            // Loads the assembly that defines OpportunityManager from its file location and scans
            // its types by name. For each matching type it looks up sMethodName with one of two
            // fixed signatures and invokes it on the live manager in
            // ACTAPP.ActFramework.Opportunities. The result is null when no method is found, when
            // the call fails, or when the result is not an OpportunityList.
            OpportunityList oppsFound = null;
            try
            {
            // Location is the file path of the assembly already loaded for OpportunityManager, so
            // LoadFile reads that same file from disk.
            string path = System.Reflection.Assembly.GetAssembly(typeof(OpportunityManager)).Location;
            System.Reflection.Assembly a = System.Reflection.Assembly.LoadFile(path);
            foreach (Type t in a.GetTypes())
            {
                // IndexOf > 0 requires the substring after at least one character, so a namespaced
                // full name ending in .Opportunities.OpportunityManager matches. A name that began
                // with the substring would not match.
                if (t.FullName.IndexOf(".Opportunities.OpportunityManager") > 0 ) 
                {
                    try 
                    {
                        OpportunityManager opps = ACTAPP.ActFramework.Opportunities;

                        System.Reflection.MethodInfo methodInfo = null;
                        // "GetContactOpportunities" is looked up as (SortCriteria[], Contact,
                        // bool); any other name is looked up as (Guid, SortCriteria[],
                        // IFilterCriteria[]). GetMethod returns null without an exact public
                        // match, which skips the invoke and leaves oppsFound as it was.
                        if (sMethodName  == "GetContactOpportunities" ) 
                        {
                            methodInfo = t.GetMethod(sMethodName,new Type[] {typeof(SortCriteria[]), typeof(Contact), typeof(bool)});
                        }
                        else
                        {
                            methodInfo = t.GetMethod(sMethodName,new Type[] {typeof(System.Guid), typeof(SortCriteria[]), typeof(IFilterCriteria[])});
                        }

                        if ( methodInfo != null ) 
                        {
                            if (sMethodName  == "GetContactOpportunities" ) 
                            {
                                // Passes no sort criteria and false for the flag. The other form
                                // passes the contact's Guid with null sort and filter arrays. The
                                // as cast yields null for any other return type.
                                oppsFound = methodInfo.Invoke(opps, new object[] { null, contact, false}) as OpportunityList; 
                            }
                            else
                            {
                                oppsFound = methodInfo.Invoke(opps, new object[] { contact.ID, null, null }) as OpportunityList; 
                            }
                        }
                     }
                    catch (Exception ex) 
                    {
                        // A failure for one type is logged and the scan moves on to the next type.
                        // The outer catch covers loading the file and GetTypes, which can throw
                        // ReflectionTypeLoadException.
                        SafeDebugWriteln("GetOpportunityList EXCEPT: " + ex.ToString() + "\r\n");
                    }
                    int nn = 0;
                    if (oppsFound != null) nn = oppsFound.Count;
                }
             }
          
            }
            catch (Exception ex) 
            {
                SafeDebugWriteln("GetOpportunityList EXCEPT: " + ex.ToString() + "\r\n");
            }
             return  oppsFound;

        }

        //***************************************************************************
        //* 
        //* Get Opportunity List by Assembly/Type  
        //* 
        //* 
        //***************************************************************************
        private OpportunityList CreateOpportunity( string filename, Contact contact, string sMethodName)
        {
            // Lists a contact's existing opportunities by the same reflective lookup and invoke as
            // GetOpportunityList; only the log prefix differs. It creates nothing, so a change to
            // either method's signature handling has to be made in both.
            OpportunityList oppsFound = null;
            try
            {
                // Resolves the file of the already-loaded assembly that defines
                // OpportunityManager, as in GetOpportunityList.
                string path = System.Reflection.Assembly.GetAssembly(typeof(OpportunityManager)).Location;
                System.Reflection.Assembly a = System.Reflection.Assembly.LoadFile(path);
                foreach (Type t in a.GetTypes())
                {
                    if (t.FullName.IndexOf(".Opportunities.OpportunityManager") > 0 ) 
                    {
                        try 
                        {
                            OpportunityManager opps = ACTAPP.ActFramework.Opportunities;

                            System.Reflection.MethodInfo methodInfo = null;
                            // The method name picks the parameter signature: the contact-object
                            // form for "GetContactOpportunities", the Guid form otherwise.
                            if (sMethodName  == "GetContactOpportunities" ) 
                            {
                                methodInfo = t.GetMethod(sMethodName,new Type[] {typeof(SortCriteria[]), typeof(Contact), typeof(bool)});
                            }
                            else
                            {
                                methodInfo = t.GetMethod(sMethodName,new Type[] {typeof(System.Guid), typeof(SortCriteria[]), typeof(IFilterCriteria[])});
                            }

                            if ( methodInfo != null ) 
                            {
                                if (sMethodName  == "GetContactOpportunities" ) 
                                {
                                    oppsFound = methodInfo.Invoke(opps, new object[] { null, contact, false}) as OpportunityList; 
                                }
                                else
                                {
                                    oppsFound = methodInfo.Invoke(opps, new object[] { contact.ID, null, null }) as OpportunityList; 
                                }
                            }
                        }
                        catch (Exception ex) 
                        {
                            // Exceptions from the lookup or the invoke are logged per type and do
                            // not end the scan.
                            SafeDebugWriteln("CreateOpportunity EXCEPT: " + ex.ToString() + "\r\n");
                        }
                        int nn = 0;
                        if (oppsFound != null) nn = oppsFound.Count;
                    }
                }
            
            }
            catch (Exception ex) 
            {
                SafeDebugWriteln("CreateOpportunity EXCEPT: " + ex.ToString() + "\r\n");
            }
            return  oppsFound;

        }

        //***************************************************************************
        //* 
        //* Create Opportunity Record  
        //* 
        //* 
        //***************************************************************************
        public string CreateOpportunityRecord(string sName, string sID, string sStatus, string sStage, int iProbability, string sCloseDate, int iPrivate)
        {
            // Returns the ID of the contact's first opportunity whose name equals sName, or
            // creates one and returns its ID. The result is empty when sID names no contact or
            // when any step throws.
            SafeDebugWriteln("CreateOpp \r\n");
            string sOppID = "";
            string sMsg = "";

            string sContactName = "";
            string sCompanyName = "";
            Company cpyACT = null;
            Opportunity oppACT = null;

            OpportunityList opps = null;
            int ncnt = 0;
            int kndx = 0;

            try 
            {
                // Both the duplicate check and the creation need a contact, so an unknown sID ends
                // with an empty result below.
                Contact c = ContactFromID(sID);
                if (c != null ) sContactName = c.FullName;
                if (c != null)
                {
                    // The Guid-based method is tried only when the first call returns null. An
                    // empty list is not null, so it does not trigger the fallback.
                    opps = GetOpportunityList("Act.Framework.dll", c, "GetContactOpportunities");
                    if (opps == null) opps = GetOpportunityList("Act.Framework.dll", c, "GetOpportunitiesByContact");

                    string foundID = "";
                    if (opps != null)
                    {
                        ncnt = opps.Count;
                        // Names are compared exactly and case-sensitively, and the first match in
                        // list order wins. For example, with opportunities named "Deal A" and
                        // "Deal B", sName "deal a" matches neither, so a new opportunity is
                        // created.
                        for (kndx = 0; kndx < ncnt; kndx++)
                        {
                            if (opps[kndx].Name == sName)
                            {
                                foundID = opps[kndx].ID.ToString();
                                break;
                            }
                        }
                        if (foundID.Length > 0)
                        {
                            return foundID;
                        }
                    }
                }

                if (c == null) return sOppID ;

                OpportunityStatus os = OpportunityStatus.Open;
                // Stages come only from the first sales process. With no processes, prcs[0]
                // throws, and the outer catch logs the error and returns an empty ID.
                Process [] prcs = ACTAPP.ActFramework.StageManager.Processes;
                Stage []   stgs = prcs[0].Stages;

                // The close date defaults to now. DateTime.Parse uses the current culture, and a
                // null or unparsable sCloseDate keeps now.
                DateTime dt = DateTime.Now;
                if (sCloseDate != null)
                {
                    try
                    {
                        dt = DateTime.Parse(sCloseDate);
                    } 
                    catch (Exception)
                    {

                    }
                }
                // This is the framework manager's CreateOpportunity, not this class's reflective
                // helper of the same name.
                oppACT = ACTAPP.ActFramework.Opportunities.CreateOpportunity(c);
                if (oppACT != null)
                {
                    // An unknown or missing status keeps Open, an unknown stage takes the first.
                    try
                    {
                        // Matching ignores case, so "open" gives Open. A numeric string such as
                        // "7" parses to (OpportunityStatus)7 even if no member has that value. A
                        // null sStatus throws ArgumentNullException, which is caught and keeps
                        // Open.
                        os = (OpportunityStatus)Enum.Parse(typeof(OpportunityStatus), sStatus, true);
                    }
                    catch (Exception)
                    {
                    }
                    oppACT.Name = sName;
                    oppACT.Status = os;
                    oppACT.Stage = StageFromName(stgs, sStage);
                    if (oppACT.Stage == null) oppACT.Stage = stgs[0];
                    oppACT.Probability = iProbability;
                    oppACT.EstimatedCloseDate = dt;
                    // Any nonzero iPrivate, such as 1, -1 or 2, marks the opportunity private.
                    oppACT.IsPrivate = (iPrivate != 0);
                    // Update saves the record after every property is set. Without it the new
                    // opportunity's fields are not stored.
                    oppACT.Update();
                }

                // If CreateOpportunity returned null, this dereference throws, and the catch logs
                // the error and returns an empty ID.
                sOppID = oppACT.ID.ToString();
                // A Guid string is always 36 characters, so this returns whenever the ID was read.
                if (sOppID.Length > 0) return sOppID;

            }

            catch (Exception ex) 
            {
                SafeDebugWriteln("CreateOpportunityRecord EXCEPT: " + ex.ToString() + "\r\n");
            }

            return sOppID ;

        }


        //***************************************************************************
        //* 
        //* Get Activity Count 
        //* 
        //* 
        //***************************************************************************
        public int GetActivityCount( string sTable, string sID  ) 
        {
            // Resolves sTable to a company, a group or, for any other value, a contact, then
            // returns how many activities the framework lists for it. Returns 0 before anything
            // loads when bLoaded is false.
            SafeDebugWriteln("GetActCnt \r\n");
            if (!bLoaded) return 0;

            int iCnt = 0;
            int kndx = 0;
            ActivityList acts = null;
            Activity actACT = null;
            string recName = "";
            string orgName = "";

            string contactID = "";
            DateTime StartDate = DateTime.Now;
            DateTime CreateData = DateTime.Now;

            // One-element ID array reused for the GetXByID lookup in whichever case runs.
            Guid[] sids = new Guid[1];

            switch (sTable)
            {
                // A null or empty sID falls back to the current company. Any other value must be
                // a Guid string, or new Guid throws, and that exception is not caught here.
                case "TBL_COMPANY"  :
                    Company cpy = null;
                    if (sID == null || sID.Length <= 0)
                    {
                        cpy = ACTAPPState.CurrentCompany;
                        sID = cpy.ID.ToString();
                    }
                    if (sID != null)
                    {
                        sids [0] = new Guid (sID);
                        CompanyList cpys = ACTAPP.ActFramework.Companies.GetCompaniesByID(null, sids);
                        // An ID that finds no company returns 0 rather than falling back to the
                        // current company.
                        if (cpys.Count > 0) cpy = cpys [0]; else return 0;
                    }
                    else
                    {
                        cpy = ACTAPPState.CurrentCompany;
                    }

                    // Company and group lists use FirstInstanceRestriction.Activities. The contact
                    // case below uses All_Scheduled, so a contact's count can differ from the list
                    // GetActivityData indexes for the same contact.
                    acts = ACTAPP.ActFramework.Activities.GetActivitiesForCompany(cpy, FirstInstanceRestriction.Activities);
                   break;
                case "TBL_GROUP"    :
                    Group g = null;
                    if (sID == null || sID.Length <= 0)
                    {
                        // When no group is current, g is null and reading its ID throws to the
                        // caller.
                        g = ACTAPPState.CurrentGroup;
                        sID = g.ID.ToString();
                    }
                    if (sID != null)
                    {
                        sids [0] = new Guid (sID);
                        GroupList gs = ACTAPP.ActFramework.Groups.GetGroupsByID(null, sids);
                        // A group ID with no match gives 0.
                        if (gs.Count > 0) g = gs [0]; else return 0;
                    }
                    else
                    {
                        g = ACTAPPState.CurrentGroup;
                    }
                    acts = ACTAPP.ActFramework.Activities.GetActivitiesForGroups(g, FirstInstanceRestriction.Activities);
                    break;
                default             :
                    Contact  c = null;
                    if (sID == null || sID.Length <= 0)
                    {
                        // Same fallback for contacts. A null current contact throws here, and a
                        // non-Guid sID throws at new Guid below; neither is caught.
                        c = ACTAPPState.CurrentContact;
                        sID = c.ID.ToString();
                    }
                    if (sID != null)
                    {
                        sids [0] = new Guid (sID);
                        ContactList cs = ACTAPP.ActFramework.Contacts.GetContactsByID (null, sids);
                        if (cs.Count > 0) c = cs [0]; else return 0;
                    }
                    else
                    {
                        c = ACTAPPState.CurrentContact;
                    }

                    contactID = c.FullName;


                    // All_Scheduled is used only for contacts in this count.
                    acts = ACTAPP.ActFramework.Activities.GetActivitiesForContact(c, FirstInstanceRestriction.All_Scheduled);

                    break;
            }

                // acts is set in every case that reaches this line, because each branch either
                // returns or assigns it.
                return acts.Count;


        }

        //***************************************************************************
        //* 
        //* Get Activities
        //* 
        //* 
        //***************************************************************************
        public string GetActivityData(string sTable, string sID, string sField, int ndx  ) 
        {
            // Returns the text of field sField for the activity at index ndx of the record's
            // activity list, or semicolon-joined attachment names for the DOCS and ATTACHMENTS
            // fields. Returns an empty string when bLoaded is false.
            if (!bLoaded) return "";

            Guid[] sids = new Guid[1];

            string retStr = "";
            
            object Act_Attachment = "TBL_Activity." + sField;

            ActivityList acts = null;
            // The cache key is only the ID string, not sTable. A call with the same ID and a
            // different table reuses the cached list. An empty sID is replaced by the current
            // record's ID before caching, so the next empty-ID call compares "" with that ID and
            // reloads.
            if (sActivityID != sID  || CurActivityList == null )
            {
                switch (sTable)
                {
                    case "TBL_COMPANY"  :
                        Company cpy = null;
                        if (sID == null || sID.Length <= 0)
                        {
                            // Empty-ID fallback to the current company. A null current company
                            // throws, and a non-Guid sID throws at new Guid; neither is caught
                            // here.
                            cpy = ACTAPPState.CurrentCompany;
                            sID = cpy.ID.ToString();
                        }
                        if (sID != null)
                        {
                            sids [0] = new Guid (sID);
                            CompanyList cpys = ACTAPP.ActFramework.Companies.GetCompaniesByID(null, sids);
                            // An unknown company ID returns an empty string and leaves the cache
                            // untouched.
                            if (cpys.Count > 0) cpy = cpys [0]; else return "";
                        }
                        else
                        {
                            cpy = ACTAPPState.CurrentCompany;
                        }

                        acts = ACTAPP.ActFramework.Activities.GetActivitiesForCompany(cpy, FirstInstanceRestriction.Activities);
                        break;
                    case "TBL_GROUP"    :
                        Group g = null;
                        if (sID == null || sID.Length <= 0)
                        {
                            g = ACTAPPState.CurrentGroup;
                            sID = g.ID.ToString();
                        }
                        if (sID != null)
                        {
                            sids [0] = new Guid (sID);
                            GroupList gs = ACTAPP.ActFramework.Groups.GetGroupsByID(null, sids);
                            // An unknown group ID returns an empty string, as for companies.
                            if (gs.Count > 0) g = gs [0]; else return "";
                        }
                        else
                        {
                            g = ACTAPPState.CurrentGroup;
                        }
                        acts  = ACTAPP.ActFramework.Activities.GetActivitiesForGroups(g, FirstInstanceRestriction.Activities);
                        break;
                    default             :
                        Contact  c = null;
                        if (sID == null || sID.Length <= 0)
                        {
                            c = ACTAPPState.CurrentContact;
                            sID = c.ID.ToString();
                        }
                        if (sID != null)
                        {
                            sids [0] = new Guid (sID);
                            ContactList cs = ACTAPP.ActFramework.Contacts.GetContactsByID (null, sids);
                            if (cs.Count > 0) c = cs [0]; else return "";
                        }
                        else
                        {
                            c = ACTAPPState.CurrentContact;
                        }
                        // The contact list here uses FirstInstanceRestriction.Activities, unlike
                        // the All_Scheduled count in GetActivityCount.
                        acts = ACTAPP.ActFramework.Activities.GetActivitiesForContact(c, FirstInstanceRestriction.Activities);
                        break;
                }

                // The attachment fields ignore ndx and return before caching, so each such call
                // reloads the list. The result joins the file names whose lowercased extension is
                // in ExtArray. For example, two qualifying activities give "a.pdf;b.docx", and
                // none gives an empty string.
                if (sField == "DOCS" || sField == "ATTACHMENTS" || sField == "DOCSATTACHMENTS")
                {
                    string AttachmentStr = "";
                    string sExt = "";
                    string sFT = "";
                    for (int i = 0; i < acts.Count; i++ ) 
                    {
                        Activity act = acts[i];
                        if (act.HasAttachment)  
                        {
                            sFT = act.Attachment.FileType;
                            sExt = act.Attachment.FileExtension;
                            // Lowercasing makes the ExtArray check case-insensitive on the
                            // activity side only, so ExtArray entries must be lowercase to match.
                            sExt = sExt.ToLower();
                            if (ExtArray.Contains(sExt))
                            {
                                if (AttachmentStr.Length == 0) AttachmentStr =  act.Attachment.FileName;
                                else AttachmentStr += ";" +  act.Attachment.FileName;
                            }
                        }
                    }
                    return AttachmentStr;
                }

                // An out-of-range index returns before caching, so a miss leaves the previous
                // record's cached list in place.
                if (acts.Count-1 < ndx) return "";
                // Caches the resolved ID, not the possibly empty argument, together with its list,
                // for later calls with the same ID.
                sActivityID = sID;
                CurActivityList = acts;

            }

            // Rechecks the range against the cached list, including negative ndx. For example,
            // with 3 activities, ndx 3 or -1 gives an empty string.
            if (ndx < 0 || CurActivityList.Count-1 < ndx) return "";
            Activity act1 = CurActivityList[ndx];
            // Field names are exact and case-sensitive, and unknown names give an empty string.
            // Several names read the same property: "Due In", "Time" and "Date" all give the full
            // StartTime text, and "End Time" and "End Date" both give EndTime.
            switch (sField)
            {
                case "UniqueID"    			: retStr = act1.ActivityId.ToString();		                 break;
                case "Details"              : retStr = act1.Details.ToString();                          break;
                case "Associate With"       : retStr = act1.AssociatedWith.ToString();                   break;
                case "Duration"             : retStr = act1.DurationDaysUp.ToString();                   break;
		        case "Due In"				: retStr = act1.StartTime.ToString();				         break;

                case "Create Date"          : retStr = act1.CreateDate.ToString(); break;
                case "Edit Date"            : retStr = act1.EditDate.ToString();             break;
                case "End Time"             : retStr = act1.EndTime.ToString();             break;
                case "Event Name"           : retStr = act1.EventName.ToString();             break;

                case "Regarding"            : retStr = act1.Regarding.ToString();             break;
                case "Private"              : retStr = act1.IsPrivate.ToString();             break;
                case "Recurring"            : retStr = act1.IsRecurringEvent.ToString();             break;
                case "Timeless"             : retStr = act1.IsTimeless.ToString();             break;
                case "Lead Minutes"         : retStr = act1.LeadMinutes.ToString();             break;
                case "Time"                 : retStr = act1.StartTime.ToString(); break;
                case "Date"                 : retStr = act1.StartTime.ToString(); break;
                case "Recur Day"              : retStr = act1.RecurDay.ToString(); break;
                case "Recur Day Type"           : retStr = act1.RecurDayType.ToString(); break;
                case "Recur End Date"              : retStr = act1.RecurEndDate.ToString(); break;
                case "Recur Frequency"              : retStr = act1.RecurFreq.ToString(); break;
                case "Scheduled With"      : retStr = act1.ScheduledWith.ToString(); break;
                case "Scheduled By"        : retStr = act1.ScheduledBy.ToString(); break;
                case "Scheduled For"      : retStr = act1.ScheduledFor.ToString(); break;

                case "Email Address"      : retStr = act1.ScheduledWithEmail.ToString(); break;
                case "Company"      : retStr = act1.ScheduledWithCompany.ToString(); break;
                case "Phone"                : retStr = act1.ScheduledWithPhone.ToString(); break;
                case "Cleared"              : retStr = act1.IsCleared.ToString(); break;
                case "Accessor Name"        : retStr = act1.AccessorName.ToString(); break;
                case "Banner Color"         : retStr = act1.BannerColor.ToString(); break;
                case "Calendar Access Level": retStr = act1.CalendarAccessLevel.ToString(); break;
                // Only Attachment is null-checked. Calling ToString on another reference property
                // that is null throws to the caller.
                case "Attachment"           : retStr = (act1.Attachment != null) ? act1.Attachment.FileName : ""; break;
                case "Invitation Status"    : retStr = act1.InvitationStatus.ToString(); break;
                case "Alarm Cleared":    retStr = act1.IsAlarmCleared.ToString(); break;


                // These cases return the string property itself, so a null property yields null
                // rather than an empty string.
                case "Event":          {retStr = act1.EventName; break;}
                case "Location":       {retStr = act1.Location; break;}
                case "End Date":       {retStr = act1.EndTime.ToString(); break;}
                case "Priority":       {retStr = act1.Priority.ToString(); break;}

                case "Source":       {retStr = act1.SourceId.ToString(); break;}
                case "Type":       {retStr = act1.TypeName; break;}

                default                     : retStr = ""; break;
            }
            return retStr;

        }


        //***************************************************************************
        //* 
        //* Create Activity Record  
        //* 
        //***************************************************************************
        public int CreateActivityRecord(string sTable, string sID, string sPriority, string sRegarding, string sDetails, string sFN, string sDateTime, string eDateTime, string sRM_ID, int iType)
        {
            // Creates one activity for the contact sID and returns 0, or -1 when the contact is
            // missing or any step throws. sRegarding doubles as a mode flag: "NEWSERIES" with a
            // file name takes the series branch, and "SHOWUI" replaces Regarding with sDetails and
            // reads the saved instances back after the update.
            SafeDebugWriteln("CreateACT \r\n");
            string sMsg = "";
            string sContactName = "";

            Contact  c = null;

            bool showUI = sRegarding == "SHOWUI";
 
            Activity actACT = null;
            ActivityList actsTmp = null;
            ActivityTemplate actTmp = null;
            // The series branch stores sFN in sActivityFN, binds the template list to a new
            // dialog, and stops at the template named sRM_ID, or at the first one when sRM_ID is
            // empty. It returns 0 before any contact or activity work.
            if (sFN != null && sFN.Length > 0 && sRegarding == "NEWSERIES") 
            {
                sActivityFN = sFN;
                ActivitySeriesDlg actD = new ActivitySeriesDlg();
 
                ActivitySeriesList series = ACTAPP.ActFramework.ActivitySeries.GetActivitySeriesTemplates();
                actD.listBox1.DataSource = series;
                ActivitySeries serie = null;
                bool bFound = false;
                System.Collections.IEnumerator serieEnum = series.GetEnumerator();
                while (serieEnum.MoveNext())
                {
                    serie = serieEnum.Current as ActivitySeries;
                    if (sRM_ID == serie.Name || (sRM_ID == null || sRM_ID.Length <= 0) )
                    {
                        bFound = true ;
                        break;
                    }
                }
                return 0;
            }


 
            Guid[] sids = new Guid[1];
            ActivityList acts = null;

            try 
            {

                // sTable is not consulted here; the target is always looked up as a contact.
                c = ContactFromID(sID);
                if (c == null) return -1;

                DateTime dtStart = DateTime.Now;
                if (sDateTime != null)
                {
                    try
                    {
                        dtStart = DateTime.Parse(sDateTime);
                    }
                    catch (Exception ex)
                    {
                    }
                 }

                // The end time defaults to the start, so with only a start the activity has zero
                // length. An unparsable eDateTime keeps the start, not now.
                DateTime dtEnd = dtStart;
                if (eDateTime != null)
                {
                    try
                    {
                        dtEnd = DateTime.Parse(eDateTime);
                    }
                    catch (Exception ex)
                    {
                    }
                }

                User usr = null;
                ActivityType[] ActTypes = ACTAPP.ActFramework.Activities.GetActivityTypes(false);
                int ActCnt = ActTypes.Length;
                for (int i = 0; i < ActCnt; i++) 
                {
                    sMsg = ActTypes[i].Description;
                }

                // A non-empty sRM_ID goes through MakeACTUser, which may create a user. Without
                // one, the current user is used.
                if (sRM_ID != null && sRM_ID.Length > 0)
                {
                    usr = MakeACTUser (sRM_ID);
                    if (usr != null)
                    {
                    }
                }
                if (usr == null) usr = ACTAPP.ActFramework.CurrentUser;

                // iType 0 takes the first activity type the framework returns, 1 the second, and
                // any other value the third. The order of GetActivityTypes decides the actual
                // kind. With fewer than three types, the index throws and the method returns -1.
                switch (iType)
                {
                    case 0  :
                        StandardActivityType t = StandardActivityType.Reminder;
                        if (usr != null)
                        actTmp = ACTAPP.ActFramework.Activities.CreateActivity(ActTypes[0], dtStart, dtEnd, usr.ID);
                        else
                        actTmp = ACTAPP.ActFramework.Activities.CreateActivity(ActTypes[0], dtStart, dtEnd, c.ID);
                        break;
                    case 1  :
                        t = StandardActivityType.Call;
                        if (usr != null)
                        actTmp = ACTAPP.ActFramework.Activities.CreateActivity(ActTypes[1], dtStart, dtEnd, usr.ID);
                        else
                        actTmp = ACTAPP.ActFramework.Activities.CreateActivity(ActTypes[1], dtStart, dtEnd, c.ID);
                        break;
                    default :
                        t = StandardActivityType.Task;
                        if (usr != null)
                        actTmp = ACTAPP.ActFramework.Activities.CreateActivity(ActTypes[2], dtStart, dtEnd, usr.ID);
                        else
                        actTmp = ACTAPP.ActFramework.Activities.CreateActivity(ActTypes[2], dtStart, dtEnd, c.ID);
                        break;

                }

                // Links the contact so the activity shows under that contact's record.
                actTmp.ActivityContacts.Add(c);

                if (showUI) sRegarding = sDetails;
                actTmp.Regarding = sRegarding  ;
                actTmp.Details = sDetails  ;

                // The resolved user becomes the create-user ID, not the record manager;
                // CreateActivityRecord_simple sets the record manager instead.
                if (usr != null) actTmp.SetCreateUserID(usr.ID);

                ActivityPriority[] PrioritiesA = ACTAPP.ActFramework.Activities.GetActivityPriorities(false);
                // Priority takes the second entry of the framework's priority list in every case,
                // and sPriority is not consulted. With fewer than two priorities, this throws and
                // the method returns -1.
                actTmp.Priority = PrioritiesA[1];


                if (sFN != null && sFN.Length > 0) 
                {

                    if (sFN == null) sRegarding = sFN;

                    // Attaches the file at path sFN and passes sRegarding as the text argument. In
                    // SHOWUI mode that text is sDetails, because of the replacement above.
                    Attachment attachment = ACTAPP.ActFramework.SupplementalFileManager.CreateAttachment(AttachmentMate.Activity, sFN, sRegarding, false);
                    actTmp.Attachment = attachment;
                }

                // Update saves the activity together with its contact, text, priority and
                // attachment. Nothing set earlier is stored without it.
                actTmp.Update();

                if (showUI)
                {
                    Guid[] sActivityIds = new Guid[1];
                    sActivityIds[0] = actTmp.ActivityId;
                    actsTmp = ACTAPP.ActFramework.Activities.GetActivityInstancesByActivityId(sActivityIds);

                }

                // Returns 0 after a save. Every exception inside the try, including failed lookups
                // and indexing, becomes -1.
                return 0;
            } 
            catch (Exception ex)
            {
                return -1;
            }

        }
        //***************************************************************************
        //* 
        //* Create Activity Record  
        //* 
        //***************************************************************************
        public int CreateActivityRecord_simple(string sTable, string sID, string sPriority, string sRegarding, string sDetails, string sFN, string sDateTime, string eDateTime, string sRM_ID, int iType)
        {
            // Creates an activity from a standard type and start time, then sets contact, text,
            // times, the first priority, an optional attachment and an optional record manager
            // before one Update. Returns 0, or -1 for a missing contact or any exception.
            string sMsg = "";
            User usr = null;
            ActivityTemplate actTmp = null;

            try 
            {
                Contact c = ContactFromID(sID);
                if (c == null) return -1;

                // Dates are parsed as in CreateActivityRecord: start defaults to now, and end
                // defaults to the start.
                DateTime dtStart = DateTime.Now;
                if (sDateTime != null)
                {
                    try
                    {
                        dtStart = DateTime.Parse(sDateTime);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                DateTime dtEnd = dtStart;
                if (eDateTime != null)
                {
                    try
                    {
                        dtEnd = DateTime.Parse(eDateTime);
                    }
                    catch (Exception ex)
                    {
                    }
                }

                ActivityType[] ActTypes = ACTAPP.ActFramework.Activities.GetActivityTypes(false);
                StandardActivityType t = StandardActivityType.Appointment;
                
                // iType 0 gives a Reminder, 1 a Call, and any other value a Task, chosen by the
                // framework's standard types rather than by list position.
                switch (iType)
                {
                    case 0  :
						t = StandardActivityType.Reminder;
						actTmp = ACTAPP.ActFramework.Activities.CreateActivity(t, dtStart);
                        break;
                    case 1  :
						t = StandardActivityType.Call;
						actTmp = ACTAPP.ActFramework.Activities.CreateActivity(t, dtStart);
                        break;
                    default :
						t = StandardActivityType.Task;
						actTmp = ACTAPP.ActFramework.Activities.CreateActivity(t, dtStart);
                        break;

                }

                actTmp.ActivityContacts.Add(c);
                actTmp.Regarding = sRegarding  ;
                actTmp.Details = sDetails  ;
                // The framework call received only the start, so both times are set explicitly
                // here before saving.
                actTmp.StartTime = dtStart;
                actTmp.EndTime = dtEnd;

                ActivityPriority[] PrioritiesA = ACTAPP.ActFramework.Activities.GetActivityPriorities(false);

                // Takes the first priority entry, where CreateActivityRecord takes the second.
                actTmp.Priority = PrioritiesA[0];

                if (sFN != null && sFN.Length > 0) 
                {
                    Attachment attachment = ACTAPP.ActFramework.SupplementalFileManager.CreateAttachment(AttachmentMate.Activity, sFN, sRegarding, false);
                    actTmp.Attachment = attachment;
                }

                // The user is resolved after the attachment is made, and there is no fallback to
                // the current user. An empty or unresolvable sRM_ID leaves the record manager as
                // the framework set it.
                if (sRM_ID != null && sRM_ID.Length > 0)
                {
                    usr = MakeACTUser (sRM_ID);
                }

                if (usr != null) actTmp.SetRecordManagerID(usr.ID);
                // The single Update saves every property set above. The bare catch turns any
                // failure, including this save, into -1.
                actTmp.Update();
                return 0;
            } 
            catch 
            {
                return -1;
            }

        }

        //***************************************************************************
        //* 
        //* Get Activity Series Templates 
        //* 
        //* 
        //***************************************************************************
        public string GetActivitySeriesNames()
        {
            // Joins the names of all activity series templates with ", ". For example, templates
            // named "Onboarding" and "Renewal" give "Onboarding, Renewal". The result is an empty
            // string when ACTAPP is null or no templates exist.
            string sSsrNames = "";
            if (ACTAPP != null)
            {
                ActivitySeriesList series =  ACTAPP.ActFramework.ActivitySeries.GetActivitySeriesTemplates();
                ActivitySeries serie = null;
                System.Collections.IEnumerator serieEnum = series.GetEnumerator();
                while (serieEnum.MoveNext())
                {
                   serie = serieEnum.Current as ActivitySeries;

                   // The first name starts the string, so there is no leading separator.
                   if (sSsrNames.Length <= 0) sSsrNames = serie.Name;
                   else sSsrNames += ", "  + serie.Name;
                }
                return sSsrNames;
            }
            return "";
        }

    }
}
