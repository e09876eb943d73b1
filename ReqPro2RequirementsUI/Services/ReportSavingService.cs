/*
 * Writes a list of report errors to a semicolon-separated file on a background task: one header
 * row, then one row per entry with Type, What and Error each in double quotes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ReqPro2RequirementsUI.Model;
using ReqPro2RequirementsUI.ReqProServices;

namespace ReqPro2RequirementsUI.Services
{
    class ReportSavingService
    {
        public static Task Save(string filePath, List<ReportError> report)
        {
            return Task.Factory.StartNew(() =>
            {
                using (var writer = new StreamWriter(filePath))
                {
                    const string template_head = @"""Type"";""Entity"";""Error""";
                    var template_line = "";
                    
                    writer.WriteLine(template_head);

                    foreach (var line in report)
                    {
                        template_line = String.Format(@"""{0}"";""{1}"";""{2}""", EscapeForCsv(line.Type), EscapeForCsv(line.What), EscapeForCsv(line.Error));
                        
                        writer.WriteLine(template_line);
                    }
                }

                return report;
            });
        }

        /// <summary>
        /// Doubles embedded quotes and turns null into empty text, so a value such as Bad "x" is
        /// written as "Bad ""x""" and stays one field.
        /// </summary>
        private static string EscapeForCsv(string input)
        {
            if (input == null)
                return string.Empty;

            return input.Replace("\"", "\"\"");
        }
    }
}
