/*
 * Wraps the Dynamics CRM SDK discovery and organization services behind the CrmClient operations:
 * records, attachments, workflows, auditing and metadata. When auto-discovery is on, Connect
 * builds a discovery URI from the server settings, authenticates, and looks up the organization's
 * service endpoint. It then builds an OrganizationServiceProxy and stores it in serviceProxy,
 * which the data methods cast to IOrganizationService, so they rely on Connect having assigned it.
 * Outbound values become strings: GetEntityAttributes flattens each entity into name-to-text pairs
 * while collecting the union of column names, and the rows are packed into a DataSet. Inbound text
 * goes the other way through GetAttributeValue, which converts each AttributeConstruct to the SDK
 * type its declared type names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Discovery;
using Microsoft.Xrm.Sdk.Messages;
using System.ServiceModel.Description;
using Microsoft.Crm.Sdk.Messages;
using System.Net;
using Microsoft.Xrm.Sdk.Metadata;
using AutoMate.Plugins.Crm.Actions;
using System.IO;
using System.Text;
using AutoMate.Plugins.Crm.Constructs;
using System.Xml;
using AutoMate.Plugins.Types;

namespace AutoMate.Plugins.Crm.Client
{
    /// <summary>
    /// Besides Server and serviceProxy it keeps no connection state; Connect and Discover write the
    /// derived discovery URI, organization URI and auth type back into Server, so the construct
    /// passed in is changed by them.
    /// </summary>
    public class DynamicsCrmClient : CrmClient
    {
        /// <summary>
        /// Page size for QueryExpression paging in List; each RetrieveMultiple returns at most this
        /// many records, so 25 matching records take three round trips of 10, 10 and 5.
        /// </summary>
        private int PageCount = 10;

        /// <summary>
        /// Stores the construct as is; nothing is validated or contacted until Connect or Discover
        /// runs.
        /// </summary>
        public DynamicsCrmClient(ServerConstruct construct)
        {
            Server = construct;
        }

        public override void Connect()
        {
            var proxyConstruct = Server.Proxy;
            // WebRequest.DefaultWebProxy is process-wide. Setting it here affects every later web
            // request in the process, not just this client. It is set first, so discovery and the
            // proxies below already go through it.
            if (proxyConstruct.Type == ProxyType.Http)
            {
                // Only the Http proxy type is handled; for any other type the process default
                // proxy stays as it was.
                var proxy = new WebProxy(proxyConstruct.Server, proxyConstruct.Port);
                // Credentials are attached only when both username and password are non-empty;
                // otherwise the proxy is used without credentials.
                if (!string.IsNullOrEmpty(proxyConstruct.Username) && !string.IsNullOrEmpty(proxyConstruct.Password))
                {
                    proxy.Credentials = new NetworkCredential(proxyConstruct.Username, proxyConstruct.Password);
                }
                WebRequest.DefaultWebProxy = proxy;
            }

            // When AutoDiscover is off, nothing below sets Server.OrganizationUri or
            // Server.AuthType before reading them, so both must already hold a valid absolute URI
            // and one of the names RetrieveAuthenticationType accepts.
            if (Server.AutoDiscover)
            {
                // For online hosts the server address gets a disco. prefix when IsOffice365 is set
                // and a dev. prefix otherwise, and HTTPS is used in both cases whatever Protocol
                // says.
                if (Server.ServerAddress.EndsWith(".dynamics.com"))
                {
                    if (Server.IsOffice365)
                    {
                        Server.DiscoveryUri = string.Format("https://disco.{0}/XRMServices/2011/Discovery.svc", Server.ServerAddress);
                    }
                    else
                    {
                        Server.DiscoveryUri = string.Format("https://dev.{0}/XRMServices/2011/Discovery.svc", Server.ServerAddress);
                    }

                }
                else
                {
                    // For other hosts the address is kept as given, and Protocol alone picks https
                    // or http.
                    if (Server.Protocol == HttpProtocol.Https)
                    {
                        Server.DiscoveryUri = string.Format("https://{0}/XRMServices/2011/Discovery.svc", Server.ServerAddress);
                    }
                    else
                    {
                        Server.DiscoveryUri = string.Format("http://{0}/XRMServices/2011/Discovery.svc", Server.ServerAddress);
                    }
                }

                // Retrieve the URL for the organization web service located in the specified organization web application
                // using the Discovery service proxy instance.
                var discoveryManagement = ServiceConfigurationFactory.CreateManagement<IDiscoveryService>(new Uri(Server.DiscoveryUri));
                // The discovery service reports its own authentication type, and that type decides
                // which credential fields GetCredentials fills.
                var discoveryCredentials = GetCredentials(discoveryManagement.AuthenticationType);

                // The discovery proxy is needed only to look up the organization endpoint and is
                // disposed as soon as the lookup ends.
                using (var discoveryServiceProxy = GetProxy<IDiscoveryService, DiscoveryServiceProxy>(discoveryManagement, discoveryCredentials))
                {
                    if (discoveryServiceProxy != null)
                    {
                        // Obtain information about the organizations that the system user belongs to.
                        var orgs = DiscoverOrganizations(discoveryServiceProxy);
                        // Obtains the Web address (Uri) of the target organization.
                        var organization = FindOrganization(Server.OrganizationName, orgs);
                        // orgs is a collection, not an array, so overload resolution picks the
                        // private FindOrganization, which compares FriendlyName case-sensitively;
                        // Server.OrganizationName must therefore equal the friendly name exactly,
                        // not the unique name.
                        if (organization != null)
                        {
                            Server.OrganizationUri = organization.Endpoints[EndpointType.OrganizationService];
                        }
                        else
                        {
                            // A missing organization aborts Connect before serviceProxy is
                            // assigned.
                            throw new Exception("The specified organization does not exist.");
                        }
                    }
                }

                // The auth type is stored as the enum's name, such as "ActiveDirectory" or
                // "OnlineFederation", and read back by RetrieveAuthenticationType below; the same
                // string path serves the non-discovery case, where the name comes from the
                // settings.
                Server.AuthType = discoveryManagement.AuthenticationType.ToString();
            }

            // new Uri throws if OrganizationUri is null or not an absolute URI, before any
            // credentials are built.
            var organizationManagement = ServiceConfigurationFactory.CreateManagement<IOrganizationService>(new Uri(Server.OrganizationUri));
            // GetProxy chooses the proxy constructor from organizationManagement's own
            // authentication type, while these credentials follow the stored AuthType string, so a
            // stored type that differs leaves the wrong credential fields filled.
            var credentials = GetCredentials(RetrieveAuthenticationType(Server.AuthType));

            serviceProxy = GetProxy<IOrganizationService, OrganizationServiceProxy>(organizationManagement, credentials);
            // Turns on early-bound type handling for the proxy; the methods here still work with
            // the generic Entity class.
            serviceProxy.EnableProxyTypes();

            // Timeout is in seconds and is applied only when it is positive and not 120; otherwise
            // the proxy keeps its default. For example, 300 gives a five-minute timeout, while 0
            // or a negative value is ignored.
            if (Server.Timeout > 0  && Server.Timeout != 120)
                serviceProxy.Timeout = TimeSpan.FromSeconds(Server.Timeout);
        }

        /// <summary>
        /// Lists the organizations visible to the configured user without connecting to any of
        /// them. It rebuilds the discovery URI exactly as Connect does, ignores AutoDiscover, and
        /// writes the URI back into Server. Unlike Connect it sets neither OrganizationUri nor
        /// AuthType.
        /// </summary>
        public override DiscoverCrmConstruct Discover()
        {
            var construct = new DiscoverCrmConstruct();

            if (Server.ServerAddress.EndsWith(".dynamics.com"))
            {
                if (Server.IsOffice365)
                {
                    Server.DiscoveryUri = string.Format("https://disco.{0}/XRMServices/2011/Discovery.svc", Server.ServerAddress);
                }
                else
                {
                    Server.DiscoveryUri = string.Format("https://dev.{0}/XRMServices/2011/Discovery.svc", Server.ServerAddress);
                }
            }
            else
            {
                if (Server.Protocol == HttpProtocol.Https)
                {
                    Server.DiscoveryUri = string.Format("https://{0}/XRMServices/2011/Discovery.svc", Server.ServerAddress);
                }
                else
                {
                    Server.DiscoveryUri = string.Format("http://{0}/XRMServices/2011/Discovery.svc", Server.ServerAddress);
                }
            }

            // Retrieve the URL for the organization web service located in the specified organization web application
            // using the Discovery service proxy instance.
            var discoveryManagement = ServiceConfigurationFactory.CreateManagement<IDiscoveryService>(new Uri(Server.DiscoveryUri));
            var type = discoveryManagement.AuthenticationType;
            var discoveryCredentials = GetCredentials(type);
            construct.DiscoveryUri = Server.DiscoveryUri;
            construct.OrganizationNames = new Dictionary<string, string>();
            // EndpointType holds the discovery service's authentication type name, the same string
            // Connect stores in AuthType.
            construct.EndpointType = type.ToString();

            using (var discoveryServiceProxy = GetProxy<IDiscoveryService, DiscoveryServiceProxy>(discoveryManagement, discoveryCredentials))
            {
                if (discoveryServiceProxy != null)
                {
                    // Obtain information about the organizations that the system user belongs to.
                    var orgs = DiscoverOrganizations(discoveryServiceProxy);
                    foreach (var org in orgs)
                    {
                        // Keys are friendly names and values are organization service URLs; two
                        // organizations with the same friendly name make Add throw
                        // ArgumentException.
                        construct.OrganizationNames.Add(org.FriendlyName, org.Endpoints[EndpointType.OrganizationService].ToString());
                    }
                }
            }

            return construct;
        }

        /// <summary>
        /// Returns every matching record as one DataSet, fetched page by page. The query is either
        /// a QueryExpression built from entityLogicalName and the comma-separated attributes, or
        /// the caller's FetchXML. attributes is read only in the first case and fetchXml only in
        /// the second. The result is null when no record has any attribute.
        /// </summary>
        public override DataSet List(string entityLogicalName, QueryType queryType, string attributes, string fetchXml)
        {
            DataSet ds = null;
            Dictionary<string, string> fieldNames = new Dictionary<string, string>();
            List<Dictionary<string, string>> entityAttributes = new List<Dictionary<string, string>>();
            var orgProxy = serviceProxy as IOrganizationService;

            if (queryType == QueryType.Expression)
            {
                var query = new QueryExpression();
                query.EntityName = entityLogicalName;
                query.ColumnSet = new ColumnSet();

                // An empty attribute list requests all columns. Otherwise names are split on
                // commas exactly as given, so "name, telephone1" passes " telephone1" with its
                // leading space.
                if (string.IsNullOrEmpty(attributes))
                    query.ColumnSet.AllColumns = true;
                else
                    query.ColumnSet.AddColumns(attributes.Split(','));

                // Paging starts at page 1 with no cookie. Each later request sends the next page
                // number plus the cookie the previous page returned, which lets the service
                // continue where it left off.
                query.PageInfo = new PagingInfo();
                query.PageInfo.Count = PageCount;
                query.PageInfo.PageNumber = 1;
                query.PageInfo.PagingCookie = null;

                while (true)
                {
                    EntityCollection results = orgProxy.RetrieveMultiple(query);
                    foreach (var entity in results.Entities)
                    {
                        entityAttributes.Add(GetEntityAttributes(fieldNames, entity));
                    }

                    //Check to see if there are more results to retrive for this query. If yes, continue retrieving records
                    if (results.MoreRecords)
                    {
                        //Increment the page number to retrieve the next page.
                        query.PageInfo.PageNumber++;
                        //Set the paging cookie to the paging cookie returned from current results.
                        query.PageInfo.PagingCookie = results.PagingCookie;
                    }
                    else break;
                }
            }
            else
            {
                // The FetchXML path uses its own page size of 5, independent of PageCount.
                var count = 5;
                var pageNumber = 1;
                // cookie is never reassigned in the loop, so CreateXml adds only page and count;
                // successive requests differ only by their page number.
                string cookie = null;
                while (true)
                {
                    // The caller's fetchXml is parsed afresh for every page, so the string itself
                    // is never altered and attributes added for earlier pages do not accumulate.
                    var xml = CreateXml(fetchXml, cookie, pageNumber, count);
                    EntityCollection results = orgProxy.RetrieveMultiple(new FetchExpression(xml));
                    foreach (var entity in results.Entities)
                    {
                        entityAttributes.Add(GetEntityAttributes(fieldNames, entity));
                    }
                    if (results.MoreRecords)
                    {
                        pageNumber++;
                    }
                    else break;
                }
            }

            // fieldNames holds the union of attribute names across all records, because a record
            // omits attributes that have no value. Each row takes one value per collected name,
            // and TryGetValue leaves null where a record lacks one. If record A has only name and
            // record B has name and telephone1, A's row gets null for telephone1.
            if (fieldNames.Count > 0)
            {
                ds = new DataSet(fieldNames.Keys.ToArray());
                foreach (var attr in entityAttributes)
                {
                    var values = new List<string>();
                    foreach (var field in fieldNames.Keys)
                    {
                        string value;
                        attr.TryGetValue(field, out value);
                        values.Add(value);
                    }

                    ds.Rows.Add(ds.CreateRow(values.ToArray()));
                }
            }
            return ds;
        }

        /// <summary>
        /// new Guid throws FormatException for an id that is not a GUID, before any request is
        /// sent.
        /// </summary>
        public override void Delete(string entityLogicalName, string entityId)
        {
            var orgProxy = serviceProxy as IOrganizationService;
            orgProxy.Delete(entityLogicalName, new Guid(entityId));
        }

        /// <summary>
        /// Reads one record by id and returns it as a single-row DataSet with the requested
        /// columns, or all columns when none are named. It returns null if the entity has no
        /// attributes, and builds columns and rows the same way List does.
        /// </summary>
        public override DataSet Get(string entityLogicalName, string entityId, string attributes)
        {
            DataSet ds = null;
            Dictionary<string, string> fieldNames = new Dictionary<string, string>();
            List<Dictionary<string, string>> entityAttributes = new List<Dictionary<string, string>>();
            var orgProxy = serviceProxy as IOrganizationService;
            var columnSet = new ColumnSet();
            if (string.IsNullOrEmpty(attributes))
                columnSet.AllColumns = true;
            else
                columnSet.AddColumns(attributes.Split(','));

            var entity = orgProxy.Retrieve(entityLogicalName, new Guid(entityId), columnSet);
            entityAttributes.Add(GetEntityAttributes(fieldNames, entity));

            if (fieldNames.Count > 0)
            {
                ds = new DataSet(fieldNames.Keys.ToArray());
                foreach (var attr in entityAttributes)
                {
                    var values = new List<string>();
                    foreach (var field in fieldNames.Keys)
                    {
                        string value;
                        attr.TryGetValue(field, out value);
                        values.Add(value);
                    }

                    ds.Rows.Add(ds.CreateRow(values.ToArray()));
                }
            }
            return ds;
        }

        /// <summary>
        /// Builds a new record by converting each construct's value by its declared type through
        /// GetAttributeValue, then returns the service-assigned id as a GUID string. A repeated
        /// LogicalName keeps only its last value, because the indexer overwrites.
        /// </summary>
        public override string Create(string entityLogicalName, List<AttributeConstruct> attributes)
        {
            var orgProxy = serviceProxy as IOrganizationService;

            Entity entity = new Entity(entityLogicalName);
            foreach (var attr in attributes)
            {
                entity[attr.LogicalName] = GetAttributeValue(attr);
            }

            return orgProxy.Create(entity).ToString();
        }

        /// <summary>
        /// Reads the record with just the named columns, overwrites those columns with the
        /// converted values, and sends the retrieved entity back. An id with no record stops at
        /// Retrieve, before Update is called.
        /// </summary>
        public override void Update(string entityLogicalName, string entityId, List<AttributeConstruct> attributes)
        {
            var orgProxy = serviceProxy as IOrganizationService;
            var columnSet = new ColumnSet();
            foreach (var attr in attributes)
            {
                columnSet.AddColumn(attr.LogicalName);
            }
            Entity crmEntity = orgProxy.Retrieve(entityLogicalName, new Guid(entityId), columnSet);

            foreach (var attr in attributes)
            {
                crmEntity[attr.LogicalName] = GetAttributeValue(attr);
            }
            orgProxy.Update(crmEntity);
        }

        /// <summary>
        /// Runs a workflow definition against one record and returns the id the service reports for
        /// the execution.
        /// </summary>
        public override string RunWorkflow(string workflowId, string entityId)
        {
            var orgProxy = serviceProxy as IOrganizationService;
            // The workflow record is first set to state 1 and status 2 through SetStateRequest;
            // ExecuteWorkflowRequest is sent only after that call returns without error.
            SetStateRequest setStateRequest = new SetStateRequest()
            {
                EntityMoniker = new EntityReference
                {
                    Id = new Guid(workflowId),
                    LogicalName = "workflow",
                },
                State = new OptionSetValue() { Value = 1 },
                Status = new OptionSetValue() { Value = 2 }
            };
            orgProxy.Execute(setStateRequest);


            // workflowId is parsed twice, once by new Guid above and once here through GetObject;
            // a malformed id already fails at the first parse with FormatException.
            ExecuteWorkflowRequest request = new ExecuteWorkflowRequest()
            {
                WorkflowId = GetObject<Guid>(workflowId),
                EntityId = GetObject<Guid>(entityId)
            };

            ExecuteWorkflowResponse response =
                (ExecuteWorkflowResponse)orgProxy.Execute(request);

            return response.Id.ToString();
        }

        /// <summary>
        /// Reads the annotation's documentbody column, which holds the file as Base64 text, decodes
        /// it, and writes the bytes to destination.
        /// </summary>
        public override void DownloadAttachment(string entityId, string destination)
        {
            var orgProxy = serviceProxy as IOrganizationService;
            var columnSet = new ColumnSet();
            columnSet.Columns.Add("documentbody");

            Guid guid = new Guid(entityId);
            Entity annotation = orgProxy.Retrieve("annotation",
                guid,
                columnSet);

            if (annotation != null)
            {
                // Write the saved document to the selected location
                using (FileStream fileStream = new FileStream(destination, FileMode.Create))
                {
                    // The stream is opened before decoding and FileMode.Create truncates any
                    // existing file, so if decoding throws, destination is left as an empty file.
                    var data = Convert.FromBase64String(annotation["documentbody"] as string);

                    fileStream.Write(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// Creates an annotation attached to the parent record and returns the new annotation's id.
        /// It stores the file name without its directory, plus the contents as Base64 in
        /// documentbody.
        /// </summary>
        public override string UploadAttachment(string fileName, string mimeType, string parentId, string parentLogicalName)
        {
            var orgProxy = serviceProxy as IOrganizationService;

            Entity filesEntity = new Entity("annotation");
            filesEntity["subject"] = "File Attachment";
            filesEntity["filename"] = Path.GetFileName(fileName);
            // objecttypecode takes the parent's logical name and objectid a reference built from
            // the same logical name and parentId, so both describe one parent.
            filesEntity["objecttypecode"] = parentLogicalName;
            var parent = new EntityReference(parentLogicalName, new Guid(parentId));
            filesEntity["objectid"] = parent;

            // Without a MIME type the mimetype column is left unset rather than written empty.
            if (!string.IsNullOrEmpty(mimeType))
                filesEntity["mimetype"] = mimeType;

            // The whole file is read into memory before encoding, and Base64 text is about four
            // thirds of the byte count: a 3,000-byte file becomes 4,000 characters.
            FileInfo fInfo = new FileInfo(fileName);
            byte[] data;
            using (FileStream fStream = fInfo.OpenRead())
            {
                data = new byte[fStream.Length];
                fStream.Read(data, 0, (int)fStream.Length);
            }
            filesEntity["documentbody"] = Convert.ToBase64String(data);
            return orgProxy.Create(filesEntity).ToString();
        }

        /// <summary>
        /// Turns entity-level auditing on or off. It fetches the entity's metadata, replaces
        /// IsAuditEnabled with a new managed property holding flag, and sends the whole metadata
        /// back through UpdateEntityRequest.
        /// </summary>
        public override void EnableEntityAuditing(string entityLogicalName, bool flag)
        {
            var orgProxy = serviceProxy as IOrganizationService;
            var retrieveResponse = (RetrieveEntityResponse)orgProxy.Execute(new RetrieveEntityRequest
            {
                LogicalName = entityLogicalName,
                EntityFilters = EntityFilters.Attributes
            });

            var entityMetadata = retrieveResponse.EntityMetadata;
            entityMetadata.IsAuditEnabled = new BooleanManagedProperty(flag);
            var updateRequest = new UpdateEntityRequest { Entity = entityMetadata };

            orgProxy.Execute(updateRequest);
        }

        /// <summary>
        /// Sets the organization-wide audit flag. WhoAmI supplies the organization id, and the
        /// organization record is read with only its id and isauditenabled columns, so the update
        /// carries just those two.
        /// </summary>
        public override void EnableOrganizationAuditing(bool flag)
        {
            var orgProxy = serviceProxy as IOrganizationService;
            var response = (WhoAmIResponse)orgProxy.Execute(new WhoAmIRequest());

            var orgId = response.OrganizationId;
            Entity org = orgProxy.Retrieve("organization",
                orgId,
                new ColumnSet(new string[] { "organizationid", "isauditenabled" }));

            org["isauditenabled"] = flag;

            orgProxy.Update(org);
        }

        /// <summary>
        /// Returns a record's change history, one row per audit detail. Columns are the audit
        /// records' attributes collected across all details. Attribute-change details add an
        /// auditrecords column holding one text line per changed attribute, such as "Attribute:
        /// name, old value: A, new value: B".
        /// </summary>
        public override DataSet GetAuditRecords(string entityLogicalName, string entityId)
        {
            DataSet ds = null;
            Dictionary<string, string> fieldNames = new Dictionary<string, string>();
            List<Dictionary<string, string>> entityAttributes = new List<Dictionary<string, string>>();

            var orgProxy = serviceProxy as IOrganizationService;

            RetrieveRecordChangeHistoryRequest changeRequest = new RetrieveRecordChangeHistoryRequest();
            changeRequest.Target = new EntityReference(entityLogicalName, new Guid(entityId));

            RetrieveRecordChangeHistoryResponse changeResponse =
                (RetrieveRecordChangeHistoryResponse)orgProxy.Execute(changeRequest);

            AuditDetailCollection details = changeResponse.AuditDetailCollection;

            foreach (var item in details.AuditDetails)
            {
                var audit = item.AuditRecord;

                var auditAttributes = GetEntityAttributes(fieldNames, audit);
                var detail = item as AttributeAuditDetail;
                if (detail != null)
                {
                    // The auditrecords column is registered the first time an attribute-change
                    // detail appears; rows for other kinds of detail get null in it.
                    if (!fieldNames.ContainsKey("auditrecords"))
                        fieldNames.Add("auditrecords", string.Empty);

                    var sb = new StringBuilder();
                    // Attributes in NewValue are listed with their old value, or "(no value)" when
                    // the old image lacks them. The second loop adds attributes found only in
                    // OldValue, so each attribute in either image appears once. Each value is
                    // formatted against its own image, so that image's formatted values are used.
                    foreach (var attribute in detail.NewValue.Attributes)
                    {
                        string oldValue = "(no value)";
                        string newValue = "(no value)";
                        if (detail.OldValue.Contains(attribute.Key))
                        {
                            oldValue = GetAttributeStringValue(detail.OldValue, detail.OldValue[attribute.Key], attribute.Key);
                        }

                        newValue = GetAttributeStringValue(detail.NewValue, detail.NewValue[attribute.Key], attribute.Key);
                        sb.AppendLine(string.Format("Attribute: {0}, old value: {1}, new value: {2}",
                            attribute.Key, oldValue, newValue));
                    }

                    foreach (var attribute in detail.OldValue.Attributes)
                    {
                        if (!detail.NewValue.Contains(attribute.Key))
                        {
                            string oldValue = GetAttributeStringValue(detail.OldValue, detail.OldValue[attribute.Key], attribute.Key);
                            string newValue = "(no value)";
                            sb.AppendLine(string.Format("Attribute: {0}, old value: {1}, new value: {2}",
                                attribute.Key, oldValue, newValue));
                        }
                    }
                    auditAttributes.Add("auditrecords", sb.ToString());
                }

                entityAttributes.Add(auditAttributes);
            }

            // Same row building as List: one value per collected column, null where a row lacks
            // that column, and a null result when nothing was collected.
            if (fieldNames.Count > 0)
            {
                ds = new DataSet(fieldNames.Keys.ToArray());
                foreach (var attr in entityAttributes)
                {
                    var values = new List<string>();
                    foreach (var field in fieldNames.Keys)
                    {
                        string value;
                        attr.TryGetValue(field, out value);
                        values.Add(value);
                    }

                    ds.Rows.Add(ds.CreateRow(values.ToArray()));
                }
            }

            return ds;
        }

        /// <summary>
        /// With no entity name, returns one item per entity, using entity-level metadata only. With
        /// a name, returns one item per attribute of that entity. Each item carries a Metadata
        /// dictionary of selected properties as strings.
        /// </summary>
        public override List<ItemConstruct> GetAllMetadatas(string entityLogicalName)
        {
            var constructs = new List<ItemConstruct>();

            var orgProxy = serviceProxy as IOrganizationService;

            if (string.IsNullOrEmpty(entityLogicalName))
            {
                // RetrieveAsIfPublished includes unpublished customizations in the returned
                // metadata.
                var request = new RetrieveAllEntitiesRequest
                {
                    EntityFilters = EntityFilters.Entity,
                    RetrieveAsIfPublished = true
                };

                //Retrieve the MetaData.
                RetrieveAllEntitiesResponse response = (RetrieveAllEntitiesResponse)orgProxy.Execute(request);

                foreach (var meta in response.EntityMetadata)
                {
                    var construct = new ItemConstruct();
                    construct.Name = meta.LogicalName;
                    // Description stays unset when there is no label in the user's language, while
                    // DisplayName falls back to an empty string.
                    if (meta.Description.UserLocalizedLabel != null)
                        construct.Description = meta.Description.UserLocalizedLabel.Label;

                    construct.Metadata = new Dictionary<string, string>();
                    var displayName = string.Empty;
                    if (meta.DisplayName.UserLocalizedLabel != null)
                        displayName = meta.DisplayName.UserLocalizedLabel.Label;
                    construct.Metadata.Add("DisplayName", displayName);
                    // Managed and nullable properties are reported by their current Value, so
                    // flags appear as "True" or "False".
                    construct.Metadata.Add("OwnershipType", meta.OwnershipType.Value.ToString());
                    construct.Metadata.Add("PrimaryIdAttribute", meta.PrimaryIdAttribute);
                    construct.Metadata.Add("PrimaryNameAttribute", meta.PrimaryNameAttribute);
                    construct.Metadata.Add("IsAuditEnabled", meta.IsAuditEnabled.Value.ToString());
                    construct.Metadata.Add("IsCustomEntity", meta.IsCustomEntity.Value.ToString());
                    construct.Metadata.Add("IsCustomizable", meta.IsCustomizable.Value.ToString());
                    construct.Metadata.Add("IsDocumentManagementEnabled", meta.IsDocumentManagementEnabled.Value.ToString());
                    construct.Metadata.Add("IsDuplicateDetectionEnabled", meta.IsDuplicateDetectionEnabled.Value.ToString());

                    constructs.Add(construct);
                }
            }
            else
            {
                var request = new RetrieveEntityRequest
                {
                    EntityFilters = EntityFilters.Attributes,
                    LogicalName = entityLogicalName,
                };

                //Retrieve the MetaData.
                RetrieveEntityResponse response = (RetrieveEntityResponse)orgProxy.Execute(request);

                foreach (var meta in response.EntityMetadata.Attributes)
                {
                    var construct = new ItemConstruct();
                    construct.Name = meta.LogicalName;
                    if (meta.Description.UserLocalizedLabel != null)
                        construct.Description = meta.Description.UserLocalizedLabel.Label;
                    // Type is the attribute type name, such as "String" or "Lookup", and is stored
                    // both on the item and in its Metadata.
                    construct.Type = meta.AttributeType.Value.ToString();

                    construct.Metadata = new Dictionary<string, string>();
                    var displayName = string.Empty;
                    if (meta.DisplayName.UserLocalizedLabel != null)
                        displayName = meta.DisplayName.UserLocalizedLabel.Label;
                    construct.Metadata.Add("DisplayName", displayName);
                    construct.Metadata.Add("SchemaName", meta.SchemaName);
                    construct.Metadata.Add("Type", construct.Type);
                    construct.Metadata.Add("RequiredLevel", meta.RequiredLevel.Value.ToString());
                    construct.Metadata.Add("IsValidForCreate", meta.IsValidForCreate.Value.ToString());
                    construct.Metadata.Add("IsValidForRead", meta.IsValidForRead.Value.ToString());
                    construct.Metadata.Add("IsValidForUpdate", meta.IsValidForUpdate.Value.ToString());
                    construct.Metadata.Add("IsAuditEnabled", meta.IsAuditEnabled.Value.ToString());
                    construct.Metadata.Add("IsCustomAttribute", meta.IsCustomAttribute.Value.ToString());
                    construct.Metadata.Add("IsCustomizable", meta.IsCustomizable.Value.ToString());

                    constructs.Add(construct);
                }
            }

            return constructs;
        }

        #region Helper functions

        /// <summary>
        /// Parses the caller's FetchXML with DTD processing prohibited and no resolver, so a
        /// DOCTYPE in the text makes Load throw instead of being processed. It then hands the
        /// document to the overload that adds the paging attributes.
        /// </summary>
        private string CreateXml(string xml, string cookie, int page, int count)
        {
            StringReader stringReader = new StringReader(xml);
            XmlTextReader reader = new XmlTextReader(stringReader);
            reader.DtdProcessing = DtdProcessing.Prohibit;
            reader.XmlResolver = null;

            // Load document
            XmlDocument doc = new XmlDocument();
            doc.Load(reader);

            return CreateXml(doc, cookie, page, count);
        }

        /// <summary>
        /// Adds paging attributes to the root fetch element and serializes the document back to
        /// text. Appending an attribute whose name the root already has replaces the old one, so
        /// page and count in the caller's FetchXML are overridden: page 2 with count 5 leaves the
        /// root with page="2" count="5".
        /// </summary>
        private string CreateXml(XmlDocument doc, string cookie, int page, int count)
        {
            XmlAttributeCollection attrs = doc.DocumentElement.Attributes;

            // A null cookie adds no paging-cookie attribute at all, rather than an empty one.
            if (cookie != null)
            {
                XmlAttribute pagingAttr = doc.CreateAttribute("paging-cookie");
                pagingAttr.Value = cookie;
                attrs.Append(pagingAttr);
            }

            XmlAttribute pageAttr = doc.CreateAttribute("page");
            pageAttr.Value = Convert.ToString(page);
            attrs.Append(pageAttr);

            XmlAttribute countAttr = doc.CreateAttribute("count");
            countAttr.Value = Convert.ToString(count);
            attrs.Append(countAttr);

            // 1024 is only the builder's starting capacity; it grows as needed for longer output.
            StringBuilder sb = new StringBuilder(1024);
            StringWriter stringWriter = new StringWriter(sb);

            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            doc.WriteTo(writer);
            writer.Close();

            return sb.ToString();
        }

        /// <summary>
        /// Flattens one entity into pairs of attribute name and display text, and records each name
        /// in fieldNames. Callers share fieldNames across many entities to build the union of
        /// columns; only its keys are used, so its values stay empty.
        /// </summary>
        private static Dictionary<string, string> GetEntityAttributes(Dictionary<string, string> fieldNames, Entity entity)
        {
            var attributesNamesAndValues = new Dictionary<string, string>();

            foreach (var attribute in entity.Attributes)
            {

                // Find the field name
                var fieldName = attribute.Key;

                // Add field to the list of fields
                if (!fieldNames.ContainsKey(fieldName))
                    fieldNames.Add(fieldName, String.Empty);

                var attributeValue = GetAttributeStringValue(entity, attribute.Value, fieldName);

                attributesNamesAndValues.Add(fieldName, attributeValue);
            }

            return attributesNamesAndValues;
        }

        /// <summary>
        /// Returns the text a user would see. That is the service's formatted value when one
        /// exists, such as an option label instead of its number. Otherwise it is a lookup's name,
        /// or its GUID if the name is empty, or else the value's ToString; a null value gives an
        /// empty string.
        /// </summary>
        private static string GetAttributeStringValue(Entity entity, object attributeValue, string attributeLogicalName)
        {
            string val = string.Empty;

            //Check for formated values
            if (entity.FormattedValues.Contains(attributeLogicalName))
            {
                val = entity.FormattedValues[attributeLogicalName];
            }
            else
            {
                // The exact type check excludes subclasses of EntityReference, which fall through
                // to ToString instead.
                if (attributeValue != null && attributeValue.GetType().Equals(typeof(EntityReference)))
                {
                    var reference = attributeValue as EntityReference;
                    if (!string.IsNullOrEmpty(reference.Name))
                        val = reference.Name;
                    else
                        val = reference.Id.ToString();
                }
                else if (attributeValue != null)
                    val = attributeValue.ToString();
            }

            return val;
        }

        /// <summary>
        /// Converts an AttributeConstruct's text into the SDK type named by its Type, matched
        /// case-insensitively against AttributeTypeCode names. An unknown or empty name is treated
        /// as String and the text is passed through unchanged. Conversion failures surface as the
        /// exception GetObject throws.
        /// </summary>
        private static object GetAttributeValue(AttributeConstruct attr)
        {
            object val = null;
            AttributeTypeCode typeCode;

            if (!Enum.TryParse(attr.Type, true, out typeCode))
                typeCode = AttributeTypeCode.String;

            if (typeCode == AttributeTypeCode.String)
            {
                val = attr.Value;
            }
            else if (typeCode == AttributeTypeCode.Picklist
                || typeCode == AttributeTypeCode.State
                || typeCode == AttributeTypeCode.Status)
            {
                // Option values may carry extra comma-separated parts; only the first is used, so
                // "3,Open" becomes OptionSetValue(3).
                var optionVal = attr.Value.Split(',')[0];
                val = new OptionSetValue(GetObject<int>(optionVal));
            }
            else if (typeCode == AttributeTypeCode.Lookup)
            {
                // Lookups are written as "entityname,guid"; text without a comma makes values[1]
                // throw IndexOutOfRangeException.
                var values = attr.Value.Split(',');
                var entityName = values[0];
                var guid = GetObject<Guid>(values[1]);
                val = new EntityReference(entityName, guid);
            }
            else if (typeCode == AttributeTypeCode.Money)
            {
                // Money wraps the parsed decimal, whereas the Decimal branch below stores the bare
                // decimal.
                val = new Money(GetObject<decimal>(attr.Value));
            }
            else if (typeCode == AttributeTypeCode.Uniqueidentifier)
            {
                val = GetObject<Guid>(attr.Value);
            }
            else if (typeCode == AttributeTypeCode.DateTime)
            {

                val = GetObject<DateTime>(attr.Value);
            }
            else if (typeCode == AttributeTypeCode.Integer)
            {
                val = GetObject<int>(attr.Value);
            }
            else if (typeCode == AttributeTypeCode.Decimal)
            {
                val = GetObject<decimal>(attr.Value);
            }
            else if (typeCode == AttributeTypeCode.Double)
            {
                val = GetObject<double>(attr.Value);
            }
            else if (typeCode == AttributeTypeCode.Boolean)
            {
                val = GetObject<bool>(attr.Value);
            }
            else
            {
                // Types without their own branch, such as Memo, keep the raw text just like
                // String.
                val = attr.Value;
            }

            return val;
        }

        /// <summary>
        /// Wraps TryParse and throws a plain Exception when the text cannot be converted to T, as
        /// with GetObject&lt;int&gt;("abc").
        /// </summary>
        private static T GetObject<T>(string s)
        {
            T value;
            if (!TryParse(s, out value))
                throw new Exception("Not able to convert ");
            return value;
        }

        /// <summary>
        /// Uses the TypeDescriptor converter for T, so any type whose converter reads strings
        /// works. Every exception the converter throws is caught and reported as false, with value
        /// set to default(T).
        /// </summary>
        private static bool TryParse<T>(string s, out T value)
        {
            var converter =
                System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
            try
            {
                value = (T)converter.ConvertFromString(s);
                return true;
            }
            catch
            {
                value = default(T);
                return false;
            }
        }

        /// <summary>
        /// Builds a discovery or organization proxy through reflection, because a generic
        /// constraint can require a base type but not a constructor with parameters. Endpoints
        /// other than Active Directory are authenticated first, and the proxy gets the returned
        /// security token. Active Directory endpoints pass the Windows client credentials directly.
        /// </summary>
        private TProxy GetProxy<TService, TProxy>(IServiceManagement<TService> serviceManagement, AuthenticationCredentials authCredentials)
            where TService : class
            where TProxy : ServiceProxy<TService>
        {
            Type classType = typeof(TProxy);

            if (serviceManagement.AuthenticationType != AuthenticationProviderType.ActiveDirectory)
            {
                // Authenticate contacts the service and returns credentials carrying a
                // SecurityTokenResponse, which the proxy then presents in place of the user name
                // and password.
                AuthenticationCredentials tokenCredentials = serviceManagement.Authenticate(authCredentials);
                // Obtain discovery/organization service proxy for Federated, LiveId and OnlineFederated environments. 
                // Instantiate a new class of type using the 2 parameter constructor of type IServiceManagement and SecurityTokenResponse.
                return (TProxy)classType
                   .GetConstructor(new Type[] { typeof(IServiceManagement<TService>), typeof(SecurityTokenResponse) })
                   .Invoke(new object[] { serviceManagement, tokenCredentials.SecurityTokenResponse });
            }

            // Obtain discovery/organization service proxy for ActiveDirectory environment.
            // Instantiate a new class of type using the 2 parameter constructor of type IServiceManagement and ClientCredentials.
            return (TProxy)classType
                .GetConstructor(new Type[] { typeof(IServiceManagement<TService>), typeof(ClientCredentials) })
                .Invoke(new object[] { serviceManagement, authCredentials.ClientCredentials });
        }

        /// <summary>
        /// Asks the discovery service for the organizations the authenticated user belongs to; a
        /// null service throws ArgumentNullException before any request is made.
        /// </summary>
        public OrganizationDetailCollection DiscoverOrganizations(IDiscoveryService service)
        {
            if (service == null) throw new ArgumentNullException("service");
            RetrieveOrganizationsRequest orgRequest = new RetrieveOrganizationsRequest();
            RetrieveOrganizationsResponse orgResponse = (RetrieveOrganizationsResponse)service.Execute(orgRequest);

            return orgResponse.Details;
        }

        /// <summary>
        /// Matches by UniqueName ignoring case and returns the first match, or null if none
        /// matches. A null or whitespace-only name, or a null array, throws ArgumentNullException.
        /// </summary>
        public OrganizationDetail FindOrganization(string orgUniqueName, OrganizationDetail[] orgDetails)
        {
            if (String.IsNullOrWhiteSpace(orgUniqueName)) throw new ArgumentNullException("orgUniqueName");
            if (orgDetails == null) throw new ArgumentNullException("orgDetails");
            OrganizationDetail orgDetail = null;

            foreach (var detail in orgDetails)
            {
                if (String.Compare(detail.UniqueName, orgUniqueName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    orgDetail = detail;
                    break;
                }
            }
            return orgDetail;
        }

        /// <summary>
        /// Fills only the credential fields the endpoint's authentication type uses. Active
        /// Directory gets a Windows credential with domain; the other types get user name and
        /// password. LiveId also gets device credentials from Core.DeviceIdManager as supporting
        /// credentials.
        /// </summary>
        private AuthenticationCredentials GetCredentials(AuthenticationProviderType endpointType)
        {
            AuthenticationCredentials authCredentials = new AuthenticationCredentials();
            switch (endpointType)
            {
                case AuthenticationProviderType.ActiveDirectory:
                    authCredentials.ClientCredentials.Windows.ClientCredential =
                        new NetworkCredential(Server.Username, Server.Password, Server.Domain);
                    break;
                case AuthenticationProviderType.LiveId:
                    authCredentials.ClientCredentials.UserName.UserName = Server.Username;
                    authCredentials.ClientCredentials.UserName.Password = Server.Password;
                    authCredentials.SupportingCredentials = new AuthenticationCredentials();
                    authCredentials.SupportingCredentials.ClientCredentials = Core.DeviceIdManager.LoadOrRegisterDevice();
                    break;
                default: // For Federated and OnlineFederated environments.
                    authCredentials.ClientCredentials.UserName.UserName = Server.Username;
                    authCredentials.ClientCredentials.UserName.Password = Server.Password;
                    break;
            }
            return authCredentials;
        }

        /// <summary>
        /// This is the overload Connect uses. It matches FriendlyName with a case-sensitive,
        /// culture-aware comparison and returns the first match or null, and it does not check its
        /// arguments for null.
        /// </summary>
        private OrganizationDetail FindOrganization(string orgFriendlyName,
            OrganizationDetailCollection orgDetails)
        {
            OrganizationDetail orgDetail = null;
            foreach (OrganizationDetail detail in orgDetails)
            {
                if (String.Compare(detail.FriendlyName, orgFriendlyName) == 0)
                {
                    orgDetail = detail;
                    break;
                }
            }
            return orgDetail;
        }

        /// <summary>
        /// Maps a stored authentication type name back to the enum. The match is exact and
        /// case-sensitive, and any other value, null included, throws ArgumentException.
        /// </summary>
        private AuthenticationProviderType RetrieveAuthenticationType(string authType)
        {
            switch(authType)
            {
                case "ActiveDirectory":
                    return AuthenticationProviderType.ActiveDirectory;
                case "LiveId":
                    return AuthenticationProviderType.LiveId;
                case "Federation":
                    return AuthenticationProviderType.Federation;
                case "OnlineFederation":
                    return AuthenticationProviderType.OnlineFederation;
                default:
                    throw new ArgumentException(string.Format("{0} is not a valid authentication type", authType));
            }
        }
        #endregion
    }
}
