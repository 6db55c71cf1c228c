/*
 * Turns Rally REST API responses into workspace models. GetWorkspace fetches a workspace by its
 * link and maps its project links to Project models sorted by name. GetFieldsOfWorkspace queries
 * the Defect type definition in one workspace and keeps only its settable attributes as Field
 * models.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using solreVan.Publishing.Rally.Models;
using Rally.RestApi;
using Rally.RestApi.Response;

namespace solreVan.Publishing.Rally
{
	internal partial class RallyServiceAdapter
	{
		#region Methods

		private static Workspace GetWorkspace(RallyRestApi api, DynamicJsonObject workspaceLink)
		{
			// Only ObjectID, Name and Projects are fetched, and Ref comes from the link rather
			// than the fetched object.
			dynamic workspace = api.GetByReference(workspaceLink["_ref"], "ObjectID", "Name", "Projects");
			string href = workspaceLink["_ref"];
			var model = new Workspace
			{
				ID = workspace["ObjectID"],
				Ref = href,
				Name = workspace["Name"]
			};

			dynamic projectLinks = workspace["Projects"];
			// When the response has no Projects, model.Projects is left unset.
			if (projectLinks != null)
			{
				var projects = new List<Project>();
				foreach (dynamic projectLink in projectLinks)
				{
					var projectModel = new Project
					{
						ID = projectLink["ObjectID"],
						Ref = projectLink["_ref"],
						Name = projectLink["Name"]
					};

					projects.Add(projectModel);
				}

				// Sorted by name, so projects named "Beta" then "Alpha" come out as "Alpha",
				// "Beta".
				model.Projects =
					new Collection<Project>(projects.OrderBy(p => p.Name).ToList());
			}

			return model;
		}

		private static Collection<Field> GetFieldsOfWorkspace(RallyRestApi api, string workspaceRef)
		{
			var fields = new Collection<Field>();
			var request = new Request("TypeDefinition");
			request.Fetch = new List<string> { "Attributes" };
			request.Query = new Query("Name", Query.Operator.Equals, "Defect");
			request.Workspace = workspaceRef;
			QueryResult response = api.Query(request);
			// A failed query returns an empty collection rather than throwing.
			if (!response.Success)
				return fields;

			dynamic defectType = response.Results.FirstOrDefault();
			foreach (DynamicJsonObject attribute in defectType["Attributes"])
			{
				// Read-only and hidden attributes, and names listed in SystemHiddenFields, are
				// skipped.
				if ((bool)attribute["ReadOnly"] || (bool)attribute["Hidden"] || SystemHiddenFields.Contains((string)attribute["Name"]))
					continue;

				Field field = GetField(attribute);
				fields.Add(field);
			}

			return fields;
		}

		#endregion
	}
}
