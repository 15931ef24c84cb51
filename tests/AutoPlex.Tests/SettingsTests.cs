using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using AutoPlex;
using AutoPlex.Auth;
using F4U.Common;
using PelraVik;
using Xunit;

/// <summary>Jobs 1 to 5 and 8: start, licence, settings and language.</summary>
public class SettingsTests
{
    [Fact]
    public void Start_loads_the_settings_and_points_login_at_the_licence_setting_which_refuses()
    {
        int port = Support.FreePort();
        using HttpListener licence = LicenceServer.Start(port);
        // The settings are loaded and saved with "" first, so the licence URL and language are on
        // disk before the load that mirrors startup.
        AppConfig.Load(F.smethod_7());
        AppConfig.Instance.LicenceUrl = $"http://127.0.0.1:{port}/";
        AppConfig.Instance.Language = "English";
        AppConfig.Instance.Save("");

        // What App.OnStartup does below the window.
        AppConfig.Load(F.smethod_7());
        AppSetting.Load(F.smethod_1());
        // Stake table names come from a fresh folder, so no tables from elsewhere are listed.
        MoneySet.ReloadNames(Support.NewFolder() + "/");
        LogWriter.Instance.Initialize(F.smethod_9());
        Localization.TrySetLanguage(Enum.Parse<Localization.Language>(AppConfig.Instance.Language));
        Assert.Equal(Localization.Language.English, Localization.GetCurrentLanguage());

        // A refusing licence server gives CannotConnect and leaves no user id.
        Assert.Equal(AppErrorCode.CannotConnect, AppClient.Instance.LoginAsync("kim", "secret").Result);
        Assert.Null(AppClient.Instance.userId);
        // The file written above is removed so that later loads start from defaults.
        File.Delete(F.smethod_7());
    }

    [Fact]
    public void Keep_alive_refusal_reports_the_error()
    {
        int port = Support.FreePort();
        using HttpListener licence = LicenceServer.Start(port);
        var error = new TaskCompletionSource<AppErrorCode>();
        // TrySetResult keeps the first error; repeated keep-alive errors are ignored.
        AppClient.Instance.ErrorCodeChanged += (_, e) => error.TrySetResult(e.Status);
        AppClient.Instance.MainUrl = $"http://127.0.0.1:{port}/";

        AppClient.Instance.StartKeepAlive();
        // Up to 30 s is allowed for the keep-alive's first refusal.
        Assert.True(error.Task.Wait(30000), "no refusal");
        Assert.Equal(AppErrorCode.CannotConnect, error.Task.Result);
    }

    [Fact]
    public void Settings_round_trip_a_missing_file_gives_defaults_and_save_writes_where_they_came_from()
    {
        string folder = Support.NewFolder();
        // Missing files give defaults, and Save("") later writes back to these same paths.
        AppConfig.Load(Path.Combine(folder, "app.xml"));
        AppSetting.Load(Path.Combine(folder, "setting.xml"));
        Assert.Equal(RuleType.None, AppConfig.Instance.MainConfig.RuleType);
        Assert.Empty(AppConfig.Instance.GameSite.RecentUrls);
        Assert.Equal(5, AppSetting.Instance.OtherSet.AlarmStep);
        Assert.Equal("", AppSetting.Instance.BettingSet.NrPattern);

        AppConfig.Instance.AppAccount.Id = "kim";
        AppConfig.Instance.GameSite.RecentUrls.Add("http://127.0.0.1/site");
        AppConfig.Instance.MainConfig.RuleType = RuleType.StepPattern;
        Assert.True(AppConfig.Instance.MainConfig.StepPatternRule.SetElements("PB-P,BB=B\nP-B", out _));
        AppConfig.Instance.Save("");
        AppSetting.Instance.MoveSet.RoundLimit = true;
        AppSetting.Instance.BettingSet.WireWalkCount = 3;
        AppSetting.Instance.BettingSet.NrPattern = StringTable.Jeong + StringTable.Geok;
        AppSetting.Instance.OtherSet.FireEarnMoney = 50000;
        AppSetting.Instance.Save("");

        AppConfig.Load(Path.Combine(folder, "app.xml"));
        AppSetting.Load(Path.Combine(folder, "setting.xml"));
        Assert.Equal("kim", AppConfig.Instance.AppAccount.Id);
        Assert.Equal(new[] { "http://127.0.0.1/site" }, AppConfig.Instance.GameSite.RecentUrls);
        Assert.Equal(RuleType.StepPattern, AppConfig.Instance.MainConfig.RuleType);
        Assert.Equal(2, AppConfig.Instance.MainConfig.StepPatternRule.Elements.Count);
        Assert.True(AppSetting.Instance.MoveSet.RoundLimit);
        Assert.Equal(3, AppSetting.Instance.BettingSet.WireWalkCount);
        Assert.Equal(50000UL, AppSetting.Instance.OtherSet.FireEarnMoney);
        Assert.False(AppSetting.Instance.BettingSet.IsReversedByNR(0));
        Assert.True(AppSetting.Instance.BettingSet.IsReversedByNR(1));
        // Only the pattern's second character reverses. An index past the pattern reverses
        // nothing.
        Assert.False(AppSetting.Instance.BettingSet.IsReversedByNR(2));
    }

