/*
 * Tests the process-wide DbAccess registry and Database.ExecuteList against SQLite files. The
 * constructor registers the SQLite provider before each test, because Database asks
 * DbProviderFactories for it only when a query runs. Dispose puts the default back to "First".
 * Each test uses its own database names because entries one test adds stay in the shared registry
 * for the rest.
 */
using System;
using System.Data.Common;
using System.IO;
using DataAccess;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Data.Sqlite;
using Xunit;

namespace DataAccess.Tests
{
    // One class: the registry is one per process, so its tests run one at a time.
    public class DbAccessTests : IDisposable
    {
        private const string Sqlite = "Microsoft.Data.Sqlite";

        public DbAccessTests()
        {
            DbProviderFactories.RegisterFactory(Sqlite, SqliteFactory.Instance);
        }

        // Tests that move the default put it back, so none depends on another's order.
        public void Dispose()
        {
            // LoadsConfigInOrderAndFirstIsDefault expects "First" as the default, so any test that
            // moves it must not leak that change.
            DbAccess.SetDefault("First");
        }

        [Fact]
        public void LoadsConfigInOrderAndFirstIsDefault()
        {
            Assert.Equal("First", DbAccess.Db["First"].Name);
            Assert.Equal("Second", DbAccess.Db["Second"].Name);
            // The first configured entry is expected to be the default.
            Assert.Same(DbAccess.Db["First"], DbAccess.Default);
        }

        [Fact]
        public void LooksUpByIndexerAndDynamicMember()
        {
            // An unknown name is expected to give null from the indexer, while the dynamic member
            // lookup at the end expects a RuntimeBinderException instead.
            Assert.Null(DbAccess.Db["LookUpMissing"]);
            var first = new Database("LookUp", Sqlite, "");
            var second = new Database("LookUp", Sqlite, "");
            DbAccess.Db["LookUp"] = first;
            Assert.Same(first, DbAccess.Db["LookUp"]);
            // Assigning through the indexer under a name already present is expected to replace
            // the entry rather than throw.
            DbAccess.Db["LookUp"] = second;
            Assert.Same(second, ((dynamic)DbAccess.Db).LookUp);
            Assert.Throws<RuntimeBinderException>(() => ((dynamic)DbAccess.Db).LookUpMissing);
        }

        [Fact]
        public void AddsAtRuntimeAndRefusesDuplicatesAndNull()
        {
            DbAccess.Db.Add("AddByName", Sqlite, "", true);
            Database added = DbAccess.Db["AddByName"];
            Assert.Same(added, DbAccess.Default);
            // A duplicate Add is expected to throw and leave the earlier entry in place, as the
            // next assert checks.
            Assert.Throws<ArgumentException>(() => DbAccess.Db.Add("AddByName", Sqlite, ""));
            Assert.Same(added, DbAccess.Db["AddByName"]);

            var db = new Database("AddObject", Sqlite, "");
            DbAccess.Db.Add(db, true);
            Assert.Same(db, DbAccess.Default);
            Assert.Throws<ArgumentNullException>(() => DbAccess.Db.Add(null, false));
        }

        [Fact]
        public void SetDefaultTakesKnownNamesOnly()
        {
            DbAccess.Db.Add("DefaultTarget", Sqlite, "");
            DbAccess.SetDefault("DefaultTarget");
            Assert.Same(DbAccess.Db["DefaultTarget"], DbAccess.Default);
            // An unknown name is expected to leave the current default unchanged rather than clear
            // it.
            DbAccess.SetDefault("DefaultMissing");
            Assert.Same(DbAccess.Db["DefaultTarget"], DbAccess.Default);
        }

        [Fact]
        public void RemoveTakesTheDatabaseOut()
        {
            DbAccess.Db.Add("Removed", Sqlite, "");
            DbAccess.Db.Remove("Removed");
            Assert.Null(DbAccess.Db["Removed"]);
        }

        [Fact]
        public void ExecuteListGivesFirstColumnInRowOrder()
        {
            // Starting from a fresh file means the table holds only the rows inserted below.
            File.Delete("query.db");
            const string source = "Data Source=query.db";
            using (var connection = new SqliteConnection(source))
            {
                connection.Open();
                Execute(connection, null, "CREATE TABLE Suppliers (CompanyName TEXT, Rating INTEGER)");
                Execute(connection, null, "INSERT INTO Suppliers VALUES (@name, @rating)", "Exotic", 3);
                Execute(connection, null, "INSERT INTO Suppliers VALUES (@name, @rating)", "Tokyo", DBNull.Value);
                DbAccess.Db.Add("Query", Sqlite, source);
                Database db = DbAccess.Db["Query"];

                Assert.Equal(new[] { "Exotic", "Tokyo" }, db.ExecuteList<string>(null, "SELECT CompanyName FROM Suppliers ORDER BY rowid"));
                // The NULL rating takes ExecuteList's IsDBNull branch and gives default(int), so
                // 0, while 3 goes through Convert.ChangeType to int.
                Assert.Equal(new[] { 3, 0 }, db.ExecuteList<int>(null, "SELECT Rating FROM Suppliers ORDER BY rowid"));

                // The transaction is left uncommitted, so disposing it rolls the Pending row back.
                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    Execute(connection, transaction, "INSERT INTO Suppliers VALUES (@name, @rating)", "Pending", 1);
                    // Passing the transaction makes ExecuteList run on transaction.Connection,
                    // which can see the uncommitted row. Only that row has Rating 1.
                    Assert.Equal(new[] { "Pending" }, db.ExecuteList<string>(transaction, "SELECT CompanyName FROM Suppliers WHERE Rating = 1"));
                }
            }
        }

        private static void Execute(SqliteConnection connection, DbTransaction transaction, string sql, params object[] values)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                // A null transaction casts to null, so commands outside a transaction run without
                // one.
                command.Transaction = (SqliteTransaction)transaction;
                command.CommandText = sql;
                // Values are positional: the first binds to @name and the second to @rating.
                if (values.Length > 0)
                {
                    command.Parameters.AddWithValue("@name", values[0]);
                    command.Parameters.AddWithValue("@rating", values[1]);
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
