using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ReqPro1_7
{
    // declared from what the services call; the type library's own identities of this interface are not known here
    public interface Package
    {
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
        /// the package above, the root package for a package at the top
        /// </summary>
        Package ParentPackage
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// loads the package's own elements of the given types for MoveFirst, IsEOF, GetCurrentElement and MoveNext
        /// </summary>
        void LoadElements([In] enumElementTypes eElementTypes);

        void MoveFirst();

        bool IsEOF
        {
            get;
        }

        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetCurrentElement();

        void MoveNext();
    }
}
