using System.Xml.Serialization;
using AutoPlex.Config;

namespace AutoPlex;

/// <summary>Options of the settings dialog, saved as XML in their own file.</summary>
[XmlType("Setting")]
public class AppSetting
{
    private static string loadedPath = "";

    public static AppSetting Instance { get; private set; } = new AppSetting();

    public MoveSet MoveSet { get; set; } = new MoveSet();

    public BettingSet BettingSet { get; set; } = new BettingSet();

    public OtherSet OtherSet { get; set; } = new OtherSet();

    public static void Load(string path)
    {
        loadedPath = path;
        Instance = XmlFile.Load<AppSetting>(path, setting =>
        {
            setting.MoveSet.Default();
            setting.OtherSet.Default();
        });
    }

    public void Save(string path)
    {
        XmlFile.Save(this, path == "" ? loadedPath : path);
    }
}

[XmlType("Betting")]
public class BettingSet
{
    [XmlAttribute("wire_walk")]
    public bool WireWalkEnable { get; set; }

    [XmlAttribute("wire_walk_count")]
    public int WireWalkCount { get; set; }

    [XmlAttribute("plop")]
    public bool PlopBetEnable { get; set; }

    [XmlAttribute("plop_count")]
    public int PlopCount { get; set; }

    /// <summary>One token a hand: StringTable.Jeong keeps the side, StringTable.Geok reverses it.</summary>
    [XmlAttribute("nr_pattern")]
    public string NrPattern { get; set; } = "";

    [XmlAttribute("max_step_stop")]
    public bool MaxStepStop { get; set; }

    [XmlAttribute("new_shoe_reset")]
    public bool NewShoeResetStep { get; set; }

    [XmlAttribute("prevent_dc")]
    public bool IsPreventDCBetting { get; set; }

    /// <summary>True when the NR pattern's token for this hand is the reverse token.</summary>
    public bool IsReversedByNR(int hands)
    {
        return NrPattern.Length > 0 && NrPattern[hands % NrPattern.Length].ToString() == StringTable.Geok;
    }
}
