using System;
using System.Data.Common;
using DataAccess;
using Microsoft.Data.Sqlite;

// Prints the first column of a query on the default database (Northwind in App.config), a value a line.
DbProviderFactories.RegisterFactory("Microsoft.Data.Sqlite", SqliteFactory.Instance);
string sql = args.Length > 0 ? args[0] : "SELECT CompanyName FROM Suppliers";
foreach (string value in DbAccess.Default.ExecuteList<string>(null, sql))
{
    Console.WriteLine(value);
}
