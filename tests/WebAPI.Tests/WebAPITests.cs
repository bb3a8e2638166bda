/*
 * Checks the Garanti endpoint and SqlService against the TDS server that SqlServer.Start opens on
 * a temporary SQLite file, seeded with Database.sql, two users and three warranty rows. The static
 * Connection field starts that server once, before its first use, and every test shares the
 * database behind it. Rows that one test inserts therefore stay visible to the others. The
 * endpoint test passes the connection string to the web host through configuration, and the other
 * tests build SqlService from it directly.
 */
using System.Data.SqlClient;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using WebAPI;
using Xunit;

public class WebAPITests
{
    static readonly string Connection = StartDatabase();

    static string StartDatabase()
    {
        var data = Path.GetTempFileName();
        File.WriteAllText(data, """
            INSERT INTO MBTKULLANICILAR VALUES ('ali', '1234', 1), ('veli', '1234', 0);
            INSERT INTO GarantiAsamalari (MusteriKodu, IadeTarihi, StokAdi) VALUES
                ('M1', '2024-03-01', 'Pompa'), ('M1', '2024-05-01', 'Motor'), ('M2', '2024-04-01', 'Vana');
            """);
        // Scripts run in the order given, so Database.sql must create the tables before the seed
        // inserts run. Port 0 lets the system pick a free port, which then goes into the
        // connection string.
        int port = SqlServer.Start(Path.GetTempFileName(), 0, "Database.sql", data);
        return $"Server=127.0.0.1,{port};Database=NORVELIA;User Id=sa;Password=x;";
    }

    [Fact]
    public async Task GetMusteriGarantiGivesTheCustomersRowsNewestFirst()
    {
        using var factory = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.ConfigureAppConfiguration(
            (_, config) => config.AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:NORVELIA"] = Connection })));
        var client = factory.CreateClient();
        var rows = await client.GetFromJsonAsync<List<Dictionary<string, JsonElement>>>(
            "/api/Garanti/GetMusteriGaranti?apiKEY=YOUR_API_KEY&musteriKodu=M1");
        // Only M1's two rows may come back, the May row ahead of the March one, so this checks
        // both the filter on musteriKodu and the descending IadeTarihi order.
        Assert.Equal(new[] { "M1 2024-05-01 Motor", "M1 2024-03-01 Pompa" },
            rows.Select(row => $"{row["MusteriKodu"]} {row["IadeTarihi"]} {row["StokAdi"]}"));
        // No seed row sets Unvan, yet the response must still carry it, as a JSON null.
        Assert.Equal(JsonValueKind.Null, rows[0]["Unvan"].ValueKind);
        var denied = await client.GetAsync("/api/Garanti/GetMusteriGaranti?apiKEY=wrong&musteriKodu=M1");
        Assert.Equal(HttpStatusCode.Unauthorized, denied.StatusCode);
    }

    [Fact]
    public async Task ValidateUserAsyncAcceptsOnlyAnActiveUserWithItsPassword()
    {
        var sql = new SqlService(Connection);
        // The third seed value makes ali active and veli inactive, so the right password still
        // fails for veli.
        Assert.True(await sql.ValidateUserAsync("ali", "1234"));
        Assert.False(await sql.ValidateUserAsync("ali", "wrong"));
        Assert.False(await sql.ValidateUserAsync("veli", "1234"));
        // Port 1 with a one-second timeout cannot connect, and the check expects false here rather
        // than an exception.
        Assert.False(await new SqlService("Server=127.0.0.1,1;User Id=sa;Password=x;Connect Timeout=1").ValidateUserAsync("ali", "1234"));
    }

    [Fact]
    public async Task ExecuteSqlRunsForAValidUserOnly()
    {
        var sql = new SqlService(Connection);
        // The inserted user ayse is active, so she can run the later queries, and she stays in the
        // shared database for the rest of the run.
        await sql.ExecuteSqlAsync("ali", "1234", "INSERT INTO MBTKULLANICILAR VALUES ('ayse', 'abc', 1)");
        // Only the first column of each row is expected back, and ORDER BY 1 puts ali ahead of
        // ayse.
        Assert.Equal(new[] { "ali", "ayse" },
            await sql.ExecuteSqlWithResultAsync("ali", "1234", "SELECT KULLANICIADI, SIFRE FROM MBTKULLANICILAR WHERE AKTIF = 1 ORDER BY 1"));
        // A first value of 1 counts as true, while 0 and NULL both count as false.
        Assert.True(await sql.ExecuteSqlWithBooleanResultAsync("ayse", "abc", "SELECT 1"));
        Assert.False(await sql.ExecuteSqlWithBooleanResultAsync("ayse", "abc", "SELECT 0"));
        Assert.False(await sql.ExecuteSqlWithBooleanResultAsync("ayse", "abc", "SELECT NULL"));
        // A SQL error from a valid user must reach the caller as SqlException.
        await Assert.ThrowsAsync<SqlException>(() => sql.ExecuteSqlAsync("ali", "1234", "SELEC 1"));
        // Each of the three methods checks the user first, and a wrong password or an inactive
        // user throws.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => sql.ExecuteSqlAsync("ali", "wrong", "SELECT 1"));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => sql.ExecuteSqlWithResultAsync("veli", "1234", "SELECT 1"));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => sql.ExecuteSqlWithBooleanResultAsync("ali", "wrong", "SELECT 1"));
    }

    [Fact]
    public async Task TheSharedConnectionOpensOnceAndCloses()
    {
        var sql = new SqlService(Connection);
        Assert.False(sql.IsConnectionAvailable());
        await sql.OpenConnectionAsync();
        // A second open on an already open connection must not throw.
        await sql.OpenConnectionAsync();
        Assert.True(sql.IsConnectionAvailable());
        // Running a command on the service's own connection shows that it is open and reaches the
        // seeded data. COUNT gives an int, so it compares equal to 1.
        Assert.Equal(1, await new SqlCommand("SELECT COUNT(1) FROM MBTKULLANICILAR WHERE KULLANICIADI = 'ali'", sql.GetConnection()).ExecuteScalarAsync());
        sql.CloseConnection();
        Assert.False(sql.IsConnectionAvailable());
    }
}
