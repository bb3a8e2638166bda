/*
 * Holds a SQL Server connection string and offers two styles of access. One is a long-lived
 * SqlConnection created in the constructor, which callers open, close and fetch. The other is a
 * set of methods that each open and dispose their own short connection. Each of the three Execute
 * methods first checks a username and password against an active-user table through
 * ValidateUserAsync and throws UnauthorizedAccessException on failure. They then run the caller's
 * SQL text and return nothing, the first column of every row as strings, or the first cell as a
 * boolean.
 */
using System.Data.SqlClient;
using System.Data;

namespace WebAPI
{
    public class SqlService
    {
        private readonly string _connectionString;
        /// <summary>
        /// This connection lives as long as the instance and is opened only through
        /// OpenConnectionAsync. The Execute methods never use it.
        /// </summary>
        private SqlConnection _connection;

        public SqlService(string connectionString)
        {
            _connectionString = connectionString;
            _connection = new SqlConnection(_connectionString);
        }

        /// <summary>
        /// This returns true only while the state is Open, so a closed or broken connection reports
        /// false.
        /// </summary>
        public bool IsConnectionAvailable() => _connection != null && _connection.State == ConnectionState.Open;

        public async Task OpenConnectionAsync()
        {
            // The guard makes a repeated open call do nothing once the connection is Open, while
            // any other state attempts an open.
            if (_connection.State != ConnectionState.Open)
            {
                await _connection.OpenAsync();
            }
        }
        public void CloseConnection()
        {
            if (_connection.State == ConnectionState.Open)
            {
                _connection.Close();
            }
        }

        public SqlConnection GetConnection() => _connection;

        /// <summary>
        /// Any count above zero for a matching name, password and AKTIF=1 passes. A SqlException
        /// returns false, so a database outage looks like bad credentials and makes the Execute
        /// methods throw UnauthorizedAccessException. Other exceptions propagate.
        /// </summary>
        public async Task<bool> ValidateUserAsync(string username, string password)
        {
            try
            {
                using (var conn = new SqlConnection(_connectionString))
                {
                    string sql = "SELECT COUNT(1) FROM MBTKULLANICILAR WHERE KULLANICIADI = @username AND SIFRE = @password AND AKTIF=1";
                    var cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@username", username);
                    cmd.Parameters.AddWithValue("@password", password); // Şifreyi direkt olarak karşılaştır
                    await conn.OpenAsync();
                    // The int cast holds because COUNT returns an int.
                    int userExists = (int)await cmd.ExecuteScalarAsync();
                    return userExists > 0;
                }
            }
            catch (SqlException)
            {
                // Hata detaylarını göstermeden, sadece false döndürüyoruz
                return false;
            }
        }


        public async Task ExecuteSqlAsync(string username, string password, string sqlQuery)
        {
            bool isValidUser = await ValidateUserAsync(username, password);
            if (!isValidUser)
            {
                throw new UnauthorizedAccessException("Invalid credentials.");
            }

            using (var conn = new SqlConnection(_connectionString))
            {
                // The query text runs exactly as given, with no parameters, and any row count it
                // reports is discarded.
                var cmd = new SqlCommand(sqlQuery, conn);
                await conn.OpenAsync();
                await cmd.ExecuteNonQueryAsync();
            }
        }

        public async Task<string[]> ExecuteSqlWithResultAsync(string username, string password, string sqlQuery)
        {
            bool isValidUser = await ValidateUserAsync(username, password);
            if (!isValidUser)
            {
                throw new UnauthorizedAccessException("Invalid credentials.");
            }

            using (var conn = new SqlConnection(_connectionString))
            {
                var cmd = new SqlCommand(sqlQuery, conn);
                await conn.OpenAsync();
                SqlDataReader reader = await cmd.ExecuteReaderAsync();
                var results = new List<string>();

                while (await reader.ReadAsync())
                {
                    // A DBNull in the first column becomes an empty string, and any later columns
                    // are ignored.
                    results.Add(reader[0].ToString()); // Sadece ilk sütunu ekliyoruz
                }
                // A query that yields no rows returns an empty array.
                return results.ToArray();
            }
        }
        /// <summary>
        /// A null result or DBNull gives false. Any other result goes through Convert.ToBoolean, so
        /// a count of 3 gives true and 0 gives false.
        /// </summary>
        public async Task<bool> ExecuteSqlWithBooleanResultAsync(string username, string password, string sqlQuery)
        {
            bool isValidUser = await ValidateUserAsync(username, password);
            if (!isValidUser)
            {
                throw new UnauthorizedAccessException("Invalid credentials.");
            }

            using (var conn = new SqlConnection(_connectionString))
            {
                var cmd = new SqlCommand(sqlQuery, conn);
                await conn.OpenAsync();

                // ExecuteScalar komutu ile sadece ilk sütun ve ilk satırı geri alıyoruz.
                var result = await cmd.ExecuteScalarAsync();

                // Eğer sonuç bir boolean değer ise (1 veya 0), bu değeri geri döndürüyoruz
                return result != null && result != DBNull.Value && Convert.ToBoolean(result);
            }
        }
    }
}
