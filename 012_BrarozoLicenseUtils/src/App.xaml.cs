/*
 * Starts the WPF application: the UI language follows the current culture, and the constructor
 * configures logging, then wires the container and Caliburn. OnStartup then shows the root view
 * model. Unhandled dispatcher exceptions are logged and reported through the dialog service, and
 * then the application shuts down.
 */
namespace Brarozo.LicenseUtils
{
	using System.Windows;
	using System.Globalization;
	using System.Windows.Markup;
	using System.Windows.Threading;
	using log4net.Appender;
	using Caliburn.PresentationFramework;
	using Views;
	using log4net;
	using Startup;
	using Utilities;
	using Services;
	using System;
	using ViewModels;

	public partial class App : System.Windows.Application
	{
		private static ILog _logger;

		private GuyWire _guyWire;
		private MainViewModel _rootModel;

		static App()
		{
			// Overriding the default Language for every FrameworkElement makes bindings format
			// dates and numbers by the user's culture instead of WPF's default.
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
				new FrameworkPropertyMetadata(
					XmlLanguage.GetLanguage(
						CultureInfo.CurrentCulture.IetfLanguageTag)));
		}

		public App()
		{
			ConfigureLogging();

			try
			{
				// The application keeps running until Shutdown is called explicitly, even after
				// windows close.
				ShutdownMode = ShutdownMode.OnExplicitShutdown;
				SetupFramework();
			}
			catch (Exception ex)
			{
				_logger.Error("Error while initializing solreVan [" + ex.Message + "]. Shutting down...", ex);
				Shutdown();
			}
		}

		public static App This
		{
			get { return (App) Current; }
		}

		public Views.MainView MainView
		{
			get { return ((MainView) this.MainWindow); }
		}

		private void SetupFramework()
		{
			_guyWire = new GuyWire();

			_guyWire.Wire();

			// Caliburn uses the container that Wire has just filled, so wiring must come first;
			// views and models are found in the entry assembly.
			Caliburn.Core.CoreExtensions.Core(
				Caliburn.Core.Configuration.CaliburnFramework.Configure(
				new Caliburn.Windsor.WindsorAdapter(_guyWire.Container)).With)
				.With.Assemblies(System.Reflection.Assembly.GetEntryAssembly()).With
				.PresentationFramework().Start();

		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			DispatcherUnhandledException += OnUnhandledException;

			_rootModel = _guyWire.ShowRootModel();
		}

		void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
		{
			// Marking it handled lets the error be logged and shown before the explicit shutdown.
			args.Handled = true;
			_logger.Error("Application error", args.Exception);
			_guyWire.Container.Resolve<IDialogService>().ShowError("There is an error in the application. The application is now shutting down.");
			this.Shutdown();
		}

		private static void ConfigureLogging()
		{
			log4net.Config.XmlConfigurator.Configure();

			var repository = log4net.LogManager.GetRepository();

			foreach (var appender in repository.GetAppenders())
			{
				// Only the rolling appender named "RollingFile" is pointed at the application's
				// log path; ActivateOptions applies the new path.
				if (appender is RollingFileAppender && string.CompareOrdinal(appender.Name, "RollingFile") == 0)
				{
					var rollingFileAppender = (RollingFileAppender)appender;
					rollingFileAppender.File = AppUtils.LogFilePath;
					rollingFileAppender.ActivateOptions();
					_logger = LogManager.GetLogger(typeof(App));
					break;
				}
			}
		}
	}
}
