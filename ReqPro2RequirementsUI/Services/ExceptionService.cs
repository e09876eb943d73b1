/*
 * Turns an exception into readable text. A plain exception gives its Message; an
 * AggregateException is flattened and each inner error adds one or more lines, with Jira failure
 * types worded specifically and error keys optionally shown as field display names.
 */
using System;
using System.ComponentModel;
using System.Text;
using dotNETApiForJiraLib.Atlassian;
using dotNETApiForJiraLib.Jira.Data;

namespace ReqPro2RequirementsUI.Services
{
    public class ExceptionService
    {
        /// <summary>
        /// Built with no arguments, so its Message is the default aggregate text, used to spot an
        /// outer message that adds nothing.
        /// </summary>
        private static AggregateException _template =
            new AggregateException();

        public static string ExtractString(Exception exIn, FieldsGlobal fieldsGlobal = null)
        {
            var sb = new StringBuilder();
            var ex = exIn as AggregateException;
            if (ex != null)
            {
                // Keeps the outer message only when it does not begin with that default text, so a
                // bare aggregate adds no header line.
                if (!ex.Message.StartsWith(_template.Message))
                {
                    sb.Append(ex.Message);
                }

                foreach (var se in ex.Flatten().InnerExceptions)
                {
                    // Unwraps one level, reporting a wrapper by its inner exception; the type
                    // checks below compare exact types, so subclasses fall to the last branch.
                    var ie = se.InnerException == null ? se : se.InnerException;
                    if (ie.GetType() == typeof(NotAuthenticated))
                    {
                        // A line break goes only between entries, so the text never starts with an
                        // empty line.
                        if (sb.Length > 0) sb.AppendLine();
                        sb.Append("Not authenticated");
                    }
                    else if (ie.GetType() == typeof(InfrastructureFailed))
                    {
                        if (sb.Length > 0) sb.AppendLine();
                        sb.AppendFormat("Infrastructure : {0}", ((InfrastructureFailed)ie).InfrastructureException.Message);
                    }
                    else if (ie.GetType() == typeof(FailedWithErrorMessages))
                    {
                        foreach (var e in ((FailedWithErrorMessages)ie).Messages)
                        {
                            if (sb.Length > 0) sb.AppendLine();
                            sb.AppendFormat("failed with message : {0}", e);
                        }

                        foreach (var kv in ((FailedWithErrorMessages)ie).Errors)
                        {
                            var name = kv.Key;

                            // A key found in fieldsGlobal is replaced by the field's DisplayName;
                            // otherwise the raw key is printed.
                            if (fieldsGlobal != null)
                            {
                                var fieldDescribed = fieldsGlobal.FindField(name);
                                if (fieldDescribed != null)
                                    name = fieldDescribed.DisplayName;
                            }

                            if (sb.Length > 0) sb.AppendLine();
                            sb.AppendFormat("{0} : {1}", name, kv.Value);
                        }

                    }
                    else
                    {
                        if (sb.Length > 0) sb.AppendLine();
                        sb.Append(ie.Message);
                    }
                }
            }
            else
                sb.Append(exIn.Message);

            return sb.ToString();
        }
    }
}
