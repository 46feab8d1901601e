using Microsoft.Win32;
using SensorCore;
using SensorShared;
using SensorSystem;
using Xunit;

public class SettingsTests
{
    private const string RunKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

    /// <summary>
    /// CreateSubKey opens the Run key, or creates it if it is missing, so reading works on an empty
    /// registry.
    /// </summary>
    private static string AutostartValue()
    {
        using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
        {
            return key.GetValue("EvdeNexSensor") as string;
        }
    }

    private static void SetAutostartValue()
    {
        using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
        {
            key.SetValue("EvdeNexSensor", "Sensor.exe");
        }
    }

    [Fact]
    public void SettingsAreSavedToTheFileAndRegistryAndLoadedBack()
    {
        Support.NewAppData();
        SetAutostartValue();
        // A config file without a DeviceId still counts as a first start; autostart off removes
        // the Run value set above.
        File.WriteAllText(Directories.AppData + "config.cfg", "EnableAutoStart=false\n");
        var config = new AppDataConfig();
        Assert.True(config.IsFirstStart);
        Assert.Null(AutostartValue());

        config.AlternateRecognitionMode = true;
        // The setter updates NotWindows10Mode at once.
        Assert.True(SystemAnalyzer.NotWindows10Mode);
        config.AlternateRecognitionMode = false;
        Assert.False(SystemAnalyzer.NotWindows10Mode);
        config.AlternateRecognitionMode = true;

        // Set again, so loading with autostart off must remove it again.
        SetAutostartValue();
        var loaded = new AppDataConfig();
        Assert.False(loaded.IsFirstStart);
        Assert.Equal(config.DeviceId, loaded.DeviceId);
        Assert.False(loaded.EnableAutoStart);
        Assert.True(loaded.AlternateRecognitionMode);
        Assert.Null(AutostartValue());
    }

    [Fact]
    public void AnAutostartEntryThatCannotBeWrittenShowsTheErrorBox()
    {
        Support.NewAppData();
        File.WriteAllText(Directories.AppData + "config.cfg", "EnableAutoStart=false\nDeviceId=short\n");
        AppDataConfig config = null;
        // ClosingWindows closes each window it sees and returns their titles.
        var boxes = Support.ClosingWindows(() => config = new AppDataConfig());
        Assert.Equal(new[] {VersionHelper.FullTitle}, boxes);
        // A device id of ten characters or fewer is replaced.
        Assert.True(config.IsFirstStart);
        // 36 is the length of a GUID string.
        Assert.Equal(36, config.DeviceId.Length);
    }
}
