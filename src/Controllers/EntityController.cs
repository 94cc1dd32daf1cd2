/*
 * Gives the rest of the program one KindlianContext over a SQLite file. Initialize opens the
 * connection, runs the embedded schema script and builds the context. Save commits the tracked
 * changes and reports success as a bool, and Shutdown disposes the context. Save and HasChanges
 * both read the KindlianContext property, so they rely on Initialize having run and Shutdown not
 * yet.
 */
namespace Kindlian.Controllers
{
    using System;
    using System.Data.SQLite;
    using System.Diagnostics;
    using System.IO;
    using Domain;
    using Helpers;

    /// <summary>
    /// Opens the library database (Kindlian.db in IOHelper.KindlianDirectory), creates its
    /// tables from the shipped schema and holds the context.
    /// </summary>
    internal class EntityController : IEntityController
    {
        public const string DatabaseFileName = "Kindlian.db";

        /// <summary>
        /// False before Initialize and after Shutdown, because the context is null then.
        /// </summary>
        public bool HasChanges => KindlianContext != null && KindlianContext.ChangeTracker.HasChanges();

        public KindlianContext KindlianContext { get; set; }

        public void Initialize()
        {
            var builder = new SQLiteConnectionStringBuilder
            {
                DataSource = Path.Combine(IOHelper.KindlianDirectory, DatabaseFileName)
            };
            var connection = new SQLiteConnection(builder.ToString());
            connection.Open();

            using (var stream = typeof(EntityController).Assembly.GetManifestResourceStream("Kindlian.Domain.KindlianSchema.sql"))
            using (var reader = new StreamReader(stream))
            using (var command = new SQLiteCommand(reader.ReadToEnd(), connection))
            {
                // The script runs on every Initialize, including against an existing database
                // file, so it has to succeed when its tables already exist. If the resource name
                // is not found, the stream is null and the StreamReader constructor throws.
                command.ExecuteNonQuery();
            }

            KindlianContext = new KindlianContext(connection, true);
        }

        public bool Save()
        {
            try
            {
                KindlianContext.SaveChanges();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a call made after Shutdown (NullReferenceException on the
                // null context), is traced and turned into false instead of reaching the caller.
                Trace.TraceError(ex.ToString());
                return false;
            }
        }

        public void Shutdown()
        {
            // A second Shutdown is skipped by the null-conditional, so the method can run more
            // than once.
            KindlianContext?.Dispose();
            KindlianContext = null;
        }
    }
}
