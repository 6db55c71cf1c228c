using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Hpqc;
using solreVan.Publishing.Hpqc.Models;
using Attachment = solreVan.Publishing.Contracts.Adapter.Attachment;

namespace A
{
    /// <summary>
    /// The Quality Center agent: talks to the server's REST interface at the connection's URL (its
    /// qcbin root). It authenticates once with the connection's user and keeps the session cookie
    /// for the calls that follow. Domains are named by their name; a project's id is
    /// "domain/project", so the per-project settings of equally named projects stay apart.
    /// </summary>
    internal class HpqcAgent
    {
        // The two fields the record itself fills; they are not offered among the defect fields.
        private const string SummaryField = "Summary";
        private const string DescriptionField = "Description";

        private readonly PublisherSettings _settings;
        private readonly CookieContainer _cookies = new CookieContainer();
        private bool _authenticated;

        public HpqcAgent(PublisherSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Signs in with the connection's user; a refusal throws a PublishingException with the
        /// server's message.
        /// </summary>
        public void Authenticate()
        {
            var request = Create("authentication-point/authenticate", "GET");
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_settings.UserName + ":" + _settings.Password));
            Send(request, null);
            _authenticated = true;
        }

        /// <summary>
        /// The domains the user sees, each with its projects (names only; details come from the
        /// project call).
        /// </summary>
        public Collection<Domain> LoadDomains(GlobalSettings settings)
        {
            return new Collection<Domain>(Get("rest/domains?include=[projects]").Root.Elements("Domain").Select(d => new Domain
            {
                Id = (string)d.Attribute("Name"),
                Name = (string)d.Attribute("Name"),
                Projects = new Collection<Project>(d.Descendants("Project").Select(p => new Project
                {
                    Id = (string)d.Attribute("Name") + "/" + (string)p.Attribute("Name"),
                    Name = (string)p.Attribute("Name")
                }).ToList())
            }).ToList());
        }

        /// <summary>
        /// A project's defect fields, lists, users, releases and cycles. The settings saved for the
        /// project give each field its visibility and value and the project its dependence rules.
        /// </summary>
        public Project LoadProjectDetails(string domainName, string projectName, GlobalSettings settings)
        {
            var root = ProjectPath(domainName, projectName);
            var project = new Project { Id = domainName + "/" + projectName, Name = projectName };
            var saved = settings.GetProject(project.Id);

            project.AvailableLists = new Collection<LookupList>(Get(root + "customization/used-lists").Root.Elements("List").Select(l => new LookupList
            {
                Name = (string)l.Element("Name"),
                ListId = (int)l.Element("Id"),
                Values = new Collection<string>(l.Descendants("Item").Select(i => (string)i.Attribute("value")).ToList())
            }).ToList());
            project.Users = new Collection<NameIDValue>(Get(root + "customization/users").Root.Elements("User")
                .Select(u => new NameIDValue { ID = (string)u.Attribute("Name"), Name = (string)u.Attribute("FullName") }).ToList());
            project.Releases = Entities(root + "releases");
            project.ReleaseCycles = Entities(root + "release-cycles");
            project.DefectFields = new Collection<Field>(Get(root + "customization/entities/defect/fields").Root.Elements("Field")
                .Where(f => (string)f.Attribute("Name") != SummaryField && (string)f.Attribute("Name") != DescriptionField)
                .Select(f =>
                {
                    var field = new Field
                    {
                        Name = (string)f.Attribute("Name"),
                        Label = (string)f.Attribute("Label"),
                        Type = (FieldType)Enum.Parse(typeof(FieldType), (string)f.Element("Type")),
                        Required = (bool)f.Element("Required"),
                        System = (bool)f.Element("System"),
                        ListID = (int?)f.Element("List-Id"),
                        OriginalListID = (int?)f.Element("List-Id"),
                        IsShowed = true
                    };
                    var fieldSetting = saved == null || saved.DefectFields == null ? null : saved.DefectFields.FirstOrDefault(s => s.Name == field.Name && s.Type == field.Type);
                    if (fieldSetting != null)
                    {
                        field.IsShowed = fieldSetting.IsShowed;
                        field.Value = fieldSetting.Value;
                    }
                    return field;
                }).ToList());
            project.DependenceRules = saved != null && saved.DependenceRules != null ? saved.DependenceRules : new Collection<DependenceRule>();
            return project;
        }

