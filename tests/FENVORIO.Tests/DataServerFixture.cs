using System.Globalization;
using Microsoft.AspNetCore.Builder;

namespace FENVORIO.Tests;

/// <summary>The data-server stand-in on the URL of Resources.resx, querying the MariaDB that setup-mariadb.sh prepared.</summary>
public sealed class DataServerFixture : IAsyncLifetime
{
    public const string Version = "1.6.0";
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

    /// <summary>Inserts a history record through the app's own SQL path.</summary>
    public static async Task Insert(string sn, DateTime at, float t1, float t2 = 4.5f, float min = 18, float max = 26, int heat = 1, int cool = 0, int door = 0, int total = 86400, int heatTime = 21600)
    {
        string F(float v) => v.ToString(CultureInfo.InvariantCulture);
        string D(DateTime d) => CommonFunc.SqlDateTimeFromDt(d);
        var sql = $"INSERT INTO `utms_history` VALUES (NULL,'{D(at)}',{F(min)},{F(max)},{F(t1)},{F(t2)},{F(t1 - 2)},{F(t1 + 2)},'{D(at.AddHours(-3))}','{D(at.AddHours(-2))}'," +
                  $"{F(t2 - 1)},{F(t2 + 1)},'{D(at.AddHours(-5))}','{D(at.AddHours(-4))}',{heat},{cool},{total},{heatTime},3600,'{sn}',{door})";
        Assert.True(await SQL_Interface.Async_SQL_GetQueryAnswer(sql), SQL_Interface.LastResponse());
    }
}

[CollectionDefinition("DataServer")]
public class DataServerCollection : ICollectionFixture<DataServerFixture> { }
