/*
 * Defines the enumerations that the application and project interfaces take, each but the last
 * tagged with a COM GUID. Many use power-of-two values so members combine by bitwise OR, and some
 * named members are already such combinations.
 */
using System;
using System.Runtime.InteropServices;

namespace ReqPro1_7
{
    [Guid("11D614A2-4BF9-47CC-83FB-1D2112EF1A69")]
    public enum enumElementTypes
    {
        eElemType_Empty,
        eElemType_Package,
        eElemType_Document,
        /// <summary>
        /// Explicit 4 and 8 after implicit 0, 1, 2 give each non-empty member its own bit;
        /// enumPackageWeights repeats these values member for member.
        /// </summary>
        eElemType_View = 4,
        eElemType_Requirement = 8
    }

    [Guid("BAAAD254-614C-4860-8186-E552B9768FD1")]
    public enum enumOpenProjectOptions
    {
        eOpenProjOpt_Empty,
        /// <summary>
        /// Value 1, the default OpenProject uses for its option type.
        /// </summary>
        eOpenProjOpt_RQSFile,
        eOpenProjOpt_Object,
        _eOpenProjOpt_ConnectString
    }

    [Guid("67658484-FB76-447A-9684-5491C2875B78")]
    public enum enumPackageWeights
    {
        ePackageWeight_Empty,
        ePackageWeight_Package,
        ePackageWeight_Document,
        ePackageWeight_View = 4,
        ePackageWeight_Requirement = 8
    }

    [Guid("4214B5F3-F939-49FF-9450-A44F55593E7D")]
    public enum enumProjectFlags
    {
        eProjFlag_Normal,
        eProjFlag_ReadOnly,
        eProjFlag_Exclusive,
        /// <summary>
        /// 4 keeps each flag on its own bit, so ReadOnly | FallbackToReadOnly is 5.
        /// </summary>
        eProjFlag_FallbackToReadOnly = 4
    }

    [Guid("A9A00DBC-8F29-4AA9-BA9D-7FD1C90EC389")]
    public enum enumRelatedProjectOptions
    {
        eRelatedProjOption_Empty,
        eRelatedProjOption_ConnectAll,
        eRelatedProjOption_ConnectNone,
        eRelatedProjOption_ConnectAsSpecified
    }

    [Guid("8174A34F-3CA5-4C17-89C3-BFBD107C3E91")]
    public enum enumRequirementFlags
    {
        eReqFlag_Empty,
        eReqFlag_Refresh,
        eReqFlag_RetainHierarchy = 2
    }

    [Guid("4510555A-7EE5-4AFF-AB9F-1771680C3B38")]
    public enum enumRequirementLookups
    {
        eReqLookup_Empty,
        eReqLookup_Key,
        eReqLookup_Tag,
        eReqLookup_Index,
        /// <summary>
        /// 4 is skipped, so Object is 5 and later members count on from it: Current 6 through Name
        /// 10.
        /// </summary>
        eReqLookup_Object = 5,
        eReqLookup_Current,
        eReqLookup_DocKeyBookmarkName,
        eReqLookup_DocNameBookmarkName,
        eReqLookup_GUID,
        eReqLookup_Name
    }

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

    [Guid("DEADD2E6-9759-41A7-9E7C-157DE6860A9E")]
    public enum enumRequirementsWeights
    {
        eReqWeight_Empty,
        eReqWeight_Lite,
        eReqWeight_Medium,
        eReqWeight_Attrs = 4,
        eReqWeight_TraceRels = 8,
        eReqWeight_HierarchyRels = 16,
        eReqWeight_Revs = 32,
        /// <summary>
        /// 24 is TraceRels (8) | HierarchyRels (16); AttrsAndRels adds Attrs (4) for 28.
        /// </summary>
        eReqWeight_Rels = 24,
        eReqWeight_AttrsAndRels = 28,
        /// <summary>
        /// 30 is Medium (2) | Attrs (4) | TraceRels (8) | HierarchyRels (16), leaving out Revs (32)
        /// and the 64 and 128 bits.
        /// </summary>
        eReqWeight_Heavy = 30,
        _eReqWeight_TraceRels_ModsOnly = 64,
        _eReqWeight_HierarchyRels_ModsOnly = 128
    }

    public enum enumAttributeLinkType
    {
        eAttrLink_OutTo
    }
}
