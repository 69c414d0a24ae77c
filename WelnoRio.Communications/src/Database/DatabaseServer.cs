/*
 * Holds the display name, host, database name and credentials for one MySQL server.
 * MySqlSerialization builds its connection string from these, and ToString returns Name so lists
 * show it.
 */
using System;
using System.Xml.Serialization;

namespace WelnoRio.Communications.Database
{
    [Serializable()]
    public class DatabaseServer
    {
        public string Name { get; set; }
        public string Server { get; set; }
        public string Database { get; set;  }
        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances.
        /// </summary>
        public DatabaseServer() {}

        public DatabaseServer(string name, string server, string db, string user, string pass)
        {
            Name = name;
            Server = server;
            Database = db;
            Username = user;
            Password = pass;
        }

        public override string ToString()
        {
            return Name;
        }
    }

}
