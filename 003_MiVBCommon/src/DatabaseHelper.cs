using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using MiVBCommon.EntityFrameworkPatches;

namespace MiVBCommon
{
    public class DatabaseHelper<TContext>
        where TContext : DbContextBase<TContext>, new()
    {
        /// <summary>
        /// A connection string beginning with a drive-letter path, such as "Data Source=C:\", is
        /// treated as SQLite; every SQL Server-only step checks this pattern.
        /// </summary>
        protected static readonly System.Text.RegularExpressions.Regex SqliteRegex
            = new System.Text.RegularExpressions.Regex(@"^Data Source=[a-zA-Z]:\\");

        private readonly string connStr;
        private readonly bool applyMigration;

        public string ConnectionString => connStr;
        public bool ApplyMigration => applyMigration;
        public string DatabaseName
        {
            get
            {
                // This throws ArgumentException when the connection string is not valid SqlClient
                // syntax.
                var bld = new System.Data.SqlClient.SqlConnectionStringBuilder(connStr);
                return bld.InitialCatalog;
            }
        }

        /// <summary>
        /// SQLite gets Unspecified so the provider picks its own level; SQL Server reads
        /// uncommitted rows so reporting reads are not blocked by writers.
        /// </summary>
        private System.Data.IsolationLevel TransactionIsolationLevel
            => SqliteRegex.IsMatch(connStr)
                ? System.Data.IsolationLevel.Unspecified
                : System.Data.IsolationLevel.ReadUncommitted;

        #region Contructors

        /// <summary>
        /// Constructor; Initializes a new DatabaseHelper instance.
        /// </summary>
        public DatabaseHelper(string connStr)
            : this(connStr, true)
        {
        }

        /// <summary>
        /// Constructor; Initializes a new DatabaseHelper instance.
        /// </summary>
        public DatabaseHelper(string conn, bool applyMigration)
        {
            this.connStr = conn;
            this.applyMigration = applyMigration;
        }

        #endregion Contructors

        /// <summary>
        /// The applyMigration flag chosen at construction is passed to every context created here.
        /// </summary>
        public TContext GetContext() => MiVBUtil.GetContext<TContext>(connStr, applyMigration);
        public System.Data.Entity.DbContext GetSubContext(TContext parentContext) => parentContext.GetSubContext();

        /// <summary>
        /// The transaction is committed only if the method returns normally; if it throws,
        /// disposing the transaction rolls everything back.
        /// </summary>
        public void ProcessTransaction(Action<TContext> method)
        {
            using (var context = GetContext())
            {
                using (var transaction = context.Database.BeginTransaction(TransactionIsolationLevel))
                {
                    method(context);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// The result is returned only after the commit succeeds, so a failed commit never yields a
        /// value.
        /// </summary>
        public TResult ProcessTransaction<TResult>(Func<TContext, TResult> method)
        {
            using (var context = GetContext())
            {
                using (var transaction = context.Database.BeginTransaction(TransactionIsolationLevel))
                {
                    var retVal = method(context);
                    transaction.Commit();
                    return retVal;
                }
            }
        }

        public void MigrateToSpecificVersion(string targetVersion)
        {
            // The constructor is picked by reflection on (string, bool); passing false stops the
            // migrate-to-latest initializer from being registered, so the explicit target version
            // is the one applied.
            using (var context = (TContext)Activator.CreateInstance(typeof(TContext), connStr, false))
                context.MigrateToSpecificVersion(targetVersion);
        }

        #region Database utility

        /// <summary>
        /// Creates an empty database for the provided connection string.
        /// Does nothing if the database already exists.
        /// </summary>
        public void CreateDatabase()
        {
            CreateDatabase(this.connStr, null);
        }

        /// <summary>
        /// Creates an empty database for the provided connection string and storage path.
        /// Does nothing if the database already exists.
        /// </summary>
        public void CreateDatabase(string storageDir)
        {
            CreateDatabase(this.ConnectionString, storageDir);
        }

        /// <summary>
        /// Creates an empty database for the provided connection string and storage path.
        /// Does nothing if the database already exists.
        /// </summary>
        public static void CreateDatabase(string connectionString, string storageDir)
        {
            // A string that SqlClient cannot parse is silently skipped, not reported.
            try
            {
                new System.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
            }
            catch (ArgumentException)
            {
                return;
            }
            if (SqliteRegex.IsMatch(connectionString))
                // This doesn't need to be done with Sqlite
                return;

            // The directory is created only when a path is given and it does not already exist.
            if (!(string.IsNullOrEmpty(storageDir) || System.IO.Directory.Exists(storageDir)))
                System.IO.Directory.CreateDirectory(storageDir);

            var databaseName = string.Empty;
            var bld = new System.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
            databaseName = bld.InitialCatalog;
            // The catalog is switched to master because the target database may not exist yet.
            bld.InitialCatalog = "master";

            using (var connection = new System.Data.SqlClient.SqlConnection(bld.ConnectionString))
            {
                MiVBUtil.RetryOpenConnection(connection);
                var command = connection.CreateCommand();
                command.CommandText = GetCommandText(databaseName, storageDir);
                // The name goes in as a parameter and is wrapped with QUOTENAME inside the script,
                // so it is never concatenated into the C# SQL text.
                command.Parameters.AddWithValue("@DATABASENAME", databaseName);
                if (!string.IsNullOrEmpty(storageDir))
                    command.Parameters.AddWithValue("@STORAGEPATH", storageDir.TrimEnd('\\') + "\\");
                command.ExecuteNonQuery();
            }
        }

        public static string GetCommandText(string dbName, string storageDir)
        {
            if (string.IsNullOrEmpty(storageDir))
                return DatabaseCreateSQL;
            // The attach clause fills the {0} slot that follows the LOG ON block of the create
            // script.
            return string.Format(DatabaseCreateWithFileSQL, GetAttachSQL(dbName, storageDir));
        }

        public static string GetAttachSQL(string dbName, string storageDir)
        {
            // An existing data file, such as "D:\Data\Calls_dat.mdf", makes the create reuse it
            // with FOR ATTACH instead of making a new file.
            return System.IO.File.Exists(storageDir + "\\" + dbName + "_dat.mdf")
                ? "FOR ATTACH"
                : string.Empty;
        }

        const string DatabaseCreateSQL = @"
            IF NOT EXISTS(SELECT 1 FROM sys.databases WHERE name=@DATABASENAME)
            BEGIN
                 DECLARE @SQL NVARCHAR(MAX) = 'CREATE DATABASE ' + QUOTENAME(@DATABASENAME) + ' ON PRIMARY';
                 EXECUTE (@SQL);
            END;
            ";

        /// <summary>
        /// Single quotes inside the file paths are doubled by REPLACE because the paths become
        /// string literals in the dynamic SQL.
        /// </summary>
        const string DatabaseCreateWithFileSQL = @"
            IF NOT EXISTS(SELECT 1 FROM sys.databases WHERE name=@DATABASENAME)
            BEGIN
                 DECLARE @SQL NVARCHAR(MAX) = 'CREATE DATABASE ' + QUOTENAME(@DATABASENAME) + '
            ON PRIMARY
            ( NAME = ' + QUOTENAME(@DATABASENAME + '_dat') + ',  
                FILENAME = ''' + REPLACE(@STORAGEPATH + @DATABASENAME + '_dat.mdf', '''', '''''') + ''',
                SIZE = 100MB,
                MAXSIZE = UNLIMITED,
                FILEGROWTH = 5MB )
            LOG ON
            ( NAME = ' + QUOTENAME(@DATABASENAME + '_log') + ',  
                FILENAME = ''' + REPLACE(@STORAGEPATH + @DATABASENAME + '_log.ldf', '''', '''''') + ''',
                SIZE = 5MB,
                MAXSIZE = UNLIMITED,
                FILEGROWTH = 5MB )
	        {0}
	            ';
                 EXECUTE (@SQL);
            END;
            ";

        /// <summary>
        /// Checks whether a database with the given name exists.
        /// </summary>
        const string DatabaseCheckSQL = "SELECT 1 FROM sys.databases WHERE name=@DATABASENAME;";

        /// <summary>
        /// Returns a flag indicating whether a database for the provided context exists.
        /// </summary>
        public bool DatabaseExists() => DatabaseExists(ConnectionString);

        /// <summary>
        /// Returns a flag indicating whether a database for the provided context exists.
        /// </summary>
        public static bool DatabaseExists(string connectionString)
        {
            // Invalid connections should be handled.
            if (string.IsNullOrEmpty(connectionString))
                return false;
            // SQLite DB does not have a set catalog
            if (SqliteRegex.IsMatch(connectionString))
                // This doesn't need to be done with Sqlite
                return true;

            // Unlike CreateDatabase, an unparsable connection string throws here instead of
            // returning.
            var bld = new System.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
            var databaseName = bld.InitialCatalog;
            bld.InitialCatalog = "master";
            using (var connection = new System.Data.SqlClient.SqlConnection(bld.ConnectionString))
            {
                MiVBUtil.RetryOpenConnection(connection);
                var command = connection.CreateCommand();
                command.CommandText = DatabaseCheckSQL;
                command.Parameters.AddWithValue("@DATABASENAME", databaseName);
                // Any result other than the integer 1, including null when there is no row, counts
                // as not existing.
                if ((command.ExecuteScalar() is int result) && result == 1)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Initializes the database, if need be.
        /// </summary>
        public bool InitializeDatabase()
        {
            using (var context = GetContext())
            {
                // Opening the connection triggers the registered initializer, which can create or
                // migrate the database. The method returns true or throws; it never returns false.
                context.Database.Connection.Open();
                return true;
            }
        }

        /// <summary>
        /// Inserts a new record into the database.
        /// </summary>
        public bool InsertRecord<T>(T recordObj)
            where T : class
        {
            using (var dbContext = GetContext())
                return InsertRecord(dbContext, recordObj);
        }

        public bool InsertRecord<T>(TContext dbContext, T dbObject)
            where T : class
        {
            dbContext.Set<T>().Add(dbObject);
            // The result is true only when exactly one row changed. Other entries already tracked
            // by a shared context also count toward that number.
            return dbContext.SaveChanges() == 1;
        }

        /// <summary>
        /// Inserts a new record into the database or updates it if it already exists.
        /// </summary>
        /// <param name="recordObj">The record to insert.</param>
        /// <returns>True if the record is able to be inserted, False if it was unable to be inserted.</returns>
        public bool UpsertRecord<T>(T recordObj)
            where T : class
        {
            using (var dbContext = GetContext())
                return UpsertRecord<T>(dbContext, recordObj);
        }

        /// <summary>
        /// Inserts a new record into the database or updates it if it already exists.
        /// </summary>
        public bool UpsertRecord<T>(TContext dbContext, T dbObject)
            where T : class
        {
            // AddOrUpdate matches on the entity key. An update that changes no values can save 0
            // rows and return false.
            dbContext.Set<T>().AddOrUpdate(dbObject);
            return dbContext.SaveChanges() == 1;
        }

        /// <summary>
        /// Retrieves a list of all the DbObjects of the type specified
        /// </summary>
        /// <returns>The list of DbObjects</returns>
        public List<T> GetRecords<T>()
            where T : class
        {
            using (var dbContext = GetContext())
                return GetRecords<T>(dbContext);
        }

        /// <summary>
        /// Retrieves a list of all the DbObjects of the type specified
        /// </summary>
        /// <returns>The list of DbObjects</returns>
        public List<T> GetRecords<T>(TContext dbContext)
            where T : class
        {
            return dbContext.Set<T>().ToList();
        }

        /// <summary>
        /// Retrieves the DbObject of the type requested with the provided id.
        /// </summary>
        /// <param name="id">The unique identifier for the record</param>
        /// <returns>The record with that id</returns>
        public T GetRecord<T>(object id) 
            where T : class
        {
            using (var dbContext = GetContext())
                return GetRecord<T>(dbContext, id);
        }

        /// <summary>
        /// Retrieves the DbObject of the type requested with the provided id.
        /// </summary>
        /// <param name="id">The unique identifier for the record</param>
        /// <returns>The record with that id</returns>
        public T GetRecord<T>(TContext dbContext, object id)
            where T : class
        {
            var dbSet = dbContext.Set<T>();
            // Find returns a tracked entity without going to the database; it returns null when
            // nothing has that key.
            return dbSet.Find(id);
        }
        
        public bool RemoveRecord<T>(TContext dbContext, T dbObject)
            where T : class
        {
            dbContext.Set<T>().Remove(dbObject);
            return dbContext.SaveChanges() == 1;
        }
        #endregion
    }
}
