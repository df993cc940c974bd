/*
 * Holds MySQL connection settings and at most one open connection, which derived classes use
 * through the Connection property. IsConnect builds a connection string from Server, DatabaseName,
 * UserName and Password, and opens it only when no connection is held. Close releases the
 * connection and clears the field, so the next IsConnect opens a new one. The derived classes
 * follow the same cycle in each method: IsConnect, run commands on Connection, then Close.
 */
using MySql.Data.MySqlClient;
using System;
using System.Configuration;
using System.Security.Authentication;

namespace Renmenia.Models
{
    public class DBConnection
    {
        /// <summary>
        /// Lazily created instance returned by Instance(); it is a separate object from any derived
        /// class built with new.
        /// </summary>
        private static DBConnection _instance = null;
        private string databaseName = string.Empty;
        public string Server { get; set; }
        public string DatabaseName
        {
            get
            {
                return databaseName;
            }
            set { databaseName = value; }
        }

        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Null whenever no connection is held; IsConnect tests it to decide whether to open one.
        /// </summary>
        private MySqlConnection connection = null;
        public MySqlConnection Connection
        {
            get { return connection; }
        }


        // A value of App.config's appSettings, or the built-in one when the key is not set
        protected static string Setting(string key, string defaultValue)
        {
            // The appSettings indexer gives null for a missing key, so ?? falls back to
            // defaultValue; a key that is present but empty is returned as the empty string.
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }

        public static DBConnection Instance()
        {
            if (_instance == null)
                _instance = new DBConnection();
            return _instance;
        }
        
        /// <summary>
        /// Returns false only when no connection is held and the database name is empty; if a
        /// connection is already held it returns true without checking its state. A failing Open
        /// throws to the caller and leaves the field null, because the assignment comes after Open.
        /// </summary>
        public bool IsConnect()
        {
            bool result = true;

            if (Connection == null)
            {
                if (String.IsNullOrEmpty(databaseName))
                {
                    result = false;
                }
                else
                {
                    // Values are inserted as given, e.g. with Server h and DatabaseName radius the
                    // string begins Server=h; database=radius;.
                    string connectionString = String.Format("Server={0}; database={1}; UID={2}; password={3}", Server, DatabaseName, UserName, Password);

                    MySqlConnection opening = new MySqlConnection(connectionString);
                    opening.Open();
                    connection = opening;
                }
            }

            return result;
        }

        public void Close()
        {
            // Requires a held connection; the derived classes call this after IsConnect returned
            // true, or in their catch blocks after a null check on Connection.
            connection.Close();
            // Clearing the field makes the next IsConnect open a fresh connection instead of
            // returning true for a closed one.
            connection = null;
        }

    }
}
