using Caliburn.Micro;
using Kindlian.ViewModels;
using System;
using System.IO;
using System.Reflection;

namespace Kindlian.Helpers
{
    public class ApplicationInfo : IApplicationInfo
    {
        /// <summary>
        /// Each value has a separate flag rather than a null check, so an empty-string or null
        /// result is also remembered and never looked up again.
        /// </summary>
        private string productName;
        private bool productNameCached;
        private string version;
        private bool versionCached;
        private string company;
        private bool companyCached;
        private string copyright;
        private bool copyrightCached;
        private string applicationPath;
        private bool applicationPathCached;
        private string appId;
        private bool appIdCached;

        public string ProductName
        {
            get
            {
                if (!productNameCached)
                {
                    // GetEntryAssembly can return null, for example when the code runs without a
                    // managed entry point; every such case falls back to an empty string.
                    Assembly assembly = Assembly.GetEntryAssembly();
                    if (assembly != null)
                    {
                        AssemblyProductAttribute attribute = (AssemblyProductAttribute)
                            Attribute.GetCustomAttribute(assembly,
                            typeof(AssemblyProductAttribute));
                        // A missing AssemblyProduct attribute yields an empty string rather than
                        // null.
                        productName = attribute != null ? attribute.Product : "";
                    }
                    else
                    {
                        productName = "";
                    }
                    productNameCached = true;
                }
                return productName;
            }
        }

        public string Version
        {
            get
            {
                if (!versionCached)
                {
                    Assembly assembly = Assembly.GetEntryAssembly();
                    if (assembly != null)
                    {
                        version = assembly.GetName().Version.ToString();
                    }
                    else
                    {
                        version = "";
                    }
                    versionCached = true;
                }
                return version;
            }
        }

        public string Company
        {
            get
            {
                if (!companyCached)
                {
                    Assembly assembly = Assembly.GetEntryAssembly();
                    if (assembly != null)
                    {
                        AssemblyCompanyAttribute attribute = (AssemblyCompanyAttribute)
                            Attribute.GetCustomAttribute(assembly,
                            typeof(AssemblyCompanyAttribute));
                        company = attribute != null ? attribute.Company : "";
                    }
                    else
                    {
                        company = "";
                    }
                    companyCached = true;
                }
                return company;
            }
        }


        public string Copyright
        {
            get
            {
                if (!copyrightCached)
                {
                    Assembly assembly = Assembly.GetEntryAssembly();
                    if (assembly != null)
                    {
                        AssemblyCopyrightAttribute attribute = (AssemblyCopyrightAttribute)
                            Attribute.GetCustomAttribute(assembly,
                            typeof(AssemblyCopyrightAttribute));
                        copyright = attribute != null ? attribute.Copyright : "";
                    }
                    else
                    {
                        copyright = "";
                    }
                    copyrightCached = true;
                }
                return copyright;
            }
        }

        public string ApplicationPath
        {
            get
            {
                if (!applicationPathCached)
                {
                    Assembly assembly = Assembly.GetEntryAssembly();
                    // Only the directory of the entry assembly's file is kept, so a location of
                    // a\b\App.exe gives a\b.
                    applicationPath = assembly != null
                        ? Path.GetDirectoryName(assembly.Location) : "";
                    applicationPathCached = true;
                }
                return applicationPath;
            }
        }

        public string AppId
        {
            get
            {
                if (!appIdCached)
                {
                    // Derived from the full executable path in StartupPath; a location of a\b\My
                    // App.exe yields "My App" here.
                    string s = Path.GetFileNameWithoutExtension(StartupPath);
                    if (!String.IsNullOrEmpty(s))
                    {
                        // Spaces become "Alfa", so "My App" gives "MyAlfaApp". When the file name
                        // is empty, appId is left null, and because the flag is still set, null is
                        // returned on every later read.
                        appId = s.Replace(" ", "Alfa");
                    }
                    appIdCached = true;
                }
                return appId;
            }
        }

        string startupPath;
        private bool startupPathCashed;
        public string StartupPath
        {
            get
            {
                if (!startupPathCashed)
                {
                    // Holds the full path including the file name, unlike ApplicationPath, which
                    // keeps only the directory.
                    startupPath = Assembly.GetEntryAssembly().Location;
                    startupPathCashed = true;
                }
                return startupPath;
            }
        }

        public string Title
        {
            get
            {
                // The OptionsViewModel is resolved from the container on every read, so changes to
                // the trial state show up immediately. It must be registered before Title is used.
                // With a product name of App, the result is "App [TRIAL]" in trial mode and "App"
                // otherwise.
                return IoC.Get<OptionsViewModel>().IsTrial
                    ? ProductName + " [TRIAL]" : (ProductName ?? "");
            }
        }

        public string TitleVersion
        {
            get
            {
                return IoC.Get<OptionsViewModel>().IsTrial
                    ? ProductName + " [TRIAL] " + Version
                    : ProductName + " " + Version;
            }
        }
    }
}
