/*
 * Keeps the application's library books, devices, e-reader models and collections in memory on top
 * of an Entity Framework context, and offers the lookups and edits the rest of the program uses.
 * Load must run first: it takes the context from the IoC-registered entity controller, bulk-loads
 * every table with its related rows, inserts any e-reader models missing from a fixed table, and
 * saves. The Devices, EReaders, Books and Collections properties expose the context's Local
 * collections, so adds and removes made through them change tracked entities directly, and nothing
 * is persisted until Save. A book on a device is recorded as a DeviceBook entry holding a path
 * relative to the device's Letter and a hash of that path. Collections with no Device form the
 * library; the others belong to one device.
 */
using Caliburn.Micro;
using Kindlian.Controllers;
using Kindlian.Core;
using Kindlian.Domain;
using Kindlian.Helpers;
using Kindlian.Services;
using Kindlian.Virtual;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BookCollection = Kindlian.Domain.Collection;

namespace Kindlian.Data
{
	public class KindlianRepository : IKindlianRepository
	{
		#region Fields

		/// <summary>
		/// Set only by Load, which takes it from the entity controller; before Load it is null, and
		/// the collection properties then return null.
		/// </summary>
		private KindlianContext kindlianContext;
		/// <summary>
		/// Running counter for the e-reader table; each AddEReader call uses it and then increments
		/// it, whether or not it inserts a row.
		/// </summary>
		private int number;

		/// <summary>
		/// Caches of the context's Local collections, filled on first property access and then kept
		/// for the life of the repository.
		/// </summary>
		private Collection<Device> devices;
		private Collection<EReader> eReaders;
		private ObservableCollection<Book> books;
		private Collection<BookCollection> collections;

		/// <summary>
		/// Guards Dispose so the context is disposed at most once.
		/// </summary>
		private bool disposed;

		#endregion

		public KindlianRepository()
		{
			// Starts at 1, so the first row of the AddEReaders table gets Number 1, the second
			// gets 2, and so on.
			number = 1;
		}

		#region Load

		/// <summary>
		/// Must run before any member that reads the collections, because the context only exists
		/// after this call.
		/// </summary>
		public void Load()
		{
			var entityController = IoC.Get<IEntityController>();
			entityController.Initialize();

			kindlianContext = entityController.KindlianContext;
			// Change detection is off during the bulk loads and the inserts below, so Entity
			// Framework does not scan tracked entities on every Load and Add call. It is switched
			// back on before returning so that later edits through the Local collections are
			// tracked.
			kindlianContext.Configuration.AutoDetectChangesEnabled = false;

			// Each Load pulls the whole table into the context, and the Includes fetch the related
			// rows; the Local collections behind the properties hold only what is loaded here.
			kindlianContext.Books.Load();
			kindlianContext.Collections.Include(c => c.Device).Include(c => c.Books).Load();
			kindlianContext.Devices.Include(d => d.Collections).Include(d => d.DeviceBooks).Include(d => d.EReader).Load();
			kindlianContext.EReaders.Include(r => r.Device).Include(r => r.Image).Load();

			// Inserts the e-reader rows the database lacks; AddEReaders saves before returning, so
			// those rows are persisted during Load.
			AddEReaders();

			kindlianContext.Configuration.AutoDetectChangesEnabled = true;
		}

