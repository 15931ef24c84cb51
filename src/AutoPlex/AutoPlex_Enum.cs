namespace AutoPlex
{
    /// <summary>
    /// XmlSerializer writes enum names. Renaming a member breaks saved files, while adding one at
    /// the end does not.
    /// </summary>
    public enum MoneyType : int
    {
        None = 0, Martine, Cruze, Custom, MultiMartine, RevMartine
    }

    /// <summary>
    /// None makes CurrentRule return null.
    /// </summary>
    public enum RuleType : int
    {
        None = 0,
        Pattern,
        Impulse,
        VerticalSheet,
        StepPattern,
        TiePairCombination,
        PatternProbability,
        DoublePatternProbability,
        SheetProbability,
    }

    /// <summary>
    /// What happened at the table, for the rule controls. Names that mean the same event are
    /// aliases: the controller raises ENTER, EXIT, BETTING, RESULT and ROAD, the window
    /// BettingStarted, BettingSuccess (outcome, payout) and BettingStopped.
    /// </summary>
    public enum TableEvent
    {
        INITED, ENTER = INITED,
        CLOSED, EXIT = CLOSED,
        UPDATED, ROAD = UPDATED,
        MINDATASET, BettingSuccess = MINDATASET,
        BETTING, BettingStarted = BETTING,
        RESULT,
        NODATA,
        BettingStopped,
    }
}

/// <summary>Round phase of a table; each adapter's own names are aliases.</summary>
public enum ColorScheme
{
    None = 0, 로비 = None,
    Betting, BettingOpen = Betting, 배팅가능 = Betting, BS_POSSIBLE = Betting,
    BettingClosed, 배팅마감 = BettingClosed,
    Dealing, 카드나눠주는중 = Dealing,
    CardOpened, 카드공개 = CardOpened, BS_OPENED = CardOpened,
    Finished, 결과분석 = Finished,
    Cancelled, 경기취소 = Cancelled, BS_CANCELLED = Cancelled,
    DealCardsWait,
}

/// <summary>Life cycle of a bet; the window's and the controller's names are aliases.</summary>
public enum DisplayMode
{
    None = 0, TOTAL_ALL_CANCEL = None,
    Wait, Requested = Wait,
    Bet, Ready = Bet, BS_READY = Bet,
    BetFail, Failed = BetFail,
    BetSuccess, Punched = BetSuccess, BS_RESULT = BetSuccess,
    Done, Result = Done,
    Cancel, Canceled = Cancel, BS_CANCEL = Cancel,
}

/// <summary>Game type of a lobby table.</summary>
public enum SortOrder
{
    None = 0,
    Baccarat, Ascending = Baccarat, TABLE = Baccarat,
    DragonTiger,
    Sigbo,
}

/// <summary>Log line colour: the controller's names with the window's as aliases.</summary>
public enum LogLevel
{
    Normal = 0,
    Bet, Information = Bet,
    Win, FireCrack = Win,
    Lose, Error = Lose,
    Notice, Update = Notice,
}

/// <summary>Status of a lobby table; a table with no status message counts as normal.</summary>
public enum RoomStatus
{
    ROOM_NORMAL = 0, Opened = ROOM_NORMAL, Info = ROOM_NORMAL,
    Closed, Warning = Closed,
    OpenedForSeat,
}

/// <summary>Where the game sits in the popup page.</summary>
public enum PageKind
{
    None = 0, Unknown = None,
    Lobby,
    LiveCommentary, Normal = LiveCommentary,
    LiveCommentaryInFrame, MultiVideo = LiveCommentaryInFrame,
}
