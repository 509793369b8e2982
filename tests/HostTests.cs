/*
 * Checks the Dynamics CRM action through the host's step runner without any server. Steps are read
 * from AMDYNAMICSCRM elements, turned into binders with Load, written back with Save and described
 * as text. Passwords in the markup are written as a {pw} token and replaced with "secret"
 * encrypted under the action's passphrase. The round-trip test compares attributes and child
 * elements, and it checks passwords by decrypting them. Other tests cover how stored keys and
 * flags load, required-field checks and the licence check at start-up.
 */
using System;
using System.Linq;
using AutoMate.Core;
using AutoMate.Core.Exceptions;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Plugins.Crm.Binders.DynamicsCrm;
using AutoMate.Utilities.Helpers;
using Xunit;

namespace AutoMate.Plugins.Crm.Tests
{
    public class HostTests
    {
        /// <summary>
        /// One runner per test instance, because xUnit creates a new class instance for every test
        /// case.
        /// </summary>
        private readonly StepRunner runner = new StepRunner(new DynamicsCrmAction());

        /// <summary>
        /// Swaps every {pw} token for an encrypted "secret" and returns only the first step read
        /// from the markup.
        /// </summary>
        private AmlParam Read(string aml)
        {
            return runner.Read(aml.Replace("{pw}", Crypt.Encrypt("secret", new DynamicsCrmAction().CryptPassphrase)))[0];
        }

        /// <summary>
        /// An audit step with no ACTION or flags describes as an empty string. With flags, each
        /// sentence ends in a space, and that trailing space is part of the expected text.
        /// </summary>
        [Theory]
        [InlineData("ACTIVITY=\"create_session\" SESSION=\"s1\" SERVER=\"crm.local\"", "Create Dynamics CRM session \"s1\" on server \"crm.local\"")]
        [InlineData("ACTIVITY=\"end_session\" SESSION=\"s1\"", "End Dynamics CRM session \"s1\"")]
        [InlineData("ACTIVITY=\"list_entity\" SESSION=\"s1\" ENTITY=\"account\" RESULTDATASET=\"ds\"", "List the \"account\" records into dataset \"ds\" (session \"s1\")")]
        [InlineData("ENTITY=\"account\" RESULTDATASET=\"ds\"", "List the \"account\" records into dataset \"ds\"")]
        [InlineData("ACTIVITY=\"create_entity\" ENTITY=\"account\" RESULTVARIABLE=\"id\"", "Create a \"account\" record and put its id into variable \"id\"")]
        [InlineData("ACTIVITY=\"update_entity\" ENTITY=\"account\" ID=\"1\"", "Update \"account\" record \"1\"")]
        [InlineData("ACTIVITY=\"delete_entity\" ENTITY=\"account\" ID=\"1\"", "Delete \"account\" record \"1\"")]
        [InlineData("ACTIVITY=\"get_entity\" ENTITY=\"account\" ID=\"1\" RESULTDATASET=\"ds\"", "Get \"account\" record \"1\" into dataset \"ds\"")]
        [InlineData("ACTIVITY=\"upload_attachment\" SOURCE=\"a.txt\" ENTITY=\"account\" ID=\"1\"", "Attach file \"a.txt\" to \"account\" record \"1\"")]
        [InlineData("ACTIVITY=\"download_attachment\" ID=\"1\" DESTINATION=\"b.txt\"", "Save attachment \"1\" to \"b.txt\"")]
        [InlineData("ACTIVITY=\"start_workflow\" WORKFLOWID=\"w\" ID=\"1\"", "Start workflow \"w\"")]
        [InlineData("ACTIVITY=\"enable_disable_audit\" ACTION=\"disable\" AUDITORGANIZATION=\"YES\" AUDITENTITY=\"YES\" ENTITY=\"account\"", "Disable auditing for the organization. Disable auditing for entity \"account\". ")]
        [InlineData("ACTIVITY=\"enable_disable_audit\"", "")]
        [InlineData("ACTIVITY=\"get_audit_records\" ENTITY=\"account\" ID=\"1\" RESULTDATASET=\"ds\"", "Get the audit records of \"account\" record \"1\" into dataset \"ds\"")]
        public void EveryStepIsDescribed(string attributes, string text)
        {
            Assert.Equal(text, runner.Describe(Read("<AMDYNAMICSCRM " + attributes + "/>")));
        }

