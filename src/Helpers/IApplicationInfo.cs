/*
 * Read-only contract exposing the application's identity, version, install paths and window titles
 * as strings; each implementation decides where every value comes from.
 */
namespace Kindlian.Helpers
{
    public interface IApplicationInfo
    {
        string ProductName { get; }

        string Version { get; }

        string Company { get; }

        string Copyright { get; }

        string ApplicationPath { get; }

        string AppId { get; }

        string StartupPath { get; }

        string Title { get; }

        string TitleVersion { get; }
    }
}
