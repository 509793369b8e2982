/*
 * Runs each CRM activity through the host's step runner against a fake organization service. A
 * FakeCrmClient wrapping that service is registered as session "crm", and every step names that
 * session. The tests then read results from the fake's Records and Calls and from the runner's
 * variables and datasets. The fake's Calls log lets tests check which requests were sent, or that
 * none were. Later tests call client methods directly to check metadata listing and organization
 * lookup.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using AutoMate.Core;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Plugins.Crm.Binders.DynamicsCrm;
using AutoMate.Plugins.Types;
using AutoMate.Utilities.Helpers;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Discovery;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Xunit;

namespace AutoMate.Plugins.Crm.Tests
{
    /// <summary>
    /// Each activity run through the host's step runner on a session that holds the fake-backed
    /// client, then the client's rules that the steps rest on.
    /// </summary>
    [Collection("DefaultWebProxy")]
    public class StepTests : IDisposable
    {
        /// <summary>
        /// Both the runner and the fake are per test instance, so records and call logs never carry
        /// over between tests.
        /// </summary>
        protected readonly StepRunner runner = new StepRunner(new DynamicsCrmAction());
        protected readonly FakeOrganizationService service = FakeOrganizationService.New();
        /// <summary>
        /// Scratch folder for upload and download files; it is created in the constructor and
        /// deleted with its contents in Dispose.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public StepTests()
        {
            runner.Context.Sessions["crm"] = new FakeCrmClient(service);
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Always writes an open and a close tag, so child Attribute markup can go inside. Every
        /// step read is run in order against session "crm".
        /// </summary>
        protected void Run(string activity, string attributes, string children = "")
        {
            foreach (var step in runner.Read("<AMDYNAMICSCRM ACTIVITY=\"" + activity + "\" SESSION=\"crm\" " + attributes + ">" + children + "</AMDYNAMICSCRM>"))
                runner.Run(step);
        }

        /// <summary>
        /// Returns one column of a result dataset as an array, found by matching the column name
        /// exactly.
        /// </summary>
        protected string[] Column(string dataset, string column)
        {
            var data = runner.Context.Datasets[dataset];
            var index = Array.IndexOf(data.Columns, column);
            return data.Rows.Select(r => r[index]).ToArray();
        }

        /// <summary>
        /// Seeds an account straight into the fake, so no step runs and, for most requests, no call
        /// is logged.
        /// </summary>
        private Guid Account(string name)
        {
            return service.Create(new Entity("account") { ["name"] = name });
        }

        private string File(string name)
        {
            return Path.Combine(folder, name);
        }

        [Fact]
        public void CreateThenListAndGetItBack()
        {
            Run("create_entity", "ENTITY=\"account\" RESULTVARIABLE=\"id\"", "<Attribute LogicalName=\"name\" Type=\"String\" Value=\"Contoso\"/>");
            Run("list_entity", "ENTITY=\"account\" RESULTDATASET=\"all\"");
            // %id% is replaced with the variable that create_entity set. The get step asks only
            // for "name", so the dataset holds that one column.
            Run("get_entity", "ENTITY=\"account\" ID=\"%id%\" COLUMNS=\"name\" RESULTDATASET=\"one\"");

            var id = (string)runner.Context.Variables["id"];
            Assert.Equal("Contoso", service.Records["account"][new Guid(id)]["name"]);
            Assert.Equal(new[] { "Contoso" }, Column("all", "name"));
            Assert.Equal(new[] { "name" }, runner.Context.Datasets["one"].Columns);
            Assert.Equal(new[] { "Contoso" }, Column("one", "name"));
        }

        [Fact]
        public void UpdateChangesTheGivenAttributes()
        {
            var id = Account("Contoso");
            Run("update_entity", "ENTITY=\"account\" ID=\"" + id + "\"", "<Attribute LogicalName=\"name\" Type=\"String\" Value=\"Fabrikam\"/>");
            Assert.Equal("Fabrikam", service.Records["account"][id]["name"]);
        }

        [Fact]
        public void DeleteRemovesTheRecord()
        {
            var id = Account("Contoso");
            Run("delete_entity", "ENTITY=\"account\" ID=\"" + id + "\"");
            Assert.Empty(service.Records["account"]);
        }

        [Fact]
        public void AnUploadedFileDownloadsWithTheSameBytes()
        {
            // The bytes include 0, 250 and 255, so any text or sign handling along the way would
            // change the downloaded file.
            var bytes = new byte[] { 0, 1, 2, 250, 255 };
            System.IO.File.WriteAllBytes(File("a.bin"), bytes);
            var id = Account("Contoso");

            Run("upload_attachment", "SOURCE=\"" + File("a.bin") + "\" ENTITY=\"account\" ID=\"" + id + "\" RESULTVARIABLE=\"note\"");
            Run("download_attachment", "ID=\"%note%\" DESTINATION=\"" + File("b.bin") + "\"");

            // The upload creates one annotation, which stores only the file name, not its folder,
            // and points to the account through objectid.
            var note = service.Records["annotation"].Values.Single();
            Assert.Equal("a.bin", note["filename"]);
            Assert.Equal(id, ((EntityReference)note["objectid"]).Id);
            Assert.Equal(bytes, System.IO.File.ReadAllBytes(File("b.bin")));
        }

        [Fact]
        public void StartWorkflowActivatesAndRunsItOnTheRecord()
        {
            var workflow = Guid.NewGuid();
            var id = Account("Contoso");
            Run("start_workflow", "WORKFLOWID=\"" + workflow + "\" ID=\"" + id + "\" RESULTVARIABLE=\"job\"");

            var job = service.Records["asyncoperation"][new Guid((string)runner.Context.Variables["job"])];
            Assert.Equal(workflow, job["workflowid"]);
            Assert.Equal(id, job["regardingobjectid"]);
            // Besides creating the async job, the step sends exactly one SetStateRequest for the
            // workflow id.
            Assert.Equal(workflow, service.Calls.OfType<SetStateRequest>().Single().EntityMoniker.Id);
        }

        [Fact]
        public void AuditingIsEnabledAndDisabledForTheOrganizationAndAnEntity()
        {
            Run("enable_disable_audit", "ACTION=\"enable\" AUDITORGANIZATION=\"YES\" AUDITENTITY=\"YES\" ENTITY=\"account\"");
            // The organization flag is checked on the fake's record, and the entity flag on the
            // last UpdateEntityRequest, for both enable and disable.
            Assert.Equal(true, service.Records["organization"][service.OrganizationId]["isauditenabled"]);
            Assert.True(service.Calls.OfType<Microsoft.Xrm.Sdk.Messages.UpdateEntityRequest>().Last().Entity.IsAuditEnabled.Value);

            Run("enable_disable_audit", "ACTION=\"disable\" AUDITORGANIZATION=\"YES\" AUDITENTITY=\"YES\" ENTITY=\"account\"");
            Assert.Equal(false, service.Records["organization"][service.OrganizationId]["isauditenabled"]);
            Assert.False(service.Calls.OfType<Microsoft.Xrm.Sdk.Messages.UpdateEntityRequest>().Last().Entity.IsAuditEnabled.Value);
        }

        [Fact]
        public void AuditRecordsListEveryChangedAttribute()
        {
            var id = Account("Fabrikam");
            // The old value has name and city, and the new value has only name, so the city line
            // must show "(no value)". Each attribute line ends with a newline, including the last.
            service.Audit.Add(new AttributeAuditDetail
            {
                AuditRecord = new Entity("audit") { ["operation"] = "Update" },
                OldValue = new Entity("account") { ["name"] = "Contoso", ["city"] = "Oslo" },
                NewValue = new Entity("account") { ["name"] = "Fabrikam" },
            });
            Run("get_audit_records", "ENTITY=\"account\" ID=\"" + id + "\" RESULTDATASET=\"audit\"");

            Assert.Equal(new[] { "Update" }, Column("audit", "operation"));
            Assert.Equal("Attribute: name, old value: Contoso, new value: Fabrikam" + Environment.NewLine
                + "Attribute: city, old value: Oslo, new value: (no value)" + Environment.NewLine, Column("audit", "auditrecords")[0]);
        }

        [Fact]
        public void CreateSessionFailsAsCrmFailedWhenNoServerAnswers()
        {
            var password = Crypt.Encrypt("secret", new DynamicsCrmAction().CryptPassphrase);
            // Port 1 on the loopback address is used so the connection attempt fails quickly.
            var settings = "SESSION=\"new\" SERVER=\"127.0.0.1:1\" USERNAME=\"user\" PASSWORD=\"" + password + "\" AUTHTYPE=\"ActiveDirectory\" ";
            // The default web proxy is process-wide state. It is restored in finally, and the
            // DefaultWebProxy collection keeps tests that touch it from running in parallel.
            var before = WebRequest.DefaultWebProxy;
            try
            {
                var error = Assert.Throws<ActivityException>(() => runner.Run(runner.Read("<AMDYNAMICSCRM ACTIVITY=\"create_session\" " + settings
                    + "PROXYTYPE=\"http\" PROXYSERVER=\"127.0.0.1\" PROXYPORT=\"3\" ORGANIZATIONURI=\"http://127.0.0.1:1/XRMServices/2011/Organization.svc\"/>")[0]));
                // A failed connection surfaces as CrmFailed, but the step has already installed
                // the proxy built from PROXYSERVER and PROXYPORT.
                Assert.Equal(CrmErrors.CrmFailed, error.Code);
                // The proxy is in place before the first connection attempt, which fails here.
                Assert.Equal(new Uri("http://127.0.0.1:3"), ((WebProxy)WebRequest.DefaultWebProxy).Address);
            }
            finally
            {
                WebRequest.DefaultWebProxy = before;
            }

            // With autodiscovery on, the same unreachable server fails as AutoDiscoveryFailed
            // instead, and the failed session is never stored.
            var discovery = Assert.Throws<ActivityException>(() => runner.Run(runner.Read("<AMDYNAMICSCRM ACTIVITY=\"create_session\" "
                + settings + "AUTODISCOVER=\"YES\" ORGANIZATION=\"org\" PROTOCOL=\"http\"/>")[0]));
            Assert.Equal(CrmErrors.AutoDiscoveryFailed, discovery.Code);
            Assert.False(runner.Context.Sessions.ContainsKey("new"));
        }

        [Fact]
        public void EndSessionClosesAndRemovesTheSession()
        {
            // Ending the session removes "crm" from the context and disposes the fake service
            // behind the client.
            Run("end_session", "");
            Assert.False(runner.Context.Sessions.ContainsKey("crm"));
            Assert.True(service.Disposed);
        }

        [Fact]
        public void FileAndSessionErrorsComeBeforeAnyServerCall()
        {
            var id = Account("Contoso");
            // The seeding call is cleared from the log, so the final Assert.Empty sees only what
            // the three failing steps sent.
            service.Calls.Clear();
            // An existing destination file. Without OVERWRITE the download must refuse, leaving
            // "kept" in place.
            System.IO.File.WriteAllText(File("b.bin"), "kept");

            var error = Assert.Throws<ActivityException>(() => Run("upload_attachment", "SOURCE=\"" + File("none.bin") + "\" ENTITY=\"account\" ID=\"" + id + "\" RESULTVARIABLE=\"note\""));
            Assert.Equal(CrmErrors.FileNotExist, error.Code);
            error = Assert.Throws<ActivityException>(() => Run("download_attachment", "ID=\"" + id + "\" DESTINATION=\"" + File("b.bin") + "\""));
            Assert.Equal(CrmErrors.FileAlreadyExist, error.Code);
            // With no sessions left, delete_entity fails as Session, and the action must also
            // declare that error code to the host.
            runner.Context.Sessions.Clear();
            error = Assert.Throws<ActivityException>(() => Run("delete_entity", "ENTITY=\"account\" ID=\"" + id + "\""));
            Assert.Equal(CrmErrors.Session, error.Code);
            var declared = new System.Collections.Generic.List<AutoMateException>();
            new DynamicsCrmAction().DeclareExceptions(declared);
            Assert.Contains(declared, e => e is ActivityException declaredError && Equals(declaredError.Code, CrmErrors.Session));

            Assert.Empty(service.Calls);
            Assert.Equal("kept", System.IO.File.ReadAllText(File("b.bin")));
        }

        [Fact]
        public void ListReadsEveryPageAndFlattensRecordsWithDifferentColumns()
        {
            for (var i = 0; i < 11; i++)
                Account("a" + i);
            // Twelve accounts, where only the last has a city.
            service.Create(new Entity("account") { ["name"] = "a11", ["city"] = "Oslo" });

            Run("list_entity", "ENTITY=\"account\" COLUMNS=\"name,city\" RESULTDATASET=\"expression\"");
            Run("list_entity", "ENTITY=\"account\" QUERY=\"&lt;fetch&gt;&lt;entity name='account'&gt;&lt;all-attributes/&gt;&lt;/entity&gt;&lt;/fetch&gt;\" RESULTDATASET=\"fetch\"");

            var names = Enumerable.Range(0, 12).Select(i => "a" + i).ToArray();
            Assert.Equal(names, Column("expression", "name"));
            Assert.Equal(names, Column("fetch", "name"));
            // The fetch query returns every attribute, and rows are merged into one set of
            // columns. The eleven rows without a city get null and the last gets "Oslo".
            Assert.Equal(new string[11].Concat(new[] { "Oslo" }), Column("fetch", "city"));
            // The fake pages results, and these counts fix how many requests each query style
            // needs to read all twelve records.
            Assert.Equal(2, service.Calls.OfType<QueryExpression>().Count());
            Assert.Equal(3, service.Calls.OfType<FetchExpression>().Count());
        }

        [Fact]
        public void AttributesAreConvertedByTheirDeclaredType()
        {
            var guid = Guid.NewGuid();
            // Each entry is split at its first colon into type and value. "Lookup:contact,<guid>"
            // keeps the comma-separated entity and id in the value, and "Picklist:3,Red" stores
            // only 3.
            var types = new[]
            {
                "String:text", "Picklist:3,Red", "Lookup:contact," + guid, "Money:12.5", "Uniqueidentifier:" + guid,
                "DateTime:2024-05-06", "Integer:42", "Decimal:1.25", "Double:2.5", "Boolean:true", "Unknown:raw",
            };
            Run("create_entity", "ENTITY=\"account\" RESULTVARIABLE=\"id\"", string.Concat(types.Select((t, i) =>
                "<Attribute LogicalName=\"a" + i + "\" Type=\"" + t.Split(':')[0] + "\" Value=\"" + t.Substring(t.IndexOf(':') + 1) + "\"/>")));

            var record = service.Records["account"].Values.Single();
            Assert.Equal("text", record["a0"]);
            Assert.Equal(3, ((OptionSetValue)record["a1"]).Value);
            Assert.Equal(new EntityReference("contact", guid), record["a2"]);
            Assert.Equal(12.5m, ((Money)record["a3"]).Value);
            Assert.Equal(guid, record["a4"]);
            Assert.Equal(new DateTime(2024, 5, 6), record["a5"]);
            Assert.Equal(42, record["a6"]);
            // Decimal becomes a decimal and Double a double. The unknown type keeps its text as a
            // plain string.
            Assert.Equal(1.25m, record["a7"]);
            Assert.Equal(2.5, record["a8"]);
            Assert.Equal(true, record["a9"]);
            Assert.Equal("raw", record["a10"]);

            // A value that fails conversion, such as "many" for Integer, fails the step as
            // CrmFailed, and no second account is created.
            var error = Assert.Throws<ActivityException>(() => Run("create_entity", "ENTITY=\"account\" RESULTVARIABLE=\"id\"",
                "<Attribute LogicalName=\"count\" Type=\"Integer\" Value=\"many\"/>"));
            Assert.Equal(CrmErrors.CrmFailed, error.Code);
            Assert.Single(service.Records["account"]);
        }

        [Fact]
        public void MetadataListsEntitiesOrOneEntitysAttributes()
        {
            var account = service.Metadata.Single();
            // The Attributes setter isn't public, so reflection sets one string attribute on the
            // fake's single account metadata.
            typeof(EntityMetadata).GetProperty("Attributes").GetSetMethod(true).Invoke(account,
                new object[] { new AttributeMetadata[] { FakeOrganizationService.Meta(new StringAttributeMetadata(), "name") } });
            var client = new FakeCrmClient(service);

            // A null entity name lists entities, and a name lists that entity's attributes.
            // Metadata values come back as strings such as "False" and "None".
            var entity = client.GetAllMetadatas(null).Single();
            Assert.Equal("account", entity.Name);
            Assert.Equal("False", entity.Metadata["IsAuditEnabled"]);
            var attribute = client.GetAllMetadatas("account").Single();
            Assert.Equal("name", attribute.Name);
            Assert.Equal("String", attribute.Type);
            Assert.Equal(new[] { "None", "False", "False" }, new[] { "RequiredLevel", "IsValidForCreate", "IsValidForRead" }.Select(k => attribute.Metadata[k]));
        }

        [Fact]
        public void FindOrganizationMatchesTheUniqueNameIgnoringCase()
        {
            var client = new FakeCrmClient(service);
            var organizations = new[] { "fabrikam", "contoso" }.Select(n => FakeOrganizationService.Meta(new OrganizationDetail(), n)).ToArray();

            // Matching ignores case and returns the same detail object. No match gives null, and a
            // blank name throws ArgumentNullException.
            Assert.Same(organizations[1], client.FindOrganization("CONTOSO", organizations));
            Assert.Null(client.FindOrganization("northwind", organizations));
            Assert.Throws<ArgumentNullException>(() => client.FindOrganization(" ", organizations));
        }
    }
}