        /// <summary>
        /// Every connection setting, with both passwords, so a step that carries it can be checked
        /// for complete loading and saving of custom connection details.
        /// </summary>
        private const string Custom = " PROTOCOL=\"http\" SERVER=\"crm.local\" Office365=\"YES\" USERNAME=\"user\" PASSWORD=\"{pw}\" DOMAIN=\"corp\""
            + " ORGANIZATION=\"org\" AUTODISCOVER=\"NO\" DISCOVERYURI=\"http://d\" ORGANIZATIONURI=\"http://o\" HOMEREALMURI=\"http://h\""
            + " AUTHTYPE=\"ActiveDirectory\" TIMEOUT=\"30\" PROXYTYPE=\"http\" PROXYSERVER=\"proxy\" PROXYPORT=\"8080\" PROXYUSERNAME=\"pu\" PROXYPASSWORD=\"{pw}\"";

        /// <summary>
        /// Cases that end in "AMDYNAMICSCRM" already hold child Attribute elements and the closing
        /// tag's name, so the test appends only "&gt;" to them. For example,
        /// 'ID="1"&gt;&lt;Attribute .../&gt;&lt;/AMDYNAMICSCRM' becomes a full element.
        /// </summary>
        [Theory]
        [InlineData("create_session", "SESSION=\"s1\"" + Custom)]
        [InlineData("end_session", "SESSION=\"s1\"")]
        [InlineData("list_entity", "ENTITY=\"account\" COLUMNS=\"name,city\" RESULTDATASET=\"ds\"" + Custom)]
        [InlineData("list_entity", "SESSION=\"s1\" ENTITY=\"account\" QUERY=\"&lt;fetch/&gt;\" RESULTDATASET=\"ds\"")]
        [InlineData("create_entity", "SESSION=\"s1\" ENTITY=\"account\" RESULTVARIABLE=\"id\"><Attribute LogicalName=\"name\" Type=\"String\" Value=\"Contoso\" /></AMDYNAMICSCRM")]
        [InlineData("update_entity", "SESSION=\"s1\" ENTITY=\"account\" ID=\"1\"><Attribute LogicalName=\"revenue\" Type=\"Money\" Value=\"5\" /></AMDYNAMICSCRM")]
        [InlineData("delete_entity", "SESSION=\"s1\" ENTITY=\"account\" ID=\"1\"")]
        [InlineData("get_entity", "SESSION=\"s1\" ENTITY=\"account\" ID=\"1\" RESULTDATASET=\"ds\" COLUMNS=\"name\"")]
        [InlineData("upload_attachment", "SESSION=\"s1\" SOURCE=\"a.txt\" MIMETYPE=\"text/plain\" ENTITY=\"account\" ID=\"1\" RESULTVARIABLE=\"note\"")]
        [InlineData("download_attachment", "SESSION=\"s1\" ID=\"1\" DESTINATION=\"b.txt\" OVERWRITE=\"YES\"")]
        [InlineData("start_workflow", "SESSION=\"s1\" WORKFLOWID=\"w\" ID=\"1\" RESULTVARIABLE=\"job\"")]
        [InlineData("enable_disable_audit", "SESSION=\"s1\" ACTION=\"disable\" AUDITORGANIZATION=\"NO\" AUDITENTITY=\"YES\" ENTITY=\"account\"")]
        [InlineData("get_audit_records", "SESSION=\"s1\" ENTITY=\"account\" ID=\"1\" RESULTDATASET=\"ds\"")]
        public void EveryBinderSavesWhatItLoaded(string activity, string attributes)
        {
            var stored = Read("<AMDYNAMICSCRM ACTIVITY=\"" + activity + "\" " + attributes + (attributes.EndsWith("AMDYNAMICSCRM") ? ">" : "/>"));
            // Save must rebuild the step from the loaded binder alone, so a setting the binder
            // drops makes the comparison below fail.
            var saved = runner.Save(activity, runner.Load(stored));

            // Compares attributes sorted by name, so their order doesn't matter, but leaves out
            // any attribute whose name contains PASSWORD. Child elements are compared in document
            // order.
            Func<AmlParam, string> text = p => string.Join(" ", p.Element.Attributes().Where(a => !a.Name.LocalName.Contains("PASSWORD"))
                .OrderBy(a => a.Name.LocalName).Select(a => a.ToString()).Concat(p.Element.Elements().Select(e => e.ToString())));
            Assert.Equal(text(stored), text(saved));
            // Passwords are checked through the binder instead. Loading the saved step must
            // decrypt both the password and the proxy password back to the original plaintext.
            if (stored.Has("PASSWORD"))
            {
                var binder = (CreateSessionBinder)runner.Load(saved);
                Assert.Equal("secret", binder.Password);
                Assert.Equal("secret", binder.ProxyPassword);
            }
        }

