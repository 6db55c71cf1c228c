namespace Brarozo.Shell.Services.Licensing
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Net;
	using System.ServiceModel;
	using A;
	using Brarozo.Shell.Views;
	using log4net;
	using PellaTia.Wcf.Clients;
	using solreVan.Core.Utilities;
	using Solrevan.WebServices.Licensing.Contracts.Requests;
	using Solrevan.WebServices.Licensing.Contracts.Responses;

	/// <summary>
	/// Asks the licence web service for a newer release (CheckForUpdate) and installs it.
	/// Status is A until the answer, or the failure to get one, is in.
	/// </summary>
	internal class UpdateAgent
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(UpdateAgent));

		private CheckForUpdateResponse update;

		public UF Status { get; private set; }

		public string NewVersion
		{
			get { return update == null ? null : update.LastestVersion; }
		}

		public void CheckForUpdate()
		{
			Status = UF.A;
			Solrevan.WebServices.Licensing.Contracts.ILicensingService service = null;
			try
			{
				service = SE.A();
				update = service.CheckForUpdate(new CheckForUpdateRequest { Application = AssemblyUtils.ProductName, ProductName = AssemblyUtils.ProductName });
			}
			catch (Exception ex)
			{
				log.Error("Error while checking for a new version", ex);
			}
			finally
			{
				if (service != null) ((ICommunicationObject)service).CloseOrAbort();
				Status = UF.B;
			}
		}

		public bool CheckHasNewVersion()
		{
			Version version;
			return Version.TryParse(NewVersion ?? string.Empty, out version) && version > AssemblyUtils.Version;
		}

		/// <summary>
		/// Downloads the new release's installer and starts it; true when it runs, so the
		/// program can close for it.
		/// </summary>
		public bool NowUpdate()
		{
			if (!CheckHasNewVersion() || string.IsNullOrEmpty(update.DownloadUrl)) return false;
			var view = new UpdateView();
			view.Show();
			try
			{
				var installer = AppUtils.GenerateTempFilePath(Path.GetExtension(new Uri(update.DownloadUrl).AbsolutePath));
				using (var client = new WebClient())
				{
					client.DownloadFile(update.DownloadUrl, installer);
				}
				Process.Start(installer);
				return true;
			}
			catch (Exception ex)
			{
				log.Error("Error while installing the new version", ex);
				Infrastructure.Utilities.WindowUtils.ShowError(Strings.UpdateFailed);
				return false;
			}
			finally
			{
				view.Close();
			}
		}
	}
}
