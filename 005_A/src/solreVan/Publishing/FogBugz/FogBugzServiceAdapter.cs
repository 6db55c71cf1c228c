/*
 * Connects a publishing pipeline to a bug tracker's api.asp endpoint. It logs on to get a token,
 * loads projects, categories, priorities and people as selectable fields, and narrows dependent
 * fields as a project and then a category are chosen. It then posts a new case with attachments.
 * Tokens are cached per connection name and evicted by ValidateSettings when the URL or
 * credentials change, so GetAuthToken logs on again only when needed. GetIndependentFields must
 * run before GetDependentFields, and the project step must come before the category step, because
 * field state lives on the instance between calls.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using log4net;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using solreVan.Publishing.Generic;

namespace solreVan.Publishing.FogBugz
{
    /// <summary>
    /// Registered through MEF as an IServiceAdapter export, so the host finds it by contract rather
    /// than by direct reference.
    /// </summary>
    [Export(typeof(IServiceAdapter))]
    public class FogBugzServiceAdapter : IServiceAdapter
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Maps each ConnectionName to the URL, credentials and token of its last successful LogOn.
        /// Entries are added only by LogOn and removed only by ValidateSettings.
        /// </summary>
        private IDictionary<string, ConnectionInfo> _fbConnectionDictionary = new Dictionary<string, ConnectionInfo>();
        private const string s_fbUserName = "workflow@pellatia.com";
        /// <summary>
        /// Rebuilt on every GetIndependentFields call, then read and updated by GetDependentFields,
        /// so field choices carry over between calls on the same instance.
        /// </summary>
        private A.FogBugzIncidentInfo _incidentFields;
        /// <summary>
        /// Set by the ixProject step of GetDependentFields and read by the later ixCategory step to
        /// find the project's workflow rules, owner, areas and milestones.
        /// </summary>
        private string _projectId;

        /// <summary>
        /// Keeps the credentials next to the token so ValidateSettings can tell whether a cached
        /// token still belongs to the current settings.
        /// </summary>
        private class ConnectionInfo
        {
            private string url;
            private string username;
            private string password;
            private string authenticationToken;

            public ConnectionInfo() { }

            public string Url { get { return url; } set { url = value; } }
            public string Username { get { return username; } set { username = value; } }
            public string Password { get { return password; } set { password = value; } }
            public string AuthenticationToken { get { return authenticationToken; } set { authenticationToken = value; } }
        }

        #region Interface Implementation
        /// <summary>
        /// Retreives static information about the connector 
        /// </summary>
        /// <returns></returns>
        public PublisherInfo GetMetadata()
        {
            // Returns fixed display data; no request is made.
            var result = new PublisherInfo();
            result.DisplayName = "FogBugz";
            result.SmallIconUri = "/images/logo.png";
            result.LargeIconUri = "/images/logo.png";
            result.HelpUrl = "http://docs.pellatia.com/FCQASupportSite/";
            return result;
        }

        //Verify on whether this connector will be able to pull / push to target system
        public VerificationResult Verify(PublisherSettings settings)
        {
            // The token itself is unused here. LogOn either returns a token or throws a
            // PublishingException, so reaching the return means the check passed, and an empty
            // VerificationResult signals success.
            var token = LogOn(settings);
            // do nothing if OK
            return new VerificationResult();
        }

        /// <summary>
        /// Get the fields for independent field (start of dependency chain) such as projects.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public List<Field> GetIndependentFields(PublisherSettings settings)
        {
            // PrepareSettings trims the URL and removes the trailing slash in place, which changes
            // the caller's settings object too. LogOn encodes the user name and password itself.
            settings = PrepareSettings(settings);
            // Replaced before any request so the parallel tasks below and later GetDependentFields
            // calls all work on the same fresh object.
            _incidentFields = new A.FogBugzIncidentInfo();
            // get FogBugz Authenticate token
            var token = GetAuthToken(settings);
            // Runs on the calling thread before the parallel tasks, so projects, owners and
            // workflow rules are in place before the other lists load.
            GetProjects(_incidentFields, settings, token);
            try
            {
                // The three lists are fetched concurrently with the same token. Each task writes a
                // different member of _incidentFields, and only the category task also fills
                // CategoryDefaultActiveStatuses.
                var tasks = new Task[]
                    {
                        Task.Factory.StartNew(() =>
                                              _incidentFields.Category.AcceptedValues =
                                              GetCategories(settings, token)),
                        Task.Factory.StartNew(() =>
                            {
                                _incidentFields.Priority.AcceptedValues = GetPriorities(settings, token);
                                // Picks the priority the server flagged as default and locks that
                                // default. If none is flagged, the first listed priority becomes
                                // value and default but stays editable. For example, priorities 1,
                                // 2 and 3 with only 3 flagged give "3", locked; with none flagged
                                // they give "1".
                                var firstValue =
                                    _incidentFields.Priority.AcceptedValues.FirstOrDefault(
                                        acceptedValue => acceptedValue.Selected);
                                if (firstValue != null)
                                {
                                    _incidentFields.Priority.Value = _incidentFields.Priority.DefaultValue = firstValue.Id;
                                    _incidentFields.Priority.IsDefaultValueEditable = false;
                                }
                                else if (_incidentFields.Priority.AcceptedValues.Count > 0)
                                    _incidentFields.Priority.Value = _incidentFields.Priority.DefaultValue =
                                                                     _incidentFields.Priority.AcceptedValues.First().Id;
                            }),
                        Task.Factory.StartNew(() =>
                                              _incidentFields.AssignTo.AcceptedValues = GetPeople(settings, token)),
                    };
                // WaitAll reports any task failure as an AggregateException, which is flattened so
                // nested aggregates become one level of inner exceptions.
                Task.WaitAll(tasks);
            }
            catch (AggregateException ex)
            {
                // The flattened AggregateException itself is thrown, so callers must look at its
                // inner exceptions to reach the PublishingException with the server's message.
                throw ex.Flatten();
            }
            // Only the project field is returned. Category, priority and people lists stay in
            // _incidentFields until GetDependentFields hands them out.
            var fieldsResult = new List<Field>();
            fieldsResult.Add(_incidentFields.Project);
            return fieldsResult;
        }

        /// <summary>
        /// get project collection
        /// </summary>
        /// <param name="fbInfo"></param>
        /// <param name="settings"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private void GetProjects(A.FogBugzIncidentInfo fbInfo, PublisherSettings settings, string token)
        {
            // Asks listProjects with fWrite=1 and reads the reply as XML. An error element is
            // turned into a PublishingException by CreatePublishingException.
            var requestUri = new Uri(settings.Url + "/api.asp?token=" + token + "&cmd=listProjects&fWrite=1");

            var request = this.CreateFbHttpWebRequest(settings, requestUri);
            XDocument responseXml = NetUtils.GetXmlResponse(request);

            // errorNode holds the whole response root; it is used both for the error check and as
            // the source of the project elements.
            var errorNode = responseXml.Element("response");
            if (errorNode.Element("error") != null)
            {
                throw CreatePublishingException(errorNode);
            }

            // init accepted and compose { projectId => owner } dictionary
            IDictionary<string, List<A.UserMapping>> projectUserMappingDictionary = new Dictionary<string, List<A.UserMapping>>();
            // For each project, its id and name become an accepted value, the owner id is recorded
            // for default assignment, and workflow rules are looked up by the project's workflow
            // id.
            foreach (XElement xnode in errorNode.Descendants("project"))
            {
                fbInfo.Project.AcceptedValues.Add(new AcceptedValue
                {
                    Id = xnode.Element("ixProject").Value,
                    Value = xnode.Element("sProject").Value
                });

                fbInfo.ProjectOwners.Add(xnode.Element("ixProject").Value, xnode.Element("ixPersonOwner").Value);
                // generate workflow[projectId] => WorkflowModel
                List<A.UserMapping> workflowModel = GetWorkflowModel(projectUserMappingDictionary, xnode.Element("ixWorkflow").Value,
                    settings, token);
                // Projects whose workflow id is missing or not positive, or whose rules failed to
                // load, get no entry in ProjectWorkflowRules, so GetStatusMappingWorkflowInfo
                // returns null for them.
                if (workflowModel != null)
                    fbInfo.ProjectWorkflowRules[xnode.Element("ixProject").Value] = workflowModel;
            }

            // set first option as default one
            if (fbInfo.Project.AcceptedValues.Count > 0)
                fbInfo.Project.Value = fbInfo.Project.DefaultValue = fbInfo.Project.AcceptedValues.First().Id;
        }

        /// <summary>
        /// get workflow model
        /// </summary>
        /// <param name="projectUserMappingDictionary"></param>
        /// <param name="workflowId"></param>
        /// <param name="token"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        private List<A.UserMapping> GetWorkflowModel(IDictionary<string, List<A.UserMapping>> projectUserMappingDictionary,
            string workflowId, PublisherSettings settings, string token)
        {
            // A workflow id that is empty, non-numeric, zero or negative yields null without a
            // request. For example "0" or "abc" returns null, while "4" goes on to the cache
            // check.
            int workflowIdValue = 0;
            if (string.IsNullOrEmpty(workflowId) || !int.TryParse(workflowId, out workflowIdValue) || workflowIdValue <= 0)
                return null;
            // The dictionary comes from GetProjects and lives for one GetProjects call, so
            // projects sharing a workflow cause a single request. A cached null is returned as is.
            if (projectUserMappingDictionary.ContainsKey(workflowId))
                return projectUserMappingDictionary[workflowId];
            try
            {
                // A null placeholder is stored before the request. A blank reply, an error reply
                // or an exception therefore leaves null cached, and the workflow is not requested
                // again in this pass.
                projectUserMappingDictionary.Add(workflowId, null);
                var requestUri = new Uri(settings.Url.TrimEnd('/') + "/api.asp?cmd=getWorkflowRules&ixWorkflow=" + workflowId +
                                            "&token=" + token);
                var request = this.CreateFbHttpWebRequest(settings, requestUri);
                var rawResponseXml = NetUtils.GetStringResponse(request);
                // Unlike the other list requests, this one reads the raw string first, so an empty
                // body is logged and treated as no rules instead of failing in the XML parser.
                if (string.IsNullOrEmpty(rawResponseXml))
                {
                    s_log.Info("Response xml is blank!");
                    return null;
                }

                // Parsing happens inside the try, so malformed XML is caught below and logged
                // rather than aborting the project loop in GetProjects.
                using (XmlReader XmlReader = XmlReader.Create(new StringReader(rawResponseXml)))
                {
                    var responseXml = XDocument.Load(XmlReader);
                    var errorNode = responseXml.Element("response");
                    // An error reply here is only logged at info level and returns null, letting
                    // GetProjects continue with the next project.
                    if (errorNode.Element("error") != null)
                    {
                        s_log.Info("Workflow response example [id: " + workflowId + "]: " + errorNode.Element("error").Value);
                        return null;
                    }

                    // Each rule element becomes a UserMapping; fForceNewRule equal to "1" sets
                    // ForceAssignTo, and any other text leaves it false. A rule missing one of
                    // these child elements raises a NullReferenceException, which the catch below
                    // turns into a null result.
                    var result =
                        errorNode.Descendants("rule").Select(
                            xml =>
                            new A.UserMapping
                                {
                                    WorkflowRuleId = xml.Element("ixBugEventOrModification").Value,
                                    WorkflowId = xml.Element("ixWorkflow").Value,
                                    Status = xml.Element("ixStatus").Value,
                                    Action = xml.Element("ixAction").Value,
                                    AssignTo = xml.Element("ixPersonAssignedTo").Value,
                                    PersonAssignTo = xml.Element("ixPersonAssignedToAppliedAfterAction").Value,
                                    ForceAssignTo = xml.Element("fForceNewRule").Value == "1"
                                }).ToList();
                    // Replaces the placeholder so later projects using this workflow reuse the
                    // parsed list.
                    projectUserMappingDictionary[workflowId] = result;
                    return result;
                }
            }
            catch (Exception exception)
            {
                // Any failure in the request or parsing is logged with the workflow id and
                // swallowed, leaving null cached for this workflow.
                s_log.Error("Error when get workflow, can't parse the generated XML to the document. Workflow id: " + workflowId, exception);
                projectUserMappingDictionary[workflowId] = null;
                return null;
            }
        }

        /// <summary>
        /// get category collection
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private List<AcceptedValue> GetCategories(PublisherSettings settings, string token)
        {
            // Besides returning accepted values, this method writes into _incidentFields, so it
            // relies on GetIndependentFields having assigned that object first.
            var requestUri = new Uri(settings.Url + "/api.asp?token=" + token + "&cmd=listCategories");
            var request = this.CreateFbHttpWebRequest(settings, requestUri);
            XDocument responseXml = NetUtils.GetXmlResponse(request);

            var errorNode = responseXml.Element("response");
            if (errorNode.Element("error") != null)
            {
                throw CreatePublishingException(errorNode);
            }

            var result = new List<AcceptedValue>();
            foreach (XElement xnode in errorNode.Descendants("category"))
            {
                result.Add(new AcceptedValue
                {
                    Id = xnode.Element("ixCategory").Value,
                    Value = xnode.Element("sCategory").Value
                });
                // Stores each category's default active status id. The ixCategory step of
                // GetDependentFields matches this id against workflow rule Status values to pick
                // an assignee.
                _incidentFields.CategoryDefaultActiveStatuses.Add(xnode.Element("ixCategory").Value, xnode.Element("ixStatusDefaultActive").Value);
            }

            return result;
        }

        /// <summary>
        /// get priority collection
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private List<AcceptedValue> GetPriorities(PublisherSettings settings, string token)
        {
            var requestUri = new Uri(settings.Url + "/api.asp?token=" + token + "&cmd=listPriorities");
            var request = this.CreateFbHttpWebRequest(settings, requestUri);
            XDocument responseXml = NetUtils.GetXmlResponse(request);

            var errorNode = responseXml.Element("response");
            if (errorNode.Element("error") != null)
            {
                throw CreatePublishingException(errorNode);
            }

            // Display text joins id and name, so id "3" named "Normal" shows as "3 - Normal".
            // Selected is true only when fDefault is exactly "true", and only elements named
            // exactly "Priority" are read.
            var result=errorNode.Descendants("Priority").Select(xnode => new AcceptedValue
            {
                Id = xnode.Element("ixPriority").Value,
                Value = xnode.Element("ixPriority").Value + " - " + xnode.Element("sPriority").Value,
                Selected = xnode.Element("fDefault").Value == "true"
            }).ToList();

            return result;
        }

        private List<AcceptedValue> GetPeople(PublisherSettings settings, string token)
        {
            var requestUri = new Uri(settings.Url + "/api.asp?token=" + token + "&cmd=listPeople");
            var request = this.CreateFbHttpWebRequest(settings, requestUri);
            XDocument responseXml = NetUtils.GetXmlResponse(request);

            var errorNode = responseXml.Element("response");
            if (errorNode.Element("error") != null)
            {
                throw CreatePublishingException(errorNode);
            }

            // Each person's id and full name become an accepted value. This list is also what
            // GetDefaultAssignToValue checks candidate assignee ids against.
            var result = errorNode.Descendants("person").Select(xnode => new AcceptedValue
            {
                Id = xnode.Element("ixPerson").Value,
                Value = xnode.Element("sFullName").Value
            }).ToList();

            return result;
        }

        /// <summary>
        /// get areas
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="token"></param>
        /// <param name="ixProject"></param>
        /// <returns></returns>
        private List<AcceptedValue> GetAreas(PublisherSettings settings, string token, string ixProject)
        {
            // Areas are requested per project, so this runs in the ixCategory step once _projectId
            // is known; elements named exactly "Area" are read.
            var requestUri = new Uri(settings.Url + "/api.asp?token=" + token + "&cmd=listAreas&ixProject=" + ixProject);
            var request = this.CreateFbHttpWebRequest(settings, requestUri);
            XDocument responseXml = NetUtils.GetXmlResponse(request);

            var errorNode = responseXml.Element("response");
            if (errorNode.Element("error") != null)
            {
                throw CreatePublishingException(errorNode);
            }

            var result = errorNode.Descendants("Area").Select(xnode => new AcceptedValue
            {
                Id = xnode.Element("ixArea").Value,
                Value = xnode.Element("sArea").Value
            }).ToList();

            return result;
        }

        /// <summary>
        /// get milestones
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="token"></param>
        /// <param name="ixProject"></param>
        /// <returns></returns>
        private List<AcceptedValue> GetMilestones(PublisherSettings settings, string token, string ixProject)
        {
            // Milestones come from listFixFors for the chosen project; each FixFor element gives
            // an id and a name.
            var requestUri = new Uri(settings.Url + "/api.asp?token=" + token + "&cmd=listFixFors&ixProject=" + ixProject);
            var request = this.CreateFbHttpWebRequest(settings, requestUri);
            XDocument responseXml = NetUtils.GetXmlResponse(request);

            var errorNode = responseXml.Element("response");
            if (errorNode.Element("error") != null)
            {
                throw CreatePublishingException(errorNode);
            }

            var result = errorNode.Descendants("FixFor").Select(xnode => new AcceptedValue
            {
                Id = xnode.Element("ixFixFor").Value,
                Value = xnode.Element("sFixFor").Value
            }).ToList();

            return result;
        }

        public List<Field> GetDependentFields(PublisherSettings settings, string parentFieldName, string parentFieldValue)
        {
            // Without a prior GetIndependentFields call there is no field state to build on, so
            // null is returned rather than an empty list.
            if(_incidentFields == null)
            {
                return null;
            }

            var result = new List<Field>();
            // Parent names other than ixProject and ixCategory fall through and return an empty
            // list.
            if (parentFieldName == "ixProject")
            {
                _projectId = parentFieldValue;
                // The lambda clears Selected on every category, so none appears preselected for
                // the newly chosen project.
                if (_incidentFields.Category.AcceptedValues != null && _incidentFields.Category.AcceptedValues.Count > 0)
                    _incidentFields.Category.AcceptedValues.Each(acceptedValue => acceptedValue.Selected = false);
                result.Add(_incidentFields.Category);
            }
            else if (parentFieldName == "ixCategory")
            {
                // The category's default active status, from the map filled by GetCategories, is
                // matched against the project's workflow rules. The result is null when the
                // project has no rules or no rule has that status.
                var incFbInfo = GetStatusMappingWorkflowInfo(_projectId, _incidentFields.CategoryDefaultActiveStatuses[parentFieldValue]);
                // The assignee stays editable unless a matching rule forces assignment, and its
                // default may be changed only when no rule matched at all.
                _incidentFields.AssignTo.IsEditable = incFbInfo == null || !incFbInfo.ForceAssignTo;
                _incidentFields.AssignTo.DefaultValue =
                    _incidentFields.AssignTo.Value = GetDefaultAssignToValue(incFbInfo, _projectId, _incidentFields.AssignTo);
                _incidentFields.AssignTo.IsDefaultValueEditable = incFbInfo == null;
                // The cached token is reused unless the settings changed since logon, in which
                // case GetAuthToken logs on again.
                var token = GetAuthToken(settings);
                _incidentFields.Area.AcceptedValues = GetAreas(settings, token, _projectId);
                _incidentFields.Milestone.AcceptedValues = GetMilestones(settings, token, _projectId);
                // Returns the area and milestone lists just fetched, together with fields prepared
                // earlier: AssignTo with its new default, and Priority as set in
                // GetIndependentFields.
                result.AddRange(new Field[]
                    {
                        _incidentFields.Area, _incidentFields.Milestone, _incidentFields.AssignTo,
                        _incidentFields.Priority, _incidentFields.Computer, _incidentFields.Correspondent,
                        _incidentFields.DueDate, _incidentFields.DueTime, _incidentFields.Estimate,
                        _incidentFields.ParentCase, _incidentFields.Subcases, _incidentFields.Tag,
                        _incidentFields.ProjectBacklogOrder, _incidentFields.Version
                    });
            }
            return result;
        }

        /// <summary>
        /// Returns the first rule whose Status equals the given status, or null. projectId is
        /// whatever the ixProject step stored.
        /// </summary>
        private A.UserMapping GetStatusMappingWorkflowInfo(string projectId, string status)
        {
            if (!_incidentFields.ProjectWorkflowRules.ContainsKey(projectId))
                return null;
            
            var wfInfo = _incidentFields.ProjectWorkflowRules[projectId].FirstOrDefault(p => p.Status == status);
            return wfInfo;
        }

        private string GetDefaultAssignToValue(A.UserMapping incFbInfo, string projectId, Field field)
        {
            // An empty string stands for no recorded owner and is treated that way by the fallback
            // at the end of this method.
            var ownerId = _incidentFields.ProjectOwners.ContainsKey(projectId) ? _incidentFields.ProjectOwners[projectId] : string.Empty;
            if (incFbInfo != null)
            {
                // For a forced rule, a nonzero AssignTo that is not among the people gives the
                // project owner. Otherwise a nonzero PersonAssignTo listed exactly once is used,
                // and failing that the shared fallback applies. For example, AssignTo "0" and
                // PersonAssignTo "12" with person 12 listed returns "12".
                if (incFbInfo.ForceAssignTo)
                {
                    if (incFbInfo.AssignTo != "0" && field.AcceptedValues.Count(av => av.Id == incFbInfo.AssignTo) == 0)
                        return ownerId;
                    if (incFbInfo.PersonAssignTo != "0" &&
                        field.AcceptedValues.Count(av => av.Id == incFbInfo.PersonAssignTo) == 1)
                        return incFbInfo.PersonAssignTo;
                }
                else
                {
                    // For an unforced rule, a listed nonzero AssignTo wins and an unlisted nonzero
                    // AssignTo gives the owner. PersonAssignTo is reached only when AssignTo is
                    // "0" or appears more than once. For example, AssignTo "7" with person 7
                    // listed returns "7" even if PersonAssignTo is set.
                    if (incFbInfo.AssignTo != "0" &&
                        field.AcceptedValues.Count(av => av.Id == incFbInfo.AssignTo) == 1)
                        return incFbInfo.AssignTo;

                    if (incFbInfo.AssignTo != "0" && field.AcceptedValues.Count(av => av.Id == incFbInfo.AssignTo) == 0)
                        return ownerId;

                    if (incFbInfo.PersonAssignTo != "0" &&
                        field.AcceptedValues.Count(av => av.Id == incFbInfo.PersonAssignTo) == 1)
                        return incFbInfo.PersonAssignTo;
                }
            }
            // Fallback order: project owner, then first listed person, then an empty string. With
            // no owner and an empty people list the result is "".
            if (ownerId != string.Empty)
                return ownerId;
            if (field.AcceptedValues.Count > 0)
                return field.AcceptedValues.First().Id;
            return string.Empty;
        }

        public string LogOn(PublisherSettings settings)
        {
            // User name and password are URL-encoded here, so every caller sends them the same way.
            var requestUri = new Uri(settings.Url + "/api.asp?cmd=logon&email=" + HttpUtility.UrlEncode(settings.UserName) + "&password=" + HttpUtility.UrlEncode(settings.Password));
            var request = this.CreateFbHttpWebRequest(settings, requestUri);
            XDocument responseXml = null;
            try
            {
                responseXml = NetUtils.GetXmlResponse(request);
            }
            catch (Exception exception)
            {
                // A network failure with no response, or a proxy authentication status, gets a
                // specific message. Any other exception, including an XML parse failure, becomes a
                // generic PublishingException without the original as inner exception.
                var publishingException = CreateInternetAccessFailedException(exception);
                if(publishingException != null)
                    throw publishingException;
                throw new PublishingException("Error in getting FogBugz authentication");
            }

            // An error element is mapped through CreatePublishingException, so code 0 surfaces as
            // "Invalid Account".
            var responseNode = responseXml.Element("response");
            if (responseNode.Element("error") != null)
                throw CreatePublishingException(responseNode);

            if (responseNode.Element("token") != null)
            {
                var token = responseNode.Element("token").Value;
                // The token is cached with the exact URL and credentials used, which
                // ValidateSettings compares on each later GetAuthToken call. A new logon
                // overwrites the entry for the same connection name.
                _fbConnectionDictionary[settings.ConnectionName] = new ConnectionInfo
                {
                    Url = settings.Url,
                    Username = settings.UserName,
                    Password = settings.Password,
                    AuthenticationToken = token
                };
                return token;
            }
            else
            {
                // A reply with neither an error nor a token counts as a failed logon.
                throw new PublishingException("Can't log on with settings.");
            }
        }

        /// <summary>
        /// upload record
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="record"></param>
        /// <param name="fieldsValues"></param>
        /// <param name="attachments"></param>
        /// <returns></returns>
        public PublishingResult Publish(PublisherSettings settings, PublishingRecord record, IDictionary<string, string[]> fieldsValues, List<Attachment> attachments)
        {
            try
            {
                // Validates settings and reuses or refreshes the token. PrepareSettings is not
                // called here, so settings.Url is used as given.
                var token = GetAuthToken(settings);
                Uri requestUri = new Uri(settings.Url+ "/api.asp");
                // The case is posted as a multipart form rather than through the GET helper used
                // by the list methods, because attachments travel in the same request.
                var request = NetUtils.CreateHttpWebRequest(requestUri,
                                                            null,
                                                            null,
                                                            null,
                                                            settings.TimeoutInMillis);
                // cmd, token and sTitle are always sent; other arguments are added below only when
                // a non-empty value is present.
                var argumentDictionary = new Dictionary<string, object>
                                             {
                                                 { "cmd", "new"},
                                                 { "token", token },
                                                 { "sTitle", record.Title},
                                             };

                // Only the first value of each field array is used, here and in the loop below.
                if (fieldsValues.ContainsKey("ixProject"))
                {
                    if (!string.IsNullOrEmpty(fieldsValues["ixProject"][0]))
                        argumentDictionary.Add("ixProject", fieldsValues["ixProject"][0]);
                }
                if (fieldsValues.ContainsKey("dt"))
                {
                    if (!string.IsNullOrEmpty(fieldsValues["dt"][0]))
                    {
                        // dt is parsed with the current culture. If it does not parse, no dtDue is
                        // sent and the case has no due date.
                        DateTime dueDate = DateTime.MinValue;
                        if (DateTime.TryParse(fieldsValues["dt"][0], out dueDate))
                        {
                            if (fieldsValues.ContainsKey("dtDueTime"))
                            {
                                if (!string.IsNullOrEmpty(fieldsValues["dtDueTime"][0]))
                                {
                                    // dtDueTime is read as a tick count, and only its hours,
                                    // minutes and seconds replace the time of day. For example,
                                    // 540000000000 ticks is 15 hours, giving 15:00:00 on the
                                    // parsed day; whole days in the value are dropped, and
                                    // non-numeric text makes long.Parse throw a FormatException.
                                    var dueTime = new TimeSpan(long.Parse(fieldsValues["dtDueTime"][0]));
                                    dueDate = new DateTime(dueDate.Year, dueDate.Month, dueDate.Day, dueTime.Hours, dueTime.Minutes, dueTime.Seconds);
                                }
                            }
                            // The date is converted to UTC before formatting, so an unspecified or
                            // local value shifts by the machine's UTC offset. The Z suffix marks
                            // the result as UTC.
                            var dueDateValue = dueDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                            argumentDictionary.Add("dtDue", dueDateValue);
                        }
                    }
                }

                // Every other field is passed through under its own name with its first value. An
                // empty array or an empty first value is skipped.
                foreach (var fieldName in fieldsValues.Keys.Where(IgnoreRestrictedFieldName))
                {
                    if (fieldsValues[fieldName].Length > 0)
                    {
                        if (!string.IsNullOrEmpty(fieldsValues[fieldName][0]))
                            argumentDictionary.Add(fieldName, fieldsValues[fieldName][0]);
                    }
                }

                // The attachment links are appended to the summary, so the marker replacement
                // below applies to both.
                string embeddedAttachments = AttachmentUtils.ToEmbeddedLinks(attachments, false);

                // Internal markers become tracker markup or plain text, and en dashes, bullets,
                // right single quotes and non-breaking spaces become ASCII. New-line markers turn
                // into single spaces, so the body arrives as one line.
                var descriptionMarkup = (record.Summary + embeddedAttachments)
                        .Replace(Markers.Heading1, "####")
                        .Replace(Markers.Heading2, "==")
                        .Replace(Markers.Heading3, "")
                        .Replace(Markers.Note, "Note:")
                        .Replace(Markers.NewLine, " ").Replace('–', '-').Replace('•', '*')
                        .Replace('’', '\'')
                        .Replace('\u00A0', ' ');

                var bb = new StringBuilder();
                bb.Append(descriptionMarkup);

                argumentDictionary.Add("sEvent", bb.ToString());

                // Attachments not marked AttachAsLink are uploaded as File1, File2 and so on, in
                // enumeration order. Three such attachments give File1 to File3 and nFileCount
                // "3"; with none, nFileCount is omitted.
                var fogBugzAttachments = new List<FileParameter>();
                var count = 0;
                foreach (var item in attachments.Where(p => !p.AttachAsLink))
                {
                    count++;
                    fogBugzAttachments.Add(new FileParameter
                    {
                        ParameterName = "File" + count.ToString(),
                        FilePath =  item.Location,
                        Content = item.Content
                    });
                }

                if (count > 0)
                    argumentDictionary.Add("nFileCount", count.ToString());

                XDocument responseXml = null;
                // Both the response and its reader are disposed once the XML is loaded; the body
                // is decoded with code page 1252.
                using (var serverStream = NetUtils.PostMultipartForm(request, argumentDictionary, fogBugzAttachments))
                using (var readStream = new StreamReader(serverStream.GetResponseStream(), Encoding.GetEncoding(1252)))
                {
                    responseXml = XDocument.Load(readStream);
                }

                var errorNode = responseXml.Element("response");
                if (errorNode.Element("error") != null)
                {
                    var errorMessage = errorNode.Element("error").Value;
                    var errorName = errorNode.Element("error").Attribute("code").Value;
                    // In this reply, error code "3" is reported as a timeout instead of going
                    // through CreatePublishingException; any other code passes the server's
                    // message through.
                    if (errorName == "3")
                        throw new PublishingException("Operation timeout");
                    else
                        throw new PublishingException(errorMessage);
                }
                // A successful reply carries a case element whose ixBug attribute is the new case
                // id, which also forms the record URL. Id 42 gives the settings URL followed by
                // "/default.asp?42".
                var caseId = errorNode.Element("case").Attribute("ixBug").Value;
                return new PublishingResult()
                           {
                               RecordId = caseId,
                               RecordUrl = settings.Url + "/default.asp?" + caseId
                           };
            }
            catch (OutOfMemoryException e)
            {
                // Only OutOfMemoryException is translated here, with a message pointing at
                // attachment size; every other exception propagates unchanged.
                throw new PublishingException("Files in your Test Run may be too large to attach to the FogBugz. Please consider attaching Test Run content during Test Execution instead.", e);
            }
        }

        #endregion

        #region Private Methods

        private HttpWebRequest CreateFbHttpWebRequest(PublisherSettings settings, Uri requestUri)
        {
            // Used by every list request and by LogOn, so all of them are GETs with the timeout
            // from the settings.
            return NetUtils.CreateHttpWebRequest(requestUri, "GET", "application/json", "application/json", settings.TimeoutInMillis);
        }

        private string GetAuthToken(PublisherSettings settings)
        {
            // Validation runs first, so a changed URL or credential evicts the cached entry and
            // the check below falls through to a fresh LogOn.
            ValidateSettings(settings);
            if (_fbConnectionDictionary.ContainsKey(settings.ConnectionName))
                return _fbConnectionDictionary[settings.ConnectionName].AuthenticationToken;
            else
                return this.LogOn(settings);
        }

        private void ValidateSettings(PublisherSettings settings)
        {
            // A user name of only spaces counts as missing. The cached entry for this connection
            // is dropped before throwing, so a later call with valid credentials logs on again.
            if (string.IsNullOrEmpty(settings.UserName) || string.IsNullOrEmpty(settings.UserName.Trim()) || string.IsNullOrEmpty(settings.Password))
            {
                if (_fbConnectionDictionary.ContainsKey(settings.ConnectionName))
                    _fbConnectionDictionary.Remove(settings.ConnectionName);
                throw new PublishingException("Username and password are required");
            }
            else if (_fbConnectionDictionary.ContainsKey(settings.ConnectionName))
            {
                var settingsInfo = _fbConnectionDictionary[settings.ConnectionName];
                // URL, user name and password are compared exactly, so even a trailing slash
                // difference in the URL evicts the entry and forces a new logon.
                if (settingsInfo.Url != settings.Url || settingsInfo.Username != settings.UserName || settingsInfo.Password != settings.Password)
                    _fbConnectionDictionary.Remove(settings.ConnectionName);
            }
        }

        private PublishingException CreateInternetAccessFailedException(Exception exception)
        {
            // Returns a specific exception only for a WebException that has no response, meaning
            // no connection, or that has a 407 proxy authentication status. Everything else
            // returns null, so LogOn falls back to its generic message.
            if(exception is WebException)
            {
                var we = (WebException)exception;
                if (we.Response == null)
                {
                    return new PublishingException("Could not connect to FogBugz server, please check your internet connection. " + exception.Message, exception);
                }

                // The response is cast to HttpWebResponse to read the HTTP status code.
                var status = ((HttpWebResponse)we.Response).StatusCode;
                if (status == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    // internet authentication failed, rethrow exception
                    return new PublishingException(exception.Message, exception);
                }
            }
            return null;
        }

        private PublishingException CreatePublishingException(XElement msgNode)
        {
            var errorMessage = msgNode.Element("error").Value;
            var errorName = msgNode.Element("error").Attribute("code").Value;
            // Codes 0 to 10 map to fixed messages, with 8 and 9 sharing one. Any other code falls
            // through to the server's own text, and an empty text gives "Internal Service Error".
            if (!string.IsNullOrEmpty(errorName))
            {
                switch (errorName)
                {
                    case "0":
                        return new PublishingException("Invalid Account");
                    case "1":
                        return new PublishingException("Username and password are required");
                    case "2":
                        return new PublishingException("Same email address is associated with multiple accounts. The first one will be used - login in FogBugz and use \"Change Password\" in the user menu to have your email addresses unshared first. Filter agents will tell you what accounts each address belongs.");
                    case "3":
                        return new PublishingException("Time Tracking is not enabled");
                    case "4":
                        return new PublishingException("Feature is not enabled");
                    case "5":
                        return new PublishingException("Search string required");
                    case "6":
                        return new PublishingException("Logon required");
                    case "7":
                        return new PublishingException("Query too broad");
                    case "8":
                        return new PublishingException("Unable to save time tracking interval");
                    case "9":
                        return new PublishingException("Unable to save time tracking interval");
                    case "10":
                        return new PublishingException("Cannot assign, insufficient security");
                }
            }
            if (!string.IsNullOrEmpty(errorMessage))
            {
                return new PublishingException(errorMessage);
            }
            else
            {
                return new PublishingException("Internal Service Error");
            }
        }

        private PublisherSettings PrepareSettings(PublisherSettings settings)
        {
            // Surrounding whitespace and every trailing slash are removed, so paths appended
            // later, such as "/api.asp", begin with a single slash.
            settings.Url = settings.Url.Trim().TrimEnd('/');
            return settings;
        }

        private static bool IgnoreRestrictedFieldName(string fieldName)
        {
            // Filters out the three field names Publish handles itself, so the generic loop does
            // not add them a second time.
            return fieldName != "ixProject" && fieldName != "dt" && fieldName != "dtDueTime";
        }

        #endregion
    }
}
