// Stand-in for the report service client and the ERP's Oracle database behind it, which cannot be
// had here: it runs each command, its SQL unchanged with its :NAME parameters, on a SQLite file
// made from intex.sql (beside the program) when the file is missing.
using System.Data;
using System.IO;
using Mono.Data.Sqlite;
using ReflectionStudio.Core;

namespace WPFExcelReport
{
    public class IntexReptServBLClient
    {
        private readonly string connectionString;

        public IntexReptServBLClient(string databaseFile)
        {
            connectionString = "Data Source=" + databaseFile;
            if (File.Exists(databaseFile))
            {
                return;
            }
            string script = Path.Combine(PathHelper.ApplicationPath, "intex.sql");
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            using (SqliteCommand command = new SqliteCommand(File.ReadAllText(script), connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the command on the database; a query's rows come back as the data set's first table.
        /// </summary>
        public DataSet GetData(string commandText, string[] parameterNames, object[] parameterValues)
        {
            DataSet result = new DataSet();
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            using (SqliteCommand command = new SqliteCommand(commandText, connection))
            {
                for (int i = 0; i < parameterNames.Length; i++)
                {
                    command.Parameters.AddWithValue(":" + parameterNames[i], parameterValues[i]);
                }
                new SqliteDataAdapter(command).Fill(result);
            }
            return result;
        }
    }
}
