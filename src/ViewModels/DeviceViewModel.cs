/*
 * Wraps one Device for a WPF screen built on Caliburn.Micro, exposing its name, plug state,
 * collection-sync flags and book counts for binding, with change notifications so dependent flags
 * refresh together. User actions such as synchronizing, dropping books, editing, removing and
 * ejecting start here. Long work runs on a background task while IsBusy is true. Results reach
 * other view models as messages published on the event aggregator. The view model subscribes to
 * that aggregator when constructed and recounts its statistics when an UpdateStatistic message
 * arrives.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using Kindlian.Core;
using Kindlian.Data;
using Kindlian.Domain;
using Kindlian.Helpers;
using Kindlian.Services;
using Kindlian.Strings;
using Kindlian.USB;
using Kindlian.Views;
using MahApps.Metro.Controls.Dialogs;
using SchwabenCode.QuickIO;
using Application = System.Windows.Application;
using DragDrop = GongSolutions.Wpf.DragDrop.DragDrop;

#endregion

namespace Kindlian.ViewModels
{
  public class DeviceViewModel : Screen, IDropTarget, IHandle<Messages>
  {
    #region Constructors

    public DeviceViewModel(Device device)
    {
      // Subscribing lets Handle receive Messages; if IoC returns no aggregator, the
      // null-conditional skips subscription silently.
      IoC.Get<IEventAggregator>()?.Subscribe(this);
      Device = device;
      KindlianRepository = IoC.Get<IKindlianRepository>();
    }

    #endregion

    #region Properties, Indexers

    public IKindlianRepository KindlianRepository { get; private set; }

    public string Name
    {
      get { return Device.Name; }
      set
      {
        Device.Name = value;
        NotifyOfPropertyChange(() => Name);
      }
    }

    /// <summary>
    /// CanSynchronize and CanEject are derived from this flag, so both are notified here too;
    /// otherwise bound buttons would keep their old enabled state after plugging or unplugging.
    /// </summary>
    public bool IsUnplugged
    {
      get { return Device.IsUnplugged; }
      set
      {
        Device.IsUnplugged = value;
        NotifyOfPropertyChange(() => IsUnplugged);
        NotifyOfPropertyChange(() => CanSynchronize);
        NotifyOfPropertyChange(() => CanEject);
      }
    }

    public bool IsBusy
    {
      get { return isBusy; }
      set
      {
        isBusy = value;
        NotifyOfPropertyChange(() => IsBusy);
      }
    }

    public bool IsSyncCollections
    {
      get { return Device.EReader.IsSyncCollections; }
      set
      {
        Device.EReader.IsSyncCollections = value;
        NotifyOfPropertyChange(() => IsSyncCollections);
      }
    }

    public bool IsCanSyncCollections
    {
      get { return Device.EReader.IsCanSyncCollections; }
      set
      {
        Device.EReader.IsCanSyncCollections = value;
        NotifyOfPropertyChange(() => IsCanSyncCollections);
      }
    }

    /// <summary>
    /// Computed on every read from IsUnplugged, so it needs no backing field; CanEject reuses it.
    /// </summary>
    public bool CanSynchronize => !IsUnplugged;

    public DelegateCommand RemoveCommand => removeCommand ??
     (removeCommand = new DelegateCommand(RemoveMethod, CanRemove));

    public Device Device { get; set; }

    public DelegateCommand EditCommand => editCommand ??
     (editCommand = new DelegateCommand(EditMethod, CanEdit));

    #region UI

    public int AllBooksCount => Device.Books.Count();
    /// <summary>
    /// A book counts as uncategorized when none of its collections belongs to this device, e.g. a
    /// book whose only collection belongs to another device, or has a null Device, is counted here.
    /// </summary>
    public int UncatagarizedBooksCount => Device.Books.Count(b => !b.Collections.Any(c =>
      c.Device != null && c.Device.Equals(Device)));

    #endregion

    public bool CanEject => CanSynchronize;

    #endregion

    #region Private Methods

    /// <summary>
    /// Both counts are computed when read, so raising change notifications is enough to refresh the
    /// bound values.
    /// </summary>
    private void UpdateStatistic()
    {
      NotifyOfPropertyChange(() => AllBooksCount);
      NotifyOfPropertyChange(() => UncatagarizedBooksCount);
    }

    private bool CanRemove(object obj)
    {
      return true;
    }

    private void RemoveMethod(object obj)
    {
      Remove();
    }

    private bool CanEdit(object obj)
    {
      return true;
    }

    private void EditMethod(object obj)
    {
      Edit();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// The local handler runs after the dialog closes; only a positive DialogResult copies the
    /// edited name back through the Name setter and saves the repository.
    /// </summary>
    public async void Edit()
    {
      var vm = new EditDeviceViewModel(Device);

      void Vm_ViewClosingFinished(object o, EventArgs e)
      {
        if (vm.DialogResult)
        {
          Name = vm.Name;
          IoC.Get<IKindlianRepository>().Save();
        }
      }

      vm.ViewClosingFinished += Vm_ViewClosingFinished;
      await vm.Show(new EditDeviceView());
    }

    public async void Synchronize()
    {
      // Guards direct calls, since the method is public and may be invoked even when the button is
      // disabled.
      if (!CanSynchronize) return;
      IsBusy = true;
      // SynchronizeTask runs off the UI thread; IsBusy is cleared only after it completes.
      await Task.Factory.StartNew(SynchronizeTask);

      IsBusy = false;
    }

    /// <summary>
    /// Imports Kindle files from the device, then drops device books whose file no longer exists,
    /// iterating a ToList copy so removal does not disturb the enumeration. It then refreshes size
    /// figures, optionally scans collections and saves once before asking views to refresh.
    /// </summary>
    private void SynchronizeTask()
    {
      var dirInfo = new QuickIODirectoryInfo(Device.BooksPath);
      foreach (var fileInfo in IOHelper.GetKindleFiles(dirInfo))
      {
        DeviceService.CopyFileFromDeviceAndAddToLibrary(Device, fileInfo);
      }

      //Remove books that not exists in device file system
      foreach (var book in Device.Books.ToList())
        if (!KindlianRepository.CheckDeviceBookFileExists(Device, book).Item1)
          KindlianRepository.RemoveBookFromDevice(book, Device);

      // If no USB device matches the serial, the previously stored Size and FreeSpace are kept.
      var usbDevice = IoC.Get<IDeviceService>().GetUsbDeviceBySerial(Device.Serial);
      if (usbDevice != null)
      {
        Device.Size = usbDevice.Size;
        Device.FreeSpace = usbDevice.FreeSpace;
      }

      DeviceService.CountFileSizes(Device, dirInfo);

      // Collections are scanned only when the reader supports it and the user enabled it.
      if (IsCanSyncCollections && IsSyncCollections)
        DeviceService.ScanCollections(Device);

      KindlianRepository.Save();

      IoC.Get<IEventAggregator>().PublishOnUIThread(Messages.RefreshBooksView);
    }

    public async void Remove()
    {
      // Only an affirmative answer publishes DeleteDevice; the deletion itself is done by
      // whichever handler receives that message.
      var result = await ShowMessage.ShowQuestionMessage(Strings.Strings.DeleteDeviceQuest,
        string.Format(Strings.Strings.DeleteFromLibraryQuest4, Device.Name));
      if (result == MessageDialogResult.Affirmative)
        IoC.Get<IEventAggregator>()
          .PublishOnUIThread(new DeviceMessage(Messages.DeleteDevice, Device));
    }

    public void UncategarizedBooks()
    {
      UpdateButtonsState();
      // A null collection with this view model as source asks listeners to show this device's
      // uncategorized books.
      IoC.Get<IEventAggregator>().PublishOnUIThread(
        new CollectionMessage(Messages.UncategarizedBook, null, this));
    }

    public void AllBooks()
    {
      UpdateButtonsState();
      IoC.Get<IEventAggregator>().PublishOnUIThread(
        new CollectionMessage(Messages.SelectCollection, null, this));
    }

    public void ShowDeviceInfo()
    {
      IoC.Get<IEventAggregator>().PublishOnUIThread(
        new DeviceMessage(Messages.ShowDeviceInfo, Device));
    }

    private void UpdateButtonsState()
    {
    }

    public void DragOver(IDropInfo dropInfo)
    {
      if (IsUnplugged)
      {
        dropInfo.Effects = DragDropEffects.None;
        return;
      }
      // Dropping an item onto itself shows no effect.
      if (dropInfo.Data == dropInfo.TargetItem)
      {
        dropInfo.Effects = DragDropEffects.None;
        return;
      }
      dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
      // Move is offered only when the key state is exactly left button plus Shift; any other
      // combination, e.g. with Ctrl added, shows Copy.
      dropInfo.Effects = dropInfo.KeyStates == (DragDropKeyStates.LeftMouseButton |
       DragDropKeyStates.ShiftKey)
        ? DragDropEffects.Move
        : DragDropEffects.Copy;
    }

    /// <summary>
    /// The books view refresh is published only after the background drop work has finished.
    /// </summary>
    public async void Drop(IDropInfo dropInfo)
    {
      IsBusy = true;

      await Task.Factory.StartNew(() => DropAsync(dropInfo));
      IoC.Get<IEventAggregator>().PublishOnUIThread(Messages.RefreshBooksView);

      IsBusy = false;
    }

    public void DropAsync(IDropInfo dropInfo)
    {
      // The flag is true only when the key state equals ShiftKey alone, and is passed to the copy
      // calls.
      var isShiftKey = dropInfo.KeyStates == DragDropKeyStates.ShiftKey;
      // Stays null, so every copy below targets no collection.
      Collection collection = null;

      switch (dropInfo.Data)
      {
        case BookViewModel bookViewModel:
          DeviceService.CopyFileToDevice(Device, collection,
            bookViewModel.Book, bookViewModel.Book.FilePath, isShiftKey);
          break;
        // Every element is assumed to be a BookViewModel; Cast throws on any other element type.
        case List<object> bookViewModels:
          DeviceService.CopyFilesToDevice(Device, collection,
            bookViewModels.Cast<BookViewModel>().Select(b => b.Book), isShiftKey);
          break;
        case BookInfoViewModel bookInfoViewModel:
          DeviceService.CopyFileToDevice(Device, collection, bookInfoViewModel.Book.Book,
            bookInfoViewModel.Book.Book.FilePath, isShiftKey);
          break;
        default:
        {
          // Other data is treated as dropped files; an empty list returns early, and a null list
          // fails the null check, so neither reaches AddBooksTask.
          var fileList = IOHelper.GetFilesFromDropData(dropInfo.Data);
          if (!fileList?.Any() == true) return;
          if (fileList != null)
            IoC.Get<BooksViewModel>().AddBooksTask(fileList, this, false, null);
        }
          break;
      }
    }

    public void Handle(Messages message)
    {
      // Only UpdateStatistic is acted on; every other message is ignored.
      switch (message)
      {
        case Messages.UpdateStatistic:
          UpdateStatistic();
          break;
      }
    }

    public async void Eject()
    {
      var result = await ShowMessage.ShowQuestionMessage(Strings.Strings.EjectQuestion1,
        Strings.Strings.EjectQuestion);
      if (result != MessageDialogResult.Affirmative)
        return;

      // A failure to remove the drive is shown as an error dialog rather than propagated from the
      // async void method.
      try
      {
        RemoveDriveTools.RemoveDrive(Device.Letter);
      }
      catch (Exception e)
      {
        await ShowMessage.ShowError(e.Message, null);
      }
    }

    #endregion

    #region Fields

    private DelegateCommand removeCommand;
    private DelegateCommand editCommand;
    private CollectionViewModel selectedCollectionViewModel;
    private bool isBusy;

    #endregion
  }
}
