namespace AutoPlex;

/// <summary>
/// The settings dialog's translation keys. Jeong and Geok are also the NR pattern's tokens, one
/// character each.
/// </summary>
public static class StringTable
{
    public const string RoughSetting = "RoughSetting";
    public const string MoveSetting = "MoveSetting";
    public const string MakeRoundLimits = "MakeRoundLimits";
    public const string WinLossMove = "WinLossMove";
    public const string MoveWL = "MoveWL";
    public const string MoveLossWL = "MoveLossWL";
    public const string ContWinShoe = "ContWinShoe";
    public const string ContLossShoe = "ContLossShoe";
    public const string BettingSet = "BettingSet";
    public const string WireWalkBetting = "WireWalkBetting";
    public const string FlipFlopBetting = "FlipFlopBetting";
    public const string WirePlatSetting = "WirePlatSetting";
    public const string Jeong = "정";
    public const string Geok = "역";
    public const string Reset = "Reset";
    public const string FullStepStop = "FullStepStop";
    public const string BeginStepChangeOn = "BeginStepChangeOn";
    public const string PowerDCBetting = "PowerDCBetting";
    public const string OtherSetting = "OtherSetting";
    public const string PowerFirecrakerEarn = "PowerFirecrakerEarn";
    public const string EarnTempStop = "EarnTempStop";
    public const string ChangeStepAlarmOn = "ChangeStepAlarmOn";
    public const string Save = "Save";
    public const string Close = "Close";

    /// <summary>A hidden string of the program's: the stand-in's placeholder, never the text.</summary>
    public static string smethod_20(int number) => AppStartup.smethod_20(number);
}
