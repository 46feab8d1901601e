using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using PUBGSensor.Amplitude;
using PUBGSensor.net;
using SensorCore;
using SensorShared;
using SensorShared.Integrations.Amplitude;
using SensorShared.NetworkCore;
using SensorShared.SensorId;
using Xunit;

public class NetworkTests : IClassFixture<StubServer>, IDisposable
{
    private readonly StubServer _stub;

    public NetworkTests(StubServer stub)
    {
        _stub = stub;
        // Every test talks to the stub server from a fresh app data folder; Dispose undoes the
        // override and the fake post.
        ReleaseSettings.ServerOverride = stub.Url;
        Support.NewAppData();
    }

    public void Dispose()
    {
        ReleaseSettings.ServerOverride = null;
        SensorNetworkCore.SetFakePost(null);
    }

    [Fact]
    public async Task ReportsOfAnActivatedSensorReachTheServer()
    {
        var created = await SensorNetwork.CreateSensor();
        SensorIdManager.SensorId = created;
        Assert.Null(await SensorNetwork.IsSensorActivated());
        Assert.Equal(HttpStatusCode.OK, _stub.Post("activate?code=" + created.Digits + "&uid=bob"));
        var activated = await SensorNetwork.IsSensorActivated();
        Assert.Equal(created.Uuid, activated.Uuid);
        Assert.Equal("bob", activated.AccountId);

        SensorNetwork.SendInfo(SensorNetwork.GetFullLiveJson(new JObject {["kills"] = 2}));
        SensorNetwork.SendSpwan(10, 20, "car", 1.5f, 3f);
        Assert.True(await SensorNetwork.SendReplayData(new byte[1000]));
        // SendInfo and SendSpwan are not awaited, so wait until the stub holds both.
        Support.WaitUntil(() => _stub.Sensor(created.Uuid)["live"].HasValues && _stub.Sensor(created.Uuid)["spawns"].HasValues);

        var sensor = _stub.Sensor(created.Uuid);
        Assert.Equal(2, (int)sensor["live"]["kills"]);
        // temp holds the sent object as a JSON string with last_update added and no nested temp.
        var temp = JObject.Parse((string)sensor["live"]["temp"]);
        Assert.Equal(2, (int)temp["kills"]);
        Assert.Null(temp["temp"]);
        // Above 1.5·10¹², so last_update is in milliseconds, not seconds.
        Assert.True((long)temp["last_update"] > 1500000000000);
        // map_id is 1 although it is not passed.
        Assert.Equal(JObject.Parse("{'x': 10, 'y': 20, 'map_id': 1, 'land_time': 1.5, 'jump_time': 3.0, 'type': 'car'}"),
            sensor["spawns"][0]);
        Assert.Equal(1000, (int)sensor["replays"][0]["size"]);
    }

    [Fact]
    public async Task AnUnknownSensorIsUnauthorizedUntilItsIdIsReset()
    {
        SensorIdManager.Instance.SetActivated(new SensorIdData {Digits = "1", Uuid = "unknown", AccountId = "x"});
        SensorNetwork.SendInfo(new JObject());
        // The rejection arrives asynchronously, so wait for the flag.
        Support.WaitUntil(() => SensorNetwork.IsUnauthorized);
        Assert.False(await SensorNetwork.SendReplayData(new byte[1]));
        Assert.Null(await SensorNetwork.IsSensorActivated());

        // An error without a status leaves the flag as it is; a reply without an error clears it.
        SensorNetworkCore.SetFakePost((uri, s) => new HttpResponseMessage(HttpStatusCode.OK) {Content = new StringContent("{\"error\": {}}")});
        SensorNetwork.SendInfo(new JObject());
        Assert.True(SensorNetwork.IsUnauthorized);
        SensorNetworkCore.SetFakePost((uri, s) => new HttpResponseMessage(HttpStatusCode.OK) {Content = new StringContent("{}")});
        SensorNetwork.SendInfo(new JObject());
        Assert.False(SensorNetwork.IsUnauthorized);

        // After the reset, Init finds no usable id and asks for activation again.
        SensorIdManager.Instance.ResetCauseOfUnauth();
        SensorIdManager.Instance.Init();
        Assert.True(SensorIdManager.Instance.RequiresActivation);
    }

    [Fact]
    public void EventsCarryTheDeviceTheSensorAndAfterActivationTheAccount()
    {
        var posts = new BlockingCollection<Tuple<Uri, JObject>>();
        SensorNetworkCore.SetFakePost((uri, s) =>
        {
            posts.Add(Tuple.Create(uri, JObject.Parse(s)));
            return new HttpResponseMessage(HttpStatusCode.OK) {Content = new StringContent("{}")};
        });
        Func<JObject> next = () =>
        {
            // Events go out on their own threads, so wait up to 10 s for each.
            Assert.True(posts.TryTake(out var post, 10000));
            Assert.Equal(AmpltideConnection.ApiUrl, post.Item1.ToString());
            Assert.Equal("key", (string)post.Item2["api_key"]);
            return (JObject)post.Item2["events"].Single();
        };
        SensorIdManager.SensorId = new SensorIdData {Uuid = "tok"};
        SensorAmplitude.Init("key", "device");

        SensorAmplitude.MatchStart();
        var e = next();
        Assert.Equal("Match Start", (string)e["event_type"]);
        Assert.Equal("device", (string)e["device_id"]);
        // No account yet; setting AccountId below is picked up by the next event.
        Assert.Equal(JValue.CreateNull(), e["user_id"]);
        Assert.Equal("tok", (string)e["event_properties"]["sensor_id"]);
        Assert.Equal(VersionHelper.Version, (string)e["user_properties"]["app_version"]);

        SensorIdManager.SensorId.AccountId = "acc";
        SensorAmplitude.PlaneJump();
        e = next();
        Assert.Equal("Plane Jump", (string)e["event_type"]);
        Assert.Equal("acc", (string)e["user_id"]);

        SensorAmplitude.SensorActivationCanceled();
        e = next();
        Assert.Equal("Sensor Activation Canceled", (string)e["event_type"]);
        Assert.Equal(JValue.CreateNull(), e["user_properties"]);

        // A failed post is logged and ignored.
        SensorNetworkCore.SetFakePost((uri, s) => throw new HttpRequestException("offline"));
        // Nothing is asserted; the call must only return without throwing.
        SensorAmplitude.MatchEnded();
    }
}