    private static string SourceFolder()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the build output to the folder holding src/AutoPlex.csproj. Once past the
        // root, Parent is null and the loop throws.
        while (!File.Exists(Path.Combine(dir.FullName, "src", "AutoPlex.csproj")))
            dir = dir.Parent!;
        return Path.Combine(dir.FullName, "src");
    }

    [Fact]
    public void Both_language_files_hold_every_key_the_program_translates_and_switching_changes_the_texts()
    {
        var keys = new HashSet<string>();
        foreach (string file in Directory.GetFiles(SourceFolder(), "*.cs", SearchOption.AllDirectories))
        {
            string code = File.ReadAllText(file);
            // Matches keys passed as a literal first argument of Translate.
            foreach (Match m in Regex.Matches(code, @"Translate\(\s*""([^""]+)"""))
                keys.Add(m.Groups[1].Value);
            // Matches both branch literals of a conditional inside a Translate call, as long as it
            // stays within one statement.
            foreach (Match m in Regex.Matches(code, @"Translate\([^;]*\?\s*""([^""]+)""\s*:\s*""([^""]+)"""))
                keys.UnionWith(new[] { m.Groups[1].Value, m.Groups[2].Value });
            // Matches LOGIN_ and BET_STATUS_ keys written as plain literals, outside any Translate
            // call.
            foreach (Match m in Regex.Matches(code, @"""((LOGIN|BET_STATUS)_[A-Z_]+)"""))
                keys.Add(m.Groups[1].Value);
        }
        keys.UnionWith(ConstantCommon.RuleTypeList.Values.Select(v => v.name));
        keys.UnionWith(ConstantCommon.MoneyTypeList.Values.Select(v => v.name));
        keys.UnionWith(typeof(StringTable).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (string)f.GetValue(null)!));
        foreach (string language in new[] { "English", "Korean" })
        {
            var table = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Lang", language + ".json")))!;
            // A key counts as missing when it is absent or maps to an empty text. Each miss is
            // listed as "language: key".
            Assert.Empty(keys.Where(k => string.IsNullOrEmpty(table.GetValueOrDefault(k))).Select(k => language + ": " + k));
        }

        var changed = new List<Localization.Language>();
        Localization.AddLanguageChangedHandler(changed.Add);
        // English is set first, so the switch to Korean is a real change and must raise the
        // handler.
        Localization.TrySetLanguage(Localization.Language.English);
        Assert.Equal("Start", Localization.Translate("START"));
        Assert.True(Localization.TrySetLanguage(Localization.Language.Korean));
        Assert.Equal("시작", Localization.Translate("START"));
        Assert.Equal(Localization.Language.Korean, changed[^1]);
        // Removal works with a new method-group delegate, because delegates compare equal by
        // target and method.
        Localization.RemoveLanguageChangedHandler(changed.Add);
    }
}
