using System;
using System.Data.Entity;
using System.IO;

namespace MiVBCommon
{
    /// <summary>
    /// Sets up a context's tables on SQLite, where the migrations (T-SQL) can't run: it runs the
    /// context's schema script shipped in this assembly (Sqlite/&lt;context&gt;.sql), whose
    /// statements all use IF NOT EXISTS, so an existing database keeps its data.
    /// </summary>
    public class SqliteSchemaInitializer<TContext> : IDatabaseInitializer<TContext>
        where TContext : DbContext
    {
        public void InitializeDatabase(TContext context)
        {
            var name = "MiVBCommon.Sqlite." + typeof(TContext).Name + ".sql";
            using (var stream = typeof(SqliteSchemaInitializer<TContext>).Assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                    throw new InvalidOperationException("No SQLite schema script " + name);

                using (var reader = new StreamReader(stream))
                    context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, reader.ReadToEnd());
            }
        }
    }
}
