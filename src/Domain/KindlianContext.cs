using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace Kindlian.Domain
{
    /// <summary>
    /// The library database. The tables are created by the entity controller from the shipped
    /// schema (the SQLite provider cannot create them), so no initializer runs.
    /// </summary>
    [DbConfigurationType(typeof(KindlianDbConfiguration))]
    public class KindlianContext : DbContext
    {
        static KindlianContext()
        {
            Database.SetInitializer<KindlianContext>(null);
        }

        public KindlianContext(DbConnection connection, bool contextOwnsConnection)
            : base(connection, contextOwnsConnection)
        {
        }

        public DbSet<Book> Books { get; set; }

        public DbSet<Collection> Collections { get; set; }

        public DbSet<Device> Devices { get; set; }

        public DbSet<EReader> EReaders { get; set; }

        public DbSet<DeviceBook> DeviceBooks { get; set; }

        public DbSet<Image> Images { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Book>()
                .HasMany(b => b.Collections)
                .WithMany(c => c.Books)
                .Map(m => m.ToTable("BookCollections").MapLeftKey("Book_Id").MapRightKey("Collection_Id"));

            // A device's collections and books go with it.
            modelBuilder.Entity<Collection>()
                .HasOptional(c => c.Device)
                .WithMany(d => d.Collections)
                .HasForeignKey(c => c.DeviceId)
                .WillCascadeOnDelete(true);

            // The key holds both ends, so removing a DeviceBook from a collection deletes it.
            modelBuilder.Entity<DeviceBook>().HasKey(db => new { db.DeviceId, db.BookId });
            modelBuilder.Entity<DeviceBook>().HasRequired(db => db.Device).WithMany(d => d.DeviceBooks).HasForeignKey(db => db.DeviceId);
            modelBuilder.Entity<DeviceBook>().HasRequired(db => db.Book).WithMany(b => b.DeviceBooks).HasForeignKey(db => db.BookId);

            modelBuilder.Entity<Device>()
                .HasRequired(d => d.EReader)
                .WithMany(r => r.Device)
                .HasForeignKey(d => d.EReaderId)
                .WillCascadeOnDelete(false);
        }
    }

    /// <summary>
    /// Registers the SQLite provider in code. Under .NET Framework and Mono the netstandard
    /// SQLiteConnection gives no provider factory, so the resolver maps it to SQLiteFactory.
    /// </summary>
    public class KindlianDbConfiguration : DbConfiguration
    {
        public KindlianDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new SQLiteProviderFactoryResolver());
        }

        private class SQLiteProviderFactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is SQLiteConnection)
                {
                    return SQLiteFactory.Instance;
                }
                if (connection is EntityConnection)
                {
                    return EntityProviderFactory.Instance;
                }
                throw new NotSupportedException(connection.GetType().FullName);
            }
        }
    }
}
