/*
 * Keeps a live list of attached USB disks and matches them to stored Device records by serial,
 * updating drive letters and unplugged flags when the service is built and on plug events, and
 * announcing devices on the UI thread through DeviceMessage. Static helpers measure per-type file
 * usage on a device, copy books between the library book directory and a device's book folder
 * asynchronously, and register each book with the device once its copy finishes. ScanCollections
 * rebuilds library collections from a JSON file at the device root, matching books by hash. The
 * repository and event aggregator come from IoC, and UsbDisks is state shared by the constructor
 * and the plug-event handler.
 */
using Caliburn.Micro;
using Kindlian.Core;
using Kindlian.Data;
using Kindlian.Domain;
using Kindlian.Helpers;
using Kindlian.USB;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SchwabenCode.QuickIO;
using SchwabenCode.QuickIO.Transfer;
using SchwabenCode.QuickIO.Transfer.Events;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using AlfaReader.Core.Helpers;

namespace Kindlian.Services
{
    public partial class DeviceService : IDeviceService, IHandle<ScanMessage>
    {
        /// <summary>
        /// Supplies the initial disk list and raises StateChanged; the handler is attached only at
        /// the end of the constructor.
        /// </summary>
        UsbManager manager;
        IKindlianRepository KindlianRepository;
        /// <summary>
        /// Filled from the manager at construction, then grown on Added and shrunk on Removed
        /// events.
        /// </summary>
        public UsbDiskCollection UsbDisks { get; set; }

        public DeviceService()
        {
            // The null-conditional call means construction still goes on when no aggregator is
            // registered; the service then gets no ScanMessage.
            IoC.Get<IEventAggregator>()?.Subscribe(this);

            KindlianRepository = IoC.Get<IKindlianRepository>();

            manager = new UsbManager();

            UsbDisks = manager.GetAvailableDisks();
            // A known device whose letter changed gets its letter, size and free space refreshed;
            // if the letter is unchanged, size and free space keep their stored values.
            foreach (var UsbDisk in UsbDisks)
            {
                var device = IoC.Get<IKindlianRepository>().GetDeviceBySerial(UsbDisk.Serial);
                if(device!=null && device.Letter != UsbDisk.Letter)
                {
                    device.Letter = UsbDisk.Letter;
                    device.Size = UsbDisk.Size;
                    device.FreeSpace = UsbDisk.FreeSpace;
                }
            }

            // A stored device counts as unplugged when no current disk shares its serial, e.g.
            // stored serials A and B with only A attached marks B unplugged.
            foreach (var device in KindlianRepository.Devices)
            {
                device.IsUnplugged = UsbDisks.FirstOrDefault(usb => usb.Serial.Equals(device.Serial)) == null;
            }
            // One save persists both the letter refresh and the unplugged flags.
            KindlianRepository.Save();

            // Subscribing after the initial sync means events are handled against an already
            // filled UsbDisks.
            manager.StateChanged += Manager_StateChanged;
        }

        private void Manager_StateChanged(UsbStateChangedEventArgs e)
        {
            var disk = e.Disk;
            if (disk == null)
                return;

            switch (e.State)
            {
                
                case UsbStateChange.Added:
                    
                    // A disk already listed by serial is not added twice, but CreateAndAddDevice
                    // still runs, so an AddDevice message is published either way.
                    if (UsbDisks.FirstOrDefault(d => d.Serial.Equals(disk.Serial)) == null)
                    {
                        UsbDisks.Add(disk);
                    }
                    CreateAndAddDevice(disk); break;
                
                case UsbStateChange.Removed:
                    
                    // Removal is matched by drive letter, comparing disk.Name with stored letters,
                    // because the serial is not used here; every matching device gets an
                    // UnplugDevice message.
                    foreach (var device in IoC.Get<IKindlianRepository>().GetDeviceByLetter(disk.Name))
                    {
                        IoC.Get<IEventAggregator>().PublishOnUIThread(new DeviceMessage(Messages.UnplugDevice, device));
                    }
                    var usb = UsbDisks.FirstOrDefault(d => d.Letter.Equals(disk.Name));
                    UsbDisks.Remove(usb);
                    break;
            }
        }

        public UsbDisk GetUsbDeviceBySerial(string serial)
        {
            // Returns null when UsbDisks is null or no disk has that serial.
            return UsbDisks?.FirstOrDefault(d => d.Serial.Equals(serial));
        }

        /// <summary>
        /// Returns the stored device for the serial, or a new Device built from the disk that is
        /// not added to the repository here; a null disk gives null.
        /// </summary>
        public Device CreateOrFindDevice(UsbDisk disk)
        {
            if (disk == null)
                return null;

            var device = KindlianRepository.GetDeviceBySerial(disk.Serial);
            if (device == null)
            {
                device = new Device()
                {
                    Name = disk.Volume,
                    Serial = disk.Serial,
                    Model = disk.Model,
                    Size = disk.Size,
                    FreeSpace = disk.FreeSpace,
                    Letter = disk.Letter,
                    EReader = KindlianRepository.GetEReaderByPrefix(disk.Serial),
                };
            }
            else
            {
                // A known device may come back at another drive letter.
                device.Letter = disk.Letter;
            }

            return device;
        }

