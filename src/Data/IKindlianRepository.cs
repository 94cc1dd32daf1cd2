/*
 * Declares the repository contract for loading, querying, adding, removing and saving books,
 * collections, devices and e-readers, with lookups that match books by file, path or name. Only
 * Books is an ObservableCollection, which raises change notifications; Collections, Devices and
 * EReaders are plain Collection<T>, which raise none.
 */
namespace Kindlian.Data
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Domain;
    using USB;

    /// <summary>
    /// Контракт по выборке, создания и удаления объектов модели 
    /// </summary>
    public interface IKindlianRepository
    {
        /// <summary>
        /// Коллекция всех Книг
        /// </summary>
        ObservableCollection<Book> Books { get; }

        /// <summary>
        /// Коллекция всех Директорий
        /// </summary>
        Collection<Collection> Collections { get; }

        /// <summary>
        /// Коллекция всех устройств
        /// </summary>
        Collection<Device> Devices { get; }

        Collection<EReader> EReaders { get; }

        EReader GetEReaderByPrefix(string serial);

        void Load();

        void AddBook(Book book);

        void RemoveBook(Book book);

        Book GetBookByPath(string path);

        Collection CreateAndAddCollectionByName(string name, Device device);

        Collection CloneCollection(Collection collection);
        /// <summary>
        /// This overload also takes a target Device, while the one above takes only the collection.
        /// </summary>
        Collection CloneCollection(Collection collection, Device device);

        void AddCollection(Collection collection, Device device);

        void RemoveCollection(Collection collection);

        /// <summary>
        /// isMove defaults to false, and callers using this interface type get that default even if
        /// an implementation declares a different one.
        /// </summary>
        void AddBookToCollection(Collection collection, Book book, bool isMove = false);
        void RemoveBookFromCollection(Book book, Collection collection);

        void Save();

        IEnumerable<Collection> GetLibraryCollections();

        IEnumerable<Book> GetLibraryBooks();

        Book CheckFileInLibrary(string file);
        Book CheckFilePathInLibrary(string filepath);
        IEnumerable<Device> GetDevices();
        Device GetDeviceBySerial(string serial);
        Book FindBookOnDeviceByPath(Device device, SchwabenCode.QuickIO.QuickIOFileInfo file);
        /// <summary>
        /// The result pairs a bool with a string, read through Item1 and Item2.
        /// </summary>
        Tuple<bool, string> CheckDeviceBookFileExists(Device device, Book book);
        Book CheckFileNameInLibrary(SchwabenCode.QuickIO.QuickIOFileInfo qfile);
        void AddBookToDevice(Device device, Collection collection, Book book, string path, bool isMove = false);
        void AddDevice(Device device);
        void RemoveBookFromDevice(Book book, Device device);
        void DeleteDevice(Device device);
        /// <summary>
        /// Returns a sequence, so a letter can match several devices or none.
        /// </summary>
        IEnumerable<Device> GetDeviceByLetter(string letter);
        Collection CheckUniqueCollectionName(Device device, string name);
        /// <summary>
        /// Batch form of AddBookToCollection, with the same false default for isMove.
        /// </summary>
        void AddBooksToCollection(Collection collection, IEnumerable<Book> books, bool isMove = false);
    }
}
