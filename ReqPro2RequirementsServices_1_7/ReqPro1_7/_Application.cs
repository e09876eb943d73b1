/*
 * Declares a COM-imported interface, matched to the server's interface by its GUID, that exposes a
 * personal catalog and opens projects.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ReqPro1_7
{
    [Guid("4A391FBF-8FC1-4C1A-9C46-DA443AC38AC5")]
    [DefaultMember("ClassName")]
    [ComImport]
    public interface _Application
    {
        Catalog PersonalCatalog
        {
            [DispId(1745027100)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Only the first argument is required and crosses as a VARIANT; the option type defaults
        /// to eOpenProjOpt_RQSFile, related projects default to
        /// eRelatedProjOption_ConnectAsSpecified, and user and password go as BSTRs.
        /// </summary>
        [DispId(1610809395)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Project OpenProject([In] [MarshalAs(UnmanagedType.Struct)] object vOpenProjOptionValue, [Optional] [DefaultParameterValue(enumOpenProjectOptions.eOpenProjOpt_RQSFile)] [In] enumOpenProjectOptions eOpenProjOptionType, [Optional] [MarshalAs(UnmanagedType.BStr)] [In] string sUID, [Optional] [MarshalAs(UnmanagedType.BStr)] [In] string sPWD, [Optional] [In] enumProjectFlags eFlags, [In] enumRelatedProjectOptions eRelatedProjOptionType = enumRelatedProjectOptions.eRelatedProjOption_ConnectAsSpecified);
    }
}
