// Stand-in for MagpieUpdater.Services (Magpie updater, not served here): there is no update server, so a
// check only records that fact (System.Diagnostics.Trace) and does nothing else.
using System.Diagnostics;

namespace MagpieUpdater.Services
{
    public class AppInfo
    {
        public AppInfo(string appCastUrl, int subscribedChannel = 1)
        {
            AppCastUrl = appCastUrl;
            SubscribedChannel = subscribedChannel;
        }

        public string AppCastUrl { get; }

        public int SubscribedChannel { get; }

        public bool DisableMagpieBranding { get; set; }
    }

    public class Updater
    {
        private readonly AppInfo appInfo;

        /// <param name="debuggingInfoLogger">Ignored.</param>
        /// <param name="analyticsLogger">Ignored.</param>
        public Updater(AppInfo appInfo, object debuggingInfoLogger = null, object analyticsLogger = null)
        {
            this.appInfo = appInfo;
        }

        /// <summary>Never throws: traces that no update server is available and returns.</summary>
        public void ForceCheckInBackground(string appcastUrl = null, bool showDebuggingWindow = false)
        {
            Trace.TraceInformation("Update check skipped: no update server is available (appcast '{0}', channel {1}).",
                appcastUrl ?? appInfo?.AppCastUrl, appInfo?.SubscribedChannel);
        }
    }
}
