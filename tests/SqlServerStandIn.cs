/*
 * Launches the first SqlServer.dll found under the stub's bin folder through dotnet with port 0
 * and a temporary file, then reads the chosen port from its output. Open runs setup statements on
 * a new connection, and Dispose kills the process.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    // Starts the SQL Server stand-in of stubs/SqlServer on a free port of 127.0.0.1, with a fresh database.
    public sealed class SqlServerStandIn : IDisposable
    {
        /// <summary>
        /// Four levels above the test binaries, the folder that holds stubs, tests and examples.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        readonly Process server;
        public readonly string ConnectionString;

        public SqlServerStandIn()
        {
            string program = Directory.GetFiles(Path.Combine(Root, "stubs/SqlServer/bin"), "SqlServer.dll", SearchOption.AllDirectories)[0];
            server = Process.Start(new ProcessStartInfo("dotnet", "\"" + program + "\" 0 \"" + Path.GetTempFileName() + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            string port = server.StandardOutput.ReadLine().Split(':')[1];
            ConnectionString = "Data Source=127.0.0.1," + port + ";Initial Catalog=Tests;User ID=sa;Password=x;Encrypt=False;Pooling=False";
        }

        public SqlConnection Open(params string[] statements)
        {
            var connection = new SqlConnection(ConnectionString);
            connection.Open();
            foreach (string sql in statements)
                new SqlCommand(sql, connection).ExecuteNonQuery();
            return connection;
        }

        public void Dispose()
        {
            server.Kill();
        }
    }
}
