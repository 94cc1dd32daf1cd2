using System;
using System.IO;
using AlfaReader.ReaderService.Models;
using Caliburn.Micro;
using Kindlian.Controllers;
using Kindlian.Data;
using Kindlian.Domain;
using Kindlian.Helpers;
using Kindlian.Properties;
using Kindlian.Services;
using Xunit;

// IoC, the settings and the AppData folder are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kindlian.Tests
{
    /// <summary>
    /// A library in a temporary folder (AppData with the database, the library folder), joined as
    /// the bootstrapper joins the services below the UI.
    /// </summary>
    public sealed class TestLibrary : IDisposable
    {
        public TestLibrary()
        {
            Root = Path.Combine(Path.GetTempPath(), "kindlian-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Settings.Default.LibraryPath = Path.Combine(Root, "library");
            BookFactory.ThumbnailFolder = () => IOHelper.KindlianImageDirectory;
            Start();
        }

        public string Root { get; }

        public IKindlianRepository Repository => IoC.Get<IKindlianRepository>();

        /// <summary>
        /// Joins the services as a program start does and loads the library.
        /// </summary>
        public IKindlianRepository Start()
        {
            var container = new SimpleContainer();
            container.Singleton<IEventAggregator, EventAggregator>();
            container.Singleton<IEntityController, EntityController>();
            container.Singleton<IKindlianRepository, KindlianRepository>();
            container.Singleton<IScanService, ScanService>();
            container.Singleton<IDeviceService, DeviceService>();
            container.Singleton<IApplicationInfo, ApplicationInfo>();
            IoC.GetInstance = container.GetInstance;
            IoC.GetAllInstances = container.GetAllInstances;
            IoC.BuildUp = container.BuildUp;
            Repository.Load();
            return Repository;
        }

        /// <summary>
        /// Ends this start and begins a new one on the same folders.
        /// </summary>
        public IKindlianRepository Restart()
        {
            IoC.Get<IEntityController>().Shutdown();
            return Start();
        }

        /// <summary>
        /// Writes a file below Root and returns its full path.
        /// </summary>
        public string MakeFile(string relativePath, string content = "book")
        {
            var path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// A device in a folder below Root (its Letter), added to the repository as the program
        /// adds a plugged-in reader.
        /// </summary>
        public Device NewDevice(string serial, string name = "Kindle")
        {
            var device = new Device
            {
                Name = name,
                Serial = serial,
                Letter = Path.Combine(Root, "device-" + serial),
                Size = 1000,
                FreeSpace = 400,
                EReader = Repository.GetEReaderByPrefix(serial)
            };
            Directory.CreateDirectory(device.BooksPath);
            Repository.AddDevice(device);
            return device;
        }

        public void Dispose()
        {
            IoC.Get<IEntityController>().Shutdown();
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
