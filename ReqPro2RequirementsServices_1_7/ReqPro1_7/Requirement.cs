using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ReqPro1_7
{
    // declared from what the services call; the type library's own identities of this interface are not known here
    public interface Requirement
    {
        string Tag
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        string Name
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        int ReqTypeKey
        {
            get;
        }

        /// <summary>
        /// the requirement above in the hierarchy, null for a root requirement
        /// </summary>
        Requirement Parent
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// the revisions of the requirement's text, the original first
        /// </summary>
        Revisions Revisions
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        AttrValues AttrValues
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// the traces from this requirement to others
        /// </summary>
        Relationships TracesTo
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
