/*
 * Runs each SQL statement on a new connection that is opened and disposed within the call, and
 * returns the whole result loaded into a DataTable.
 */
using System.Data;
using System.Net.Sockets;
using Npgsql;

namespace Soltetor.OnlineSzamla.Data;

public class PostgresConnection
{
    private readonly string connectionString = Environment.GetEnvironmentVariable("ONLINESZAMLA_DB")
        ?? "Host=localhost;Database=onlineszamla;Username=postgres;Password=postgres";

    public string Database;

    public PostgresConnection()
    {
        // Because the constructor runs a query, a database that cannot be reached fails at
        // construction.
        Database = (string)Execute("SELECT current_database()").Rows[0][0];
    }

    public DataTable Execute(string sql, params object[] parameters)
    {
        using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
        using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
        {
            try
            {
                conn.Open();
            }
            catch (NpgsqlException ex) when (ex.InnerException is SocketException)
            {
                // Main's retry loop catches SocketException.
                throw ex.InnerException;
            }
            // Parameters bind by position, so the first one fills $1. A null value is sent as
            // DBNull.
            foreach (object parameter in parameters)
            {
                cmd.Parameters.AddWithValue(parameter ?? DBNull.Value);
            }
            DataTable table = new DataTable();
            table.Load(cmd.ExecuteReader());
            return table;
        }
    }
}
