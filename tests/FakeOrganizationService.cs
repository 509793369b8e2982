// The tests' own in-memory organization service: the SDK cannot reach a server under Mono, so the
// client's operations behind Connect run against this proxy, made without its constructor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using AutoMate.Plugins.Crm.Client;
using AutoMate.Plugins.Crm.Constructs;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace AutoMate.Plugins.Crm.Tests
{
    /// <summary>
    /// Keeps records in memory as tables of entities keyed by logical name and id. It appends the
    /// argument of each create, retrieve, update, delete, query and execute call to Calls, so tests
    /// can check what the client sent. New seeds one account metadata entry and an organization
    /// record. The CRUD, query and Execute methods then work on those tables, and Execute builds
    /// its replies from Metadata and Audit. The methods hide the proxy's with new, and listing
    /// IOrganizationService again makes calls through that interface reach these methods.
    /// </summary>
    public class FakeOrganizationService : OrganizationServiceProxy, IOrganizationService
    {
        public Dictionary<string, Dictionary<Guid, Entity>> Records;
        public List<object> Calls;
        public List<EntityMetadata> Metadata;
        public List<AuditDetail> Audit;
        public Guid OrganizationId;
        public bool Disposed;

        private FakeOrganizationService() : base((Uri)null, null, null, null)
        {
        }

        public static FakeOrganizationService New()
        {
            // No field initializer runs on an uninitialized object, so each collection is assigned
            // here. Records and Calls must be set before the Create call below, which uses both.
            var service = (FakeOrganizationService)FormatterServices.GetUninitializedObject(typeof(FakeOrganizationService));
            service.Records = new Dictionary<string, Dictionary<Guid, Entity>>();
            service.Calls = new List<object>();
            service.Metadata = new List<EntityMetadata> { Meta(new EntityMetadata(), "account") };
            service.Audit = new List<AuditDetail>();
            // The organization record goes through Create, so it becomes the first entry in Calls
            // and in the organization table. Its id is what WhoAmI returns.
            service.OrganizationId = service.Create(new Entity("organization") { ["isauditenabled"] = false });
            return service;
        }

        /// <summary>Gives every unset flag, label and name of a metadata object a value.</summary>
        public static T Meta<T>(T meta, string name)
        {
            // Only properties with a setter (private ones too), no index and a current null value
            // are filled; unmatched types stay null. For example, Meta(new EntityMetadata(),
            // "account") gives each null string the text account and each null Label a 1033 label
            // reading account.
            foreach (var property in meta.GetType().GetProperties())
            {
                var set = property.GetSetMethod(true);
                if (set == null || property.GetIndexParameters().Length > 0 || property.GetValue(meta) != null)
                    continue;
                var type = property.PropertyType;
                var value = type == typeof(BooleanManagedProperty) ? new BooleanManagedProperty(false)
                    : type == typeof(bool?) ? false
                    : type == typeof(Label) ? new Label(new LocalizedLabel(name, 1033), new LocalizedLabel[0])
                    : type == typeof(string) ? name
                    : type == typeof(OwnershipTypes?) ? OwnershipTypes.UserOwned
                    : type == typeof(AttributeRequiredLevelManagedProperty) ? new AttributeRequiredLevelManagedProperty(AttributeRequiredLevel.None)
                    : (object)null;
                if (value != null)
                    set.Invoke(meta, new[] { value });
            }
            return meta;
        }

        public Dictionary<Guid, Entity> Table(string name)
        {
            if (!Records.ContainsKey(name))
                Records[name] = new Dictionary<Guid, Entity>();
            return Records[name];
        }

        public new Guid Create(Entity entity)
        {
            Calls.Add(entity);
            // The stored record always gets a fresh Guid, whatever Id the caller's entity had. It
            // also gets its own attribute collection, so later edits to the caller's entity don't
            // reach the table.
            var record = new Entity(entity.LogicalName, Guid.NewGuid());
            record.Attributes.AddRange(entity.Attributes);
            Table(entity.LogicalName)[record.Id] = record;
            return record.Id;
        }

        public new Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            Calls.Add(columnSet);
            // An unknown id makes the dictionary indexer throw KeyNotFoundException. The caller
            // gets a projected copy, never the stored entity.
            return Project(Table(entityName)[id], columnSet);
        }

        private static Entity Project(Entity record, ColumnSet columns)
        {
            var copy = new Entity(record.LogicalName, record.Id);
            // With AllColumns every stored attribute is kept; otherwise only the named ones. A
            // named column the record lacks is simply absent.
            copy.Attributes.AddRange(record.Attributes.Where(a => columns.AllColumns || columns.Columns.Contains(a.Key)));
            return copy;
        }

        public new void Update(Entity entity)
        {
            Calls.Add(entity);
            // Only the attributes sent are overwritten, and the rest stay. An id not in the table
            // throws KeyNotFoundException.
            foreach (var attribute in entity.Attributes)
                Table(entity.LogicalName)[entity.Id][attribute.Key] = attribute.Value;
        }

        public new void Delete(string entityName, Guid id)
        {
            Calls.Add(id);
            // The id is added to Calls before the check, so a failed delete is still recorded.
            if (!Table(entityName).Remove(id))
                throw new InvalidOperationException(entityName + " " + id + " does not exist");
        }

        public new EntityCollection RetrieveMultiple(QueryBase query)
        {
            Calls.Add(query);
            string entityName;
            ColumnSet columns;
            int page, count;
            var expression = query as QueryExpression;
            if (expression != null)
            {
                entityName = expression.EntityName;
                columns = expression.ColumnSet;
                page = expression.PageInfo.PageNumber;
                count = expression.PageInfo.Count;
            }
            else
            {
                // Any query that is not a QueryExpression is cast to FetchExpression. Its fetch
                // element must carry page and count attributes, because casting a missing
                // attribute to int throws.
                var fetch = XElement.Parse(((FetchExpression)query).Query);
                var entity = fetch.Element("entity");
                entityName = (string)entity.Attribute("name");
                // Filters, orders and links in either query kind are ignored; only the entity
                // name, columns and paging are read.
                columns = entity.Element("all-attributes") != null ? new ColumnSet(true)
                    : new ColumnSet(entity.Elements("attribute").Select(a => (string)a.Attribute("name")).ToArray());
                page = (int)fetch.Attribute("page");
                count = (int)fetch.Attribute("count");
            }
            var all = Table(entityName).Values.ToList();
            // Pages start at 1 and follow the dictionary's order. With 7 records and count 3, page
            // 2 skips 3 and takes records 4 to 6, and MoreRecords is 7 > 6, true. Page 3 gives
            // record 7 only, and 7 > 9 is false.
            var result = new EntityCollection(all.Skip((page - 1) * count).Take(count).Select(e => Project(e, columns)).ToList());
            result.MoreRecords = all.Count > page * count;
            result.PagingCookie = "page" + page;
            return result;
        }

        public new OrganizationResponse Execute(OrganizationRequest request)
        {
            Calls.Add(request);
            var type = request.GetType();
            // The reply type is found by replacing Request with Response in the full type name
            // within the same assembly, so WhoAmIRequest gives WhoAmIResponse. Request types
            // without a matching branch below get an empty reply.
            var response = (OrganizationResponse)Activator.CreateInstance(type.Assembly.GetType(type.FullName.Replace("Request", "Response")));
            if (request is ExecuteWorkflowRequest)
            {
                var run = (ExecuteWorkflowRequest)request;
                // Running a workflow stores an asyncoperation record. That Create also adds the
                // new entity to Calls, after the request itself.
                response.Results["Id"] = Create(new Entity("asyncoperation") { ["workflowid"] = run.WorkflowId, ["regardingobjectid"] = run.EntityId });
            }
            else if (request is WhoAmIRequest)
                response.Results["OrganizationId"] = OrganizationId;
            else if (request is RetrieveEntityRequest)
                response.Results["EntityMetadata"] = Metadata.Single(m => m.LogicalName == ((RetrieveEntityRequest)request).LogicalName);
            else if (request is RetrieveAllEntitiesRequest)
                response.Results["EntityMetadata"] = Metadata.ToArray();
            else if (request is RetrieveRecordChangeHistoryRequest)
            {
                var history = new AuditDetailCollection();
                // Every Audit entry is returned whatever record the request names.
                history.AuditDetails.AddRange(Audit);
                response.Results["AuditDetailCollection"] = history;
            }
            return response;
        }

        public new void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw new NotSupportedException();
        }

        public new void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the flag is set, so tests can check that the client disposed its connection.
            Disposed = true;
        }
    }

    /// <summary>A client whose connection is the fake service.</summary>
    public class FakeCrmClient : DynamicsCrmClient
    {
        public FakeCrmClient(FakeOrganizationService service) : base(new ServerConstruct())
        {
            // The field is set after the base constructor has run with an empty ServerConstruct,
            // replacing whatever value it left.
            serviceProxy = service;
        }
    }
}