		/// <summary>
		/// Fixed table of models: each call gives a serial prefix, display name, year, resource
		/// image name and, for some rows, the sync flag. Rows are matched by prefix, so only
		/// prefixes not yet stored are inserted. Order matters because a row's position sets its
		/// Number: the third call (Prefixes.K2) gets Number 3 if it is newly added.
		/// </summary>
		private void AddEReaders()
		{
			AddEReader(Prefixes.T1, Names.Kindle_T1, Years.Y2007, ImageNames.Kindle_T1);
			AddEReader(Prefixes.T1_2, Names.Kindle_T1, Years.Y2007, ImageNames.Kindle_T1);
			AddEReader(Prefixes.K2, Names.Kindle_K2, Years.Y2009, ImageNames.Kindle_K2);
			AddEReader(Prefixes.K2_2, Names.Kindle_Keyboard, Years.Y2009, ImageNames.Kindle_K2);
			AddEReader(Prefixes.K3, Names.Kindle_DX, Years.Y2009, ImageNames.Kindle_Keyboard);
			AddEReader(Prefixes.K3_2, Names.Kindle_Touch, Years.Y2010, ImageNames.Kindle_Keyboard);
			AddEReader(Prefixes.DX, Names.Kindle_ST1_37, Years.Y2010, ImageNames.Kindle_DX);
			AddEReader(Prefixes.K4, Names.Kindle_ST1_38, Years.Y2010, ImageNames.Kindle_Touch, true);
			AddEReader(Prefixes.ST1_37, Names.Kindle_ST1_39, Years.Y2010, ImageNames.Kindle_Touch, true);
			AddEReader(Prefixes.ST1_38, Names.Kindle_ST1_3B, Years.Y2010, ImageNames.Kindle_Touch, true);
			AddEReader(Prefixes.ST1_39, Names.Kindle_ST1_3E, Years.Y2010, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.ST1_3B, Names.Kindle_ST1_3F, Years.Y2011, ImageNames.Kindle_ST1_38, true);
			AddEReader(Prefixes.ST1_3E, Names.Kindle_ST1_40, Years.Y2011, ImageNames.Kindle_ST1_40);
			AddEReader(Prefixes.ST1_3F, Names.Kindle_ST1_41, Years.Y2011, ImageNames.Kindle_ST1_40);
			AddEReader(Prefixes.ST1_40, Names.Kindle_ST1_42, Years.Y2011, ImageNames.Kindle_ST1_40);
			AddEReader(Prefixes.ST1_41, Names.Kindle_ST1_43, Years.Y2012, ImageNames.Kindle_ST1_41);
			AddEReader(Prefixes.ST1_42, Names.Kindle_T1_3, Years.Y2012, ImageNames.Kindle_ST1_41, true);
			AddEReader(Prefixes.ST1_43, Names.Kindle_T1_3, Years.Y2012, ImageNames.Kindle_ST1_41, true);
			AddEReader(Prefixes.T1_3, Names.Kindle_T1_4, Years.Y2012, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.T1_4, Names.Kindle_T1_5, Years.Y2012, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.T1_5, Names.Kindle_T1_5B, Years.Y2012, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.T1_5B, Names.Kindle_T1_5C, Years.Y2012, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.T1_5C, "Kindle Basic UK 5th Gen", Years.Y2012, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.T1_5D, Names.Kindle_T1_5E, Years.Y2012, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.T1_5E, Names.Kindle_T1_5F, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.T1_5F, Names.Kindle_T1_5F, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.T1_6, Names.Kindle_T1_6, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.T1_7, Names.Kindle_T1_6, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.T1_8, Names.Kindle_T1_7, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.PW, Names.Kindle_T1_7, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.PW2_1, Names.Kindle_2019, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.PW2_2, Names.Kindle_2019, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.PW3, Names.Kindle_Paperwhite, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.PW4, Names.Kindle_Paperwhite, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.V1_1, Names.Kindle_Paperwhite_4G_Wi, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.V1_2, Names.Kindle_Paperwhite_4G_Wi, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.KO_1, Names.Kindle_Paperwhite_4, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.KO_2, Names.Kindle_Paperwhite_4, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.KO_3, Names.Kindle_Voyage, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.KS_1, Names.Kindle_Voyage, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.KS_2, Names.Kindle_Voyage_2, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.Fire_1, Names.Kindle_Voyage_2, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.Fire_2, Names.Kindle_Oasis, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.Fire_3, Names.Kindle_Oasis, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.Fire_8B, Names.Kindle_Oasis_3, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.Fire_4, Names.Kindle_Oasis_3, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.Fire_9, Names.Kindle_Fire, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.Fire_5, Names.Kindle_Fire, Years.Y2013, ImageNames.Kindle_ST1_37);
			AddEReader(Prefixes.Fire_10, Names.Kindle_Fire_HD_7, Years.Y2014, ImageNames.Kindle_ST1_42);
			AddEReader(Prefixes.Fire_11, Names.Kindle_Fire_HD_7, Years.Y2014, ImageNames.Kindle_ST1_42);
			AddEReader(Prefixes.Fire_6, Names.Kindle_Fire_HD_8_9, Years.Y2014, ImageNames.Kindle_ST1_42);
			AddEReader(Prefixes.Fire_12b, Names.Kindle_Fire_HD_8_9, Years.Y2014, ImageNames.Kindle_ST1_42);
			AddEReader(Prefixes.Fire_12, Names.Kindle_Fire_HD_8_9_2, Years.Y2014, ImageNames.Kindle_T1_3);
			AddEReader(Prefixes.Fire_12a, Names.Kindle_Fire_HD_8_9_2, Years.Y2014, ImageNames.Kindle_T1_3);
			AddEReader(Prefixes.Fire_7, Names.Kindle_Fire_HD_HDX_8_9_2014, Years.Y2014, ImageNames.Kindle_T1_3);
			AddEReader(Prefixes.Fire_13, Names.Kindle_Fire_HD_HDX_8_9_2014, Years.Y2014, ImageNames.Kindle_T1_3);
			AddEReader(Prefixes.Fire_13a, Names.Kindle_Fire_HDX_8_9_2, Years.Y2014, ImageNames.Kindle_T1_3);
			AddEReader(Prefixes.Fire_7b, Names.Kindle_Fire_HDX_8_9_2, Years.Y2014, ImageNames.Kindle_T1_3);
			AddEReader(Prefixes.Fire_7c, Names.Kindle_Fire_HD_HDX_2015, Years.Y2014, ImageNames.Kindle_T1_3);
			AddEReader(Prefixes.Model_60, Names.Kindle_Fire_HDX_8_9_3, Years.Y2014, ImageNames.Kindle_T1_3);
			AddEReader(Prefixes.Model_61, Names.Kindle_Fire_HDX_8_9_3T, Years.Y2015, ImageNames.Kindle_T1_5);
			AddEReader(Prefixes.Model_62, Names.Kindle_Fire_HD_HDX_2016, Years.Y2015, ImageNames.Kindle_T1_5);
			AddEReader(Prefixes.Model_63, Names.Kindle_Fire_HDX_8_9_4T, Years.Y2015, ImageNames.Kindle_T1_5);
			AddEReader(Prefixes.Model_64, Names.Kindle_Fire_HDX_8_9_4, Years.Y2015, ImageNames.Kindle_T1_5);
			AddEReader(Prefixes.Model_65, Names.Kindle_Fire_HDX_8_9_4P, Years.Y2015, ImageNames.Kindle_T1_5);
			AddEReader(Prefixes.Model_66, Names.Kindle_Fire_HD_HDX_2017, Years.Y2015, ImageNames.Kindle_T1_5);
			AddEReader(Prefixes.Model_67, Names.Kindle_Fire_HD_10_7, Years.Y2015, ImageNames.Kindle_2019);
			AddEReader(Prefixes.Model_68, Names.Kindle_Fire_HD_10_7P, Years.Y2015, ImageNames.Kindle_2019);
			AddEReader(Prefixes.Model_69, Names.Kindle_Fire_HD_HDX_2018, Years.Y2016, ImageNames.Kindle_2019);
			AddEReader(Prefixes.Model_70, Names.Kindle_Fire_HD_HDX_2018, Years.Y2016, ImageNames.Kindle_2019);
			AddEReader(Prefixes.Model_71, Names.Kindle_Fire_HD_HDX_2019, Years.Y2016, ImageNames.Kindle_2019);
			AddEReader(Prefixes.Model_72, Names.Model_72, Years.Y2016, ImageNames.Kindle_2019);
			AddEReader(Prefixes.Model_73, Names.Model_73, Years.Y2017, ImageNames.Kindle_Paperwhite);
			AddEReader(Prefixes.Model_74, Names.Model_74, Years.Y2017, ImageNames.Kindle_Paperwhite);
			AddEReader(Prefixes.Model_75, Names.Model_75, Years.Y2017, ImageNames.Kindle_Paperwhite);
			AddEReader(Prefixes.Model_76, Names.Model_76, Years.Y2017, ImageNames.Kindle_Paperwhite);
			AddEReader(Prefixes.Model_77, Names.Model_77, Years.Y2017, ImageNames.Kindle_Paperwhite);
			AddEReader(Prefixes.Model_78, Names.Model_78, Years.Y2017, ImageNames.Kindle_Paperwhite);
			AddEReader(Prefixes.Model_79, Names.Model_79, Years.Y2017, ImageNames.Kindle_Paperwhite_2);
			AddEReader(Prefixes.Model_80, Names.Model_80, Years.Y2017, ImageNames.Kindle_Paperwhite_2);
			AddEReader(Prefixes.Model_81, Names.Model_81, Years.Y2018, ImageNames.Kindle_Paperwhite_3);
			AddEReader(Prefixes.Model_82, Names.Model_82, Years.Y2018, ImageNames.Kindle_Paperwhite_4);
			AddEReader(Prefixes.Model_83, Names.Model_83, Years.Y2016, ImageNames.Kindle_Voyage);
			AddEReader(Prefixes.Model_84, Names.Model_84, Years.Y2016, ImageNames.Kindle_Voyage);
			AddEReader(Prefixes.Model_85, Names.Model_85, Years.Y2016, ImageNames.Kindle_Voyage);
			AddEReader(Prefixes.Model_86, Names.Model_86, Years.Y2016, ImageNames.Kindle_Voyage);
			AddEReader(Prefixes.Model_87, Names.Model_87, Years.Y2016, ImageNames.Kindle_Voyage);
			AddEReader(Prefixes.Model_88, Names.Model_88, Years.Y2016, ImageNames.Kindle_Oasis);
			AddEReader(Prefixes.Model_89, Names.Model_89, Years.Y2016, ImageNames.Kindle_Oasis);
			AddEReader(Prefixes.Model_90, Names.Model_90, Years.Y2019, ImageNames.Kindle_Voyage);
			AddEReader(Prefixes.Model_91, Names.Model_91, Years.Y2019, ImageNames.Kindle_Voyage);
			AddEReader(Prefixes.Model_92, Names.Model_92, Years.Y2019, ImageNames.Kindle_Voyage);
			AddEReader(Prefixes.Model_93, Names.Model_93, Years.Y2019, ImageNames.Kindle_Voyage);
			AddEReader(Prefixes.Model_94, Names.Model_94, Years.Y2019, ImageNames.Kindle_Voyage);
			AddEReader(Prefixes.Model_95, Names.Model_95, Years.Y2018, ImageNames.Kindle_Oasis_2);
			AddEReader(Prefixes.Model_96, Names.Model_96, Years.Y2018, ImageNames.Kindle_Oasis_2);
			AddEReader(Prefixes.Model_97, Names.Model_97, Years.Y2018, ImageNames.Kindle_Oasis_2);
			AddEReader(Prefixes.Model_98, Names.Model_98, Years.Y2018, ImageNames.Kindle_Oasis_2);
			AddEReader(Prefixes.Model_99, Names.Model_99, Years.Y2018, ImageNames.Kindle_Oasis_2);
			AddEReader(Prefixes.Model_100, Names.Model_100, Years.Y2007, ImageNames.Kindle_Oasis_Chrome);
			AddEReader(Prefixes.Model_101, Names.Model_101, Years.Y2007, ImageNames.Kindle_Oasis_Chrome);
			AddEReader(Prefixes.Model_102, Names.Model_102, Years.Y2007, ImageNames.Kindle_Fire);
			AddEReader(Prefixes.Model_103, Names.Model_103, Years.Y2007, ImageNames.Kindle_Fire);
			AddEReader(Prefixes.Model_104, Names.Model_104, Years.Y2007, ImageNames.Kindle_Fire_HD_7);
			AddEReader(Prefixes.Model_105, Names.Model_105, Years.Y2007, ImageNames.Kindle_Fire_HD_7);
			AddEReader(Prefixes.Model_106, Names.Model_106, Years.Y2007, ImageNames.Kindle_Fire_HD_7);
			AddEReader(Prefixes.Model_107, Names.Model_107, Years.Y2007, ImageNames.Kindle_Fire_HD_7);
			AddEReader(Prefixes.Model_108, Names.Model_108, Years.Y2013, ImageNames.Kindle_Fire_HD_8);
			AddEReader(Prefixes.Model_109, Names.Model_109, Years.Y2013, ImageNames.Kindle_Fire_HD_8);
			AddEReader(Prefixes.Model_110, Names.Model_110, Years.Y2013, ImageNames.Kindle_Fire_HD_8_2);
			AddEReader(Prefixes.Model_111, Names.Model_111, Years.Y2014, ImageNames.Model_111);
			AddEReader(Prefixes.Model_112, Names.Model_112, Years.Y2015, ImageNames.Model_112);
			AddEReader(Prefixes.Model_113, Names.Model_112, Years.Y2016, ImageNames.Model_112);
			AddEReader(Prefixes.Model_114, Names.Model_114, Years.Y2019, ImageNames.Model_112);
			AddEReader(Prefixes.Model_115, Names.Model_115, Years.Y2019, ImageNames.Model_115);

			// One Save persists every inserted row and publishes the statistics update.
			Save();
		}

