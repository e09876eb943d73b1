/*
 * COM import of the ReqPro 1.7 Application interface; members come from _Application.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ReqPro1_7
{
    [Guid("4A391FBF-8FC1-4C1A-9C46-DA443AC38AC5")]
    [ComImport]
    public interface Application : _Application
    {
    }
}
