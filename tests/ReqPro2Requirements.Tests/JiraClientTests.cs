/*
 * Exercises the Jira client library against a JiraServer that StandIns.StartJira starts afresh for
 * each test, so the first issue created in any test is REQ-1. Each test builds a Client over the
 * server's BaseUrl and blocks on every call with .Result or .Wait(). It then checks either what
 * the call returned or what the server itself recorded in its Issues and Links lists. Requirement
 * builds the create request most tests send, and Cause unwraps the exception a failed call throws
 * so the test can assert its type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using dotNETApiForJiraLib.Atlassian;
using dotNETApiForJiraLib.Jira;
using dotNETApiForJiraLib.Jira.CreateData;
using dotNETApiForJiraLib.Jira.Data;
using Xunit;

namespace ReqPro2Requirements.Tests
{
    public class JiraClientTests
    {
        /// <summary>
        /// builds a create request for a Requirement in project REQ with the given summary and with
        /// the tag in customfield_10000; other fields can be added to the returned request before
        /// it is sent.
        /// </summary>
        private static CreateIssue Requirement(FieldsGlobal fields, string summary, string tag)
        {
            var create = new CreateIssue();
            create.Add(fields.FindField("project").CreateValue("REQ"), CreateIssue.WrapMode.Wrap);
            create.Add(fields.FindField("issuetype").CreateValue("Requirement"), CreateIssue.WrapMode.WrapArray);
            create.Add(fields.FindField("summary").CreateValue(summary));
            create.Add(fields.FindField("customfield_10000").CreateValue(tag));
            return create;
        }

        /// <summary>
        /// the action must throw; a call blocked on with .Wait() or .Result throws an
        /// AggregateException, which is flattened and must hold exactly one inner exception
        /// (otherwise Single throws and the test fails), while any other exception is returned as
        /// thrown.
        /// </summary>
        private static Exception Cause(Action action)
        {
            var e = Assert.ThrowsAny<Exception>(action);
            return e is AggregateException ? ((AggregateException)e).Flatten().InnerExceptions.Single() : e;
        }

        [Fact]
        public void ReadsMetadata()
        {
            using (var jira = StandIns.StartJira())
            {
                var client = StandIns.JiraClient(jira);

                var info = client.GetServerInfo().Result;
                Assert.Equal("Jira stand-in", info.ServerTitle);
                Assert.Equal("7.13.0", info.Version);

                Assert.Equal(new[] { "REQ", "OPS" }, client.GetProjects().Result.Select(p => p.Key));
                var detail = client.GetProjectDetail("REQ").Result;
                Assert.Equal("Requirements", detail.Name);
                Assert.Equal("Requirements of the library system.", detail.Description);

                var types = client.GetIssueTypes().Result.ToList();
                Assert.True(types.Single(t => t.Name == "Sub-task").SubTask);
                Assert.Equal(new[] { "Relates", "Hierarchy", "Trace" }, client.GetIssueLinkTypes().Result.Select(l => l.Name));
                Assert.Equal("traces to", client.GetIssueLinkTypes().Result.Single(l => l.Name == "Trace").OutName);

                var fields = client.GetFieldsGlobal().Result;
                var tag = fields.FindField("customfield_10000");
                Assert.True(tag.Custom);
                Assert.Equal("string", tag.ValueTypeByJira);
                // a numeric custom field's ValuePrototype is the double 0.0, whereas project's is
                // a FieldComplex instance.
                Assert.Equal(0.0d, fields.FindField("customfield_10004").ValuePrototype);
                Assert.True(fields.FindField("issuelinks").Array);
                Assert.IsType<FieldComplex>(fields.FindField("project").ValuePrototype);

                // here REQ's four issue types come without their fields; the per-type fields are
                // read with GetIssueMeta below.
                var all = client.GetProjectsWithIssueTypes().Result.ToList();
                Assert.Equal(4, all.Single(p => p.Key == "REQ").IssueTypes.Count());
                Assert.Empty(all.Single(p => p.Key == "REQ").IssueTypes.First().Fields);

                // without a project key GetIssueMeta returns one entry per project, two here; for
                // REQ the Requirement type leaves out customfield_10005, which is the field
                // MapsFailures sends in order to get refused.
                Assert.Equal(2, client.GetIssueMeta(fields).Result.Count());
                var meta = client.GetIssueMeta(fields, "REQ").Result;
                Assert.Equal("REQ", meta.Key);
                var requirementFields = meta.IssueTypes.Single(t => t.Name == "Requirement").Fields.ToList();
                Assert.True(requirementFields.Single(f => f.Field.Id == "summary").Required);
                Assert.False(requirementFields.Single(f => f.Field.Id == "customfield_10000").Required);
                Assert.DoesNotContain(requirementFields, f => f.Field.Id == "customfield_10005");
            }
        }

        [Fact]
        public void SearchesByJqlInPagesAndReadsFavouriteFilters()
        {
            using (var jira = StandIns.StartJira())
            {
                var client = StandIns.JiraClient(jira);
                var fields = client.GetFieldsGlobal().Result;
                // created in this order, the tags become REQ-1 (SR1), REQ-2 (SR10), REQ-3 (SR1.1)
                // and REQ-4 (PR1).
                foreach (var tag in new[] { "SR1", "SR10", "SR1.1", "PR1" })
                {
                    client.Create(Requirement(fields, "Requirement " + tag, tag)).Wait();
                }

                // 'SR1*' matches SR1, SR10 and SR1.1, so Total is 3; with a page size of 2 and
                // startAt 1 the page skips REQ-1 and holds REQ-2 and REQ-3.
                var page = client.GetSearchResult(fields, "project = REQ and cf[10000] ~ 'SR1*'", 2, 1).Result;
                Assert.Equal(3, page.Total);
                Assert.Equal(1, page.StartAt);
                Assert.Equal(new[] { "REQ-2", "REQ-3" }, page.Issues.Select(i => i.Key));

                // the !~ 'SR1?*' clause drops tags that have at least one character after SR1, so
                // of the three matches only REQ-1 remains.
                var exact = client.GetSearchResult(fields, "project = REQ and ( cf[10000] ~ 'SR1' and cf[10000] !~ 'SR1?*')", 10).Result;
                var issue = exact.Issues.Single();
                Assert.Equal("REQ-1", issue.Key);
                // each issue carries one value per field; a complex field such as project reads
                // back as a string dictionary.
                var summary = issue.Values.Single(v => v.Field.Id == "summary");
                Assert.Equal("Requirement SR1", summary.Value);
                Assert.True(summary.PresentInResult);
                var project = (IDictionary<string, string>)issue.Values.Single(v => v.Field.Id == "project").Value;
                Assert.Equal("REQ", project["key"]);

                var filter = client.GetFilterFavourites().Result.Single();
                Assert.Equal("All requirements", filter.Name);
                Assert.True(filter.Favourite);
                // even with a page size of 0, Total still counts all four issues that the filter's
                // JQL matches.
                Assert.Equal(4, client.GetSearchResult(fields, filter.Jql, 0).Result.Total);
            }
        }

        [Fact]
        public void CreatesAndUpdatesIssuesAndUploadsAttachments()
        {
            using (var jira = StandIns.StartJira())
            {
                var client = StandIns.JiraClient(jira);
                var fields = client.GetFieldsGlobal().Result;
                var create = Requirement(fields, "Borrow a book", "PR1");
                // the stored value of customfield_10004 reads back as the double 3.5.
                create.Add(fields.FindField("customfield_10004").CreateValue(3.5));

                var created = client.Create(create).Result;
                Assert.Equal("REQ-1", created.Key);
                var stored = jira.Issues.Single();
                Assert.Equal("Requirement", (string)stored.IssueType["name"]);
                Assert.Equal(3.5, (double)stored.Fields["customfield_10004"]);

                var update = new CreateIssue();
                update.Add(fields.FindField("summary").CreateValue("Borrow two books"));
                client.Update(update, created.Key).Wait();
                Assert.Equal("Borrow two books", (string)jira.Issues.Single().Fields["summary"]);
                // REQ-99 does not exist on the server, so both the update and the upload below
                // fail with FailedWithErrorMessages.
                Assert.IsType<FailedWithErrorMessages>(Cause(() => client.Update(update, "REQ-99").Wait()));

                var content = Encoding.UTF8.GetBytes("vision of the library");
                client.UploadAttachmemt(created.Key, new MemoryStream(content), "text/plain", "vision.txt").Wait();
                var attachment = jira.Issues.Single().Attachments.Single();
                Assert.Equal("vision.txt", attachment.FileName);
                Assert.Equal("text/plain", attachment.MimeType);
                Assert.Equal(content, attachment.Content);
                Assert.IsType<FailedWithErrorMessages>(Cause(() => client.UploadAttachmemt("REQ-99", new MemoryStream(content), "text/plain", "vision.txt").Wait()));
            }
        }

        [Fact]
        public void CreatesAndDeletesIssueLinks()
        {
            using (var jira = StandIns.StartJira())
            {
                var client = StandIns.JiraClient(jira);
                var fields = client.GetFieldsGlobal().Result;
                var from = client.Create(Requirement(fields, "Borrow a book", "PR1")).Result;
                var to = client.Create(Requirement(fields, "Scan the card", "SR1")).Result;
                var trace = client.GetIssueLinkTypes().Result.Single(l => l.Name == "Trace");

                // the link's second argument, to (REQ-2), becomes InwardKey and the third, from
                // (REQ-1), becomes OutwardKey; the comment is stored with the link.
                client.Create(new CreateIssueLink(trace, to.Key, from.Key, "traced")).Wait();
                var link = jira.Links.Single();
                Assert.Equal(new[] { "REQ-2", "REQ-1", "traced" }, new[] { link.InwardKey, link.OutwardKey, link.Comment });
                Assert.IsType<FailedWithErrorMessages>(Cause(() => client.Create(new CreateIssueLink(trace, "REQ-99", from.Key, "traced")).Wait()));

                // the link id is read back from REQ-1's issuelinks value, a FieldComplexValue
                // whose single entry is a dictionary holding "id".
                var found = client.GetSearchResult(fields, "key = REQ-1", 1).Result.Issues.Single();
                var links = (FieldComplexValue)found.Values.Single(v => v.Field.Id == "issuelinks");
                var id = ((IDictionary<string, string>)links.Values.Single().Value)["id"];
                client.DeleteIssueLink(id).Wait();
                Assert.Empty(jira.Links);
                // the same id fails a second time because that link is already gone.
                Assert.IsType<FailedWithErrorMessages>(Cause(() => client.DeleteIssueLink(id).Wait()));
            }
        }

        [Fact]
        public void MakesGenericCalls()
        {
            using (var jira = StandIns.StartJira())
            {
                var client = StandIns.JiraClient(jira);
                const string plugin = "rest/com.easesolutions.jira.plugins.requirements/1.0/";

                Assert.Contains("3.1.0", client.GenericForString(Client.Method.GET, plugin + "version").Result);
                // the XML result puts the response under a data element, hence the data/... paths;
                // the first folder created on a fresh server gets id 1.
                var folder = client.GenericForXml(Client.Method.POST, plugin + "tree/REQ/folder?name=Features").Result;
                Assert.Equal("1", folder.DocumentElement.SelectSingleNode("data/id").InnerText);
                var tree = client.GenericForXml(Client.Method.GET, plugin + "tree/REQ").Result;
                Assert.Equal("Features", tree.DocumentElement.SelectSingleNode("data/folders/name").InnerText);

                var body = "{\"fields\":{\"project\":{\"key\":\"REQ\"},\"issuetype\":{\"name\":\"Bug\"},\"summary\":\"Broken\"}}";
                var created = client.GenericWithBodyForXml(Client.Method.POST, "rest/api/2/issue", body).Result;
                Assert.Equal("REQ-1", created.DocumentElement.SelectSingleNode("data/key").InnerText);
                // the effect of the PUT is checked on the server's stored issue.
                client.GenericWithBodyForString(Client.Method.PUT, "rest/api/2/issue/REQ-1", "{\"fields\":{\"summary\":\"Fixed\"}}").Wait();
                Assert.Equal("Fixed", (string)jira.Issues.Single().Fields["summary"]);
            }
        }

        [Fact]
        public void MapsFailures()
        {
            // the server is created outside the using block so that the disposed instance can
            // still be reached after the block ends.
            var jira = StandIns.StartJira();
            using (jira)
            {
                var denied = Cause(() => StandIns.JiraClient(jira, "wrong").GetServerInfo().Wait());
                Assert.IsType<NotAuthenticated>(denied);

                var client = StandIns.JiraClient(jira);
                var fields = client.GetFieldsGlobal().Result;
                var create = Requirement(fields, "Borrow a book", "PR1");
                // the server refuses a field that is not on the Requirement create fields and keys
                // the error by that field's id.
                create.Add(fields.FindField("customfield_10005").CreateValue("not on the screen"));
                var refused = Assert.IsType<FailedWithErrorMessages>(Cause(() => client.Create(create).Wait()));
                Assert.Contains(refused.Errors, e => e.Key == "customfield_10005");

                var missing = Assert.IsType<FailedWithErrorMessages>(Cause(() => client.GetProjectDetail("NONE").Wait()));
                Assert.Contains("No project could be found with key 'NONE'.", missing.Messages);
            }
            // the server was disposed when the using block ended, so a call to its BaseUrl maps to
            // InfrastructureFailed.
            var down = StandIns.JiraClient(jira);
            Assert.IsType<InfrastructureFailed>(Cause(() => down.GetServerInfo().Wait()));
        }
    }
}
