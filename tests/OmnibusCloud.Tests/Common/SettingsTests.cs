using ObneFen.Common.Settings;
using ObneFen.Common.Settings.Aspects;
using ObneFen.Common.Settings.Configuration;
using ObneFen.Common.Settings.Interfaces;
using Xunit;

namespace OmnibusCloud.Tests.Common;

public class SettingsTests
{
    private sealed class TestSettings(ISettingsManager manager) : SettingsContainer(manager)
    {
        [Setting("Connection", SettingsScope.SpecificUser)]
        public string? ServerUrl { get; set; }

        [Setting("Advanced", SettingsScope.SpecificUser)]
        public int HeartbeatIntervalSeconds { get; set; }

        [Setting("UI", SettingsScope.System)]
        public bool ShowAuthAdvancedOptions { get; set; }

        public string? NotASetting { get; set; }
    }

    private static string Folder() => Directory.CreateTempSubdirectory().FullName;

    [Fact]
    public void SavedValuesAreReadBackPerScopeOverTheDefaults()
    {
        var folder = Folder();
        var defaults = Path.Combine(folder, "defaults.settings");
        File.WriteAllText(defaults, "[Connection]\nServerUrl = http://127.0.0.1:5000\n\n# comment\n[Advanced]\nHeartbeatIntervalSeconds = 60\n");
        SettingsManager Manager() => new(defaults, Path.Combine(folder, "user", "settings.json"), Path.Combine(folder, "system", "settings.json"));

        var manager = Manager();
        var settings = new TestSettings(manager);
        Assert.Equal(("http://127.0.0.1:5000", 60, false), (settings.ServerUrl, settings.HeartbeatIntervalSeconds, settings.ShowAuthAdvancedOptions));

        manager.Save();
        Assert.False(File.Exists(Path.Combine(folder, "user", "settings.json")));

        settings.HeartbeatIntervalSeconds = 30;
        settings.ShowAuthAdvancedOptions = true;
        manager.Save();

        var reloaded = new TestSettings(Manager());
        Assert.Equal(("http://127.0.0.1:5000", 30, true), (reloaded.ServerUrl, reloaded.HeartbeatIntervalSeconds, reloaded.ShowAuthAdvancedOptions));
        var userFile = File.ReadAllText(Path.Combine(folder, "user", "settings.json"));
        Assert.Contains("Advanced.HeartbeatIntervalSeconds", userFile);
        Assert.DoesNotContain("ServerUrl", userFile);
        Assert.DoesNotContain("Advanced.", File.ReadAllText(Path.Combine(folder, "system", "settings.json")));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void SystemScopeFallsBackWhenTheMachineStoreIsNotWritableAndOverridesStayForTheRun()
    {
        var folder = Folder();
        var blocked = Path.Combine(folder, "blocked");
        File.WriteAllText(blocked, "a file where the machine-wide folder should be");
        var fallback = Path.Combine(folder, "user", "system.json");
        SettingsManager Manager(Dictionary<string, string>? overrides = null) =>
            new(null, Path.Combine(folder, "user", "settings.json"), Path.Combine(blocked, "settings.json"), fallback, overrides);

        var manager = Manager(new() { ["--ServerUrl"] = "http://127.0.0.1:7000" });
        var settings = new TestSettings(manager);
        Assert.Equal("http://127.0.0.1:7000", settings.ServerUrl);
        settings.ShowAuthAdvancedOptions = true;
        settings.HeartbeatIntervalSeconds = 5;
        manager.Save();

        var reloaded = new TestSettings(Manager());
        Assert.True(File.Exists(fallback));
        Assert.Equal((null, 5, true), (reloaded.ServerUrl, reloaded.HeartbeatIntervalSeconds, reloaded.ShowAuthAdvancedOptions));
        Directory.Delete(folder, true);
    }
}
