/*
 * Declares the COM automation contract for a requirements project model: an application object
 * opens a project, and the project hands out requirement types, document types, documents,
 * requirements and packages. Only the first four interfaces carry ComImport and a Guid, binding
 * them to COM identities and dispatch ids; the rest are plain .NET interfaces listing only the
 * members the services read. Results come back either as non-generic enumerables, whose items are
 * typed as object and must be cast, or as cursors walked with IsEOF, ItemCurrent and MoveNext. The
 * enums supply the lookup kinds, load weights and flags that the methods take as arguments.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ReqPro1_6
{
    /// <summary>
    /// Each property gets the same DispId on itself and on its accessors, so a get or set reaches
    /// the one dispatch member that the COM side exposes under that id.
    /// </summary>
    [ComImport()]
    [Guid("B8AA8BD8-52B1-46E5-8039-7118E68253CF")]
    [DefaultMember("ClassName")]
    public interface _Project
    {

        [DispId(1745027211)]
        ReqTypes ReqTypes
        {
            [DispId(1745027211)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(1745027204)]
        DocTypes DocTypes
        {
            [DispId(1745027204)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(1745027198)]
        Documents Documents
        {
            [DispId(1745027198)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The only settable property shown; the new name is passed inward as a BSTR.
        /// </summary>
        [DispId(1745027168)]
        string Name
        {
            [DispId(1745027168)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1745027168)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1745027144)]
        int key
        {
            [DispId(1745027144)]
            get;
        }

        /// <summary>
        /// Every argument after the lookup value can be omitted: lookup by requirement type key,
        /// medium weight, flags of zero (eReqFlag_Empty), 1000 per page and 2 pages. The lookup
        /// value is marshaled as a VARIANT, so its expected type follows the chosen lookup kind.
        /// </summary>
        [DispId(1610809511)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Requirements GetRequirements([In()][MarshalAs(UnmanagedType.Struct)] Object vReqsLookupValue, [Optional()][In()][DefaultParameterValue(enumRequirementsLookups.eReqsLookup_ReqTypeKey)] enumRequirementsLookups eReqsLookupType, [Optional()][In()][DefaultParameterValue(enumRequirementsWeights.eReqWeight_Medium)] enumRequirementsWeights eWeight, [Optional()][In()] enumRequirementFlags eFlags, [In()] Int32 lPageSize = 1000, [In()] Int32 lPages = 2);
        /// <summary>
        /// Omitted arguments give a lookup by key at medium weight. Unlike GetRequirements, it
        /// takes no paging arguments.
        /// </summary>
        [DispId(1610809513)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Requirement GetRequirement([In()][MarshalAs(UnmanagedType.Struct)] Object vReqLookupValue, [Optional()][In()][DefaultParameterValue(enumRequirementLookups.eReqLookup_Key)] enumRequirementLookups eReqLookupType, [Optional()][In()][DefaultParameterValue(enumRequirementsWeights.eReqWeight_Medium)] enumRequirementsWeights eWeight, [Optional()][In()] enumRequirementFlags eFlags);
        /// <summary>
        /// With the default of false the flag asking to load every package is off.
        /// </summary>
        [DispId(1610809629)]
        [return: MarshalAs(UnmanagedType.Interface)]
        RootPackage GetRootPackage([In()] Boolean bLoadAllPackages = false);
        /// <summary>
        /// The default weight ePackageWeight_Empty (0) asks for the package with none of its
        /// element kinds.
        /// </summary>
        [DispId(1610809630)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Package GetPackage([In()] Int32 lKey, [In()] enumPackageWeights eWeight = enumPackageWeights.ePackageWeight_Empty);
    }
    [ComImport()]
    [Guid("4D024411-F464-43A9-B833-CAE6CA4647EF")]
    [DefaultMember("ClassName")]
    public interface _Application
    {

        /// <summary>
        /// Only the option value is required. The defaults read it as eOpenProjOpt_RQSFile (1) and
        /// connect related projects as specified (3). The user id, password and flags may be left
        /// out; the flags then default to 0, eProjFlag_Normal.
        /// </summary>
        [DispId(1610809395)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Project OpenProject([In()][MarshalAs(UnmanagedType.Struct)] Object vOpenProjOptionValue, [Optional()][In()][DefaultParameterValue(enumOpenProjectOptions.eOpenProjOpt_RQSFile)] enumOpenProjectOptions eOpenProjOptionType, [Optional()][In()][MarshalAs(UnmanagedType.BStr)] String sUID, [Optional()][In()][MarshalAs(UnmanagedType.BStr)] String sPWD, [Optional()][In()] enumProjectFlags eFlags, [In()] enumRelatedProjectOptions eRelatedProjOptionType = enumRelatedProjectOptions.eRelatedProjOption_ConnectAsSpecified);

        [DispId(1745027100)]
        Catalog PersonalCatalog
        {
            [DispId(1745027100)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
    /// <summary>
    /// Carries the same Guid as _Application and adds no members, so callers can use this name for
    /// exactly the _Application members. Project does the same for _Project.
    /// </summary>
    [ComImport()]
    [Guid("4D024411-F464-43A9-B833-CAE6CA4647EF")]
    public interface Application : _Application
    {
    }
    [ComImport()]
    [Guid("B8AA8BD8-52B1-46E5-8039-7118E68253CF")]
    public interface Project : _Project
    {
    }

    // the interfaces below are declared from what the services call; the type library's own
    // identities of these interfaces are not known here
    public interface Catalog : System.Collections.IEnumerable
    {
    }
    /// <summary>
    /// Both strings come across as BSTRs and are read-only.
    /// </summary>
    public interface CatalogItem
    {
        String Name { [return: MarshalAs(UnmanagedType.BStr)] get; }
        String FullPath { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
    /// <summary>
    /// Enumerating gives object items, so each must be cast to ReqType before its members are read;
    /// Attrs, DocTypes, Revisions, AttrValues and Relationships work the same way.
    /// </summary>
    public interface ReqTypes : System.Collections.IEnumerable
    {
    }
    public interface ReqType
    {
        Int32 key { get; }
        String Name { [return: MarshalAs(UnmanagedType.BStr)] get; }
        String ReqPrefix { [return: MarshalAs(UnmanagedType.BStr)] get; }
        Attrs Attrs { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
    public interface Attrs : System.Collections.IEnumerable
    {
    }
    public interface Attr
    {
        String Label { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
    public interface DocTypes : System.Collections.IEnumerable
    {
    }
    public interface DocType
    {
        Int32 key { get; }
        String Name { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
    /// <summary>
    /// A forward-only cursor: read ItemCurrent while IsEOF is false, then call MoveNext to advance.
    /// </summary>
    public interface Documents
    {
        Boolean IsEOF { get; }
        Document ItemCurrent { [return: MarshalAs(UnmanagedType.Interface)] get; }
        void MoveNext();
    }
    public interface Document
    {
        String GUID { [return: MarshalAs(UnmanagedType.BStr)] get; }
        String Name { [return: MarshalAs(UnmanagedType.BStr)] get; }
        String Description { [return: MarshalAs(UnmanagedType.BStr)] get; }
        Int32 DocTypeKey { get; }
        String FileDirectory { [return: MarshalAs(UnmanagedType.BStr)] get; }
        String Filename { [return: MarshalAs(UnmanagedType.BStr)] get; }
        String FileExtension { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
    /// <summary>
    /// Unlike Documents it has no IsEOF, so a walk is bounded by Count, calling MoveNext after
    /// reading each ItemCurrent.
    /// </summary>
    public interface Requirements
    {
        Int32 Count { get; }
        Requirement ItemCurrent { [return: MarshalAs(UnmanagedType.Interface)] get; }
        void MoveNext();
    }
    public interface Requirement
    {
        String Tag { [return: MarshalAs(UnmanagedType.BStr)] get; }
        String Name { [return: MarshalAs(UnmanagedType.BStr)] get; }
        Int32 ReqTypeKey { get; }
        // the requirement above in the hierarchy, null for a root requirement
        Requirement Parent { [return: MarshalAs(UnmanagedType.Interface)] get; }
        // the revisions of the requirement's text, the original first
        Revisions Revisions { [return: MarshalAs(UnmanagedType.Interface)] get; }
        AttrValues AttrValues { [return: MarshalAs(UnmanagedType.Interface)] get; }
        // the traces from this requirement to others
        Relationships TracesTo { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
    public interface Revisions : System.Collections.IEnumerable
    {
    }
    public interface Revision
    {
        String Text { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
    public interface AttrValues : System.Collections.IEnumerable
    {
    }
    /// <summary>
    /// Pairs an attribute label with this requirement's text for it; the label can be matched
    /// against Attr.Label from the requirement's type.
    /// </summary>
    public interface AttrValue
    {
        String Label { [return: MarshalAs(UnmanagedType.BStr)] get; }
        String Text { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
    public interface Relationships : System.Collections.IEnumerable
    {
    }
    /// <summary>
    /// The requirement at the far end of a trace; Requirement.TracesTo yields these.
    /// </summary>
    public interface Relationship
    {
        Requirement DestinationRequirement { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
    public interface RootPackage
    {
        String Name { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
    /// <summary>
    /// Package elements are reached only through the cursor below, after LoadElements has chosen
    /// which element types to include.
    /// </summary>
    public interface Package
    {
        String Name { [return: MarshalAs(UnmanagedType.BStr)] get; }
        String Description { [return: MarshalAs(UnmanagedType.BStr)] get; }
        // the package above, the root package for a package at the top
        Package ParentPackage { [return: MarshalAs(UnmanagedType.Interface)] get; }
        // loads the package's own elements of the given types for MoveFirst, IsEOF, GetCurrentElement and MoveNext
        void LoadElements([In()] enumElementTypes eElementTypes);
        /// <summary>
        /// Puts the cursor on the first loaded element, so it is called after LoadElements and
        /// before IsEOF is first checked.
        /// </summary>
        void MoveFirst();
        Boolean IsEOF { get; }
        /// <summary>
        /// Returned late-bound through IDispatch, because the element may be of any loaded type;
        /// callers test or cast it before use.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IDispatch)]
        Object GetCurrentElement();
        void MoveNext();
    }
    /// <summary>
    /// Has no Guid; its single member takes the value 0.
    /// </summary>
    public enum enumAttributeLinkType
    {
        eAttrLink_OutTo
    }
    /// <summary>
    /// The Guid attribute on each enum records its type library identity; values without an
    /// explicit number count up from 0.
    /// </summary>
    [Guid("A9A00DBC-8F29-4AA9-BA9D-7FD1C90EC389")]
    public enum enumRelatedProjectOptions
    {
        eRelatedProjOption_Empty,
        eRelatedProjOption_ConnectAll,
        eRelatedProjOption_ConnectNone,
        /// <summary>
        /// Value 3, the default for the last OpenProject parameter.
        /// </summary>
        eRelatedProjOption_ConnectAsSpecified
    }
    [Guid("BAAAD254-614C-4860-8186-E552B9768FD1")]
    public enum enumOpenProjectOptions
    {
        eOpenProjOpt_Empty,
        eOpenProjOpt_RQSFile,
        eOpenProjOpt_Object,
        _eOpenProjOpt_ConnectString
    }
    /// <summary>
    /// Powers of two, so kinds combine with |: eElemType_Document | eElemType_Requirement is 2 + 8
    /// = 10.
    /// </summary>
    [Guid("11D614A2-4BF9-47CC-83FB-1D2112EF1A69")]
    public enum enumElementTypes
    {
        eElemType_Empty = 0,
        eElemType_Package = 1,
        eElemType_Document = 2,
        eElemType_View = 4,
        eElemType_Requirement = 8
    }
    [Guid("4214B5F3-F939-49FF-9450-A44F55593E7D")]
    public enum enumProjectFlags
    {
        eProjFlag_Normal,
        eProjFlag_ReadOnly,
        eProjFlag_Exclusive,
        /// <summary>
        /// Set to 4 rather than 3, so it is a separate bit from ReadOnly (1) and Exclusive (2).
        /// </summary>
        eProjFlag_FallbackToReadOnly = 4
    }
    [Guid("4510555A-7EE5-4AFF-AB9F-1771680C3B38")]
    public enum enumRequirementLookups
    {
        eReqLookup_Empty,
        eReqLookup_Key,
        eReqLookup_Tag,
        eReqLookup_Index,
        /// <summary>
        /// Value 4 is skipped, so eReqLookup_Current is 6 and eReqLookup_Name ends at 10.
        /// </summary>
        eReqLookup_Object = 5,
        eReqLookup_Current,
        eReqLookup_DocKeyBookmarkName,
        eReqLookup_DocNameBookmarkName,
        eReqLookup_GUID,
        eReqLookup_Name
    }
    /// <summary>
    /// Every value is implicit, running from 0 for eReqsLookup_Empty to 14 for eReqsLookup_Name.
    /// </summary>
    [Guid("5E410D0D-DC7B-4CF9-BEF3-5764951AEA9B")]
    public enum enumRequirementsLookups
    {
        eReqsLookup_Empty,
        eReqsLookup_ReqTypeKey,
        eReqsLookup_TagPrefix,
        eReqsLookup_All,
        eReqsLookup_QueryKeyString,
        eReqsLookup_QueryObjectKey,
        eReqsLookup_ReqTypeKeyRootLevel,
        eReqsLookup_TagPrefixRootLevel,
        eReqsLookup_AllRootLevel,
        eReqsLookup_InDocViaDocName,
        eReqsLookup_InDocViaDocKey,
        eReqsLookup_CSVKeys,
        eReqsLookup_ArrayKeys,
        eReqsLookup_QueryPrefixString,
        eReqsLookup_Name
    }
    /// <summary>
    /// Values 0, 1 and 2. eReqFlag_RetainHierarchy (2) is therefore not a bit separate from
    /// eReqFlag_Refresh (1).
    /// </summary>
    [Guid("8174A34F-3CA5-4C17-89C3-BFBD107C3E91")]
    public enum enumRequirementFlags
    {
        eReqFlag_Empty,
        eReqFlag_Refresh,
        eReqFlag_RetainHierarchy
    }
    /// <summary>
    /// Uses the same numbers as enumElementTypes, one bit per element kind.
    /// </summary>
    [Guid("67658484-FB76-447A-9684-5491C2875B78")]
    public enum enumPackageWeights
    {
        ePackageWeight_Empty = 0,
        ePackageWeight_Package = 1,
        ePackageWeight_Document = 2,
        ePackageWeight_View = 4,
        ePackageWeight_Requirement = 8
    }
    /// <summary>
    /// Single bits up to 32 and 64/128, plus named sums. Combining bits with | gives the same
    /// values as the sums below.
    /// </summary>
    [Guid("DEADD2E6-9759-41A7-9E7C-157DE6860A9E")]
    public enum enumRequirementsWeights
    {
        eReqWeight_Empty = 0,
        eReqWeight_Lite = 1,
        eReqWeight_Medium = 2,
        eReqWeight_Attrs = 4,
        eReqWeight_TraceRels = 8,
        eReqWeight_HierarchyRels = 16,
        eReqWeight_Revs = 32,
        /// <summary>
        /// Rels is TraceRels 8 + HierarchyRels 16 = 24; AttrsAndRels adds Attrs 4 to give 28.
        /// </summary>
        eReqWeight_Rels = 24,
        eReqWeight_AttrsAndRels = 28,
        /// <summary>
        /// Heavy is Medium 2 + Attrs 4 + TraceRels 8 + HierarchyRels 16 = 30. It leaves out Revs
        /// (32), so revisions need that bit added, as in 30 | 32 = 62.
        /// </summary>
        eReqWeight_Heavy = 30,
        _eReqWeight_TraceRels_ModsOnly = 64,
        _eReqWeight_HierarchyRels_ModsOnly = 128
    }
}