        public void CreateAndAddDevice(UsbDisk disk)
        {
            var device = CreateOrFindDevice(disk);

            // The device is handed to UI-thread subscribers, which decide what to do with it.
            IoC.Get<IEventAggregator>().PublishOnUIThread(new DeviceMessage(Messages.AddDevice, device));

        }

        /// <summary>
        /// Each CalculateFileSize call walks the whole directory again, so this makes ten walks
        /// plus two per MOBI extension. Others is what remains of used space, e.g. size 8000, MOBI
        /// 1000, PDF 500, TXT 100, MUSIC 0, free 6000 gives 400.
        /// </summary>
        public static void CountFileSizes(Device device, QuickIODirectoryInfo quickIODirectoryInfo)
        {
            FilesTypeData fileSize = new FilesTypeData();
            fileSize.TXT = CalculateFileSize(quickIODirectoryInfo, IOHelper.TxtExtension).Item2;
            fileSize.TXTCount = CalculateFileSize(quickIODirectoryInfo, IOHelper.TxtExtension).Item1;

            // MOBI size and count sum over every extension in MobiFileExtensions.
            foreach (var item in IOHelper.MobiFileExtensions)
                fileSize.MOBI += CalculateFileSize(quickIODirectoryInfo, item).Item2;

            foreach (var item in IOHelper.MobiFileExtensions)
                fileSize.MOBICount += CalculateFileSize(quickIODirectoryInfo, item).Item1;

            fileSize.PDF = CalculateFileSize(quickIODirectoryInfo, IOHelper.PdfExtension).Item2;
            fileSize.PDFCount = CalculateFileSize(quickIODirectoryInfo, IOHelper.PdfExtension).Item1;

            fileSize.MUSIC = CalculateFileSize(quickIODirectoryInfo, ".mp3").Item2;
            fileSize.MUSICCount = CalculateFileSize(quickIODirectoryInfo, ".mp3").Item1;

            fileSize.Others = device.Size - fileSize.MOBI - fileSize.PDF - fileSize.TXT - fileSize.MUSIC - device.FreeSpace;

            device.FilesTypeData = fileSize;
        }

        /// <summary>
        /// Returns (file count, total bytes) for files whose extension equals filter ignoring case,
        /// so filter must include the dot, as in ".mp3". The query is lazy, so Count and Aggregate
        /// each enumerate the files; on an exception the error is shown and (0, 0) is returned.
        /// </summary>
        public static Tuple<int, ulong> CalculateFileSize(QuickIODirectoryInfo quickIODirectoryInfo, string filter)
        {
            Exception ExceptionToLog = null;

            try
            {
                IEnumerable<QuickIOFileInfo> fileInfoCollection = quickIODirectoryInfo
                .EnumerateFiles("*", IOHelper.SearchOption, QuickIOEnumerateOptions.SuppressAllExceptions)
                .Where(f => f.FullName != null && Path.GetExtension(f.FullName).ToLower() == filter.ToLower());

                return new Tuple<int, ulong>(fileInfoCollection.Count(), fileInfoCollection.Aggregate(0UL, (sum, f) => sum + f.Length));
            }
            catch (Exception ex)
            {
                ExceptionToLog = ex;

            }

            // The error is shown after the catch block, and only if one was caught.
            if (ExceptionToLog != null)
                ShowMessage.ShowError(ExceptionToLog.Message);

            return new Tuple<int, ulong>(0, 0);
        }


        public void ScanDevice()
        {
        }

        public void CopyFileToDevice()
        {

        }

        /// <summary>
        /// Looks the file up in the library by name; a known book is linked to the device without
        /// copying.
        /// </summary>
        public static void CopyFileFromDeviceAndAddToLibrary(Device device, QuickIOFileInfo qfile)
        {
            var repository = IoC.Get<IKindlianRepository>();

            var book = repository.CheckFileNameInLibrary(qfile);

            if (book == null)
            {

                // An unknown file is copied into the library book directory; the handler below
                // runs only when the copy completes, after this method may have returned.
                QuickIOTransferFileCopyService fileCopyService = new QuickIOTransferFileCopyService(qfile, IOHelper.KindlianBookDirectory, FileSystemEntryMode.Async, 3, true);
                fileCopyService.FileCopyFinished += (o, e) =>
                {

                    var target = new QuickIOFileInfo(e.TargetPath);

                    // The KFX companion step runs before scanning, taking the device-side source
                    // path and the library directory.
                    ScanService.CopyKfxBookDirectory(qfile.FullName, IOHelper.KindlianBookDirectory);

                    book = IoC.Get<IScanService>().ScanFile(target.FullName);

                    repository.AddBook(book);
                    repository.AddBookToDevice(device, null, book, qfile.FullName, false);

                };

                fileCopyService.Start();
            }

            repository.AddBookToDevice(device, null, book, qfile.FullName, false);
        }

