using System;
using System.Collections.Generic;
using System.Data.Common;

namespace DataAccess
{
    /// <summary>
    /// A named database: the provider and connection string that DbAccess stores under its name.
    /// </summary>
    public class Database
    {
        #region FIELDS
        private readonly string _providerName;         // Invariant name of the ADO.NET provider.
        private readonly string _connectionString;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Gets the name under which DbAccess stores this database.
        /// </summary>
        public string Name { get; private set; }
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Creates a database. The provider is looked up only when a query runs, so a provider that
        /// the program has not registered yet does not stop the configuration from loading.
        /// </summary>
        /// <param name="name">Name that the database is stored and looked up under.</param>
        /// <param name="providerName">Provider name, as registered with DbProviderFactories.</param>
        /// <param name="connectionString">Connection string of the database.</param>
        public Database(string name, string providerName, string connectionString)
        {
            Name = name;
            _providerName = providerName;
            _connectionString = connectionString;
        }
        #endregion

        #region QUERIES
        /// <summary>
        /// Runs a command and returns the first column of every row, in row order, converted to T.
        /// A NULL gives default(T).
        /// </summary>
        /// <param name="transaction">Transaction to run the command in, on its connection, which stays
        /// open; null to run it on a new connection that is closed afterwards.</param>
        /// <param name="commandText">SQL of the command.</param>
        /// <example>
        ///		string[] data = DbAccess.Db["Northwind"].ExecuteList<string>(null, "SELECT CompanyName FROM Suppliers");
        /// </example>
        public T[] ExecuteList<T>(DbTransaction transaction, string commandText)
        {
            if (transaction != null)
            {
                return ExecuteList<T>(transaction.Connection, transaction, commandText);
            }

            using (DbConnection connection = DbProviderFactories.GetFactory(_providerName).CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();
                return ExecuteList<T>(connection, null, commandText);
            }
        }

        private static T[] ExecuteList<T>(DbConnection connection, DbTransaction transaction, string commandText)
        {
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            var list = new List<T>();

            using (DbCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = commandText;
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(reader.IsDBNull(0) ? default(T) : (T)Convert.ChangeType(reader.GetValue(0), type));
                    }
                }
            }
            return list.ToArray();
        }
        #endregion
    }
}