		#endregion

		#region Repository

		#region Сериен номер на се-ридър

		private void AddEReader(string prefix, string name, string year, string imageName, bool isSync=false)
		{
			// Looks up an existing row by exact prefix; a found row is left as it is, so changing
			// a name, year or image in the table does not update rows already stored.
			var eReader = kindlianContext.EReaders.FirstOrDefault(r => prefix == r.SerialPrefix);

			if (eReader == null)
			{
				// A new row is built from the arguments; isSync sets both IsCanSyncCollections and
				// IsSyncCollections, so models flagged true start with collection sync switched
				// on.
				var reader = new EReader
				{
					SerialPrefix = prefix,
					Name = name,
					Year = year,
					Number = number,
					IsKindle = true,
					IsCanSyncCollections = isSync,
					IsSyncCollections = isSync
				};
				// The image bytes come from the application resources, under MESSAGES.RES_KEY
				// followed by the image name.
				var image = new Image
				{
					ImageByte = IOHelper.GetImageFromResources(string.Concat(MESSAGES.RES_KEY, imageName))
				};

				reader.Image = image;
				kindlianContext.EReaders.Add(reader);
			}

			// Incremented even when the prefix already exists, so within one Load the Number
			// equals the row's position in the table, not the count of inserted rows.
			number++;
		}

