/*
 * Posts history records and reads or writes field values on Act contacts, companies and groups,
 * all addressed by table name, field name and an ID string, and handles logoff, shutdown and
 * database-lock events. Each record lookup follows one pattern: a null or empty ID falls back to
 * the current record in the application state, and otherwise the string is parsed as a Guid and
 * fetched through a one-element ID array. Several entry points stop early unless bLoaded or
 * bUnLocked is set, and BeforeLogoff, ShutDown and BeforeDatabaseLock are what change those flags.
 * Contact and company field writes or reads try the "table.field" name first and then fall back to
 * GetSchemaName. Most failures are caught and turned into 0, -1, an empty string or null instead
 * of reaching the caller.
 */
namespace CS_ACTXNet2006
{
    using System;
    using Act.UI;
    using System.Runtime.InteropServices;
    
    public partial class ACTXNetClass1 : IPlugin
    {
        /// <summary>
        /// Creates one history on a company, group or contact chosen by sTable and saves it with
        /// Update. It returns 0 on every path: success, missing framework, unknown ID and caught
        /// exception alike. An existing file at sFN makes a File history with an attachment;
        /// anything else makes a Note. sRM_ID, when given, sets the manager user on contact
        /// histories only.
        /// </summary>
        public int AddHistory(string sTable, string sDate, string sText, string sFN, string sID, string sRM_ID)
        {
            // return codes are ignored
            Object recordID;
            Act.Framework.Users.User aUser = null;
            
            Act.Framework.Contacts.ContactList aContactList = null;
            Act.Framework.Contacts.Contact aContact = null;
            Act.Framework.Companies.Company aCompany = null;
            Act.Framework.Groups.Group aGroup = null;
            // The lookups below take an array of IDs, so this single slot is refilled with
            // whichever Guid is being fetched.
            Guid[] anIDArray = new Guid[1];
            
            Act.Framework.Histories.History newHistory;
            Act.Framework.Histories.HistoryType historyType = null;
            Act.Framework.SupplementalFiles.Attachment attachment = null;
            
            // Stays as the current time when sDate is null or cannot be parsed.
            System.DateTime dt = DateTime.Now;
            
            if (ACTAPP.ActFramework == null)
                return 0;
            
            try
            {
                // The attachment is built only for a non-empty path that exists on disk, so a Note
                // history always has a null attachment.
                if ((sFN != null) && (sFN.Length > 0) && System.IO.File.Exists(sFN))
                {
                    // type of history is file
                    historyType = new Act.Framework.Histories.HistoryType(Act.Framework.Histories.SystemHistoryType.File);
                    attachment = ACTAPP.ActFramework.SupplementalFileManager.CreateAttachment(Act.Framework.SupplementalFiles.AttachmentMate.SupplementalDocument, sFN, sText, false);
                }
                else
                {
                    // supply one of the other basic types
                    historyType = new Act.Framework.Histories.HistoryType(Act.Framework.Histories.SystemHistoryType.Note);
                }
                
                // set history type descriptions                
                historyType.Description = sFN;
                // Both history types take the path as Description and the text as Name, so a Note
                // can carry an empty or non-existent path here.
                historyType.Name = sText;
                
                if (sDate != null)
                {
                    try
                    {
                        // A string that DateTime.Parse rejects throws, and the inner catch logs it
                        // and restores the current time, so a bad date never aborts the history.
                        dt = DateTime.Parse(sDate);
                    }
                    catch(Exception dateEx)
                    {
                        SafeDebugWriteln("Except AddHistory.DateEx: " + dateEx.Message + "\r\n");
                        dt = System.DateTime.Now;
                    }
                }
                
                #region  If it's a group or company, add a history to it.
                // Only the two exact table names choose company or group. Every other value,
                // including null, which a C# string switch sends to default, posts to a contact.
                switch (sTable)
                {
                    case "TBL_COMPANY":
                        
                        SafeDebugWriteln("CreateHistory Company: " + sTable + ", " + sDate + ", " + sText + ", " + sFN + ", " + sID + "\r\n");
                        // posting to a company
                        if ((sID == null)||(sID.Length <= 0))
                        {
                            // With no ID given, the current company's Guid is turned into text
                            // only so that it can be parsed back below, the same path an explicit
                            // ID takes.
                            sID = ACTAPP.ApplicationState.CurrentCompany.ID.ToString();
                        }
                        
                        Act.Framework.Companies.CompanyList tCLC;
                        if (sID != null)
                        {
                            // A malformed ID string makes the Guid constructor throw
                            // FormatException. The outer catch logs it and no history is created.
                            anIDArray[0] = new Guid(sID);                        
                            tCLC = ACTAPP.ActFramework.Companies.GetCompaniesByID(null, anIDArray);
                            if (tCLC.Count > 0)
                                aCompany = tCLC[0];
                            else
                                return 0;
                            
                            // For a company the list goes in the third position with the contact
                            // and group arguments null, and dt is used as both start and end time.
                            newHistory = ACTAPP.ActFramework.Histories.CreateHistory(null, null, tCLC, Guid.Empty,
                                                                                historyType, false, dt, dt, sText, sFN, attachment);
                            if (newHistory != null)
                            {
                                SafeDebugWriteln("CreateHistory Company: Created \r\n");
                                SafeDebugWriteln("CreateHistory Company: Before update \r\n");
                                // The created history is committed only through Update, which is
                                // skipped if CreateHistory returns null.
                                newHistory.Update();
                            }
                        }
                        else
                        {
                            return 0;    
                        }
                        break;
                    case "TBL_GROUP":
                        SafeDebugWriteln("CreateHistory Group: " + sTable + ", " + sDate + ", " + sText + ", " + sFN + ", " + sID + "\r\n");
                        // posting to a group
                        if ((sID == null)||(sID.Length <= 0))
                        {
                            // Same fallback as the company branch, using the current group from
                            // the application state.
                            sID = ACTAPP.ApplicationState.CurrentGroup.ID.ToString();
                        }
                        if (sID != null)
                        {
                            anIDArray[0] = new Guid(sID);
                            Act.Framework.Groups.GroupList tGLG;
                            tGLG = ACTAPP.ActFramework.Groups.GetGroupsByID(null, anIDArray);
                            if (tGLG.Count > 0)
                                aGroup = tGLG[0];
                            else
                                return 0;
                            
                            // For a group the list goes in the second position, with the contact
                            // and company arguments null.
                            newHistory = ACTAPP.ActFramework.Histories.CreateHistory(null,
                                                                                tGLG, null, Guid.Empty, historyType, false, dt, dt, sText, sFN, attachment);
                            
                            if (newHistory != null)
                            {
                                SafeDebugWriteln("CreateHistory Group: Before update \r\n");
                                newHistory.Update();
                            }
                        }
                        else
                        {
                            return 0;    
                        }
                        break;
                        
                    default:
                        
                        // assume posting default contact
                        if ((sID == null)||(sID.Length <= 0))
                        {
                            // Reads the current contact through ACTAPPState, where the company and
                            // group branches use ACTAPP.ApplicationState.
                            aContact = ACTAPPState.CurrentContact;
                            sID = aContact.ID.ToString();
                        }
                        if (sID != null)
                        {
                            anIDArray[0] = new Guid(sID);
                            // The contact is fetched again by ID even when it came from the
                            // fallback, so it is handled the same way as an explicit ID.
                            aContactList = ACTAPP.ActFramework.Contacts.GetContactsByID(null, anIDArray);
                            if (aContactList.Count > 0)
                                aContact = aContactList[0];
                            else
                                return 0;
                        }
                        else
                        {
                            return 0;
                        }
                        
                        // post it just to the default contact
                        if (attachment != null)
                        {
                            // The overload with an attachment is used only when the file existed.
                            // Otherwise the one without the attachment argument is called.
                            newHistory = ACTAPP.ActFramework.Histories.CreateHistory(aContact,
                                                                                Guid.Empty, historyType, false, dt, dt, sText, sFN, attachment);
                        }
                        else
                        {
                            newHistory = ACTAPP.ActFramework.Histories.CreateHistory(aContact,
                                                                                Guid.Empty, historyType, false, dt, dt, sText, sFN);
                        }
                        
                        // A manager user is resolved only in this contact branch and only for a
                        // non-empty sRM_ID. When MakeACTUser returns null, the history keeps its
                        // default manager.
                        if ((sRM_ID != null) && (sRM_ID.Length > 0)) aUser = MakeACTUser(sRM_ID);
                        
                        // Unlike the company and group branches, newHistory is not checked for
                        // null here. A null would throw NullReferenceException, which the outer
                        // catch logs.
                        if (aUser != null) newHistory.ManageUserID = aUser.ID;
                        newHistory.Update();
                        break;
                }
            #endregion
            }
            catch(Exception ex)
            {
                // Logs and swallows every exception from the lookups, the attachment creation and
                // Update, so the caller still receives 0.
                SafeDebugWriteln("Except AddHistory: " + ex.Message + "\r\n");
            }
            
            return 0;
        }
        
