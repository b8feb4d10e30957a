// Stand-in for the UTMS climate module (a device): listens for UDP on 127.0.0.1, answers the sender and
// keeps its state: serial number, settings, the temperatures it measures (as given at its start), their
// minimum and maximum with times, relays (heating below the minimum set temperature, cooling above the
// maximum) and run times. Every answer is "<two command words> <value>#":
//   WHO AREU -> I AM <name>(<sn>)          GET STTS -> RES STTS <25 values>     GET CONF -> RES CONF <11 values>
//   SET SNSN/TMPH/TMPC/ESPL/UDIP/UDPN/INFI, MIN RUNT/STPT/RUNC/STPC <value> -> ACQ <same word> <value>
//   RST TOTT/TMP1/TMP2 -> ACQ TOTT/TMP1/TMP2 <value>     APP RSTR/RSTC -> ACQ RSTR/RSTC 1
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace UtmsModule;

public sealed class UtmsModule : IDisposable
{
    readonly UdpClient _udp;
    readonly string _name;
    readonly float _t1, _t2;
    readonly bool _door;
    readonly Dictionary<string, string> _settings = new()
    {
        ["SNSN"] = "001", ["TMPH"] = "18", ["TMPC"] = "26", ["RUNT"] = "60", ["RUNC"] = "120", ["STPT"] = "30", ["STPC"] = "180",
        ["UDIP"] = "127.0.0.1", ["UDPN"] = "6670", ["INFI"] = "60", ["ESPL"] = "1",
    };
    DateTime _t1MinAt, _t1MaxAt, _t2MinAt, _t2MaxAt, _lastUpdate, _totalSince;
    float _t1Min, _t1Max, _t2Min, _t2Max;
    double _heatTime, _coolTime;

    public UtmsModule(int port, string sn, float t1, float t2, bool door, string name = "UTMS")
    {
        _settings["SNSN"] = sn;
        (_t1, _t2, _door, _name) = (t1, t2, door, name);
        _lastUpdate = _totalSince = DateTime.Now;
        ResetT1();
        ResetT2();
        _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        Port = ((IPEndPoint)_udp.Client.LocalEndPoint!).Port;
        _ = Listen();
    }

    public int Port { get; }

    async Task Listen()
    {
        while (true)
        {
            UdpReceiveResult request;
            try { request = await _udp.ReceiveAsync(); }
            catch (ObjectDisposedException) { return; }
            catch (SocketException) { continue; }
            var answer = Answer(Encoding.ASCII.GetString(request.Buffer).Trim());
            if (answer != null) await _udp.SendAsync(Encoding.ASCII.GetBytes(answer + "#"), request.RemoteEndPoint);
        }
    }

    string? Answer(string request)
    {
        lock (_settings)
        {
            UpdateRunTimes();
            var command = request.Length >= 8 ? request[..8] : request;
            var value = request.Length > 8 ? request[8..].Trim() : string.Empty;
            var word = command.Length == 8 ? command[4..] : string.Empty;
            switch (command)
            {
                case "WHO AREU": return $"I AM {_name}({_settings["SNSN"]})";
                case "GET STTS": return "RES STTS " + string.Join(",", Status());
                case "GET CONF":
                    return "RES CONF " + string.Join(",", new[] { "TMPH", "TMPC", "RUNT", "RUNC", "STPT", "STPC", "UDIP", "UDPN", "INFI", "ESPL", "SNSN" }.Select(k => _settings[k]));
                case "SET SNSN" or "SET TMPH" or "SET TMPC" or "SET ESPL" or "SET UDIP" or "SET UDPN" or "SET INFI"
                    or "MIN RUNT" or "MIN STPT" or "MIN RUNC" or "MIN STPC":
                    if (value.Length == 0) return null;
                    _settings[word] = value;
                    return $"ACQ {word} {value}";
                case "RST TOTT":
                    _totalSince = DateTime.Now;
                    _heatTime = _coolTime = 0;
                    return "ACQ TOTT 0";
                case "RST TMP1": ResetT1(); return $"ACQ TMP1 {F(_t1)}";
                case "RST TMP2": ResetT2(); return $"ACQ TMP2 {F(_t2)}";
                case "APP RSTR" or "APP RSTC": return $"ACQ {word} 1";
                default: return null;
            }
        }
    }

    bool HeatIsOn => _t1 < Setting("TMPH");
    bool CoolIsOn => _t1 > Setting("TMPC");

    IEnumerable<string> Status()
    {
        var now = DateTime.Now;
        string Since(DateTime at) => ((int)(now - at).TotalSeconds).ToString(CultureInfo.InvariantCulture);
        var values = new string[25];
        Array.Fill(values, "0");
        values[0] = _settings["TMPH"];
        values[1] = _settings["TMPC"];
        values[2] = F(_t1);
        values[4] = F(_t2);
        values[7] = HeatIsOn ? "1" : "0";
        values[9] = CoolIsOn ? "1" : "0";
        (values[10], values[11], values[12], values[13]) = (F(_t1Min), Since(_t1MinAt), F(_t1Max), Since(_t1MaxAt));
        (values[14], values[15], values[16], values[17]) = (F(_t2Min), Since(_t2MinAt), F(_t2Max), Since(_t2MaxAt));
        values[18] = ((int)_heatTime).ToString(CultureInfo.InvariantCulture);
        values[19] = ((int)_coolTime).ToString(CultureInfo.InvariantCulture);
        values[20] = Since(_totalSince);
        values[24] = _door ? "1" : "0";
        return values;
    }

    void UpdateRunTimes()
    {
        var seconds = (DateTime.Now - _lastUpdate).TotalSeconds;
        _lastUpdate = DateTime.Now;
        if (HeatIsOn) _heatTime += seconds;
        if (CoolIsOn) _coolTime += seconds;
    }

    void ResetT1() { (_t1Min, _t1Max) = (_t1, _t1); _t1MinAt = _t1MaxAt = DateTime.Now; }
    void ResetT2() { (_t2Min, _t2Max) = (_t2, _t2); _t2MinAt = _t2MaxAt = DateTime.Now; }

    float Setting(string key) => float.TryParse(_settings[key], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : float.NaN;
    static string F(float v) => v.ToString(CultureInfo.InvariantCulture);

    public void Dispose() => _udp.Dispose();
}
