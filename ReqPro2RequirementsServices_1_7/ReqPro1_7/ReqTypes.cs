using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ReqPro1_7
{
    // declared from what the services call; the type library's own identities of this interface are not known here
    public interface ReqTypes : IEnumerable
    {
    }
}