        /// <summary>
        /// A narrower posting routine. It always uses the File history type and attaches sFN
        /// whenever it is non-null, without checking that the file exists. It creates a history
        /// only in the contact branch and only when an attachment exists, and it calls no Update.
        /// Early exits return 0, while the normal path and caught exceptions return -1.
        /// </summary>
        public int AddHistoryx(string sTable, string sDate, string sText, string sFN, string sID)
        {
            Object recordID;
            Act.Framework.Contacts.ContactList aContactList = null;
            Act.Framework.Contacts.Contact aContact;
            Act.Framework.Companies.Company aCompany;
            Act.Framework.Groups.Group aGroup;
            Guid[] anIDArray = new Guid[1];
            
            Act.Framework.Histories.History newHistory;
            Act.Framework.Histories.HistoryType historyType = null;
            Act.Framework.SupplementalFiles.Attachment attachment = null;
            
            System.DateTime dt = DateTime.Now;
            
            // bLoaded is cleared by BeforeLogoff and ShutDown, so nothing is posted after logoff.
            if (!bLoaded)
                return 0;
            
            if (ACTAPP == null)
                return 0;
            
            try
            {
                historyType = new Act.Framework.Histories.HistoryType(Act.Framework.Histories.SystemHistoryType.File);
                
                // Only null is screened out. An empty or missing path goes straight to
                // CreateAttachment, and if that throws, the outer catch logs it and the method
                // returns -1.
                if (sFN != null)
                {
                    attachment = ACTAPP.ActFramework.SupplementalFileManager.CreateAttachment(Act.Framework.SupplementalFiles.AttachmentMate.SupplementalDocument, sFN, sText, false);
                }
                
                historyType.Description = sFN;
                historyType.Name = sText;
                
                if (sDate != null)
                {
                    try
                    {
                        dt = DateTime.Parse(sDate);
                    }
                    catch(Exception)
                    {
                        dt = System.DateTime.Now;
                    }
                }
                
                #region  associate history with a known contact
                // Only the default branch creates a history. The company and group cases just read
                // the current record.
                switch (sTable)
                {
                    
                    case "TBL_COMPANY":
                        // The company and group are always taken from the application state here,
                        // and sID is ignored for these tables.
                        recordID = ACTAPP.ApplicationState.CurrentCompany.ID;
                        aCompany = ACTAPP.ApplicationState.CurrentCompany;
                        break;
                    case "TBL_GROUP":
                        recordID = ACTAPP.ApplicationState.CurrentGroup.ID;
                        aGroup = ACTAPP.ApplicationState.CurrentGroup;
                        break;
                    default:
                        // assume posting current contact
                        if ((sID == null)||(sID.Length <= 0))
                        {
                            aContact = ACTAPPState.CurrentContact;
                            sID = aContact.ID.ToString();
                        }
                        // After the empty-ID fallback sID holds a Guid string, so the lookup by ID
                        // runs for both given and current contacts.
                        if (sID != null)
                        {
                            anIDArray[0] = new Guid(sID);
                            aContactList = ACTAPP.ActFramework.Contacts.GetContactsByID(null, anIDArray);
                            if (aContactList.Count > 0)
                                aContact = aContactList[0];
                            else
                                return 0;
                        }
                        else
                        {
                            aContact = ACTAPPState.CurrentContact;
                            aContactList = ACTAPP.ActFramework.Contacts.GetContactAsContactList(aContact);
                        }
                        
                        // Without an attachment, which happens only when sFN was null, no history
                        // is created for the contact.
                        if (attachment != null)
                        {        
                            newHistory = ACTAPP.ActFramework.Histories.CreateHistory(aContact, Guid.Empty, historyType, false, dt,dt, sText, sFN, attachment);
                        }
                        break;
                }
            #endregion  
            }
            catch(Exception ex)
            {
                SafeDebugWriteln("Except AddHistory: " + ex.Message + "\r\n");
            }
            
            // Reached after the try and after a caught exception alike, so -1 here does not signal
            // failure on its own.
            return -1;
        }
        
