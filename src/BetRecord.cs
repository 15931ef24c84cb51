using System;

/// <summary>
/// Bet life cycle: Begin sets Wait, ConfirmStake moves to Bet or BetFail, SetStatus sets later
/// states, and Settle pays out only from BetSuccess and ends at Done.
/// </summary>
public class BetRecord
{
    public uint Id;
    public string Key = "";
    public DisplayMode Status = DisplayMode.None;
    public int Target = 0;
    public ulong Stake;
    public string Tag = "";
    public bool IsReal;
    public uint Result;
    public ulong Payout;
    public int Outcome;
    private static uint nextId;

    /// <summary>
    /// For betting codes, the stake counts once per flag set on Target, so three flags and a stake
    /// of 100 give 300. Otherwise it is the stake alone.
    /// </summary>
    public ulong GetPotentialPayout()
    {
        if (Status == DisplayMode.None)
        {
            return 0uL;
        }

        ulong total = 0uL;
        if (GameAutomation.IsBettingCode(Target))
        {
            if (GameAutomation.HasTieFlag(Target))
            {
                total += Stake;
            }
            if (GameAutomation.HasPlayerPairFlag(Target))
            {
                total += Stake;
            }
            if (GameAutomation.HasBankerPairFlag(Target))
            {
                total += Stake;
            }
        }
        else
        {
            total = Stake;
        }

        return total;
    }

    public void Reset()
    {
        Status = DisplayMode.None;
        Key = "";
        Target = 0;
        Stake = 0uL;
        Tag = "";
        IsReal = false;
        Result = 0u;
        Payout = 0uL;
        Outcome = 0;
    }

    public void Begin(string key, int target, ulong stake, bool isReal, string tag)
    {
        // nextId is shared by every record and wraps to 0 after uint.MaxValue.
        Id = nextId++;
        Status = DisplayMode.Wait;
        Key = key;
        Target = target;
        Stake = stake;
        IsReal = isReal;
        Tag = tag;
        Result = 0u;
        Payout = 0uL;
        Outcome = 0;
    }

    public void ConfirmStake(string key, uint stake)
    {
        if (Status == DisplayMode.Wait && Key == key)
        {
            Status = DisplayMode.Bet;
            Stake = stake;
            return;
        }

        Status = DisplayMode.BetFail;
    }

    public void SetStatus(string key, DisplayMode status, ulong stake = 0uL)
    {
        if (key == string.Empty || Key == key)
        {
            Status = status;
        }
        else
        {
            return;
        }

        if (status != DisplayMode.BetSuccess || stake == 0)
        {
            return;
        }

        Stake = stake;
    }

    /// <summary>
    /// Progression treats 'W' as a win, 'L' as a loss and 'T' as neither. Settling needs a matching
    /// key and BetSuccess; anything else clears the record and returns 0.
    /// </summary>
    public int Settle(string key, uint result)
    {
        int resultCode = TableState.GetLowWord(result);
        if (key == Key && Status == DisplayMode.BetSuccess)
        {
            ulong staked = GetPotentialPayout();
            if (GameAutomation.IsBettingCode(Target))
            {
                Payout = 0uL;
                if (GameAutomation.HasTieFlag(Target))
                {
                    // Flagged bets pay 8x on a tie and 11x per matching pair. The total is
                    // compared with the combined stake: stake 100 on two flags with one 11x hit
                    // pays 1100 against 200, which is a win.
                    Payout += (ulong)(Stake * (resultCode == 'T' ? 8.0 : 0.0));
                }

                if (GameAutomation.HasPlayerPairFlag(Target))
                {
                    Payout += (ulong)(Stake * (TableState.HasPlayerPair(result) ? 11.0 : 0.0));
                }

                if (GameAutomation.HasBankerPairFlag(Target))
                {
                    Payout += (ulong)(Stake * (TableState.HasBankerPair(result) ? 11.0 : 0.0));
                }

                Outcome = Payout == staked ? 'T' : Payout > staked ? 'W' : 'L';
            }
            else if (Target == resultCode)
            {
                // A correct plain pick pays 2x, or 1.95x on a banker win, so a stake of 100 pays 195.
                // A wrong pick on a tie returns the stake.
                Payout = (ulong)(Stake * (resultCode == 'B' ? 1.95 : 2.0));
                Outcome = 'W';
            }
            else if (resultCode == 'T')
            {
                Payout = Stake;
                Outcome = 'T';
            }
            else
            {
                Payout = 0uL;
                Outcome = 'L';
            }
            Result = result;
            Status = DisplayMode.Done;
            return Outcome;
        }

        Reset();
        return 0;
    }
}
