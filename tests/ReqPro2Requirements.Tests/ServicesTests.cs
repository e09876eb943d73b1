/*
 * Checks the IServices members the importer relies on, with each theory run once for each ReqPro
 * version in Versions. Every test builds an ImportWorld for the version, opens the sample project
 * and either calls the services directly or drives ImportWorld's create, link and folder steps.
 * Results are checked on what the calls return and on the issues, links and folder tree recorded
 * by world.Jira, while world.Monitor.Told collects what the steps report. Linking and folder
 * building need the issues that CreateRequirements and CreateDocuments made earlier in the same
 * world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReqPro2RequirementsContracts;
using Xunit;

namespace ReqPro2Requirements.Tests
{
    /// <summary>
    /// every IServices member, through the Creator of each ReqPro version, over the stand-ins
    /// </summary>
    public class ServicesTests
    {
        /// <summary>
        /// each row holds one Application.Version, so every theory runs once for ReqPro_1_7 and
        /// once for ReqPro_1_6.
        /// </summary>
        public static IEnumerable<object[]> Versions
        {
            get
            {
                yield return new object[] { Application.Version.ReqPro_1_7 };
                yield return new object[] { Application.Version.ReqPro_1_6 };
            }
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void ReadsTheCatalogAndOpensAProject(Application.Version version)
        {
            using (var world = new ImportWorld(version))
            {
                var catalog = world.Services.GetCatalogItem(world.App).Result.ToList();
                Assert.Equal(new[] { "Library System", "Parking Garage" }, catalog.Select(c => c.Name));
                Assert.Equal(@"C:\ReqPro\Parking\Parking Garage.rqs", catalog[1].FullPath);

                Assert.Equal("Library System", world.Open().Name);
                // the ReqPro credentials open Library System but are refused for Parking Garage;
                // Wait wraps the refusal in an AggregateException, and the reason is in its
                // InnerException.
                var refused = Assert.Throws<AggregateException>(() => world.Services.GetProject(world.App, catalog[1], ImportWorld.ReqProUser, ImportWorld.ReqProPassword).Wait());
                Assert.Contains("not valid for project 'Parking Garage'", refused.InnerException.Message);
            }
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void ReadsTypesAttributesRequirementsAndDocuments(Application.Version version)
        {
            using (var world = new ImportWorld(version))
            {
                var project = world.Open();
                var reqTypes = world.Services.GetRequirementTypes(world.App, project).Result;
                Assert.Equal(new[] { "Feature", "Software Requirement" }, reqTypes.Select(t => t.Name));
                Assert.Equal(new[] { 1, 2 }, reqTypes.Select(t => t.key));
                Assert.Equal(new[] { "Vision", "Use Case Specification" }, world.Services.GetDocTypes(world.App, project).Result.Select(t => t.Name));
                Assert.Equal(new[] { "Priority", "Status", "Difficulty" }, world.Services.GetAttributes(world.App, project, reqTypes).Result.Select(a => a.Label));

                // GetRequirements reads only the types it is given, so passing just Software
                // Requirement returns the SR tags and none of the FEAT ones.
                var software = reqTypes.Where(t => t.Name == "Software Requirement").ToList();
                Assert.Equal(new[] { "SR1", "SR1.1", "SR2" }, world.Services.GetRequirements(world.App, project, software).Result.Select(r => r.Tag));
                // passing null instead of a type list returns both sample documents; the GUID read
                // here keeps its braces.
                var documents = world.Services.GetDocuments(world.App, project, null).Result;
                Assert.Equal(new[] { "Library Vision", "Borrowing Use Cases" }, documents.Select(d => d.Document.Name));
                Assert.Equal("{8C6E0D2A-5B7B-4D1E-9C3A-0F1E2D3C4B5A}", documents[0].Document.GUID);
            }
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void CreatesAnIssuePerRequirement(Application.Version version)
        {
            using (var world = new ImportWorld(version))
            {
                world.Open();
                // the five requirements FEAT1, FEAT2, SR1, SR1.1 and SR2 become five issues, and
                // Monitor.Told holds five entries.
                var imports = world.CreateRequirements();

                Assert.All(imports, i => Assert.Null(i.CreateError));
                Assert.Equal(5, world.Jira.Issues.Count());
                Assert.Equal(5, world.Monitor.Told.Count);
                var feat1 = world.IssueOf("FEAT1");
                Assert.Equal(imports.Single(i => i.Info.Tag == "FEAT1").Issue.Key, feat1.Key);
                Assert.Equal("Requirement", (string)feat1.IssueType["name"]);
                Assert.Equal("Borrow books", (string)feat1.Fields["summary"]);
                // each revision's text is followed by its label in ' : [label]' form, and
                // revisions are separated by a blank line, with Original before Most recent
                // version.
                Assert.Equal("Members borrow books. : [Original]\n\nMembers borrow up to five books at a time. : [Most recent version]", (string)feat1.Fields["description"]);
                Assert.Equal("High", (string)feat1.Fields["customfield_10002"]);
                Assert.Equal("Approved", (string)feat1.Fields["customfield_10003"]);

                var feat2 = world.IssueOf("FEAT2");
                // a requirement without text gets an empty description rather than null, and an
                // attribute with no value leaves its field null.
                Assert.Equal("", (string)feat2.Fields["description"]);
                Assert.Null(feat2.Fields["customfield_10003"]);
            }
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void CreatesAnIssuePerDocumentWithItsFile(Application.Version version)
        {
            using (var world = new ImportWorld(version))
            {
                world.Open();
                var imports = world.CreateDocuments();

                // an import counts as done only when neither its create step nor its document step
                // recorded an error.
                Assert.All(imports, i => Assert.Null(i.CreateError ?? i.DocumentError));
                // document issues are looked up by their GUID without braces and get the
                // Specification issue type.
                var vision = world.IssueOf("8C6E0D2A-5B7B-4D1E-9C3A-0F1E2D3C4B5A");
                Assert.Equal("Library Vision", (string)vision.Fields["summary"]);
                Assert.Equal("Specification", (string)vision.IssueType["name"]);
                // the document's file is attached under its own name, with a MIME type that
                // follows the extension: .doc gives application/msword and .docx the Open XML word
                // type.
                var file = vision.Attachments.Single();
                Assert.Equal("vision.vis.doc", file.FileName);
                Assert.Equal("application/msword", file.MimeType);
                Assert.Equal(81, file.Content.Length);
                var useCases = world.IssueOf("1F2E3D4C-5B6A-4798-8A9B-ACBDCEDFE0F1").Attachments.Single();
                Assert.Equal("borrowing.uc.docx", useCases.FileName);
                Assert.Equal("application/vnd.openxmlformats-officedocument.wordprocessingml.document", useCases.MimeType);
            }
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void LinksTracesAndChildren(Application.Version version)
        {
            using (var world = new ImportWorld(version))
            {
                world.Open();
                var imports = world.CreateRequirements();
                world.Link(imports);

                // links become "type inward outward" strings sorted on both sides, so the order of
                // creation does not matter; SR1 and SR1.1 are joined twice, once as Hierarchy and
                // once as Trace.
                var links = world.Jira.Links.Select(l => string.Format("{0} {1} {2}", (string)l.Type["name"], l.InwardKey, l.OutwardKey)).OrderBy(l => l);
                Func<string, string> key = tag => world.IssueOf(tag).Key;
                Assert.Equal(new[]
                {
                    string.Format("Hierarchy {0} {1}", key("SR1"), key("SR1.1")),
                    string.Format("Trace {0} {1}", key("FEAT1"), key("SR1")),
                    string.Format("Trace {0} {1}", key("FEAT2"), key("SR2")),
                    string.Format("Trace {0} {1}", key("SR1"), key("SR1.1"))
                }.OrderBy(l => l), links);
                Assert.All(imports, i => Assert.Empty(i.LinkErrors));
                // Told keeps counting across CreateRequirements and Link and reaches 10 here.
                Assert.Equal(10, world.Monitor.Told.Count);
            }
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void BuildsThePackageTreeAsFoldersHoldingTheIssues(Application.Version version)
        {
            using (var world = new ImportWorld(version))
            {
                world.Open();
                var imports = world.CreateRequirements();
                world.CreateDocuments();
                // CreateFolders returns folder errors, none in this case; it runs after both kinds
                // of issue exist because the folders hold requirement issues and document issues
                // alike.
                Assert.Empty(world.CreateFolders(imports));

                var root = world.Jira.Tree("REQ").Folders.Single();
                Assert.Equal("Library System", root.Name);
                // two packages named Software both become folders, the second as 'Software (1)' in
                // Jira, while Monitor reports both under the plain name, as the paths below show.
                Assert.Equal(new[] { "Features", "Software", "Software (1)" }, root.Folders.Select(f => f.Name));
                Func<string, string> key = tag => world.IssueOf(tag).Key;
                // each folder lists its requirement keys first and then its document's key.
                Assert.Equal(new[] { key("FEAT1"), key("FEAT2"), key("8C6E0D2A-5B7B-4D1E-9C3A-0F1E2D3C4B5A") }, root.Folders[0].IssueKeys);
                Assert.Equal(new[] { key("SR1"), key("SR1.1") }, root.Folders[1].IssueKeys);
                Assert.Equal(new[] { key("SR2"), key("1F2E3D4C-5B6A-4798-8A9B-ACBDCEDFE0F1") }, root.Folders[2].IssueKeys);
                Assert.Equal("Archive", root.Folders[2].Folders.Single().Name);
                Assert.Equal("How the system returns", root.Folders[2].Description);

                // each reported path is the Folder's Parents joined with backslashes, then its
                // Name, starting from the project key REQ.
                var paths = world.Monitor.Told.OfType<Folder>().Select(f => string.Join("\\", f.Parents) + "\\" + f.Name);
                Assert.Equal(new[] { @"REQ\Library System", @"REQ\Library System\Features", @"REQ\Library System\Software", @"REQ\Library System\Software", @"REQ\Library System\Software\Archive" }, paths);
            }
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void RecordsWhatFails(Application.Version version)
        {
            // the sample is changed so that SR2 traces to FEAT9, a tag the project does not have;
            // borrowing.uc is also passed, and it names the document whose file the test then
            // finds missing.
            var sample = ImportWorld.ChangedSample(xml => xml.Replace("<trace to=\"FEAT2\" />", "<trace to=\"FEAT9\" />"), "borrowing.uc");
            using (var world = new ImportWorld(version, sample))
            {
                world.Open();
                var attrs = world.Services.GetAttributes(world.App, world.Project, world.Services.GetRequirementTypes(world.App, world.Project).Result).Result;
                // Status is mapped onto the Legacy Note field; the create that sends it is refused
                // with customfield_10005 in the inner message, and only FEAT1 is refused.
                var offScreen = new List<ReqAttrToField> { new ReqAttrToField(attrs.Single(a => a.Label == "Status"), world.Field("Legacy Note")) };
                var imports = world.CreateRequirements(offScreen);
                var refused = imports.Single(i => i.CreateError != null);
                Assert.Equal("FEAT1", refused.Info.Tag);
                Assert.Contains("customfield_10005", refused.CreateError.InnerException.Message);

                var documents = world.CreateDocuments();
                // a missing document file is recorded as DocumentError rather than thrown.
                Assert.IsType<System.IO.FileNotFoundException>(documents.Single(d => d.DocumentError != null).DocumentError);

                // linking continues past the refused FEAT1, and the broken trace is recorded on
                // SR2 with FEAT9 named in its message.
                world.Link(imports);
                var linkError = imports.Single(i => i.LinkErrors.Any()).LinkErrors.Single();
                Assert.Equal("SR2", linkError.Entity);
                Assert.Contains("FEAT9", linkError.InnerException.Message);

                // OPS's meta is passed in place of REQ's; folder creation fails there, and the
                // single error names the OPS folder.
                var withoutPlugin = world.Client.GetIssueMeta(world.Fields, "OPS").Result;
                var folderError = world.CreateFolders(imports, withoutPlugin).Single();
                Assert.Equal("OPS", folderError.Folder.Name);
                Assert.Equal("Cannot create folder", folderError.Message);
            }
        }
    }
}
