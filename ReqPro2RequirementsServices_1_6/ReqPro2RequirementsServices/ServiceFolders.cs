/*
 * Walks the requirements and documents loaded into a ReqPro package, finds the Jira issue for each
 * through GetSearchIssue, and posts each found issue into a folder of the requirements plugin tree
 * over REST. Errors are queued as FolderException and never thrown. A failed post for one issue
 * does not stop the walk, but a failure while reading the package ends it and is reported with the
 * message of the step that failed. The walk also stops early, with nothing queued, once
 * imported.ShouldContinue returns false.
 */
using System;
using System.Collections.Concurrent;
using dotNETApiForJiraLib.Jira;
using dotNETApiForJiraLib.Jira.Data;
using ReqPro1_6;
using ReqPro2RequirementsContracts;

namespace ReqPro2RequirementsServices
{
    partial class Service
    {
        /// <summary>
        /// puts the issues of the package's requirements and documents, found by their tag fields, into the plugin folder
        /// </summary>
        /// <param name="state">not read</param>
        private void AddIssuesToFolder(Client client, dotNETApiForJiraLib.Jira.Data.Project project, ReqPro1_6.Project reqProProject, object state,
                                       ReqPro1_6.Package reqProPackage, ReqPro2RequirementsContracts.Folder folder,
                                       FieldsGlobal fields, Field tagField, Field tagDocField, IImportedFolder imported,
                                       ConcurrentQueue<ReqPro2RequirementsContracts.FolderException> errors)
        {
            // error holds the message for the step in progress, so the outer catch reports which
            // package access failed; it is reset before reading each element and before moving on.
            var error = "Cannot retrieve requirements and documents of ReqPro package";
            try
            {
                // Both element types are loaded in one call so a single cursor pass covers
                // requirements and documents.
                reqProPackage.LoadElements(enumElementTypes.eElemType_Requirement | enumElementTypes.eElemType_Document);
                reqProPackage.MoveFirst();
                while (!reqProPackage.IsEOF)
                {
                    // Checked before every element; returning here leaves the rest unvisited and
                    // queues no error.
                    if (!imported.ShouldContinue()) return;
                    error = "Cannot retrieve current element of ReqPro package";
                    var element = reqProPackage.GetCurrentElement();
                    // An element that is neither a requirement nor a document leaves issue null
                    // and is skipped.
                    var requirement = element as ReqPro1_6.Requirement;
                    var document = element as ReqPro1_6.Document;
                    Issue issue = null;
                    if (requirement != null)
                    {
                        issue = GetSearchIssue(client, project, requirement.Tag, tagField, fields);
                    }
                    else if (document != null)
                    {
                        // Documents are matched on tagDocField with the value from TagValueFor,
                        // requirements on tagField with their Tag.
                        issue = GetSearchIssue(client, project, TagValueFor(document), tagDocField, fields);
                    }
                    if (issue != null)
                    {
                        // Inner try so a failed post queues an error naming the issue key and the
                        // walk continues with the next element.
                        try
                        {
                            client.GenericForString(Client.Method.POST, string.Format("rest/com.easesolutions.jira.plugins.requirements/1.0/tree/{0}/folder/{1}/issue/{2}",
                                                                                    project.Key, folder.Id, issue.Key)).Wait();
                        }
                        catch (Exception e)
                        {
                            errors.Enqueue(new ReqPro2RequirementsContracts.FolderException(folder, string.Format("Cannot add issue {0} to folder", issue.Key), e));
                        }
                    }
                    // Reached for every element, matched or not, so the cursor always advances; a
                    // failure here ends the walk.
                    error = "Cannot move to next element of ReqPro package";
                    reqProPackage.MoveNext();
                }
            }
            catch (Exception e)
            {
                errors.Enqueue(new ReqPro2RequirementsContracts.FolderException(folder, error, e));
            }
        }
    }
}
