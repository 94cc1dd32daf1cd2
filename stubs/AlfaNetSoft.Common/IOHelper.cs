// Stand-in for AlfaNetSoft.Common (the maker's library, not served here): IOHelper.ProgramLibraryPath.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace AlfaNetSoft.Common
{
    public static class IOHelper
    {
        /// <summary>
        /// The program's own folder under the user's application data: ApplicationData\&lt;program
        /// name&gt;, the program name being the entry assembly's name (else the process name).
        /// Created when missing.
        /// </summary>
        public static string ProgramLibraryPath
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProgramName());
                Directory.CreateDirectory(path);
                return path;
            }
        }

        private static string ProgramName()
        {
            var name = Assembly.GetEntryAssembly()?.GetName().Name;
            if (string.IsNullOrEmpty(name))
            {
                using (var process = Process.GetCurrentProcess())
                {
                    name = process.ProcessName;
                }
            }
            return name;
        }
    }
}
