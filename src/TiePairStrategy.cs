/*
 * Packs the enabled side bets into one code: 1 for tie, 2 for player pair and 4 for banker pair,
 * shifted 8 bits above 'C'. With nothing enabled it returns 0; e.g. tie plus banker pair gives (5
 * << 8) + 'C'.
 */
using AutoPlex.Config.Rule;

internal class TiePairStrategy : Strategy
{
    public override int CalculateBet(TableState tableInfo, Progression progression, bool recalculate, bool simulate, ref string detail)
    {
        TiePairRule rule = GetRule() as TiePairRule;
        if (rule == null)
            return 0;

        int target = 0;
        if (rule.TieEnable)
            target = 1;

        if (rule.PlayerPairEnable)
            target += 2;

        if (rule.BankerPairEnable)
            target += 4;

        if (target != 0)
            target = (target << 8) + 'C';

        return target;
    }
}
