namespace Brarozo.Shell
{
	using System;
	using System.Windows;
	using System.Windows.Threading;
	using Castle.Windsor;
	using Caliburn.PresentationFramework.ApplicationModel;
	using log4net;
	using A;
	using App;
	using Infrastructure.CaliburnExtensions;
	using Infrastructure.Startup;
	using Infrastructure.Utilities;
	using ViewModels;

	/// <summary>
	/// The program's start. (Brarozo.Shell.App is the namespace of Global, so the application
	/// class has another name.) The steps that come with settings and licensing sit in the other
	/// halves of this class.
	/// </summary>
	public partial class ShellApplication : Application
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(ShellApplication));

		private IWindsorContainer _container;

		public ShellApplication()
		{
			log4net.Config.XmlConfigurator.Configure();
			// The program ends only through Shutdown, not when its last window closes.
			ShutdownMode = ShutdownMode.OnExplicitShutdown;
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			try
			{
				_container = new WindsorContainer();
				Registration.RegisterServices(_container);
				Registration.ConfigureWindsor(_container);
				Global.ViewModelFactory = _container.Resolve<IViewModelFactory>();
				DispatcherUnhandledException += OnUnhandledException;

				InitializeSettings();
				_container.Resolve<IPublishingPluginHost>().Initialize();
				ValidateLicense();
				if (Global.ShouldShutdown) return;

				Global.ControlViewModel = _container.Resolve<ControlViewModel>();
				_container.Resolve<IWindowManager>().Show(Global.ControlViewModel);
				MainWindow = Global.ControlView;
				Global.ControlViewModel.ResetHotKeys();
				Global.ControlViewModel.HookKeyPressEvent();
			}
			catch (Exception ex)
			{
				_logger.Error("Error while starting [" + ex.Message + "]. Shutting down...", ex);
				Shutdown();
			}
		}

		/// <summary>
		/// Fills Global.AppSettings from the stored settings.
		/// </summary>
		partial void InitializeSettings();

		/// <summary>
		/// Checks the licence; a failed check sets Global.ShouldShutdown.
		/// </summary>
		partial void ValidateLicense();

		/// <summary>
		/// Logs the error, tells the user and ends the program.
		/// </summary>
		private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
		{
			args.Handled = true;
			_logger.Error("Application error", args.Exception);
			WindowUtils.ShowError("There is an error in the application. The application is now shutting down.");
			Global.ShouldShutdown = true;
			Shutdown();
		}
	}
}
