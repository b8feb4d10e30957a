// Stand-in for FENVORIO's data server, a small ASP.NET Core app on Kestrel bound to localhost:
// - POST /sql_interface (form SQL_Host, SQL_User, SQL_Pass, SQL_DbName, SQL_Query): runs the query on
//   MariaDB with the posted connection values and answers "Status:OK", a line
//   "Selected record(s):Fields count=<records>:<fields>" and a line "RECORD(<n>):v1;v2;..." per row;
//   "Status:ERROR:<message>" when the query fails.
// - POST /app_version: the newest app version the server was started with (setting AppVersion).
// - POST /upload (multipart username, userpass, fileToUpload): with the server's database user and
//   password (settings DbUser, DbPassword) stores the file in UploadDir and answers "Upload OK".
// Settings come from appsettings.json or the command line (--AppVersion 1.6.0 ...).
using System.Globalization;
using System.Text;
using MySqlConnector;

namespace DataServer;

public static class DataServerApp
{
    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var config = app.Configuration;

        app.MapPost("/sql_interface", async (HttpRequest request) => await RunQuery(await request.ReadFormAsync()));

        app.MapPost("/app_version", () => config["AppVersion"] ?? string.Empty);

        app.MapPost("/upload", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (form["username"] != config["DbUser"] || form["userpass"] != config["DbPassword"])
                return "ERROR: Wrong user name or password.<br>The file was not stored.";
            var file = form.Files["fileToUpload"];
            if (file == null || file.Length == 0)
                return "ERROR: No file was sent.<br>The file was not stored.";
            var dir = config["UploadDir"] ?? "uploads";
            Directory.CreateDirectory(dir);
            await using (var stream = File.Create(Path.Combine(dir, Path.GetFileName(file.FileName))))
                await file.CopyToAsync(stream);
            return "Upload OK";
        });

        return app;
    }

    static async Task<string> RunQuery(IFormCollection form)
    {
        var connection = new MySqlConnectionStringBuilder
        {
            Server = form["SQL_Host"],
            UserID = form["SQL_User"],
            Password = form["SQL_Pass"],
            Database = form["SQL_DbName"],
        };
        try
        {
            await using var db = new MySqlConnection(connection.ConnectionString);
            await db.OpenAsync();
            await using var command = new MySqlCommand(form["SQL_Query"], db);
            await using var reader = await command.ExecuteReaderAsync();
            var records = new StringBuilder();
            int count = 0;
            while (await reader.ReadAsync())
            {
                var values = new string[reader.FieldCount];
                for (int i = 0; i < values.Length; i++) values[i] = Format(reader.GetValue(i));
                records.Append($"RECORD({++count}):").Append(string.Join(";", values)).Append('\n');
            }
            return $"Status:OK\nSelected record(s):Fields count={count}:{reader.FieldCount}\n{records}";
        }
        catch (MySqlException ex)
        {
            return "Status:ERROR:" + ex.Message;
        }
    }

    static string Format(object value) => value switch
    {
        DBNull => string.Empty,
        DateTime dt => dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
        bool b => b ? "1" : "0",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty,
    };
}