        /// <summary>
        /// Returns the contact for a Guid string, or the current contact when the ID is null or
        /// empty. Returns null when the plugin is not loaded, the state is missing or no contact
        /// matches. A malformed ID is not caught here, so FormatException reaches the caller.
        /// </summary>
        public Act.Framework.Contacts.Contact ContactFromID(string sID)
        {
            SafeDebugWriteln("ConFrmID \r\n");
            
            Act.Framework.Contacts.ContactList cl;
            Act.Framework.Contacts.Contact aContact = null;            
            Guid[] anIDArray = new Guid[1];
            
            if (!bLoaded)
                return null;
            
            if (ACTAPPState == null)
                return null;
            
            // Even the current contact is fetched again by its ID, so the returned object always
            // comes from GetContactsByID on this path.
            if ((sID == null)||(sID.Length <= 0))
            {
                aContact = ACTAPPState.CurrentContact;
                sID = aContact.ID.ToString();
            }
            if (sID != null)
            {
                anIDArray[0] = new Guid(sID);
                cl = ACTAPP.ActFramework.Contacts.GetContactsByID(null, anIDArray);
                if (cl.Count > 0)
                    aContact = cl[0];
                else
                    return null;
            }
            else
            {
                aContact = ACTAPPState.CurrentContact;
            }

			return aContact;
        }
        