        /// <summary>
        /// Creates the defect from the record and every field holding a value, then uploads the
        /// files; attachments marked as links are listed in the description instead.
        /// </summary>
        public PublishingResult Publish(PublishingRecord record, string domainId, Project project, List<Attachment> attachments)
        {
            var root = ProjectPath(domainId, project.Name);
            var description = string.Join(Environment.NewLine,
                    new[] { record.Description, record.TraceSteps, record.EnvironmentInformation }
                        .Concat(attachments.Where(a => a.AttachAsLink).Select(a => a.Location))
                        .Where(t => !string.IsNullOrEmpty(t)))
                .Replace(Markers.Heading1, string.Empty).Replace(Markers.Heading2, string.Empty).Replace(Markers.Heading3, string.Empty)
                .Replace(Markers.Note, "Note: ").Replace(Markers.NewLine, Environment.NewLine);

            var values = new[] { new KeyValuePair<string, string>(SummaryField, record.Title), new KeyValuePair<string, string>(DescriptionField, description) }
                .Concat(project.DefectFields.Select(f => new KeyValuePair<string, string>(f.Name, Text(f.Value))))
                .Where(v => !string.IsNullOrEmpty(v.Value));
            var entity = new XElement("Entity", new XAttribute("Type", "defect"), new XElement("Fields",
                values.Select(v => new XElement("Field", new XAttribute("Name", v.Key), new XElement("Value", v.Value)))));

            var request = Create(root + "defects", "POST");
            request.ContentType = "application/xml";
            var id = Value(Send(request, Encoding.UTF8.GetBytes(entity.ToString())).Root, "id");

            foreach (var file in attachments.Where(a => !a.AttachAsLink))
            {
                request = Create(root + "defects/" + id + "/attachments", "POST");
                request.ContentType = "application/octet-stream";
                request.Headers["Slug"] = Path.GetFileName(file.Location);
                Send(request, file.Content);
            }

            return new PublishingResult { RecordId = id, RecordUrl = _settings.Url.TrimEnd('/') + "/" + root + "defects/" + id };
        }

        private static string ProjectPath(string domainName, string projectName)
        {
            return "rest/domains/" + Uri.EscapeDataString(domainName) + "/projects/" + Uri.EscapeDataString(projectName) + "/";
        }

        /// <summary>
        /// A list value is sent as its id, a date as yyyy-MM-dd, anything else as its text.
        /// </summary>
        private static string Text(object value)
        {
            if (value is NameIDValue)
                return ((NameIDValue)value).ID;
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private Collection<NameIDValue> Entities(string path)
        {
            return new Collection<NameIDValue>(Get(path).Root.Elements("Entity")
                .Select(e => new NameIDValue { ID = Value(e, "id"), Name = Value(e, "name") }).ToList());
        }

        private static string Value(XElement entity, string name)
        {
            return entity.Element("Fields").Elements("Field").Where(f => (string)f.Attribute("Name") == name).Select(f => (string)f.Element("Value")).FirstOrDefault();
        }

        private XDocument Get(string path)
        {
            return Send(Create(path, "GET"), null);
        }

        private HttpWebRequest Create(string path, string method)
        {
            // Every call but the sign-in itself runs in a signed-in session.
            if (!_authenticated && !path.StartsWith("authentication-point/"))
                Authenticate();
            var request = (HttpWebRequest)WebRequest.Create(_settings.Url.TrimEnd('/') + "/" + path);
            request.Method = method;
            request.Accept = "application/xml";
            request.CookieContainer = _cookies;
            if (_settings.TimeoutInMillis > 0)
                request.Timeout = _settings.TimeoutInMillis;
            return request;
        }

        /// <summary>
        /// Sends the body, if any, and returns the XML answer (null when empty). An error answer
        /// throws a PublishingException with the title of the server's exception.
        /// </summary>
        private static XDocument Send(HttpWebRequest request, byte[] body)
        {
            try
            {
                if (body != null)
                {
                    request.ContentLength = body.Length;
                    using (var stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);
                }
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var text = reader.ReadToEnd();
                    return text.Length == 0 ? null : XDocument.Parse(text);
                }
            }
            catch (WebException e) when (e.Response != null)
            {
                string text;
                using (var reader = new StreamReader(e.Response.GetResponseStream()))
                    text = reader.ReadToEnd();
                var title = text.StartsWith("<") ? (string)XDocument.Parse(text).Root.Element("Title") : null;
                throw new PublishingException(title ?? text, e);
            }
        }
    }
}