		public EReader GetEReaderByPrefix(string serial)
		{
			// Matches the serial against every known prefix, ignoring case, and orders by prefix
			// length so the most specific prefix wins. With prefixes "AB" and "ABC" and serial
			// "abc123", both match and "ABC" is chosen. A null or blank serial matches nothing.
			var ereaders = EReaders.Where(r => !string.IsNullOrWhiteSpace(serial) && serial.ToUpper().StartsWith(r.SerialPrefix.ToUpper())).OrderByDescending(r => r.SerialPrefix.Length);
			var ereader = ereaders.FirstOrDefault();
			// With no match, falls back to the first e-reader in the Local collection; the result
			// is null only when no e-readers are loaded.
			return ereader ?? EReaders.FirstOrDefault();
		}

		#endregion
		
		/// <summary>
		/// Returns null before Load has set the context, and afterwards the same Local collection
		/// instance on every call. In Entity Framework, adding to or removing from a Local
		/// collection adds or deletes the entity in the context.
		/// </summary>
		public Collection<Device> Devices
		{
			get
			{
				if (devices == null && kindlianContext != null)
				{
					devices = kindlianContext.Devices.Local;
				}
				return devices;
			}
		}

		public Collection<EReader> EReaders
		{
			get
			{
				if (eReaders == null && kindlianContext != null)
				{
					eReaders = kindlianContext.EReaders.Local;
				}
				return eReaders;
			}
		}