        /// <summary>
        /// Company version of ContactFromID. It has the same guards, the same fallback to the
        /// current company, and returns null when loading, state or lookup fails.
        /// </summary>
        public Act.Framework.Companies.Company CompanyFromID(string sID)
        {
            SafeDebugWriteln("CmpFrmID \r\n");
            
            Act.Framework.Companies.CompanyList cl;
            Act.Framework.Companies.Company aCompany = null;            
            Guid[] anIDArray = new Guid[1];
            
            if (!bLoaded)
                return null;
            
            if (ACTAPPState == null)
                return null;
            
            if ((sID == null)||(sID.Length <= 0))
            {
                // An empty ID uses the current company's Guid, which is then looked up like an
                // explicit one.
                aCompany = ACTAPPState.CurrentCompany;
                sID = aCompany.ID.ToString();
            }
            if (sID != null)
            {
                anIDArray[0] = new Guid(sID);
                cl = ACTAPP.ActFramework.Companies.GetCompaniesByID(null, anIDArray);
                if (cl.Count > 0)
                    aCompany = cl[0];
                else
                    return null;
            }
            else
            {
                aCompany = ACTAPPState.CurrentCompany;
            }
            return aCompany;
        }
        
        /// <summary>
        /// Group version of ContactFromID. A malformed Guid string throws out of the method, since
        /// no try block surrounds the parse.
        /// </summary>
        public Act.Framework.Groups.Group GroupFromID(string sID)
        {
            SafeDebugWriteln("GrpFrmID \r\n");
            
            Act.Framework.Groups.GroupList gl;
            Act.Framework.Groups.Group aGroup = null;            
            Guid[] anIDArray = new Guid[1];
            
            if (!bLoaded)
                return null;
            
            if (ACTAPPState == null)
                return null;
            
            if ((sID == null)||(sID.Length <= 0))
            {
                aGroup = ACTAPPState.CurrentGroup;
                sID = aGroup.ID.ToString();
            }
            if (sID != null)
            {
                anIDArray[0] = new Guid(sID);
                gl = ACTAPP.ActFramework.Groups.GetGroupsByID(null, anIDArray);
                if (gl.Count > 0)
                    aGroup = gl[0];
                else
                    return null;
            }
            else
            {
                aGroup = ACTAPPState.CurrentGroup;
            }
            return aGroup;
        }
        
        /// <summary>
        /// Writes one group field from a string. It returns 0 on success and also when no group
        /// matches the ID, and -1 for a null field name, missing state or any failure while
        /// converting or saving. The pseudo-field "AppendContact" adds a contact to the group
        /// instead of setting a field.
        /// </summary>
        public int SetGroupData(string sID, string sTable, string sField, string sValue)
        {
            SafeDebugWriteln("SetGrpData \r\n");
            
            Act.Framework.Groups.GroupFieldDescriptor gfd;
            Act.Framework.Groups.Group aGroup;
            Guid[] anIDArray = new Guid[1];
            Act.Framework.Groups.GroupList gl;
            decimal _d;
            int _i;
            DateTime _dt;
            
            // Built before the null check. C# concatenation treats a null table name as empty, so
            // building it cannot throw.
            string RecordField = sTable + "." + sField;
            
            if (sField == null)
                return -1;
            
            if (ACTAPPState == null)
                return -1;
            
            if ((sID == null)||(sID.Length <= 0))
            {
                aGroup = ACTAPPState.CurrentGroup;
                sID = aGroup.ID.ToString();
            }
            if (sID != null)
            {
                anIDArray[0] = new Guid(sID);
                gl = ACTAPP.ActFramework.Groups.GetGroupsByID(null, anIDArray);
                // A missing group returns 0, the same code as success, so callers cannot tell the
                // two apart by the result.
                if (gl.Count > 0)
                    aGroup = gl[0];
                else
                    return 0;
            }
            else
                aGroup = ACTAPPState.CurrentGroup;
            
            // Handle special core fields here
            if (sField == "AppendContact")
            {
                try
                {
                    // For "AppendContact" sValue must be a contact Guid. A malformed value throws
                    // and gives -1. The list is appended even when no contact matched, because
                    // there is no count check here as there is in SetCompanyData.
                    anIDArray[0] = new Guid(sValue);

                    #region Get the _ContactList object by using an ID
                    //Use the GetContactsByID method to retrieve a list of all the contacts that match the array of IDs specified
                    Act.Framework.Contacts.ContactList cl =
                        ACTAPP.ActFramework.Contacts.GetContactsByID(null, anIDArray);
                    #endregion

                    aGroup.AppendStaticContacts(cl);
                    aGroup.Update();
                    return 0;
                }
                catch(Exception e)
                {
                    return -1;
                }
            }
            
            try
            {
                // Only the "table.field" name is tried here, with no schema-name fallback. An
                // unknown field throws and gives -1.
                gfd = ACTAPP.ActFramework.Groups.GetGroupFieldDescriptor(RecordField);
                
                // The string is converted to the field's type with Convert. For example, "12.50"
                // on a MonetaryNumber field becomes 12.50m and "abc" throws FormatException,
                // giving -1. Convert maps a null sValue to 0 for numbers and DateTime.MinValue for
                // the three date types.
                switch (gfd.ACTFieldType)
                {
                    case Act.Framework.Database.FieldDataType.MonetaryNumber:
                        _d = System.Convert.ToDecimal(sValue);
                        gfd.SetValue(aGroup, _d);
                        break;
                    case Act.Framework.Database.FieldDataType.IntegerNumber:
                        _i = System.Convert.ToInt32(sValue);
                        gfd.SetValue(aGroup, _i);
                        break;
                    case Act.Framework.Database.FieldDataType.NormalDate:
                        _dt = System.Convert.ToDateTime(sValue);
                        gfd.SetValue(aGroup, _dt);
                        break;
                    case Act.Framework.Database.FieldDataType.DateTime:
                        _dt = System.Convert.ToDateTime(sValue);
                        gfd.SetValue(aGroup, _dt);
                        break;
                    case Act.Framework.Database.FieldDataType.Timestamp:
                        _dt = System.Convert.ToDateTime(sValue);
                        gfd.SetValue(aGroup, _dt);
                        break;
                    default:
                        // Any other field type, text included, receives the raw string, which may
                        // be null.
                        gfd.SetValue(aGroup, sValue);
                        break;
                }

                // The new value is persisted only by Update. A failure here is caught and gives
                // -1.
                aGroup.Update();
                return 0;
            }
            catch(Exception e)
            {
                return -1;
            }
        }
        
