using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using AlfaReader.ReaderService.Models;
using Caliburn.Micro;
using Kindlian.Controllers;
using Kindlian.Data;
using Kindlian.Helpers;
using Kindlian.Properties;
using Kindlian.Services;
using Kindlian.ViewModels;

namespace Kindlian
{
    /// <summary>
    /// The program's start: registers the services and view models, shows the shell in its
    /// MetroWindow and runs the licence check, which sends Messages.Init when the licence is valid.
    /// </summary>
    public class AppBootstrapper : BootstrapperBase
    {
        private readonly SimpleContainer container = new SimpleContainer();

        public AppBootstrapper()
        {
            Initialize();
        }

        protected override void Configure()
        {
            container.Singleton<IWindowManager, WindowManager>();
            container.Singleton<IEventAggregator, EventAggregator>();
            container.Singleton<IEntityController, EntityController>();
            container.Singleton<IKindlianRepository, KindlianRepository>();
            container.Singleton<IScanService, ScanService>();
            // Created on first use, after the repository is loaded (the shell resolves it on Init).
            container.Singleton<IDeviceService, DeviceService>();
            container.Singleton<IApplicationInfo, ApplicationInfo>();

            // One shared instance each: the code reads their state back through IoC.
            container.Singleton<OptionsViewModel>();
            container.Singleton<LibraryViewModel>();
            container.Singleton<BooksViewModel>();
            container.Singleton<ShellViewModel>();
            // A new reader window per book.
            container.PerRequest<BookReaderViewModel>();
        }

        protected override object GetInstance(Type service, string key)
        {
            return container.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return container.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            container.BuildUp(instance);
        }

        protected override IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { typeof(ShellViewModel).Assembly, typeof(AppBootstrapper).Assembly };
        }

        protected override async void OnStartup(object sender, StartupEventArgs e)
        {
            // IOHelper's library folders are below LibraryPath, so it must be set.
            if (string.IsNullOrEmpty(Settings.Default.LibraryPath))
                Settings.Default.LibraryPath = IOHelper.KindlianDirectory;
            BookFactory.ThumbnailFolder = () => IOHelper.KindlianImageDirectory;

            DisplayRootViewFor<ShellViewModel>();
            await OptionsViewModel.CheckLicense();
        }

        protected override void OnExit(object sender, EventArgs e)
        {
            Settings.Default.Save();
            IoC.Get<IEntityController>()?.Shutdown();
        }
    }
}