		public ObservableCollection<Book> Books
		{
			get
			{
				if (books == null && kindlianContext != null)
				{
					books = kindlianContext.Books.Local;
				}
				return books;
			}
		}

		public Collection<BookCollection> Collections
		{
			get
			{
				if (collections == null && kindlianContext != null)
				{
					collections = kindlianContext.Collections.Local;
				}
				return collections;
			}
		}

		/// <summary>
		/// Library collections are those with no Device; device collections live in the same set
		/// but are filtered out here.
		/// </summary>
		public IEnumerable<BookCollection> GetLibraryCollections()
		{
			return Collections.Where(c => c.Device == null);
		}

		/// <summary>
		/// The whole Books set is the library; copies on a device are tracked as DeviceBook
		/// entries, not as separate books.
		/// </summary>
		public IEnumerable<Book> GetLibraryBooks()
		{
			return Books;
		}

		public IEnumerable<Device> GetDevices()
		{
			return Devices;
		}

		#endregion

		#region Add, Remove

		/// <summary>
		/// The Contains check keeps the book from being added twice; the added book stays pending
		/// in the context until Save.
		/// </summary>
		public void AddBook(Book book)
		{
			if (!Books.Contains(book))
			{
				Books.Add(book);
			}
		}

		public void AddBookToCollection(BookCollection collection, Book book, bool isMove = false)
		{
			if (isMove)
			{
				// With isMove, the book first leaves every library collection it belongs to, so it
				// ends up only in the target; device collections are not touched. ToList takes a
				// snapshot first, because removing the book from a collection's Books can change
				// book.Collections while it is being enumerated.
				var bookCollections = book.Collections.Where(c => c.Device == null).ToList();
				foreach (var bookCollection in bookCollections)
				{
					bookCollection.Books.Remove(book);
				}
			}

			// Skipped when the book is already there, so repeated calls leave a single entry.
			if (!collection.Books.Contains(book))
			{
				collection.Books.Add(book);
			}
		}

