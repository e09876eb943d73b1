/*
 * Declares the COM-imported project interface: getters return collections of requirement types,
 * document types and documents, plus the project's name and key, and methods fetch requirements
 * and packages. Results are marshaled as COM interface pointers, and lookup values go as VARIANTs
 * whose meaning is set by a companion enum argument.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ReqPro1_7
{
    [DefaultMember("ClassName")]
    [Guid("779EC0A6-1546-4C36-A77C-5F80D13491D5")]
    [ComImport]
    public interface _Project
    {
        ReqTypes ReqTypes
        {
            [DispId(1745027211)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        DocTypes DocTypes
        {
            [DispId(1745027204)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        Documents Documents
        {
            [DispId(1745027198)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The only settable member here; get and set share one DispId, as a COM property's
        /// accessors do.
        /// </summary>
        string Name
        {
            [DispId(1745027168)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1745027168)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        int key
        {
            [DispId(1745027144)]
            get;
        }

        /// <summary>
        /// With only a lookup value given, it is read as a requirement type key at
        /// eReqWeight_Medium, with 1000 and 2 passed for page size and pages.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1610809511)]
        Requirements GetRequirements([In] [MarshalAs(UnmanagedType.Struct)] object vReqsLookupValue, [Optional] [DefaultParameterValue(enumRequirementsLookups.eReqsLookup_ReqTypeKey)] [In] enumRequirementsLookups eReqsLookupType, [Optional] [DefaultParameterValue(enumRequirementsWeights.eReqWeight_Medium)] [In] enumRequirementsWeights eWeight, [Optional] [In] enumRequirementFlags eFlags, [In] int lPageSize = 1000, [In] int lPages = 2);

        /// <summary>
        /// By default the lookup value is read as a requirement key at medium weight.
        /// </summary>
        [DispId(1610809513)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Requirement GetRequirement([In] [MarshalAs(UnmanagedType.Struct)] object vReqLookupValue, [Optional] [DefaultParameterValue(enumRequirementLookups.eReqLookup_Key)] [In] enumRequirementLookups eReqLookupType, [Optional] [DefaultParameterValue(enumRequirementsWeights.eReqWeight_Medium)] [In] enumRequirementsWeights eWeight, [Optional] [In] enumRequirementFlags eFlags);

        /// <summary>
        /// Passes false unless the caller asks to load all packages.
        /// </summary>
        [DispId(1610809629)]
        [return: MarshalAs(UnmanagedType.Interface)]
        RootPackage GetRootPackage([In] bool bLoadAllPackages = false);

        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1610809630)]
        Package GetPackage([In] int lKey, [In] enumPackageWeights eWeight = enumPackageWeights.ePackageWeight_Empty);
    }
}
