// Stand-in for the UTMS module: see UtmsModule.cs. Options (all optional):
//   --port 6669 --sn 001 --t1 21.5 --t2 4.0 --door 0 --name UTMS
using System.Globalization;

var options = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-')] = args[i + 1];
string Option(string name, string fallback) => options.TryGetValue(name, out var value) ? value : fallback;
float Number(string name, string fallback) => float.Parse(Option(name, fallback), CultureInfo.InvariantCulture);

using var module = new UtmsModule.UtmsModule(int.Parse(Option("port", "6669")), Option("sn", "001"),
    Number("t1", "21.5"), Number("t2", "4.0"), Option("door", "0") == "1", Option("name", "UTMS"));
Console.WriteLine($"UTMS module stand-in listening on 127.0.0.1:{module.Port}");
Thread.Sleep(Timeout.Infinite);
