/*
 * Declares the IDispatch-only COM interface that an implementing class exposes to automation
 * clients. Its members read and write records by table name and ID string, return counts and
 * indexed items, add records, notes and history, and report user and view details. Clients bind by
 * the GUID and call each member by its DispId, so ids 1 through 47 and their signatures form the
 * contract. Most string parameters request ANSI LPStr marshaling, and the bool flags request
 * 4-byte Win32 BOOL.
 */
namespace CS_ACTXNet2006
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The GUID is the interface identity recorded at registration; changing it detaches clients
    /// built against it. InterfaceIsIDispatch means calls go through IDispatch::Invoke by DispId
    /// rather than by vtable slot, so member order here does not matter but the ids do.
    /// </summary>
    [Guid("C600A9B3-FA29-41A2-B6A7-7A7FA63CBE9A"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ACTNetObj
    {
        /// <summary>
        /// DispIds run from 1 to 0x2f without gaps, mixing decimal and hex literals. Each must stay
        /// unique, and renumbering breaks callers that cached ids. LPStr strings cross as
        /// null-terminated ANSI buffers, so characters outside the active code page may not survive
        /// the trip.
        /// </summary>
        [DispId(1)]
        string GetContactData([MarshalAs(UnmanagedType.LPStr)] string sID, [MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sField);
        /// <summary>
        /// Returns an int rather than throwing, so callers must check the value; its meaning is set
        /// by the implementing class.
        /// </summary>
        [DispId(2)]
        int SetContactData([MarshalAs(UnmanagedType.LPStr)] string sID, [MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sField, [MarshalAs(UnmanagedType.LPStr)] string sValue);
        [DispId(3)]
        int AttachDoc([MarshalAs(UnmanagedType.LPStr)] string sFN, [MarshalAs(UnmanagedType.LPStr)] string sTitle, [MarshalAs(UnmanagedType.LPStr)] string sTable);
        [DispId(4)]
        string GetCurrentID([MarshalAs(UnmanagedType.LPStr)] string sTable);
        /// <summary>
        /// With UnmanagedType.Bool, bInitial and bExec travel as 4-byte BOOL values, where any
        /// nonzero value reads as true.
        /// </summary>
        [DispId(5)]
        string ExecQuery([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sFieldName, [MarshalAs(UnmanagedType.LPStr)] string sOp, [MarshalAs(UnmanagedType.LPStr)] string sFieldValue, [MarshalAs(UnmanagedType.Bool)] bool bInitial, [MarshalAs(UnmanagedType.Bool)] bool bExec);
        /// <summary>
        /// iRec is a plain int index; this interface sets no range for it.
        /// </summary>
        [DispId(6)]
        string GetIDFromIndex([MarshalAs(UnmanagedType.LPStr)] string sTable, int iRec);
        [DispId(7)]
        int GetRecordCount(int iDB);
        /// <summary>
        /// NewName carries no MarshalAs, so it gets the default COM string marshaling (BSTR)
        /// instead of the LPStr used by most neighbors. The same applies to SaveCurrentRecord and
        /// AddGroupRecord.
        /// </summary>
        [DispId(8)]
        string AddContactRecord(string NewName, int iDB);
        [DispId(9)]
        string GetDBName();
        [DispId(10)]
        string GetAppPath();
        [DispId(11)]
        int GetNoteCount([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sID);
        /// <summary>
        /// bRawID and ndx together select which note and which form of its ID come back;
        /// GetHistoryData takes the same pair.
        /// </summary>
        [DispId(12)]
        string GetNoteData([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sID, [MarshalAs(UnmanagedType.LPStr)] string sField, [MarshalAs(UnmanagedType.Bool)] bool bRawID, int ndx);
        [DispId(13)]
        void AddFieldToContactTable([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sFieldName, int FDType, int FSize);
        [DispId(14)]
        void SaveCurrentRecord(string sTable);
        [DispId(15)]
        int AddNote([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sDate, [MarshalAs(UnmanagedType.LPStr)] string sText, [MarshalAs(UnmanagedType.LPStr)] string sFN, [MarshalAs(UnmanagedType.LPStr)] string sID, [MarshalAs(UnmanagedType.LPStr)] string sRM_ID);
        /// <summary>
        /// 0x10 is 16, continuing straight on from DispId 15.
        /// </summary>
        [DispId(0x10)]
        void RefreshView();
        [DispId(0x11)]
        string AddCompanyRecord([MarshalAs(UnmanagedType.LPStr)] string NewName, int iDB);
        [DispId(0x12)]
        string AddGroupRecord(string NewName, int iDB);
        [DispId(0x13)]
        int GetOpportunityCount([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sID);
        /// <summary>
        /// DispId(20) is written in decimal and equals 0x14, filling the slot between 0x13 and
        /// 0x15.
        /// </summary>
        [DispId(20)]
        string GetOpportunityData([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sID, [MarshalAs(UnmanagedType.LPStr)] string sField, int ndx);
        [DispId(0x15)]
        int GetActivityCount([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sID);
        [DispId(0x16)]
        string GetActivityData([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sID, [MarshalAs(UnmanagedType.LPStr)] string sField, int ndx);
        [DispId(0x17)]
        int GetHistoryCount([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sID);
        [DispId(0x18)]
        string GetHistoryData([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sID, [MarshalAs(UnmanagedType.LPStr)] string sField, [MarshalAs(UnmanagedType.Bool)] bool bRawID, int ndx);
        [DispId(0x19)]
        int SetTabPos(int newpos);
        [DispId(0x1a)]
        int RemoveAttachment([MarshalAs(UnmanagedType.LPStr)] string sFN, [MarshalAs(UnmanagedType.LPStr)] string sTable);
        [DispId(0x1b)]
        string GetUserName();
        [DispId(0x1c)]
        string GetUserRole();
        [DispId(0x1d)]
        string GetACTVer();
        /// <summary>
        /// 30 equals 0x1e. Probability and the private flag are ints, while the close date is
        /// passed as a string with no format fixed here.
        /// </summary>
        [DispId(30)]
        string CreateOpportunityRecord([MarshalAs(UnmanagedType.LPStr)] string sName, [MarshalAs(UnmanagedType.LPStr)] string sID, [MarshalAs(UnmanagedType.LPStr)] string sStatus, [MarshalAs(UnmanagedType.LPStr)] string sStage, int iProbability, [MarshalAs(UnmanagedType.LPStr)] string sCloseDate, int iPrivate);
        [DispId(0x1f)]
        int CreateActivityRecord([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sID, [MarshalAs(UnmanagedType.LPStr)] string sPriority, [MarshalAs(UnmanagedType.LPStr)] string sRegarding, [MarshalAs(UnmanagedType.LPStr)] string sDetails, [MarshalAs(UnmanagedType.LPStr)] string sFN, [MarshalAs(UnmanagedType.LPStr)] string sDateTime, [MarshalAs(UnmanagedType.LPStr)] string eDateTime, [MarshalAs(UnmanagedType.LPStr)] string sRM_ID, int iType);
        [DispId(0x20)]
        string SetOpportunityData([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sID, [MarshalAs(UnmanagedType.LPStr)] string sField, [MarshalAs(UnmanagedType.LPStr)] string sNewValue, int ndx);
        [DispId(0x21)]
        int DeleteAllRecords(int iTable);
        [DispId(0x22)]
        string AddCompanyRecordFromContact([MarshalAs(UnmanagedType.LPStr)] string sContactName, [MarshalAs(UnmanagedType.LPStr)] string sParentCompany, [MarshalAs(UnmanagedType.LPStr)] string NewName, int iDB);
        [DispId(0x23)]
        int AddHistory([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sDate, [MarshalAs(UnmanagedType.LPStr)] string sText, [MarshalAs(UnmanagedType.LPStr)] string sFN, [MarshalAs(UnmanagedType.LPStr)] string sID, [MarshalAs(UnmanagedType.LPStr)] string sRM_ID);
        [DispId(0x24)]
        int SetPictureData([MarshalAs(UnmanagedType.LPStr)] string sPicName, [MarshalAs(UnmanagedType.LPStr)] string sPicFN);
        [DispId(0x25)]
        string GetSchemaName([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sDisplayName);
        /// <summary>
        /// Id 0x26 (38) has ExecQuery's parameters plus a trailing bNarrow flag. Keeping it as a
        /// separate member leaves DispId 5's signature unchanged for existing callers.
        /// </summary>
        [DispId(0x26)]
        string ExecQuery_Multi([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sFieldName, [MarshalAs(UnmanagedType.LPStr)] string sOp, [MarshalAs(UnmanagedType.LPStr)] string sFieldValue, [MarshalAs(UnmanagedType.Bool)] bool bInitial, [MarshalAs(UnmanagedType.Bool)] bool bExec, [MarshalAs(UnmanagedType.Bool)] bool bNarrow);
        [DispId(0x27)]
        int DeleteNotes([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sID, [MarshalAs(UnmanagedType.Bool)] bool bAll);
        /// <summary>
        /// 40 equals 0x28.
        /// </summary>
        [DispId(40)]
        string GetActivitySeriesNames();
        [DispId(0x29)]
        int SetContactRecordManager([MarshalAs(UnmanagedType.LPStr)] string sid, [MarshalAs(UnmanagedType.LPStr)] string rm_id);
        [DispId(0x2a)]
        string GetCurrentView();
        [DispId(0x2b)]
        int CookSalutations(int iOptions, int iScope, [MarshalAs(UnmanagedType.LPStr)] string sidStatus);
        [DispId(0x2c)]
        string GetDisplayName([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sSchemaName);
        /// <summary>
        /// Takes a file name and returns a string rather than an int status.
        /// </summary>
        [DispId(0x2d)]
        string SetFileSecurityEx([MarshalAs(UnmanagedType.LPStr)] string sFN);
        [DispId(0x2e)]
        string GetCurrentUser([MarshalAs(UnmanagedType.LPStr)] string sTable);
        /// <summary>
        /// 0x2f (47) is the highest id in use; a new member needs a fresh id such as 0x30 so
        /// existing ids keep their meaning.
        /// </summary>
        [DispId(0x2f)]
        string GetAttachMents([MarshalAs(UnmanagedType.LPStr)] string sTable, [MarshalAs(UnmanagedType.LPStr)] string sID);
    }
}
