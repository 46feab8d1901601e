using System.Diagnostics;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using PUBGSensor.net;
using SensorCore;
using SensorShared;
using SensorShared.NetworkCore;
using SensorShared.SensorId;
using Xunit;

public class StartTests : IClassFixture<StubServer>
{
    private readonly StubServer _stub;

    public StartTests(StubServer stub)
    {
        _stub = stub;
    }

    /// <summary>
    /// Starts Sensor.exe under Mono with its own home folder and the stand-in as its server.
    /// </summary>
    private Process StartSensor(string home)
    {
        // Mono keeps the registry under HOME; values.xml in this folder is read back below.
        Directory.CreateDirectory(Path.Combine(home, ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"));
        var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sensor.exe") + "\"") {UseShellExecute = false};
        info.EnvironmentVariables["HOME"] = home;
        // Removed, so the config goes to HOME/.config, where the test looks for it.
        info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
        info.EnvironmentVariables["SENSOR_SERVER"] = _stub.Url;
        return Process.Start(info);
    }

    /// <summary>
    /// The stub's state is shared by all tests, so events are picked by device id.
    /// </summary>
    private List<JToken> Events(string deviceId) =>
        _stub.State()["events"].Where(e => (string)e["device_id"] == deviceId).ToList();

    [Fact]
    public void FirstStartWritesConfigAndAutostartAndSendsInstalledAndStart()
    {
        var home = Support.NewAppData();
        var sensor = StartSensor(home);
        try
        {
            var config = Path.Combine(home, ".config", "Sensor", "config.cfg");
            Support.WaitUntil(() => File.Exists(config));
            var deviceId = File.ReadAllLines(config).Single(l => l.StartsWith("DeviceId=")).Substring(9);
            Support.WaitUntil(() => Events(deviceId).Count == 2);
            // Sorted, since each event is sent on its own thread.
            Assert.Equal(new[] {"Sensor Installed", "Sensor Start"}, Events(deviceId).Select(e => (string)e["event_type"]).OrderBy(t => t));
            Assert.Contains("EvdeNexSensor", File.ReadAllText(Path.Combine(home,
                ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/run/values.xml")));
        }
        finally
        {
            sensor.Kill();
        }
    }

    [Fact]
    public async Task ActivationOnTheWebsiteIsSavedAndLoadedAtTheNextStart()
    {
        var home = Support.NewAppData();
        // Counted first, since other tests may already have created sensors.
        var before = _stub.State()["sensors"].Count();
        var sensor = StartSensor(home);
        JToken created;
        try
        {
            Support.WaitUntil(() => _stub.State()["sensors"].Count() > before);
            created = _stub.State()["sensors"].Last();
            Assert.Equal(200, (int)_stub.Post("activate?code=" + created["code"] + "&uid=alice"));
            // The id file appearing means the activation was saved.
            Support.WaitUntil(() => Directory.GetFiles(Path.Combine(home, ".config", "Sensor"), "*sensor_id.dat").Any());
        }
        finally
        {
            sensor.Kill();
        }

        // Points this process at the folder the child process wrote.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
        SensorIdManager.Instance.Init();
        Assert.False(SensorIdManager.Instance.RequiresActivation);
        Assert.Equal((string)created["token"], SensorIdManager.GetSensorId());
        var shown = new List<string>();
        // Any request throws, so an activated id must show without the network.
        SensorNetworkCore.SetFakePost((uri, s) => throw new Exception("no request expected"));
        await MainApplication.Activate(shown.Add, () => false);
        SensorNetworkCore.SetFakePost(null);
        Assert.Equal(new[] {"Sensor code: " + created["code"] + "\nAccount: alice"}, shown);

        // An id in the old file is converted to the current one and still loads at the start after.
        File.Move(Directories.AppData + "\\sensor_id.dat", Directories.AppData + "\\sensor_id_dev.dat");
        SensorIdManager.Instance.Init();
        SensorIdManager.Instance.Init();
        Assert.Equal((string)created["token"], SensorIdManager.GetSensorId());
    }

    [Fact]
    public async Task ActivationShowsFailuresStopsWithTheWindowAndTestActivationAnswersEverything()
    {
        Support.NewAppData();
        SensorIdManager.Instance.Init();
        var shown = new List<string>();
        try
        {
            // A 500 reply makes registration fail, leaving only the error text.
            SensorNetworkCore.SetFakePost((uri, s) => new HttpResponseMessage(HttpStatusCode.InternalServerError));
            await MainApplication.Activate(shown.Add, () => false);
            Assert.Equal(new[] {"Could not register the sensor with the server."}, shown);

            SensorNetworkCore.SetFakePost((uri, s) => Reply("{\"sensor\": {\"code\": \"123456\", \"token\": \"tok\"}}"));
            SensorNetworkCore.SetFakeGet(uri => Reply("{\"sensor\": {\"token\": \"tok\", \"activated\": false}}"));
            shown.Clear();
            // isClosed is true, so it stops after the first wait and shows only the code.
            await MainApplication.Activate(shown.Add, () => true);
            Assert.Equal(new[] {"Enter the code 123456 on " + SensorNetwork.VersionBase}, shown);
            SensorIdManager.Instance.Init();
            Assert.True(SensorIdManager.Instance.RequiresActivation);

            // With activation off the id is "test", and the check answers {} despite the fake get
            // set above.
            ReleaseSettings.RequiresActivation = false;
            SensorIdManager.Instance.Init();
            Assert.Equal("test", SensorIdManager.GetSensorId());
            var reply = await SensorNetworkCore.GetJson(new Uri(SensorNetwork.IsSensorActivatedUrl));
            Assert.Equal("{}", await reply.Content.ReadAsStringAsync());
            Assert.True(await SensorNetwork.SendReplayData(new byte[1]));
        }
        finally
        {
            // Restores the statics for later tests.
            ReleaseSettings.RequiresActivation = true;
            SensorNetworkCore.SetFakePost(null);
            SensorNetworkCore.SetFakeGet(null);
        }
    }

    private static HttpResponseMessage Reply(string json) =>
        new HttpResponseMessage(HttpStatusCode.OK) {Content = new StringContent(json)};
}
