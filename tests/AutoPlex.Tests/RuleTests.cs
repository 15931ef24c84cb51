using AutoPlex;
using AutoPlex.Config;
using AutoPlex.Config.Rule;
using Xunit;

/// <summary>Jobs 6, 7, 13 and 15: rule texts, stake tables, the strategies' picks and the stake level.</summary>
public class RuleTests
{
    [Fact]
    public void Rule_texts_parse_in_both_forms_and_name_the_mistake()
    {
        var pattern = new PatternRule();
        // The "=" and line forms are accepted, with spaces around "=" and T as a target.
        Assert.True(pattern.SetElements("PB=P\r\nBB = T", out _));
        // The "/" and comma form is accepted. Each call replaces the earlier elements.
        Assert.True(pattern.SetElements("PB/P,BB/B", out _));
        Assert.Equal(new[] { "PB/P", "BB/B" }, pattern.Elements.Select(e => $"{e.Pattern}/{e.Target}"));
        Assert.False(pattern.SetElements("PB/P\nPX/B", out int line));
        Assert.Equal(1, line);

        var steps = new StepPatternRule();
        // A newline starts a new step, a comma separates elements within a step, and "-" and "="
        // both separate pattern from target.
        Assert.True(steps.SetElements("PB-P,BB=B\nP-B", out _));
        Assert.Equal(2, steps.Elements.Count);
        Assert.Equal(2, steps.GetStepElement(0).Elements.Count);
        Assert.False(steps.SetElements("PB-P,X", out int index));
        // The index is the character offset of the bad element: "X" starts at 5 in "PB-P,X".
        Assert.Equal(5, index);
        Assert.False(steps.SetElements("PB,P-B", out index));
        // "PB" has no target, so the error points at offset 0.
        Assert.Equal(0, index);

        var impulse = new ImpulseRule();
        Assert.True(impulse.SetPattern("BP3R", out _));
        Assert.False(impulse.SetPattern("BP3q", out index));
        Assert.Equal(3, index);
        // A rejected pattern leaves the last accepted one in place.
        Assert.Equal("BP3R", impulse.Pattern);
    }

    [Fact]
    public void A_stake_table_is_created_edited_saved_listed_and_deleted()
    {
        string folder = Support.NewFolder() + "/";
        MoneySet.ReloadNames(folder);
        Assert.Empty(MoneySet.Names);
        MoneySet table = MoneySet.Create("plan");
        Assert.Equal(new[] { "plan" }, MoneySet.Names);
        table.SetValue(0, 0, 1000);
        table.SetValue(2, 1, 5000);
        Assert.Equal(3, table.RowCount);
        // Setting row 3 and then clearing it leaves the row count at 3.
        table.SetValue(3, 0, 7000);
        table.SetValue(3, 0, 0);
        Assert.Equal(3, table.RowCount);
        // Removing empty rows drops the empty row 1, so row 2 moves up to row 1.
        table.RemoveEmptyRows();
        Assert.Equal(2, table.RowCount);
        MoneySet.Save(table);

        MoneySet.ReloadNames(folder);
        Assert.Equal(new[] { "plan" }, MoneySet.Names);
        MoneySet loaded = MoneySet.Load("plan");
        Assert.Equal(5000UL, loaded.GetValue(1, 1));
        // A row past the end reads as ulong.MaxValue.
        Assert.Equal(ulong.MaxValue, loaded.GetValue(2, 0));
        MoneySet.Delete("plan");
        Assert.Empty(MoneySet.Names);
        Assert.Null(MoneySet.Load("plan"));
    }

    /// <summary>A table whose road "PBPBPBP" was seen, cards dealt for a new round.</summary>
    private static TableState Road(string road)
    {
        var table = new TableState();
        table.ApplyResult(null, "t", road);
        table.ApplyNewGame(null, "t", "g", "n");
        return table;
    }

    [Fact]
    public void Every_rule_gives_a_strategy_that_picks_a_side_from_its_road()
    {
        var main = new MainConfig();
        Assert.True(main.PatternRule.SetElements("P=B", out _));
        main.ImpulseRule.SetPattern("P", out _);
        Assert.True(main.StepPatternRule.SetElements("P-B", out _));
        var cases = new (RuleType rule, string road, int side)[]
        {
            (RuleType.Pattern, "BP", 'B'),
            (RuleType.Impulse, "BP", 'P'),
            (RuleType.VerticalSheet, "BPP", 'B'),
            (RuleType.StepPattern, "BP", 'B'),
            (RuleType.TiePairCombination, "BP", (1 << 8) + 'C'),
            (RuleType.PatternProbability, "PBPBPBP", 'B'),
            (RuleType.DoublePatternProbability, "PBPBPBP", 'B'),
            (RuleType.SheetProbability, "PBPBPBP", 'B'),
        };
        foreach (var (rule, road, side) in cases)
        {
            main.RuleType = rule;
            var progression = new Progression();
            progression.SetStrategy(main.CurrentRule);
            // OnNotice gives the progression the same road that the table gives the strategy.
            progression.OnNotice("t", road);
            string detail = "";
            Assert.True(side == progression.Strategy.CalculateBet(Road(road), progression, false, false, ref detail), rule.ToString());
        }
    }

