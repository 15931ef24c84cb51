using System.IO;
using System.Xml.Serialization;
using AutoPlex.Config;

namespace AutoPlex;

/// <summary>
/// Program settings saved as XML. Load always leaves Instance and every part of it non-null, and
/// Save("") writes back to the path loaded from.
/// </summary>
[XmlType("App")]
public class AppConfig
{
    private static string loadedPath = "";

    public static AppConfig Instance { get; private set; } = new AppConfig();

    /// <summary>The page MessageWindow shows server messages in.</summary>
    public static string Webview2Path => Path.Combine(AppContext.BaseDirectory, "Web", "Message.html");

    [XmlAttribute("language")]
    public string Language { get; set; } = "";

    /// <summary>Address of the licence server, applied on Load; empty keeps the program's own.</summary>
    [XmlAttribute("licence_url")]
    public string LicenceUrl { get; set; } = "";

    public AppAccount AppAccount { get; set; } = new AppAccount();

    public GameSite GameSite { get; set; } = new GameSite();

    public MainConfig MainConfig { get; set; } = new MainConfig();

    public static void Load(string path)
    {
        loadedPath = path;
        Instance = XmlFile.Load<AppConfig>(path, config => config.MainConfig.Default());
        if (Instance.LicenceUrl != "")
            PelraVik.AppClient.Instance.MainUrl = Instance.LicenceUrl;
    }

    public void Save(string path)
    {
        XmlFile.Save(this, path == "" ? loadedPath : path);
    }
}

[XmlType("Account")]
public class AppAccount
{
    [XmlAttribute("id")]
    public string Id { get; set; } = "";

    [XmlAttribute("password")]
    public string Password { get; set; } = "";

    [XmlAttribute("save")]
    public bool InfoSave { get; set; }
}

[XmlType("Site")]
public class GameSite
{
    [XmlAttribute("url")]
    public string Url { get; set; } = "";

    public List<string> RecentUrls { get; set; } = new List<string>();
}

/// <summary>XML load and save shared by AppConfig and AppSetting.</summary>
internal static class XmlFile
{
    /// <summary>A missing file gives a new T with defaults applied.</summary>
    public static T Load<T>(string path, Action<T> defaults) where T : new()
    {
        if (File.Exists(path))
        {
            using var stream = File.OpenRead(path);
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream)!;
        }
        T value = new T();
        defaults(value);
        return value;
    }

    public static void Save<T>(T value, string path)
    {
        using var stream = File.Create(path);
        new XmlSerializer(typeof(T)).Serialize(stream, value);
    }
}
