/*
 * Serves one GET endpoint that checks a caller-supplied key against a constant and then reads
 * every row for one customer code from a SQL Server view, newest return date first. The rows are
 * loaded into a DataTable and reshaped into column-name-to-value dictionaries, which ASP.NET Core
 * serializes as JSON. The connection string comes from configuration under a named entry.
 */
using Microsoft.AspNetCore.Mvc;
using System.Data.SqlClient;
using System.Data;
using WebAPI.Models;

namespace WebAPI.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class GarantiController : ControllerBase
    {
        private readonly IConfiguration _configuration;
        private const string _apiKEY = "YOUR_API_KEY";
        public GarantiController(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// The route resolves to api/Garanti/GetMusteriGaranti, and both simple-typed arguments
        /// bind from the query string.
        /// </summary>
        [HttpGet("GetMusteriGaranti")]
        public async Task<IActionResult> GetMusteriGaranti(string apiKEY, string musteriKodu)
        {

            // A key mismatch returns 401 before any connection string is read or any database work
            // is done.
            var isAuthenticated = await AuthenticateUser(apiKEY);
            if (!isAuthenticated)
            {
                return Unauthorized("API doğrulaması başarısız.");
            }

            string nebimStringResult = _configuration.GetConnectionString("NORVELIA");
            // The customer code goes in as a parameter, not as spliced text, and the DESC ordering
            // puts the latest return first.
            string selectQuery = $"SELECT * FROM [dbo].[view_GarantiAsamalariTakibi] Where MusteriKodu=@MusteriKodu Order by IadeTarihi DESC";


            DataTable table = new DataTable();
            // Veri tabanı bağlantısı ve sorgu işlemleri

            using (SqlConnection conn = new SqlConnection(nebimStringResult))
            {
                using (SqlCommand cmd = new SqlCommand(selectQuery, conn))
                {
                    cmd.Parameters.AddWithValue("@MusteriKodu", musteriKodu);
                    await conn.OpenAsync();
                    using (SqlDataReader reader = await cmd.ExecuteReaderAsync())
                    {
                        // Load reads every row into memory and builds the columns from the
                        // reader's schema, so the JSON keys mirror the view's column names.
                        table.Load(reader);
                        reader.Close();
                        conn.Close();
                    }

                }
            }


            // When no rows match, the response is a 200 with an empty JSON array.
            return Ok(DataTableToList(table));
        }

        /// <summary>
        /// The comparison is an exact, case-sensitive string match, and a missing key fails. There
        /// is no await, so the task completes synchronously.
        /// </summary>
        private async Task<bool> AuthenticateUser(string apiKEY)
        {
            if (_apiKEY != apiKEY)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Each row becomes one dictionary keyed by column name, with DBNull turned into null. For
        /// example, MusteriKodu M1 with an empty Unvan becomes {"MusteriKodu":"M1","Unvan":null}.
        /// </summary>
        private List<Dictionary<string, object>> DataTableToList(DataTable table)
        {
            var retList = new List<Dictionary<string, object>>();
            foreach (DataRow row in table.Rows)
            {
                var dict = new Dictionary<string, object>();
                foreach (DataColumn col in table.Columns)
                {
                    dict[col.ColumnName] = row.IsNull(col) ? null : row[col];
                }
                retList.Add(dict);
            }
            return retList;
        }


    }
}
