using System;
using System.IO;
using System.Linq;
using A;
using Brarozo.Shell;
using Brarozo.Shell.Infrastructure.CaliburnExtensions;
using Brarozo.Shell.Infrastructure.Dialogs;
using Brarozo.Shell.Infrastructure.Startup;
using Brarozo.Shell.ViewModels;
using Castle.Windsor;
using Caliburn.PresentationFramework.ApplicationModel;
using Caliburn.PresentationFramework.Screens;
using Caliburn.PresentationFramework.ViewModels;
using System.Windows;
using Xunit;

namespace Brarozo.Tests
{
    [Collection("Caliburn start")] // the start captures the UI thread for the whole run
    public class ShellStartTests
    {
        [Fact]
        public void ContainerWiringResolvesTheServicesAndViewModels()
        {
            // As the start does: the shell's services, then the view models and Caliburn.
            var container = new WindsorContainer();
            Registration.RegisterServices(container);
            Registration.ConfigureWindsor(container);

            Assert.NotNull(container.Resolve<IWindowManager>());
            Assert.IsType<MEFLoader>(container.Resolve<IPublishingPluginHost>());
            Assert.Same(container.Resolve<IPublishingPluginHost>(), container.Resolve<IPublishingPluginHost>());
            var factory = container.Resolve<IViewModelFactory>();
            Assert.IsType<ViewModelFactory>(factory);

            // The control bar is one; other view models are made anew.
            Assert.Same(factory.Resolve<ControlViewModel>(), factory.Resolve<ControlViewModel>());
            Assert.NotSame(factory.Resolve<ProgressViewModel>(), factory.Resolve<ProgressViewModel>());
            Assert.IsType<SaveFileDialogViewModel>(factory.Resolve<ISaveFileDialogViewModel>());
            Assert.IsType<OpenFolderDialogViewModel>(factory.Resolve<IOpenFolderDialogViewModel>());

            // The dialog factory hands the dialog the model it shows.
            var model = factory.Resolve<IOpenFileDialogViewModel>();
            var dialog = container.Resolve<IDialogFactory>().CreateFileDialog<OpenFileDialog, IOpenFileDialogViewModel>(model);
            Assert.Same(model, dialog.ViewModel);
        }

        /// <summary>A screen whose view binds a member that OnInitialize makes, as the editor's commands are.</summary>
        private class CommandScreen : Screen
        {
            public object SaveCommand { get; private set; }
            protected override void OnInitialize() { SaveCommand = new object(); }
        }

        private class RecordingBinder : IViewModelBinder
        {
            public object BoundCommand;
            public void Bind(object viewModel, DependencyObject view, object context) { BoundCommand = ((CommandScreen)viewModel).SaveCommand; }
        }

        private class WindowManager : DefaultWindowManager
        {
            public WindowManager(IViewModelBinder binder) : base(null, binder) { }
            public void BindView(object model) { Bind(model, null, null); }
        }

        [Fact]
        public void TheWindowManagerInitializesAScreenBeforeItsViewIsBound()
        {
            var binder = new RecordingBinder();
            var screen = new CommandScreen();

            new WindowManager(binder).BindView(screen);

            Assert.NotNull(binder.BoundCommand);
            Assert.Same(screen.SaveCommand, binder.BoundCommand);
        }

        [Fact]
        public void MEFLoaderLoadsThePluginsSortedByNameAndRefusesADuplicateName()
        {
            // The plug-ins in the build, in the plug-in folder of a program whose folder is this
            // test's output (the test host's own folder is elsewhere).
            var bin = Path.GetDirectoryName(typeof(ShellStartTests).Assembly.Location);
            var folder = Path.Combine(bin, "plugins", "Publishers");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            foreach (var plugin in Directory.GetFiles(bin, "solreVan.Publishing.*.dll")
                .Where(f => !f.EndsWith(".Contracts.dll") && !f.EndsWith(".Generic.dll")))
            {
                File.Copy(plugin, Path.Combine(folder, Path.GetFileName(plugin)));
            }

            // MEFLoader skips an assembly whose types it cannot read: under Mono (no WPF) that is a
            // plug-in whose publisher uses WPF types, while the adapter plug-ins load.
            var names = InProgramFolder(bin).Split('|');
            Assert.Contains("Bugzilla", names);
            Assert.Contains("FogBugz", names);
            Assert.Equal(names.OrderBy(n => n), names);

            Directory.CreateDirectory(Path.Combine(folder, "copy"));
            File.Copy(Path.Combine(folder, "solreVan.Publishing.Bugzilla.dll"), Path.Combine(folder, "copy", "solreVan.Publishing.Bugzilla.dll"));
            Assert.Equal("PublisherInitializationException", InProgramFolder(bin));
            Directory.Delete(folder, true);

            // With no plug-in folder there are no publishers, rather than a reader that waits.
            var noFolder = System.Threading.Tasks.Task.Run(() => InProgramFolder(bin));
            Assert.True(noFolder.Wait(TimeSpan.FromSeconds(60)));
            Assert.Equal("", noFolder.Result);
        }

        /// <summary>
        /// Runs MEFLoader.Initialize in an application domain based in the given folder; gives
        /// the publishers' names joined by '|', or the name of the exception thrown.
        /// </summary>
        private static string InProgramFolder(string folder)
        {
            var domain = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = folder });
            try
            {
                domain.DoCallBack(LoadPublishers);
                return (string)domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void LoadPublishers()
        {
            string result;
            try
            {
                var loader = new MEFLoader();
                loader.Initialize();
                result = string.Join("|", loader.Publishers.Select(p => p.GetMetadata().DisplayName));
            }
            catch (Exception ex)
            {
                result = ex.GetType().Name;
            }
            AppDomain.CurrentDomain.SetData("result", result);
        }
    }
}
