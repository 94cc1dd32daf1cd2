/*
 * Declares a scan service that scans, copies from a source directory, and turns one file path into
 * a Book.
 */
using Kindlian.Controllers;
using Kindlian.Data;
using Kindlian.Domain;
using Kindlian.ViewModels;
using Caliburn.Micro;
using SchwabenCode.QuickIO;
using Message = Kindlian.Core.Messages;
using MahApps.Metro.Controls.Dialogs;

namespace Kindlian.Services
{
    public interface IScanService
    {
        void Scan();
        void Copy(string sourceDirectory);
        Book ScanFile(string filepath);
    }
}
