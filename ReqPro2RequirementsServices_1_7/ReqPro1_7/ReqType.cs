using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ReqPro1_7
{
    // declared from what the services call; the type library's own identities of this interface are not known here
    public interface ReqType
    {
        int key
        {
            get;
        }

        string Name
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        string ReqPrefix
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        Attrs Attrs
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
