using System;
using System.Collections;
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace CIS_Generation
{
    /// <summary>
    /// Runs stored procedures on the database of the connection string "CIS_Generation", with each
    /// Hashtable entry as a parameter under its own name.
    /// </summary>
    public class DAL
    {
        /// <summary>
        /// Returns the id that the procedure selects.
        /// </summary>
        public int execute_sprc_with_return(string procedure, Hashtable parameters)
        {
            using (MySqlConnection connection = Open())
            {
                return Convert.ToInt32(Command(connection, procedure, parameters).ExecuteScalar());
            }
        }

        public void execute_sprc(string procedure, Hashtable parameters)
        {
            using (MySqlConnection connection = Open())
            {
                Command(connection, procedure, parameters).ExecuteNonQuery();
            }
        }

        private static MySqlConnection Open()
        {
            MySqlConnection connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["CIS_Generation"].ConnectionString);
            connection.Open();
            return connection;
        }

        private static MySqlCommand Command(MySqlConnection connection, string procedure, Hashtable parameters)
        {
            MySqlCommand command = new MySqlCommand(procedure, connection);
            command.CommandType = CommandType.StoredProcedure;
            foreach (DictionaryEntry entry in parameters)
            {
                command.Parameters.AddWithValue((string)entry.Key, entry.Value);
            }
            return command;
        }
    }
}