    [Fact]
    public void Probability_strategies_learn_each_settled_result()
    {
        var rule = new PatternProbabilityRule();
        var progression = new Progression();
        progression.SetStrategy(rule);
        progression.OnNotice("t", "PBPB");
        string detail = "";
        // With learning on, "PBPB" picks P, since P always followed B.
        Assert.Equal('P', progression.Strategy.CalculateBet(Road("PBPB"), progression, true, false, ref detail));
        for (int i = 0; i < 3; i++)
            progression.Strategy.RecordResult(0, 0, "t", 'B', 76, false);
        progression.OnNotice("t", "PBPBBBB");
        // After "B", "BB" and "BBB" came B: 1 of 4, 2 of 2 and 1 of 1, weighted by length.
        Assert.Equal((1 * 0.75 + 2 * 1 + 3 * 1) / 6d, progression.Strategy.GetBankerProbability(), 9);
    }

    /// <summary>Settles a bet on P as a win or a loss and returns the level and unit after it.</summary>
    private static (int level, int unit) Settle(Progression progression, MoneyType type, MoneySet table, bool won)
    {
        progression.BeginBet("g", 'P', 1000, false, "");
        progression.ConfirmBet("g", 1000);
        progression.SetBetStatus("g", DisplayMode.BetSuccess);
        progression.ApplyResult(1, 1, "g", won ? 'P' : 'B', type, table, false);
        return (progression.GetLevel(), progression.GetUnit());
    }

    [Fact]
    public void Each_money_type_moves_the_stake_level_and_the_step_buttons_stop_at_the_bounds()
    {
        var table = new MoneySet();
        for (int row = 0; row < 3; row++)
        {
            // Rows hold 1000, 2000 and 3000, so there are three levels (0 to 2). Column 1 holds 3
            // and column 2 holds 2 in every row.
            table.SetValue(row, 0, (ulong)(1000 * (row + 1)));
            table.SetValue(row, 1, 3);
            table.SetValue(row, 2, 2);
        }

        var p = new Progression();
        Assert.Equal((1, 0), Settle(p, MoneyType.Martine, table, false));
        Assert.Equal((2, 0), Settle(p, MoneyType.Martine, table, false));
        // A loss at the top level wraps Martine back to level 0.
        Assert.Equal((0, 0), Settle(p, MoneyType.Martine, table, false));
        Assert.Equal((1, 0), Settle(p, MoneyType.Martine, table, false));
        // A Martine win resets the level to 0.
        Assert.Equal((0, 0), Settle(p, MoneyType.Martine, table, true));

        Assert.Equal((0, 1), Settle(p, MoneyType.Cruze, table, true));
        Assert.Equal((0, 2), Settle(p, MoneyType.Cruze, table, true));
        // Cruze wins advance the unit 0 → 1 → 2 and then wrap back to 0.
        Assert.Equal((0, 0), Settle(p, MoneyType.Cruze, table, true));
        Assert.Equal((1, 0), Settle(p, MoneyType.Cruze, table, false));

        Assert.Equal((1, 0), Settle(p, MoneyType.Custom, table, false));
        // Custom raises the level on this win as well as on the loss.
        Assert.Equal((2, 0), Settle(p, MoneyType.Custom, table, true));

        p = new Progression();
        // A MultiMartine loss advances the unit, not the level, and the following win keeps it.
        Assert.Equal((0, 1), Settle(p, MoneyType.MultiMartine, table, false));
        Assert.Equal((0, 1), Settle(p, MoneyType.MultiMartine, table, true));

        p = new Progression();
        // RevMartine raises the level on a win and resets it on a loss.
        Assert.Equal((1, 0), Settle(p, MoneyType.RevMartine, table, true));
        Assert.Equal((0, 0), Settle(p, MoneyType.RevMartine, table, false));

        Assert.False(p.DecrementLevel());
        Assert.True(p.IncrementLevel(table));
        Assert.True(p.IncrementLevel(table));
        // Level 2 is the last row, so a third increment is refused.
        Assert.False(p.IncrementLevel(table));
        Assert.True(p.DecrementLevel());
        Assert.True(p.TryAdvanceUnit(MoneyType.Cruze, table));
        // Only Cruze advances the unit by hand; Martine refuses.
        Assert.False(p.TryAdvanceUnit(MoneyType.Martine, table));
        Assert.True(p.DecrementUnit());
        Assert.False(p.DecrementUnit());
    }
}
