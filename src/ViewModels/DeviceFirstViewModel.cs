/*
 * A dialog model for a device's first scan. The user can pick an e-reader model from a list
 * filtered by serial prefix and choose the books folder on the device's drive, then known book
 * files in that folder are copied into the local book directory with progress shown. ViewContext
 * tells the view which state to show: "Init", "SelectEReader", "Progress" or "Complete". Scan runs
 * ScanFilesFirst on a background task. Copy events from the QuickIO transfer service update
 * per-file and total progress and add each file to the library through DeviceService. After
 * starting the copy service, the scan counts file sizes, may scan collections, saves the
 * repository and sets a completion message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using AlfaReader.Core;
using Kindlian.Core;
using Kindlian.Data;
using Kindlian.Domain;
using Kindlian.Helpers;
using Kindlian.Services;
using Kindlian.Strings;
using Kindlian.Views;
using SchwabenCode.QuickIO;
using SchwabenCode.QuickIO.Transfer;
using SchwabenCode.QuickIO.Transfer.Events;

namespace Kindlian.ViewModels
{
    public class DeviceFirstViewModel : ChildDialogScreen
    {
        private Device device;
        private string serial;
        /// <summary>
        /// Holds the name of the view state; each change re-notifies every property so the view
        /// re-reads its bindings.
        /// </summary>
        private string viewContext;
        private EReader selectedEReader;
        private CollectionViewSource eReaders;
        private string title;
        private string completeMessage;
        private IList<QuickIOFileInfo> files;
        private double progress;
        /// <summary>
        /// Number of files found by the scan, set once before copying starts and used in the
        /// completion message.
        /// </summary>
        private int totalProgress;
        /// <summary>
        /// Number of files whose copy finished, raised by Observer_FileCopyFinished.
        /// </summary>
        private int totalProgressValue;
        private string filename;
        private readonly IKindlianRepository kindlianRepository;

        public Device Device
        {
            get { return this.device; }
            set { this.device = value; }
        }

        public string Name
        {
            get { return this.Device.Name; }
            set
            {
                this.Device.Name = value;
                this.NotifyOfPropertyChange(() => Name);
                // CanScan is derived from Name, so it is raised here so that the guard on Scan is
                // re-read.
                this.NotifyOfPropertyChange(() => CanScan);
            }
        }

        public string BooksPath
        {
            get { return this.Device.BooksPath; }
        }


        public string Serial
        {
            get { return serial; }
            set
            {
                serial = value;
                NotifyOfPropertyChange(()=>Serial);
                // Refreshing the view re-runs ERreaders_Filter against the new serial; EReaders
                // must already exist, which the constructor ensures.
                EReaders.View.Refresh();
            }
        }

        public string ViewContext
        {
            get => this.viewContext;
            set
            {
                this.viewContext = value;
                // An empty property name notifies all properties, so any binding that depends on
                // the state is refreshed.
                NotifyOfPropertyChange("");
            }
        }

        private void ScanFile()
        {
            
        }

        public DeviceFirstViewModel(Device device)
        {
            
            kindlianRepository = IoC.Get<IKindlianRepository>();
            this.Device = device;
            ViewContext = "Init";
            this.SelectedEReader = Device.EReader;
            // The filter is assigned after Source so that View exists to receive it.
            EReaders = new CollectionViewSource();
            EReaders.Source = KindlianRepository.EReaders;
            EReaders.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            EReaders.View.Filter = new Predicate<object>(ERreaders_Filter);
        }

        /// <summary>
        /// A blank serial shows every model; otherwise a model passes only when its SerialPrefix
        /// begins with the typed text, so typing "G0" keeps a prefix "G090" and drops "B00".
        /// </summary>
        private bool ERreaders_Filter(object obj)
        {
            
            if (string.IsNullOrWhiteSpace(Serial))
                return true;

            var item = obj as EReader;
            return item !=null && item.SerialPrefix.StartsWith(Serial);
        }

        public void SelectEReaderView()
        {
            ViewContext = "SelectEReader";
        }

        public EReader EReader
        {
            get { return this.Device.EReader; }
            set
            {
                this.Device.EReader = value;
                NotifyOfPropertyChange(() => EReader);
            }
        }

        public EReader SelectedEReader
        {
            get { return this.selectedEReader; }
            set
            {
                this.selectedEReader = value;
                // Notifies all properties at once, including the guards that depend on the
                // selection.
                NotifyOfPropertyChange("");

            }
        }

        public CollectionViewSource EReaders
        {
            get { return this.eReaders; }
            set { this.eReaders = value; }
        }

        /// <summary>
        /// Commits the choice only when a model is selected, then returns to "Init" in either case;
        /// the sync flags read through Device.EReader, so they are raised after the swap.
        /// </summary>
        public void SelectEReader()
        {
            if (SelectedEReader != null)
            {
                EReader = SelectedEReader;
                NotifyOfPropertyChange(() => IsCanSyncCollections);
                NotifyOfPropertyChange(() => IsSyncCollections);
            }

            ViewContext = "Init";
        }

        public void CancelSelect()
        {
            ViewContext = "Init";
            
        }

        public async void Scan()
        {
            // ScanFilesFirst runs on the thread pool, so its property changes are raised from that
            // thread.
            await Task.Factory.StartNew(ScanFilesFirst);
        }

        public bool CanScan
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Name);
            }
        }

        public string Title
        {
            get { return this.title; }
            set
            {
                this.title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        public void ScanFilesFirst()
        {
            
            Title = string.Format(Strings.Strings.ScaningDeviceddd, Device.Name);
            ViewContext = "Progress";
            QuickIOTransferFileCopyService fileCopyService = null;
            Exception ex = null;
            QuickIODirectoryInfo source = null;
            // Any failure while creating the folder, listing known files or building the copy
            // service is caught here; fileCopyService and Files then stay unset, which is why the
            // method returns before using them.
            try
            {
                if (!Directory.Exists(Device.BooksPath))
                    Directory.CreateDirectory(Device.BooksPath);
                
                source = new QuickIODirectoryInfo(new DirectoryInfo(Device.BooksPath));
                var targetPath = IOHelper.KindlianBookDirectory;
                var knownFiles = IOHelper.GetKindleFiles(source);
                fileCopyService = new QuickIOTransferFileCopyService(knownFiles, targetPath, 1, 3, true);
                Files = knownFiles.ToList();
                TotalProgress = Files.Count;
            }
            catch (Exception e)
            {
              ex = e;
            }

            if (ex != null)
            {
                // The message combines the localized text with the exception message on a new
                // line.
                CompleteMessage =Strings.Strings.CantScanDevice+ Environment.NewLine + "Error: " + ex.Message;
                ViewContext = "Complete";
                return;
            }

            fileCopyService.Observer.FileCopyProgress += OnFileCopyProgress;
            fileCopyService.Observer.FileCopyFinished += Observer_FileCopyFinished;
            fileCopyService.Observer.FileCopyError += ObserverOnFileCopyError;
            // Start is only called when at least one known file exists; with none, the rest of the
            // scan still runs.
            if (Files.Any())
            {
                fileCopyService.Start();
            }
            DeviceService.CountFileSizes(Device, source);
            // Collections are scanned only when the model supports syncing and the user has
            // enabled it.
            if(IsCanSyncCollections && IsSyncCollections)
                DeviceService.ScanCollections(Device);
            KindlianRepository.Save();
            // Picks the singular word unless more than one file was found, so 0 and 1 both use
            // "File"; the count shown is TotalProgress, the number found, not the number copied.
            var filesText = Files.Count > 1 ? Strings.Strings.Files : Strings.Strings.File;
            CompleteMessage = string.Format(Strings.Strings.ScanCompleteMessage, TotalProgress , filesText);

            ViewContext = "Complete";
        }

        private void ObserverOnFileCopyError(object sender, QuickIOTransferFileCopyErrorEventArgs e)
        {
            // Even after a copy error, a target file that exists is imported, so the book still
            // reaches the library; TotalProgressValue is not raised on this path.
            if (new QuickIOFileInfo(e.TargetPath).Exists)
            {
                ScanService.CopyKfxBook(e.SourcePath, e.TargetPath);
                    DeviceService.AddFileFromDeviceToLibrary(Device, e.SourcePath, e.TargetPath);
            }
        }

        private void Observer_FileCopyFinished(object sender, QuickIOTransferFileCopyFinishedEventArgs e)
        {
            // The counter is raised first, so DisplayTotalProgress shows the file as done before
            // it is registered.
            TotalProgressValue += 1;
                ScanService.CopyKfxBook(e.SourcePath, e.TargetPath);
                DeviceService.AddFileFromDeviceToLibrary(Device, e.SourcePath, e.TargetPath);
        }

        public bool IsSyncCollections
        {
            // Reads and writes go through Device.EReader, so replacing the model in SelectEReader
            // changes what these flags return.
            get { return Device.EReader.IsSyncCollections; }
            set
            {
                Device.EReader.IsSyncCollections = value;
                NotifyOfPropertyChange(()=> IsSyncCollections);
            }
        }

        public bool IsCanSyncCollections
        {
            get { return Device.EReader.IsCanSyncCollections; }
            set
            {
                Device.EReader.IsCanSyncCollections = value;
                NotifyOfPropertyChange(()=> IsCanSyncCollections);
            }
        }

        public string CompleteMessage
        {
            get => this.completeMessage;
            set
            {
                this.completeMessage = value;
                NotifyOfPropertyChange("");
            }
        }

        public IList<QuickIOFileInfo> Files
        {
            get { return this.files; }
            set { this.files = value; }
        }

        public double Progress
        {
            get { return this.progress; }
            set
            {
                this.progress = value;
                NotifyOfPropertyChange("Progress");
            }
        }

        public int TotalProgress
        {
            get { return this.totalProgress; }
            set
            {
                this.totalProgress = value;
                NotifyOfPropertyChange("TotalProgress");
            }
        }

        public int TotalProgressValue
        {
            get { return this.totalProgressValue; }
            set
            {
                this.totalProgressValue = value;
                NotifyOfPropertyChange("TotalProgressValue");
                // DisplayTotalProgress is derived from this value, so it is raised as well; with 3
                // finished of 10 found it formats 3 and 10 into the TotalFiles text.
                NotifyOfPropertyChange(() => DisplayTotalProgress);
            }
        }

        public string DisplayTotalProgress
        {
            get
            {

                return string.Format(Strings.Strings.TotalFiles, TotalProgressValue, TotalProgress);
            }
        }

        public string FileName
        {
            get { return this.filename; }
            set
            {
                this.filename = value;
                NotifyOfPropertyChange("FileName");
            }
        }

        public IKindlianRepository KindlianRepository
        {
            get { return this.kindlianRepository; }
        }

        private void OnFileCopyProgress(object sender, QuickIOTransferFileCopyProgressEventArgs e)
        {
            // Shows only the file name of the source path together with that file's copy
            // percentage.
            FileName =  new QuickIOFileInfo(e.SourcePath).Name;
            Progress = e.Percentage;
        }

       

        public void Skip()
        {
            // Leaves the dialog through the base class Cancel without scanning.
            Cancel();
        }

        public void Help()
        {
            // A failure to open the help page is written to the console and not rethrown.
            try
            {
                Process.Start("https://github.com/DrameVio/Kindlian/wiki/Getting-started-Kindlian");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);

            }
        }

        public async void SelectFolder(){
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog opens at the current books folder.
            dialog.SelectedPath = BooksPath;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK){
                // For "E:\documents" the root is "E:\", which is trimmed to "E:" and compared with
                // Device.Letter; on a match BookDirectory becomes "documents", stored relative to
                // the drive root.
                var root = Path.GetPathRoot(dialog.SelectedPath);
                if (Device.Letter == root.Trim(Path.DirectorySeparatorChar))
                    Device.BookDirectory = dialog.SelectedPath.Substring(root.Length);
                else{
                    await ShowMessage.ShowError("Seelecteed wrong directory");
                    return;
                }
                // Raised only after a match, so bindings re-read Device.BooksPath with the new
                // folder.
                NotifyOfPropertyChange(()=>this.BooksPath);
            }
        }
    }
}
