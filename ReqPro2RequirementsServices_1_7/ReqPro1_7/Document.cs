/*
 * Declares, as read-only COM properties, the ReqPro 1.7 document members the services read; string
 * properties are returned as BSTRs and marshaled to .NET strings.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ReqPro1_7
{
    // declared from what the services call; the type library's own identities of this interface are not known here
    public interface Document
    {
        string GUID
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        string Name
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        string Description
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// An integer key, in the same form as DocType.key.
        /// </summary>
        int DocTypeKey
        {
            get;
        }

        string FileDirectory
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Directory, name and extension are separate properties; a file path must be built from
        /// all three.
        /// </summary>
        string Filename
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        string FileExtension
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
