/*
 * Reads workspaces and project details from Rally through the Rally.RestApi client, using the
 * settings given to the constructor. Each public method gets a client from GetRestApi, issues its
 * requests, and passes any failure through WrapException, so callers see one exception path.
 * GetWorkspaces and GetProjectDetail start their independent requests as tasks, block with
 * Task.WaitAll, and only then assemble their results.
 */
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using solreVan.Publishing.Rally.Models;
using Rally.RestApi;
using Field = solreVan.Publishing.Rally.Models.Field;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace solreVan.Publishing.Rally
{
	internal partial class RallyServiceAdapter
	{
		/// <summary>
		/// One per adapter, so constructing an adapter leaves the settings of the others alone.
		/// </summary>
		private PublisherSettings _publisherSettings;

		public RallyServiceAdapter(PublisherSettings publisherSettings)
		{
			_publisherSettings = publisherSettings;
		}

		/// <summary>
		/// Requests only the current user's name and discards it, so a failed request surfaces here
		/// as a wrapped exception.
		/// </summary>
		public void Login()
		{
			try
			{
				var api = GetRestApi();

				api.GetCurrentUser("UserName");
			}
			catch (Exception ex)
			{
				throw WrapException(ex);
			}
		}

		public Collection<Workspace> GetWorkspaces()
		{
			try
			{
				var api = GetRestApi();

				dynamic subscription = api.GetSubscription("Name", "Workspaces", "SubscriptionID");

				var workspaces = subscription["Workspaces"];

				var requests = new List<Task<Workspace>>();

				// Starts one task per workspace entry and passes the entry as task state instead
				// of capturing the loop variable in the lambda.
				foreach (object wpl in workspaces)
				{
					requests.Add(
						Task.Factory.StartNew(
							wpls =>
								(Workspace)GetWorkspace(api, (DynamicJsonObject)wpls),
							wpl,
							TaskCreationOptions.PreferFairness));
				}

				Task.WaitAll(requests.ToArray());

				// The results follow the order of the subscription's Workspaces list because
				// requests is filled in that order. A subscription with no workspaces yields an
				// empty collection, since WaitAll returns at once when given no tasks.
				var workspaceCollection = new Collection<Workspace>(requests.Select(task => (task.Result)).ToArray());

				return workspaceCollection;
			}
			catch (AggregateException ex)
			{
				// Task.WaitAll wraps task failures in AggregateException; the first inner
				// exception is the real cause, and it is passed through WrapException.
				throw WrapException(ex.InnerException ?? ex.Flatten());
			}
			catch (Exception ex)
			{
				throw WrapException(ex);
			}
		}

		public Project GetProjectDetail(string workspaceRef, string projectRef)
		{
			try
			{
				var api = GetRestApi();

				// Only these project fields are fetched, which is enough to read the iterations,
				// releases, name and ID used below.
				const string fetch = "Iterations,Releases,Name,ObjectID";

				Collection<RefValue> iterations = null;
				Collection<RefValue> releases = null;
				Collection<RefValue> tags = null;
				Collection<RefValue> users = null;
				Collection<Field> fields = null;
				DynamicJsonObject fetchedProject = null;

				// Tags, users, workspace fields and the project itself are separate requests, so
				// they run concurrently, and each task writes only its own captured local.
				var tasks = new Task[]
				            {
					            Task.Factory.StartNew(
						            () =>
						            tags = GetTags(api, workspaceRef)),
					            Task.Factory.StartNew(
						            () => users = GetUsers(api)),
					            Task.Factory.StartNew(
						            () =>
						            fields = GetFieldsOfWorkspace(api, workspaceRef)),
					            Task.Factory.StartNew(
						            () => fetchedProject = api.GetByReference(projectRef, fetch))

				            };

				// The captured locals are only read after every task has finished; if GetByReference
				// failed, WaitAll throws before fetchedProject is dereferenced.
				Task.WaitAll(tasks);

				iterations = GetRefValues(fetchedProject["Iterations"]);
				releases = GetRefValues(fetchedProject["Releases"]);

				var result = new Project
				             {
					             ID = (long)fetchedProject["ObjectID"],
								 Ref = projectRef,
					             Name = fetchedProject["Name"],
					             Tags = tags,
					             Users = users,
					             Releases = releases,
					             Iterations = iterations,
					             Fields = fields
				             };

				return result;
			}
			catch (AggregateException ex)
			{
				throw WrapException(ex.InnerException ?? ex.Flatten());
			}
			catch (Exception ex)
			{
				throw WrapException(ex);
			}
		}
	}
}