        /// <summary>
        /// Copies nothing: targetFile is taken as the library copy and sourceFile as the device
        /// copy. A new book is scanned from the target; a known one has its FilePath pointed at the
        /// target, and the device link records the device-side path.
        /// </summary>
        public static void AddFileFromDeviceToLibrary(Device device, string sourceFile, string targetFile)
        {
            QuickIOFileInfo target = new QuickIOFileInfo(targetFile);
            QuickIOFileInfo qfile = new QuickIOFileInfo(sourceFile);

            var repository = IoC.Get<IKindlianRepository>();

            var book = repository.CheckFileNameInLibrary(qfile);

            if (book == null)
            {
                book = IoC.Get<IScanService>().ScanFile(target.FullName);
                repository.AddBook(book);
            }

            else if (book.FilePath != target.FullName)
            {
                book.FilePath = target.FullName;
            }

            repository.AddBookToDevice(device, null, book, qfile.FullName, false);
        }

        public static void CopyFileToDevice(Device device, Collection collection, string path, bool isMove)
        {
            var repository = IoC.Get<IKindlianRepository>();

            // The file is scanned and added to the library first when the path is not yet known,
            // so the overload below always receives a book.
            var book = repository.CheckFileInLibrary(path);
            if (book == null)
            {
                book = IoC.Get<IScanService>().ScanFile(path);
                repository.AddBook(book);
            }

            CopyFileToDevice(device, collection, book, path, isMove);

        }

        /// <summary>
        /// Each book is copied from its own FilePath; every copy starts on its own and may finish
        /// in any order.
        /// </summary>
        public static void CopyFilesToDevice(Device device, Collection collection, IEnumerable<Book> books, bool isMove = false)
        {
            foreach (var book in books)
            {
                CopyFileToDevice(device, collection, book, book.FilePath, isMove);
            }
        }

        /// <summary>
        /// A null book returns without copying. The try covers only setup and start; the completion
        /// handler runs later, outside it.
        /// </summary>
        public static void CopyFileToDevice(Device device, Collection collection, Book book, string path, bool isMove = false)
        {
            try
            {
                if (book == null)
                    return;

                var repository = IoC.Get<IKindlianRepository>();

                string targetFolder = device.BooksPath;

                QuickIOFileInfo source = new QuickIOFileInfo(path);

                QuickIOTransferFileCopyService fileCopyService = new QuickIOTransferFileCopyService(source, targetFolder, FileSystemEntryMode.Async, 3, true);
                fileCopyService.FileCopyFinished += (o, e) =>
                {
                    var target = new QuickIOFileInfo(e.TargetPath);


                    // The book is linked to the device at the path the copy actually produced,
                    // then saved before the KFX directory is copied.
                    repository.AddBookToDevice(device, collection, book, target.FullName, isMove);

                    repository.Save();

                    ScanService.CopyKfxBookDirectory(path, device.BooksPath);
                };

                fileCopyService.Start();
            }
            catch (Exception ex)
            {
                ShowMessage.ShowError(ex.Message);
            }
        }

        public void Handle(ScanMessage message)
        {

        }

        public static void ScanCollections(Device device)
        {
            // The file path is formed by joining the drive letter directly with the file name.
            var colFile = device.Letter + DeviceService.JsonCollectionFileName;

            if (File.Exists(colFile))
            {
                try
                {
                    var repository = IoC.Get<IKindlianRepository>();

                    dynamic cols = JsonConvert.DeserializeObject(File.ReadAllText(colFile));

                    foreach (JProperty line in cols)
                    {
                        // The collection name is the part of the property name before the first
                        // '@', e.g. "Fiction@abc" gives "Fiction"; a name without '@' is used
                        // whole.
                        var name = line.Name.Split('@').FirstOrDefault();

                        var hashBooks = line.Value["books"].Values<string>();
                        var kindleHashId = (string)line.Value["kindleHashId"];

                        Collection collection = null;
                        // The collection is created on the UI thread and assigned inside that
                        // call, then used right after it.
                        Execute.OnUIThread(() => collection = repository.CreateAndAddCollectionByName(name, null));

                        foreach (var hashBook in hashBooks)
                        {
                            // Hashes are matched to device books ignoring case; hashes with no
                            // device book are skipped and books already in the collection are not
                            // added again.
                            var db = device.DeviceBooks.FirstOrDefault(book => string.Compare(book.KindleHashValue, hashBook, StringComparison.OrdinalIgnoreCase) == 0);
                            if (db != null && !collection.Books.Contains(db.Book))
                            {
                                collection.Books.Add(db.Book);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any failure while reading or parsing shows its message and stops the
                    // remaining collections.
                    ShowMessage.ShowError(ex.Message);
                }


            }
        }

    }

}