        /// <summary>
        /// Writes one company field from a string. It returns -1 for an empty field name, missing
        /// state or a failed conversion or save, and 0 on success or when no company matches.
        /// "AppendContact" adds the contact whose Guid is in sValue to the company.
        /// </summary>
        public int SetCompanyData(string sID, string sTable, string sField, string sValue)
        {
            SafeDebugWriteln("SetCmpDataX " + sField + ", " + sValue + "\r\n");
            Act.Framework.Companies.CompanyFieldDescriptor cfd = null;
            Act.Framework.Companies.Company aCompany = null;
            Guid[] anIDArray = new Guid[1];
            Act.Framework.Companies.CompanyList cl = null;
            
            string RecordField = sTable + "." + sField;
            
            Act.Framework.Contacts.ContactList cli;
            
            // Unlike SetGroupData, an empty field name is rejected as well as a null one.
            if ((sField == null) || (sField.Length <=0))
            {
                SafeDebugWriteln("SetCmpData ((sField == null)||(sField <= 0)) \r\n");
                return -1;
            }
            
            if (ACTAPPState == null)
            {
                SafeDebugWriteln("SetCmpData ACTAPPState==null\r\n");
                return -1;
            }
            
            if ((sID == null) || (sID.Length <= 0))
            {
                SafeDebugWriteln("SetCmpData sID == null \r\n");
                aCompany = ACTAPPState.CurrentCompany;
                sID = aCompany.ID.ToString();
            }
            // After the fallback above, sID is always a Guid string, so the lookup runs for the
            // current company as well.
            if (sID != null && sID.Length > 0)
            {
                anIDArray[0] = new Guid(sID);
                cl = ACTAPP.ActFramework.Companies.GetCompaniesByID(null, anIDArray);
                if (cl.Count > 0)
                {
                    aCompany = cl[0];
                }
                else
                {
                    SafeDebugWriteln("SetCmpData sID==null or sID <0 \r\n");
                    // A missing company returns 0, the same as a successful write.
                    return 0;
                }

            }
            else
            {
                SafeDebugWriteln("SetCmpData ACTAPPState.CurrentCompany \r\n");
                aCompany = ACTAPPState.CurrentCompany;
            }
            
            // handle special core fields here
            if (sField == "AppendContact")
            {
                try
                {
                    anIDArray[0] = new Guid(sValue);

                    #region Get the _Contact object by using an ID
                    //Use the GetContactsByID method to retrieve a list of all the contacts that match the array of IDs specified
                    cli = ACTAPP.ActFramework.Contacts.GetContactsByID(null, anIDArray);
                    #endregion
                    // The contact is appended and saved only when the Guid matches a contact. An
                    // unknown Guid still returns 0 without changing anything.
                    if (cli.Count > 0)
                    {
                        aCompany.AppendStaticContacts(cli);
                        aCompany.Update();
                    }
                    return 0;
                }
                catch(Exception e)
                {
                    SafeDebugWriteln("SetCmpData AppendContact EXCEPT" + e.Message + "\r\n");
                    return -1;
                }
            }
            else  // non core field processing. 
            {
                // if a field was not obtained by name, then we try to select
                // a field through its schema name instead.
                try
                {
                    #region  fall back to the schema name
                    try
                    {
                        // The lookup by "table.field" is wrapped so that its exception becomes
                        // null and triggers the schema-name attempt.
                        cfd = ACTAPP.ActFramework.Companies.GetCompanyFieldDescriptor(RecordField, true);
                    }
                    catch
                    {
                        cfd = null;
                    }

                    if (cfd == null)
                    {
                        string schemaName = GetSchemaName(sTable, sField);
                        // The fallback lookup is not wrapped. If it throws, or returns null so
                        // that cfd.ACTFieldType throws, the outer catch returns -1.
                        cfd = ACTAPP.ActFramework.Companies.GetCompanyFieldDescriptor(schemaName, true);
                    }
                    #endregion
                    
                    switch (cfd.ACTFieldType)
                    {
                        case Act.Framework.Database.FieldDataType.MonetaryNumber:
                            decimal _d;
                            _d = System.Convert.ToDecimal(sValue);
                            cfd.SetValue(aCompany, _d);
                            break;
                        case Act.Framework.Database.FieldDataType.IntegerNumber:
                            int _i;
                            _i = System.Convert.ToInt32(sValue);
                            cfd.SetValue(aCompany, _i);
                            break;
                        case Act.Framework.Database.FieldDataType.NormalDate:
                            DateTime _dt;
                            _dt = System.Convert.ToDateTime(sValue);
                            cfd.SetValue(aCompany, _dt);
                            break;
                        case Act.Framework.Database.FieldDataType.DateTime:
                            _dt = System.Convert.ToDateTime(sValue);
                            cfd.SetValue(aCompany, _dt);
                            break;
                        case Act.Framework.Database.FieldDataType.Timestamp:
                            DateTime _date;
                            // Timestamp fields get the current time when sValue is null, where the
                            // other date types would get DateTime.MinValue from Convert.
                            _date = DateTime.Now;
                            if (sValue != null)
                                _date = System.Convert.ToDateTime(sValue);
                            cfd.SetValue(aCompany, _date);
                            break;
                        case Act.Framework.Database.FieldDataType.MultilineText:
                            string _s;
                            // A null value is stored as an empty string for multiline text.
                            _s = sValue ?? "";
                            cfd.SetValue(aCompany, _s);
                            break;
                        default:
                            cfd.SetValue(aCompany, sValue);
                            break;
                    }
                    // Commits the field change. Any exception from the conversion or from Update
                    // gives -1.
                    aCompany.Update();
                    return 0;
                }
                catch(Exception e)
                {
                    SafeDebugWriteln("SetCmpData EXCEPT" + e.Message + "\r\n");
                    return -1;
                }
            }
        }
        
