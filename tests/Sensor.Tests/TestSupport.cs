using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

// The sensor keeps its id, settings and network fakes in static fields, so the tests run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs stubs/stats_server.py on a free port of this machine for the tests of one class.
/// </summary>
public class StubServer : IDisposable
{
    private readonly Process _process;
    private readonly HttpClient _client = new HttpClient();
    public readonly string Url;

    public StubServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        var dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "stubs", "stats_server.py")))
        {
            dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        }
        _process = Process.Start(new ProcessStartInfo("python3", "stubs/stats_server.py " + port)
            {WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true});
        _process.BeginOutputReadLine();
        Support.WaitUntil(() =>
        {
            try { return State() != null; }
            catch (Exception) { return false; }
        });
    }

    public JObject State() => JObject.Parse(_client.GetStringAsync(Url + "state").Result);

    public HttpStatusCode Post(string pathAndQuery) => _client.PostAsync(Url + pathAndQuery, null).Result.StatusCode;

    public JObject Sensor(string token) =>
        (JObject)State()["sensors"].FirstOrDefault(s => (string)s["token"] == token);

    public void Dispose() => _process.Kill();
}

public static class Support
{
    public static void WaitUntil(Func<bool> condition)
    {
        var end = DateTime.Now.AddSeconds(20);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Thread.Sleep(50);
        }
    }

    /// <summary>
    /// Points the application data folder of this process at a new empty folder and returns it.
    /// </summary>
    public static string NewAppData()
    {
        var dir = Path.Combine(Path.GetTempPath(), "sensor-tests", Guid.NewGuid().ToString());
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        Directory.CreateDirectory(SensorCore.Directories.AppData);
        return dir;
    }

    /// <summary>
    /// Runs the action and closes every window that it opens; returns their titles.
    /// </summary>
    public static List<string> ClosingWindows(Action action)
    {
        var seen = new List<string>();
        var timer = new System.Windows.Forms.Timer {Interval = 100};
        timer.Tick += (sender, args) =>
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                seen.Add(form.Text);
                form.Close();
            }
        };
        timer.Start();
        action();
        timer.Stop();
        return seen;
    }
}
