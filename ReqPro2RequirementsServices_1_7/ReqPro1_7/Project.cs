/*
 * COM import of the ReqPro 1.7 Project interface; members come from _Project.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ReqPro1_7
{
    [Guid("779EC0A6-1546-4C36-A77C-5F80D13491D5")]
    [ComImport]
    public interface Project : _Project
    {
    }
}