        [Fact]
        public void StoredKeysAndFlagsLoadAsTheStepMeans()
        {
            // The step spells the timeout key TIMOUT, and GetString(Parameters.ParamTimeout) reads
            // it, so the stored spelling is the parameter's name.
            var stored = Read("<AMDYNAMICSCRM ACTIVITY=\"list_entity\" SESSION=\"s1\" PROVIDER=\"custom\" TIMOUT=\"30\" PASSWORD=\"not encrypted\"/>");
            Assert.Equal("30", stored.GetString(Parameters.ParamTimeout));
            var binder = (ListEntityBinder)runner.Load(stored);
            // The SESSION attribute wins over PROVIDER="custom", and a PASSWORD that isn't valid
            // ciphertext loads as an empty string instead of throwing.
            Assert.Equal(ConnectionType.Session_Based, binder.Provider);
            Assert.Equal(30, binder.RTimeout);
            Assert.Equal(string.Empty, binder.Password);

            // The flags depend on each other. Autodiscovery turns off the manual settings, and an
            // HTTP proxy with authentication turns on the proxy account. Switching the proxy to
            // None clears every auth flag, including bUseAuth, which was just set.
            binder.bAutoDiscover = true;
            Assert.False(binder.bEnableSettings);
            binder.ProxyType = ProxyType.Http;
            binder.bUseAuth = true;
            Assert.True(binder.bEnableProxyAcct);
            binder.ProxyType = ProxyType.None;
            Assert.False(binder.bUseAuth || binder.bEnableAuth || binder.bEnableProxyAcct);

            // After the switch to Custom, the saved step holds none of ORGANIZATIONURI, TIMEOUT or
            // SESSION, yet it still loads back as Custom.
            binder.Provider = ConnectionType.Custom;
            binder.OrganizationUri = "http://o";
            binder.Timeout = "120";
            var saved = runner.Save("list_entity", binder);
            Assert.False(saved.Has("ORGANIZATIONURI") || saved.Has("TIMEOUT") || saved.Has("SESSION"));
            Assert.Equal(ConnectionType.Custom, ((ListEntityBinder)runner.Load(saved)).Provider);
        }

        [Fact]
        public void ABlankRequiredFieldIsNamedBeforeAnyServerCall()
        {
            // An ID made only of a space counts as missing, and the exception message names the
            // parameter.
            var error = Assert.Throws<MissingRequiredParameterException>(
                () => runner.Run(Read("<AMDYNAMICSCRM ACTIVITY=\"delete_entity\" ENTITY=\"account\" ID=\" \"" + Custom + "/>")));
            Assert.Contains("ID", error.Message);
            error = Assert.Throws<MissingRequiredParameterException>(
                () => runner.Run(Read("<AMDYNAMICSCRM ACTIVITY=\"create_session\" SERVER=\"crm.local\" USERNAME=\"user\"/>")));
            Assert.Contains("PASSWORD", error.Message);
        }

        [Fact]
        public void TheLicenceIsRefusedAtTheStart()
        {
            Assert.Throws<LicenseException>(() => License.Check(new DynamicsCrmAction()));
            // Program.Main is given the action's assembly path and must report the refused licence
            // with exit code 1.
            Assert.Equal(1, Program.Main(new[] { typeof(DynamicsCrmAction).Assembly.Location }));
        }
    }
}
