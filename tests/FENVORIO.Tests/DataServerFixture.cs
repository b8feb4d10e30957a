using MySqlConnector;
using Microsoft.AspNetCore.Builder;

namespace FENVORIO.Tests;

/// <summary>The data-server stand-in on the URL of Resources.resx, querying the MariaDB that setup-mariadb.sh prepared.</summary>
public sealed class DataServerFixture : IAsyncLifetime
{
    public const string Version = "1.6.0";
    /// <summary>
    /// Named by process id, so each test process checks uploads in a folder of its own.
    /// </summary>
    public string UploadDir { get; } = Path.Combine(Path.GetTempPath(), $"fenvorio-uploads-{Environment.ProcessId}");
    WebApplication _server;

    public async Task InitializeAsync()
    {
        _server = DataServer.DataServerApp.Create(new[]
        {
            "--urls", "http://127.0.0.1:5080", "--AppVersion", Version,
            "--DbUser", Properties.Resources.SQL_UserName, "--DbPassword", Properties.Resources.SQL_UserNamePassword, "--UploadDir", UploadDir,
        });
        await _server.StartAsync();
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();

    /// <summary>A serial number of its own for each test run.</summary>
    public static string NewSerial(string prefix) => $"{prefix}-{Guid.NewGuid().ToString("N")[..8]}";

    /// <summary>Inserts a history record into the MariaDB that the data server queries; <paramref name="count"/> records go a minute apart back from <paramref name="at"/>.</summary>
    public static async Task Insert(string sn, DateTime at, float t1, float t2 = 4.5f, float min = 18, float max = 26, int heat = 1, int cool = 0, int door = 0, int total = 86400, int heatTime = 21600, int count = 1)
    {
        var connection = new MySqlConnectionStringBuilder
        {
            Server = Properties.Resources.SQL_ServerHostName, Database = Properties.Resources.SQL_DatabaseName,
            UserID = Properties.Resources.SQL_UserName, Password = Properties.Resources.SQL_UserNamePassword,
        };
        await using var db = new MySqlConnection(connection.ConnectionString);
        await db.OpenAsync();
        // The seq_0_to_N table yields seq values 0 to count-1; count 3 gives rows at @at, @at-1
        // min and @at-2 min. Each row's extremes are t1±2 and t2±1. The t1 extremes are dated 3
        // and 2 hours before @at, and the t2 extremes 5 and 4 hours before it.
        await using var insert = new MySqlCommand("INSERT INTO `utms_history` SELECT NULL,@at-INTERVAL seq MINUTE,@min,@max,@t1,@t2,@t1-2,@t1+2,@at-INTERVAL 3 HOUR,@at-INTERVAL 2 HOUR," +
            "@t2-1,@t2+1,@at-INTERVAL 5 HOUR,@at-INTERVAL 4 HOUR,@heat,@cool,@total,@heatTime,3600,@sn,@door FROM seq_0_to_" + (count - 1), db);
        foreach (var (name, value) in new (string, object)[] { ("at", at), ("min", min), ("max", max), ("t1", t1), ("t2", t2), ("heat", heat), ("cool", cool), ("total", total), ("heatTime", heatTime), ("sn", sn), ("door", door) })
            insert.Parameters.AddWithValue(name, value);
        await insert.ExecuteNonQueryAsync();
    }
}

[CollectionDefinition("DataServer")]
public class DataServerCollection : ICollectionFixture<DataServerFixture> { }
