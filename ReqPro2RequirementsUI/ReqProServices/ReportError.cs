/*
 * Holds one report error entry as three free-form string properties that callers set after using
 * the parameterless constructor.
 */
using System;


namespace ReqPro2RequirementsUI.ReqProServices
{
    public class ReportError
    {
        public string Type { get; set; }
        public string What { get; set; }
        public string Error { get; set; }

        public ReportError()
        { }
    }
}