		public void AddBooksToCollection(BookCollection collection, IEnumerable<Book> books, bool isMove = false)
		{
			foreach (var book in books)
			{
				// Runs AddBookToCollection on each book in turn; books is enumerated once.
				AddBookToCollection(collection, book, isMove);
			}
		}

		public void RemoveBook(Book book)
		{
			if (Books.Contains(book))
			{
				// Removing the book from the Local set deletes its row on the next Save.
				Books.Remove(book);
			}
		}

		public Book GetBookByPath(string path)
		{
			// Exact path match that ignores case; SingleOrDefault throws if two books have paths
			// that differ only in case.
			return Books.SingleOrDefault(b => string.Compare(b.FilePath, path, StringComparison.InvariantCultureIgnoreCase) == 0);
		}

		public BookCollection CreateAndAddCollectionByName(string name, Device device)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				// A null or blank name falls back to MESSAGES.DEFAULT_COLLECTION.
				name = MESSAGES.DEFAULT_COLLECTION;
			}

			// Names are unique within a scope (the library or one device), compared without regard
			// to case. An existing match is returned instead of creating a duplicate: asking for
			// "novels" when "Novels" exists returns "Novels".
			var existedCollection = CheckUniqueCollectionName(device, name);
			if (existedCollection != null)
			{
				return existedCollection;
			}

			var collection = new BookCollection { Name = name, Device = device };
			// The new collection already carries its Device; AddCollection places it in the
			// library set or in the device's own list.
			AddCollection(collection, device);

