using Dapper;
using Npgsql;

namespace NORNEZA.Utility
{
    /// <summary>
    /// Runs given SQL with Dapper on the default database.
    /// </summary>
    public static class BaseDapperBLL
    {
        /// <summary>
        /// The first column of the first row, with the values of param as the SQL's @parameters.
        /// There is one database here, so isWrite changes nothing.
        /// </summary>
        public static T ExecuteScalar<T>(string sql, object param, bool isWrite)
        {
            using var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["default"]);
            return connection.ExecuteScalar<T>(sql, param);
        }
    }
}
