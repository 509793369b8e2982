/*
 * The abstract set of CRM operations that a step runs through. A concrete client such as
 * DynamicsCrmClient implements them. Utilities builds and connects a client, then either hands it
 * to a job inside a using block or casts a session it finds in the run context back to this type.
 * In the using case, Dispose is what releases the connection when the job ends or throws.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xrm.Sdk.Client;
using AutoMate.Plugins.Crm.Actions;
using AutoMate.Plugins.Crm.Constructs;
using AutoMate.Plugins.Types;

namespace AutoMate.Plugins.Crm.Client
{
    /// <summary>
    /// The operations a step runs against a CRM server. Connect sets serviceProxy; Dispose closes
    /// it.
    /// </summary>
    public abstract class CrmClient : IDisposable
    {
        /// <summary>
        /// Connection settings for the subclass. Protected, so only subclasses read or replace
        /// them.
        /// </summary>
        protected ServerConstruct Server { get; set; }

        /// <summary>
        /// Null until a subclass connects, which is why Dispose checks it before use.
        /// </summary>
        protected OrganizationServiceProxy serviceProxy;

        public abstract void Connect();
        public abstract DiscoverCrmConstruct Discover();
        public abstract DataSet List(string entityLogicalName, QueryType queryType, string attributes, string fetchXml);
        public abstract void Delete(string entityLogicalName, string entityId);
        public abstract DataSet Get(string entityLogicalName, string entityId, string attributes);
        public abstract string Create(string entityLogicalName, List<AttributeConstruct> attributes);
        public abstract void Update(string entityLogicalName, string entityId, List<AttributeConstruct> attributes);
        public abstract string RunWorkflow(string workflowId, string entityId);
        public abstract void DownloadAttachment(string entityId, string destination);
        public abstract string UploadAttachment(string fileName, string mimeType, string parentId, string parentLogicalName);
        public abstract void EnableEntityAuditing(string entityLogicalName, bool flag);
        public abstract void EnableOrganizationAuditing(bool flag);
        public abstract DataSet GetAuditRecords(string entityLogicalName, string entityId);
        public abstract List<ItemConstruct> GetAllMetadatas(string entityLogicalName);

        public void Dispose()
        {
            // A client that never connected has no proxy, so disposing it does nothing. The field
            // is not cleared, so a second Dispose passes the same proxy to its Dispose again.
            if (serviceProxy != null)
                serviceProxy.Dispose();
        }
    }
}