			return collection;
		}

		public void AddCollection(BookCollection collection, Device device)
		{
			// Does nothing when a collection with the same name already exists in that scope.
			if (CheckUniqueCollectionName(device, collection.Name) == null)
			{
				if (device == null)
				{
					// Library collections go into the context's Local set; device collections are
					// added through the device's navigation list.
					Collections.Add(collection);
				}
				else
				{
					device.Collections.Add(collection);
				}
			}
		}

		public BookCollection CloneCollection(BookCollection collection)
		{
			return CloneCollection(collection, null);
		}

		public BookCollection CloneCollection(BookCollection collection, Device device)
		{
			// Reuses a same-named collection in the target scope when one exists. Cloning a
			// library collection back to the library therefore returns that same collection, and
			// adding its own books to it changes nothing.
			var clonedCollection = CreateAndAddCollectionByName(collection.Name, device);
			if (device == null)
			{
				// Library target: only links the existing books. The source list is snapshotted
				// first.
				AddBooksToCollection(clonedCollection, collection.Books.ToList());
			}
			else
			{
				// Device target: the books go through DeviceService.CopyFilesToDevice together
				// with the new collection.
				DeviceService.CopyFilesToDevice(device, clonedCollection, collection.Books.ToList(), false);
			}

			return clonedCollection;
		}

		public void RemoveCollection(BookCollection collection)
		{
			// Works on the shared Collections set, which holds the loaded collections of every
			// scope.
			if (Collections.Contains(collection))
			{
				Collections.Remove(collection);
			}
		}

		public void RemoveBookFromCollection(Book book, BookCollection collection)
		{
			if (collection.Books.Contains(book))
			{
				collection.Books.Remove(book);
			}
		}

		/// <summary>
		/// Returns the clashing collection, or null when the name is free in that scope.
		/// </summary>
		public BookCollection CheckUniqueCollectionName(Device device, string name)
		{
			if (device == null)
			{
				return GetLibraryCollections().FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.InvariantCultureIgnoreCase));
			}
			else
			{
				return device.Collections.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.InvariantCultureIgnoreCase));
			}
		}

		public Book CheckFileInLibrary(string file)
		{
			// The input is wrapped in QuickIOFileInfo, and its FullName is compared with each
			// stored path, ignoring case; SingleOrDefault throws on duplicate matches.
			var qfile = new SchwabenCode.QuickIO.QuickIOFileInfo(file);
			return Books.SingleOrDefault(b => string.Compare(b.FilePath, qfile.FullName, StringComparison.InvariantCultureIgnoreCase) == 0);
		}

		public Book CheckFileNameInLibrary(SchwabenCode.QuickIO.QuickIOFileInfo qfile)
		{
			// Matches by file name alone and ignores folders, so the first library book with the
			// same name in any folder is returned.
			return Books.FirstOrDefault(b => string.Compare(Path.GetFileName(b.FilePath), qfile.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
		}

		public Book CheckFilePathInLibrary(string filepath)
		{
			// Same comparison as GetBookByPath, but returns the first match instead of throwing on
			// duplicates, and the path is used as given.
			return Books.FirstOrDefault(b => string.Compare(b.FilePath, filepath, StringComparison.InvariantCultureIgnoreCase) == 0);
		}

		public Device GetDeviceBySerial(string serial)
		{
			// Compares serials with case sensitivity; SingleOrDefault throws if two devices share
			// a serial.
			return Devices.SingleOrDefault(d => d.Serial.Equals(serial));
		}

		public IEnumerable<Device> GetDeviceByLetter(string letter)
		{
			// Can return several stored devices, because more than one may have the same letter.
			return Devices.Where(d => d.Letter.Equals(letter));
		}

		public Book FindBookOnDeviceByPath(Device device, SchwabenCode.QuickIO.QuickIOFileInfo file)
		{
			// The path is stored relative to the device's Letter: "E:\documents\a.mobi" on "E:"
			// becomes "documents\a.mobi". AddBookToDevice builds the same form, so lookups by path
			// match.
			var releativePath = GetDeviceRelativePath(device, file);
			// Matches the relative path, ignoring case; the result is null when the device has no
			// such entry or the entry has no Book.
			var deviceBook = device.DeviceBooks.SingleOrDefault(b => string.Compare(b.FilePath, releativePath, StringComparison.InvariantCultureIgnoreCase) == 0);
			return deviceBook?.Book;
		}

		public void AddDevice(Device device)
		{
			if (!Devices.Contains(device))
			{
				Devices.Add(device);
			}
		}

		public void DeleteDevice(Device device)
		{
			if (Devices.Contains(device))
			{
				Devices.Remove(device);
			}
		}

		public Tuple<bool, string> CheckDeviceBookFileExists(Device device, Book book)
		{
			// Returns (true, full path) only when the device has an entry for the book and the
			// file exists under the device's Letter; otherwise returns (false, empty string).
			// SingleOrDefault throws if the book has more than one entry on the device.
			var deviceBook = device.DeviceBooks.SingleOrDefault(d => d.Book != null && d.Book.Equals(book));
			var path = deviceBook?.FilePath;

			if (path == null)
			{
				return new Tuple<bool, string>(false, string.Empty);
			}
			// Letter plus a separator forms the root: Letter "E:" and stored path
			// "documents\a.mobi" give "E:\documents\a.mobi".
			var combinePath = SchwabenCode.QuickIO.QuickIOPath.Combine(device.Letter + Path.DirectorySeparatorChar, path);
			if (SchwabenCode.QuickIO.QuickIOPath.Exists(combinePath))
			{
				return new Tuple<bool, string>(true, combinePath);
			}

			return new Tuple<bool, string>(false, string.Empty);
		}

		#endregion

		#region AddBookToDevice

		public void AddBookToDevice(Device device, BookCollection collection, Book book, string sourcePath, bool isMove = false)
		{
			// Without a book or a source path there is nothing to record, so the call returns
			// early.
			if (book == null || string.IsNullOrEmpty(sourcePath))
			{
				return;
			}
			// An existing entry is reused, so a repeat call for the same book only updates
			// collections.
			var deviceBook = device.DeviceBooks.SingleOrDefault(db => db.Book.Equals(book) && db.Device.Equals(device));

			if (deviceBook == null)
			{
				var file = new SchwabenCode.QuickIO.QuickIOFileInfo(sourcePath);
				// ComputeHash takes the path below the documents folder, starting with a separator:
				// "documents\Sub\a.mobi" is hashed as "/mnt/us/documents/Sub/a.mobi".
				var releativePath = GetDeviceRelativePath(device, file);
				// A relative path outside this directory is hashed with a separator added in
				// front, so "x.mobi" is hashed as "\x.mobi".
				var documents = AppStrings.DefaultBookDirectory;
				deviceBook = new DeviceBook
				{
					Book = book,
					Device = device,
					FilePath = releativePath,
					KindleHashValue = ScanService.ComputeHash(releativePath.StartsWith(documents + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
						? releativePath.Substring(documents.Length)
						: Path.DirectorySeparatorChar + releativePath)
				};

				// The entry joins the device's list and is persisted on the next Save.
				device.DeviceBooks.Add(deviceBook);
			}

			if (collection != null)
			{
				if (isMove)
				{
					// With isMove, the book first leaves every collection of this device that
					// holds it, so the target collection ends up holding it; ToList takes a
					// snapshot before the removals.
					var bookCollections = book.Collections.Where(c => c.Device != null && c.Device.Equals(device)).ToList();
					foreach (var bookCollection in bookCollections)
					{
						bookCollection.Books.Remove(book);
					}
				}

				// Adds the book to the target collection unless it is already there.
				AddBookToCollection(collection, book, isMove);
			}
		}

		#endregion

		/// <summary>
		/// The file's path below the device's Letter (its drive root on Windows), without a
		/// leading separator.
		/// </summary>
		private static string GetDeviceRelativePath(Device device, SchwabenCode.QuickIO.QuickIOFileInfo file)
		{
			// Trailing separators are trimmed, so Letter "E:\" and "E:" both give the root "E:".
			var root = device.Letter.TrimEnd('\\', '/');
			// A path not under the root is kept whole. Under root "E:", the path
			// "E:\documents\a.mobi" becomes "\documents\a.mobi", and the leading separator is then
			// trimmed.
			var path = file.FullName.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? file.FullName.Substring(root.Length) : file.FullName;
			return path.TrimStart('\\', '/');
		}

		#region RemoveBookFromDevice

		public void RemoveBookFromDevice(Book book, Device device)
		{
			// Does nothing when the device has no entry for the book. Only stored records change
			// here; no file is deleted.
			var deviceBook = device.DeviceBooks.SingleOrDefault(db => db.Book.Equals(book) && db.Device.Equals(device));
			if (deviceBook != null)
			{
				// Every device collection holding the book loses it.
				foreach (var collection in device.Collections.Where(c => c.Books.Contains(book)).ToList())
					collection.Books.Remove(book);
				// Removing the entry drops the device's link to the book; the library Book itself
				// stays.
				device.DeviceBooks.Remove(deviceBook);
			}
		}

		#endregion

		#region Save

		public void Save()
		{
			var entityController = IoC.Get<IEntityController>();
			// Writes all pending changes through the entity controller, then publishes
			// Messages.UpdateStatistic.
			entityController.Save();

			var eventAggregator = IoC.Get<IEventAggregator>();
			// The marshal passes each handler call to Task.Factory.StartNew, so handlers run on
			// the thread pool rather than on the caller's thread.
			eventAggregator.Publish(Messages.UpdateStatistic, action => Task.Factory.StartNew(action));
		}

		#endregion
		#region IDisposable

		protected virtual void Dispose(Boolean disposing)
		{
			// Follows the standard dispose pattern: the context is disposed only on an explicit
			// Dispose call, and the flag makes later calls do nothing.
			if (!disposed)
			{
				if (disposing)
				{
					kindlianContext.Dispose();
				}
			}
			disposed = true;
		}

		#endregion
		
		public void Dispose()
		{
			Dispose(true);
			// Finalization is suppressed because the context has already been released.
			GC.SuppressFinalize(this);
		}
	}
}