        /// <summary>
        /// Returns the ToString text of the image's last property item, since each pass overwrites
        /// retVal. It returns "" when there are no items or reading them throws.
        /// </summary>
        private string ExtractMetaData(System.Drawing.Image theImage)
        {
            SafeDebugWriteln("ExMData \r\n");
            
            string retVal = "";
            
            try
            {
                System.Drawing.Imaging.PropertyItem[] propPS = theImage.PropertyItems ;
                int i = 0 ;
                int j = 0 ;
                int k = 0 ;
                
                for (i = 0; i < propPS.Length ; i++)
                {
                    System.Drawing.Imaging.PropertyItem property = propPS[i];

                    retVal = property.ToString(); 

                    j = 0 ;
                }			
            }
            catch(System.Exception)
            {
            }			
            return retVal;
        }
        
        /// <summary>
        /// Always returns false, whatever the state of the class.
        /// </summary>
        public bool ThumbnailCallback()
        {
            return false;
        }
        
        // retrieve data from contacts
        // if sTable is a group table then GetGroupData is called instead.
        // if sTable is a company table then GetCompanyData is called instead.
        public string GetContactData(string sID, string sTable, string sField)
        {
            // Reads one contact field as text, and hands group and company tables to GetGroupData
            // or GetCompanyData. It returns "" when the database is locked, the state is missing,
            // the field is null, the contact is not found, or an exception occurs.
            SafeDebugWriteln("GetConData \r\n");
            
            int retVal = 0;
            
            // bUnLocked is set by BeforeDatabaseLock and is true only when the lock type is None.
            if (!bUnLocked)
                return "";
            
            if (ACTAPPState == null)
                return "";

            // The routing below calls StartsWith on sTable outside any try block, so a null table
            // name throws to the caller. Tables starting with "CUST_GroupsTable",
            // "CUST_CompanyTable" or "CUST_Companies" are routed like the core tables.
            string _table = sTable;
            
            // support custom group tables
            if ((sTable == "TBL_GROUP") || sTable.StartsWith("CUST_GroupsTable"))
                return GetGroupData(sID, sTable, sField);

            // support for company records
            if ((sTable == "TBL_COMPANY") || sTable.StartsWith("CUST_CompanyTable") || 
                sTable.StartsWith("CUST_Companies"))
                return GetCompanyData(sID, sTable, sField);

            // NB "UniqueID" is deprecated, except for backward compatiability. 

            if (sField == null)
                return "";
            
            // Built before the contact lookup, and used as the first field name tried.
            string RecordField = sTable + "." + sField;

            string result = "";
            
            Guid[] anIDArray = new Guid[1];
            Act.Framework.Contacts.Contact aContact = null;
            
            if ((sID == null)||(sID.Length <= 0))
            {
                aContact = ACTAPPState.CurrentContact;
                sID = aContact.ID.ToString();
            }
            if (sID != null)
            {
                // A malformed ID throws here before the try block, so it is not turned into "".
                anIDArray[0] = new Guid(sID);
                Act.Framework.Contacts.ContactList cl;
                cl = ACTAPP.ActFramework.Contacts.GetContactsByID(null, anIDArray);
                if (cl.Count > 0)
                    aContact = cl[0];
                else
                    return "";
            }
            else
            {
                aContact = ACTAPPState.CurrentContact;
            }
            try
            {
                // Handle special core fields here
                if (sField == "UniqueID")
                {
                    // "UniqueID" returns the contact's Guid directly, without looking up any
                    // descriptor.
                    return aContact.ID.ToString();
                }
                
                Act.Framework.ComponentModel.DBFieldDescriptor fd = null;
                
                try
                {	// try to use only the native name to start with
                    // Any exception from the native-name lookup is turned into null so that the
                    // schema-name fallback below gets a chance.
                    fd = ACTAPP.ActFramework.Contacts.GetContactFieldDescriptor(RecordField, true);
                }
                catch
                {
                    fd = null;
                }
                
                if (fd == null)
                {	// if we couldn't use the native name, then use the converted one
                    // The fallback always maps against "TBL_CONTACT", whatever sTable was passed.
                    string schemaName = GetSchemaName("TBL_CONTACT", sField);
                    fd = ACTAPP.ActFramework.Contacts.GetContactFieldDescriptor(schemaName, true);
                }
                
                // Image fields are saved as JPEG files in the application folder, and the caller
                // gets the file path instead of the value. The file is named after the field's
                // display name, so each call for the same field writes to the same file whichever
                // contact it reads.
                if (fd.ACTFieldType == Act.Framework.Database.FieldDataType.Image)
                {
                    try
                    {
                        System.Drawing.Image anImage = fd.GetValue(aContact) as System.Drawing.Image;
                        if (anImage == null)
                            return "";
                        
                        if (anImage.Size.IsEmpty == false)
                        {
                            // the pictures are saved in the app folder.
                            string path = GetAppPath() + "\\" + fd.DisplayName + ".jpg";

                            result = path;

                            // result is set before Save, so if saving throws, the catch resets it
                            // to "" and no path is returned.
                            anImage.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                        else
                        {
                            result = "";
                        }
                    }
                    catch(System.Exception)
                    {
                        result = "";
                    }
                    return result;
                }
                else
                {
                    // Any other type is returned through ToString, and a null value becomes "".
                    object fieldValue = fd.GetValue(aContact);
                    if (fieldValue != null)
                        return fieldValue.ToString();
                    else
                        return "";
                }
            }
            catch(System.Exception e)
            {	// if a field's not copied, we'll raise an exception
                // and what we do is return an empty string.
                // NB - it's UNSAFE to return "null"
                SafeDebugWriteln("EXCEPT GetContactData: " + sField + ": " + e.Message + "\r\n");
                // Reached for a missing descriptor from the schema fallback, a null fd, or a
                // failing GetValue.
                return "";
            };
        }
        
        // get group data
        public string GetGroupData(string sID, string sTable, string sField)
        {
            // Reads one group field as text. Unlike GetContactData it checks neither bUnLocked nor
            // ACTAPPState, and tries only the "table.field" name. Any exception inside the try
            // leaves retVal at "".
            Act.Framework.Groups.GroupFieldDescriptor[] ar = null;
            
            Act.Framework.Groups.GroupFieldDescriptor gfd = null;
            object fieldValue;
            string schemaName;
            
            if (sField == null)
                return "";
            
            string retVal = "";
            
            Guid[] anIDArray = new Guid[1];
            Act.Framework.Groups.Group aGroup = null;
            
            if ((sID == null)||(sID.Length <= 0))
            {
                aGroup = ACTAPPState.CurrentGroup;
                sID = aGroup.ID.ToString();
            }
            if (sID != null)
            {
                // A malformed ID throws FormatException out of this method, since the parse is
                // outside the try block.
                anIDArray[0] = new Guid(sID);
                Act.Framework.Groups.GroupList gl =
                    ACTAPP.ActFramework.Groups.GetGroupsByID(null, anIDArray);
                
                if (gl.Count > 0)
                    aGroup = gl[0];
                else
                    return "";
            }
            else
            {
                aGroup = ACTAPPState.CurrentGroup;
            }
            
            Act.Framework.Database.FieldDataType adt;
            try
            {
                if (sField == "UniqueID")
                {
                    // "UniqueID" returns the group's Guid text without a field lookup.
                    return aGroup.ID.ToString();
                }
                
                gfd = ACTAPP.ActFramework.Groups.GetGroupFieldDescriptor(sTable + "." + sField);
                adt = gfd.ACTFieldType;
                fieldValue = gfd.GetValue(aGroup);
                
                // For File fields the value is returned only if it is already a string. Any other
                // object, or null, leaves retVal null.
                if (adt == Act.Framework.Database.FieldDataType.File)			// file type is a string type
                {
                    retVal = fieldValue as string;
                }
                else
                {
                    // Convert.ToString maps a null field value to "".
                    retVal = System.Convert.ToString(fieldValue);
                }
            }
            catch(System.Exception)
            {
            };
            return retVal;
        }
        
        // get company data
        public string GetCompanyData(string sID, string sTable, string sField)
        {
            // Company version of GetGroupData. It has the same unguarded ID parse and the same
            // "UniqueID" shortcut, with no schema-name fallback, and returns "" when the lookup or
            // read throws.
            Act.Framework.Companies.CompanyFieldDescriptor[] ar = null;
            
            Act.Framework.Companies.CompanyFieldDescriptor cfd = null;
            object fieldValue;
            string schemaName;
            
            if (sField == null)
                return "";
            
            string retVal = "";
            
            Act.Framework.Database.FieldDataType adt;
            Guid[] anIDArray = new Guid[1];
            Act.Framework.Companies.Company aCompany = null;
            
            if ((sID == null)||(sID.Length <= 0))
            {
                aCompany = ACTAPPState.CurrentCompany;
                sID = aCompany.ID.ToString();
            }
            if (sID != null)
            {
                // Both explicit and fallback IDs are parsed outside the try block below.
                anIDArray[0] = new Guid(sID);

                #region Get the _CompanyList object by using an ID
                //Use the GetCompaniesByID method to retrieve a list of all the companies that match the array of IDs specified
                Act.Framework.Companies.CompanyList cl =
                    ACTAPP.ActFramework.Companies.GetCompaniesByID(null, anIDArray);
                #endregion
                
                if (cl.Count > 0)
                    aCompany = cl[0];
                else
                    return "";
            }
            else
            {
                aCompany = ACTAPPState.CurrentCompany;
            }
            try
            {
                if (sField == "UniqueID")
                {
                    return aCompany.ID.ToString();
                }
                
                string cmpname = aCompany.Name;
                
                cfd = ACTAPP.ActFramework.Companies.GetCompanyFieldDescriptor(sTable + "." + sField);
                fieldValue = cfd.GetValue(aCompany);
                adt = cfd.ACTFieldType;
                
                // As in GetGroupData, a File field that is not a string gives null, and every
                // other type goes through Convert.ToString.
                if (adt == Act.Framework.Database.FieldDataType.File)			// file type is a string type
                {
                    retVal = fieldValue as string;
                }
                else
                {
                    retVal = System.Convert.ToString(fieldValue);
                }
            }
            catch(System.Exception)
            {
            };
            return retVal;
        }
        
        private void BeforeLogoff(object Sender, System.EventArgs e)
        {
            // Runs at logoff. It clears the state flags first so that guarded entry points stop at
            // once, then detaches handlers and removes the plugin's menu items. An exception at
            // any step ends the cleanup there, and it is swallowed.
            SafeDebugWriteln("BLogoff \r\n");
            
            sCurTab = "";
            bLoggedOn = false;
            bLoaded = false;
            
            try
            {
                // Unsubscribing with a new delegate works because delegates compare equal when
                // target and method match.
                ACTAPP.ActFramework.Database.BeforeDatabaseLock -= new Act.Framework.Database.DatabaseLockHandler(BeforeDatabaseLock);
                ClearTabArray(true);
                
                // The Updated handler is removed only from the contact that is current at logoff.
                Act.Framework.Contacts.Contact aContact = ACTAPPState.CurrentContact;
                string sFullName = aContact.FullName;
                aContact.Updated -= new Act.Framework.MutableEntities.MutableEntity.UpdatedEventHandler(ContactUpdated);
                
                // The three Tools menu entries are removed by their URIs, in this order.
                RemoveMenuItem("act-ui://com.act/application/menu/tools/Organizer");
                RemoveMenuItem("act-ui://com.act/application/menu/tools/LaunchFolder");
                RemoveMenuItem("act-ui://com.act/application/menu/tools/PostTransaction");
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Clears only bLoaded at shutdown, which stops AddHistoryx and the ContactFromID,
        /// CompanyFromID and GroupFromID lookups.
        /// </summary>
        private void ShutDown(object Sender, System.EventArgs e)
        {
            bLoaded = false;
        }
        
        /// <summary>
        /// Called before the database is locked. bUnLocked is true only for a lock type of None,
        /// and GetContactData returns "" while it is false.
        /// </summary>
        public void BeforeDatabaseLock(object obj, Act.Framework.Database.DatabaseLockInformation LockInfo)
        {
            SafeDebugWriteln("BDBLoc \r\n");
            
            bUnLocked = (LockInfo.LockType == Act.Framework.DatabaseLockType.None);
        }
    }
    
}
