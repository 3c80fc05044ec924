using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Configuration;
using System.Collections;
using System.Dynamic;

namespace DataAccess
{
    public class DbAccess : DynamicObject
    {
        #region  FIELDS
        private static DbAccess _instance = null;
        private static readonly object _sync = new Object();
        private Hashtable _entries;                     // Store all the databases created.
        private static string _defaultDb = null;       // Store the default database or the database
                                                        // to be act as default database.
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Gets the single DbAccess object that holds the databases that have been created.
        /// </summary>
        /// <example>
        ///		// Create a database object based on the database that has been 
        ///		// defined in the web.config file.
        ///		//
        ///		public string[] GetData()
        ///		{
        ///			Database db = DbAccess.Db["Northwind"];
        ///			string[] data = db.ExecuteList<string>(null, "SELECT CompanyName FROM Suppliers");
        ///			return data;
        ///		}
        /// </example>
        public static DbAccess Db
        {
            get
            {   // Lazy loading
                // Double-checked lazy creation: the outer check skips the lock once the instance
                // exists, and the inner check stops two threads that both saw null from each
                // creating an instance.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                            _instance = new DbAccess();
                    }
                }
                return _instance;
            }
        }
        #endregion

        #region CONSTRUCTORS
        private DbAccess()
        {
            _entries = new Hashtable();

            // Configured connections load in configuration order, and the first one becomes the
            // default. A duplicate name here throws from Hashtable.Add and aborts construction.
            for(int i = 0; i < ConfigurationManager.ConnectionStrings.Count; i++)
            {
                var cn = ConfigurationManager.ConnectionStrings[i];
                Add(cn.Name, cn.ProviderName, cn.ConnectionString);

                if (string.IsNullOrEmpty(_defaultDb))
                {
                    _defaultDb = cn.Name;
                }
            }
        }
        #endregion

        #region INDEXER
        public Database this[string name]
        {
            // Reads take no lock. A name that is missing, or whose entry is not a Database, yields
            // null.
            get { return this._entries[name] as Database; }
            set
            {
                lock (_entries.SyncRoot)
                {
                    this._entries[name] = value;
                }
            }
        }
        #endregion
        #region METODO PARA SETEAR LA DEFAULT DATABASE
        /// <summary>
        /// Establece los valores alos que la propiedad DbAccess.Default apuntara
        /// </summary>
        /// <example>
        ///  DbAccess.SetDefault("Test");
        /// </example>
        /// <param name="name">Nombre de la database el cual es el nombre del nodo y no es necesario que este listado en el .config </param>
        public static void SetDefault(string name)
        {
            // An unknown name is ignored silently and the current default is kept. Calling Db here
            // also forces the registry to load first.
            if (Db._entries.ContainsKey(name))
            {
                lock (_sync)
                {
                    // This locks _sync, while Add sets _defaultDb under _entries.SyncRoot, so
                    // these two writes do not exclude each other.
                    _defaultDb = name;
                }
            }
        }
        /// <summary>
        /// Obtiene el objeto Database que seapuntando como "default"
        /// </summary>
        public static Database Default
        {
            get
            {
                // Default follows the name, not the object. If that entry is removed or replaced,
                // this returns null or the replacement.
                return Db[_defaultDb];
            }
        }

        #endregion
        #region CREACIÓN DE UN NUEVO OBJETO DATABASE EN TIEMPO DE EJECUCION
        /// <summary>
        /// Crea un nuevo objeto Database.
        /// </summary>
        /// <param name="name">Nombre que sera utilizando para que recuperar la base de datos</param>
        /// <param name="providerName">Proveedor de la base de datos (Ej. System.Data.SqlClient)</param>
        /// <param name="connectionString">Cadena de conexion de la base de datos que vamos a crear.</param>
        /// <example>
        ///		// Create a database object.
        ///		//
        ///		DbAccess.Db.Add("Northwind",
        ///							"System.Data.SqlClient",
        ///							"Data Source=localhost\\SQLEXPRESS;Initial Catalog=Northwind;Persist Security Info=True;User ID=sa;Password=<password>",
        ///							false);
        /// </example>
        public void Add(string name, string providerName, string connectionString, bool setDefault = false)
        {
            lock (_entries.SyncRoot)
            {
                // Hashtable.Add throws on a duplicate name, so Add never replaces an existing
                // entry. Use the indexer setter to replace one.
                _entries.Add(name, new Database(name, providerName, connectionString));

                //
                // Seteamos la ultima database creada como default.
                //
                if (setDefault || string.IsNullOrEmpty(_defaultDb))
                {
                    _defaultDb = name;
                }
            }
        }

        public void Add(Database db, bool setDefault)
        {
            lock (_entries.SyncRoot)
            {
                // The null check runs before db.Name is read, which would otherwise fail with a
                // less specific exception.
                if (db == null)
                {
                    throw new ArgumentNullException("db");
                }

                _entries.Add(db.Name, db);

                //
                // Seteamos la ultima database creada como default.
                //
                if (setDefault || string.IsNullOrEmpty(_defaultDb))
                {
                    _defaultDb = db.Name;
                }
            }
        }
        #endregion
        #region REMOVER UN OBJETO DATABASE ALMACENADO.
        /// <summary>
        /// Remueve el objeto Database.
        /// </summary>
        /// <param name="name">Nombre del objeto Database que se desea remover.</param>
        public void Remove(string name)
        {
            lock (_entries.SyncRoot)
            {
                // Removing the default database does not change _defaultDb, so Default then
                // returns null.
                _entries.Remove(name);
            }
        }
        #endregion

        #region IMPLEMENTACION DEL REENLACE DEL OBJETO DynamicObject
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (binder == null)
            {
                throw new ArgumentNullException("binder");
            }

            base.TryGetMember(binder, out result);
            // The indexer returns null when a name is missing, so this assignment never throws.
            // Success is reported separately through ContainsKey, which lets a missing member fail
            // dynamic binding instead of yielding null.
            result = this._entries[binder.Name];

            return this._entries.ContainsKey(binder.Name);
        }
        #endregion
    }
}
