using Dapper;
using Npgsql;
using System.Collections.Generic;
using System.Linq;

namespace NORNEZA.DataProvider
{
    /// <summary>
    /// Runs SQL through Dapper on a connection of its own, outside the EF change tracker.
    /// </summary>
    public static class DapperHelper
    {
        /// <summary>
        /// The rows of the query, read at once, with columns matched to properties by name.
        /// </summary>
        public static List<T> Query<T>(string connectionString, string sql, object param = null)
        {
            using var connection = new NpgsqlConnection(connectionString);
            return connection.Query<T>(sql, param).ToList();
        }
    }
}
