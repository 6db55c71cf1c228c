// SOAP proxy for the Jira RPC service (jirasoapservice-v2), rpc/encoded like the service's WSDL;
// holds only the calls JiraAgent makes and the Remote* types they carry.
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace solreVan.Publishing.Jira.com.atlassian.jira
{
    /// <summary>
    /// Binds the proxy to the service's SOAP binding. The SoapInclude attributes let the serializer
    /// recognise RemoteProject and RemoteIssue when they appear in encoded messages.
    /// </summary>
    [WebServiceBinding(Name = "jirasoapservice-v2SoapBinding", Namespace = Ns.Service)]
    [SoapInclude(typeof(RemoteProject))]
    [SoapInclude(typeof(RemoteIssue))]
    public class JiraSoapServiceService : SoapHttpClientProtocol
    {
        /// <summary>
        /// The endpoint comes from application settings, so each new instance targets the
        /// configured server until Url is changed on it.
        /// </summary>
        public JiraSoapServiceService()
        {
            Url = Properties.Settings.Default.solreVan_Publishing_Jira_com_atlassian_jira_JiraSoapServiceService;
        }

        /// <summary>
        /// Every method follows one pattern: an RPC-style call with an empty SOAPAction, the
        /// request in the Rpc namespace and the response in the Service namespace. The SoapElement
        /// name on the return value names the response element to read.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = Ns.Rpc, ResponseNamespace = Ns.Service)]
        [return: SoapElement("loginReturn")]
        public string login(string in0, string in1)
        {
            // Invoke sends the arguments in order as parts in0, in1 and returns the response
            // values as an object array whose first item is the return value. A SOAP fault
            // surfaces as a SoapException, not as a return value.
            return (string)Invoke("login", new object[] { in0, in1 })[0];
        }

        [SoapRpcMethod("", RequestNamespace = Ns.Rpc, ResponseNamespace = Ns.Service)]
        [return: SoapElement("getProjectsNoSchemesReturn")]
        public RemoteProject[] getProjectsNoSchemes(string in0)
        {
            return (RemoteProject[])Invoke("getProjectsNoSchemes", new object[] { in0 })[0];
        }

        [SoapRpcMethod("", RequestNamespace = Ns.Rpc, ResponseNamespace = Ns.Service)]
        [return: SoapElement("getIssueTypesForProjectReturn")]
        public RemoteIssueType[] getIssueTypesForProject(string in0, string in1)
        {
            return (RemoteIssueType[])Invoke("getIssueTypesForProject", new object[] { in0, in1 })[0];
        }

        [SoapRpcMethod("", RequestNamespace = Ns.Rpc, ResponseNamespace = Ns.Service)]
        [return: SoapElement("getPrioritiesReturn")]
        public RemotePriority[] getPriorities(string in0)
        {
            return (RemotePriority[])Invoke("getPriorities", new object[] { in0 })[0];
        }

        [SoapRpcMethod("", RequestNamespace = Ns.Rpc, ResponseNamespace = Ns.Service)]
        [return: SoapElement("getVersionsReturn")]
        public RemoteVersion[] getVersions(string in0, string in1)
        {
            return (RemoteVersion[])Invoke("getVersions", new object[] { in0, in1 })[0];
        }

        [SoapRpcMethod("", RequestNamespace = Ns.Rpc, ResponseNamespace = Ns.Service)]
        [return: SoapElement("getComponentsReturn")]
        public RemoteComponent[] getComponents(string in0, string in1)
        {
            return (RemoteComponent[])Invoke("getComponents", new object[] { in0, in1 })[0];
        }

        [SoapRpcMethod("", RequestNamespace = Ns.Rpc, ResponseNamespace = Ns.Service)]
        [return: SoapElement("getFieldsForCreateReturn")]
        public RemoteField[] getFieldsForCreate(string in0, string in1, long in2)
        {
            // Because in2 is a long, it is sent as a 64-bit integer rather than as a string like
            // the other arguments.
            return (RemoteField[])Invoke("getFieldsForCreate", new object[] { in0, in1, in2 })[0];
        }

        [SoapRpcMethod("", RequestNamespace = Ns.Rpc, ResponseNamespace = Ns.Service)]
        [return: SoapElement("createIssueReturn")]
        public RemoteIssue createIssue(string in0, RemoteIssue in1)
        {
            // The whole RemoteIssue is serialized from its public fields. The returned object is a
            // new instance read from the response, not in1.
            return (RemoteIssue)Invoke("createIssue", new object[] { in0, in1 })[0];
        }

        [SoapRpcMethod("", RequestNamespace = Ns.Rpc, ResponseNamespace = Ns.Service)]
        [return: SoapElement("addBase64EncodedAttachmentsToIssueReturn")]
        public bool addBase64EncodedAttachmentsToIssue(string in0, string in1, string[] in2, string[] in3)
        {
            // The two string arrays are sent as SOAP-encoded arrays in argument order, and the
            // bool result is unboxed from the first response value.
            return (bool)Invoke("addBase64EncodedAttachmentsToIssue", new object[] { in0, in1, in2, in3 })[0];
        }
    }

    /// <summary>
    /// Namespace URIs shared by the attributes above: Service is used for the binding and the
    /// responses, Rpc for the requests, and Beans for the data types.
    /// </summary>
    internal static class Ns
    {
        public const string Service = "http://jira.atlassian.com/rpc/soap/jirasoapservice-v2";
        public const string Rpc = "http://soap.rpc.jira.atlassian.com";
        public const string Beans = "http://beans.soap.rpc.jira.atlassian.com";
    }

    /// <summary>
    /// SoapType places the type in the Beans namespace in encoded messages. XmlSerializer writes
    /// public fields, so every field of these types is part of the wire format.
    /// </summary>
    [SoapType(Namespace = Ns.Beans)]
    public class RemoteProject
    {
        public string id;
        public string key;
        public string name;
    }

    [SoapType(Namespace = Ns.Beans)]
    public class RemoteIssueType
    {
        public string id;
        public string name;
    }

    [SoapType(Namespace = Ns.Beans)]
    public class RemotePriority
    {
        public string id;
        public string name;
    }

    [SoapType(Namespace = Ns.Beans)]
    public class RemoteVersion
    {
        public string id;
        public string name;
    }

    [SoapType(Namespace = Ns.Beans)]
    public class RemoteComponent
    {
        public string id;
        public string name;
    }

    [SoapType(Namespace = Ns.Beans)]
    public class RemoteField
    {
        public string id;
        public string name;
    }

    [SoapType(Namespace = Ns.Beans)]
    public class RemoteCustomFieldValue
    {
        public string customfieldId;
        /// <summary>
        /// This is an array, so one custom field can carry several values.
        /// </summary>
        public string[] values;
    }

    [SoapType(Namespace = Ns.Beans)]
    public class RemoteIssue
    {
        public string id;
        public string key;
        public string project;
        public string type;
        public string summary;
        public string description;
        public string priority;
        public string environment;
        public string assignee;
        /// <summary>
        /// With IsNullable set, a null due date is written as an element marked nil instead of
        /// being left out.
        /// </summary>
        [SoapElement(IsNullable = true)]
        public DateTime? duedate;
        public RemoteComponent[] components;
        public RemoteVersion[] affectsVersions;
        public RemoteVersion[] fixVersions;
        public RemoteCustomFieldValue[] customFieldValues;
    }
}
