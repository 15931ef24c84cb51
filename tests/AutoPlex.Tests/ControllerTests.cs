using AutoPlex;
using Xunit;
using Evo = Support.Evo;

/// <summary>Jobs 13 to 19 through the controller, fed frames the way the browser path feeds them.</summary>
public class ControllerTests
{
    /// <summary>
    /// Frames go straight into callRecive, one after another on this thread, as the browser path
    /// would hand them over.
    /// </summary>
    private static void Feed(AutoBetController controller, params string[] frames)
    {
        foreach (string frame in frames)
            controller.callRecive(frame);
    }

    /// <summary>Opens betting for gameId and returns the bet the stand-in received.</summary>
    private static string BetOn(AutoBetController controller, string gameId, string road)
    {
        // The count is taken before the frames, so LastBetSince sees only the bet they cause.
        int sent = Support.BetCount();
        // The road goes first so the rule has a road to read when betting opens.
        Feed(controller, Evo.Shoe(road), Evo.BetsOpen(gameId));
        Support.WaitFor(() => Support.LastBetSince(sent) != "", "a bet on " + gameId);
        // The wait ends only after the status leaves Wait, so an Accepted fed next finds the bet
        // and not an empty slot.
        Support.WaitFor(() => controller.GetProgression().CurrentBet.Status != DisplayMode.Wait, "the bet's confirmation");
        return Support.LastBetSince(sent);
    }

    /// <summary>Sends, accepts and settles one bet.</summary>
    private static void PlayRound(AutoBetController controller, string gameId, string road, string winner)
    {
        BetOn(controller, gameId, road);
        // The accepted amount is read from the current bet so it always matches the stake that was
        // sent.
        Feed(controller, Evo.Accepted(gameId, (long)controller.GetProgression().CurrentBet.Stake), Evo.Resolved(gameId, winner));
    }

    private static AutoBetController StartAtTable()
    {
        var controller = Support.Start();
        // A balance of 1000000 is well above every stake used here, so the balance cap does not
        // change any stake.
        Feed(controller, Evo.Tables(), Evo.Balance(1000000));
        return controller;
    }

    [Fact]
    public void A_bet_is_sized_sent_accepted_and_settled_into_profit()
    {
        Support.UseSettings(Support.NewFolder());
        var controller = StartAtTable();
        try
        {
            Assert.Equal("bet tbl1 g1 Banker 10000", BetOn(controller, "g1", "BP"));
            BetRecord bet = controller.GetProgression().CurrentBet;
            // An acceptance for another game id (g0) must leave this bet in Bet.
            Feed(controller, Evo.Accepted("g0", 5000));
            Assert.Equal(10000UL, bet.Stake);
            Assert.Equal(DisplayMode.Bet, bet.Status);
            Feed(controller, Evo.Accepted("g1", 10000));
            Assert.Equal(DisplayMode.BetSuccess, bet.Status);
            Feed(controller, Evo.Resolved("g1", "Banker"));
            Assert.Equal(87, bet.Outcome);
            // 19500 = 10000 stake + 9500, a Banker win paid at 0.95.
            Assert.Equal(19500UL, bet.Payout);
            Assert.Equal(9500, controller.GetProfit());
        }
        finally
        {
            Support.Stop(controller);
        }
    }

    [Fact]
    public void A_bet_rejected_with_a_text_error_fails_and_settles_nothing()
    {
        Support.UseSettings(Support.NewFolder());
        var controller = StartAtTable();
        try
        {
            BetOn(controller, "g1", "BP");
            // Once a bet is rejected, a later result for the same game settles nothing: the profit
            // and the win count both stay 0.
            Feed(controller, Evo.Rejected("g1", "InsufficientFunds"));
            Assert.Equal(DisplayMode.BetFail, controller.GetProgression().CurrentBet.Status);
            Feed(controller, Evo.Resolved("g1", "Banker"));
            Assert.Equal(0, controller.GetProfit());
            Assert.Equal(0, controller.GetProgression().Wins);
        }
        finally
        {
            Support.Stop(controller);
        }
    }

    [Fact]
    public void The_stake_is_the_table_cell_at_the_level_by_percent_capped_by_the_balance()
    {
        var main = Support.UseSettings(Support.NewFolder());
        main.Percent = 50;
        var controller = StartAtTable();
        try
        {
            // The level-0 cell gives 5000 at 50 %, so that cell holds 10000.
            Assert.EndsWith("Banker 5000", BetOn(controller, "g1", "BP"));
            controller.GetProgression().SetLevel(1);
            // The level-1 cell gives 10000 at 50 %, so that cell holds 20000. The level stays 1
            // because no result is fed.
            Assert.EndsWith("Banker 10000", BetOn(controller, "g2", "BP"));
            Feed(controller, Evo.Balance(7000));
            // A balance of 7000 caps the 10000 stake at 7000.
            Assert.EndsWith("Banker 7000", BetOn(controller, "g3", "BP"));
        }
        finally
        {
            Support.Stop(controller);
        }
    }

    [Fact]
    public void Wire_walk_and_plop_come_before_the_rule_and_reverse_and_NR_flip_the_side()
    {
        Support.UseSettings(Support.NewFolder());
        BettingSet betting = AppSetting.Instance.BettingSet;
        var controller = StartAtTable();
        try
        {
            betting.WireWalkEnable = true;
            betting.WireWalkCount = 3;
            // With a count of 3, the three trailing P send the bet to Player, ahead of the rule.
            Assert.EndsWith("Player 10000", BetOn(controller, "g1", "BPPP"));
            betting.WireWalkEnable = false;
            betting.PlopBetEnable = true;
            betting.PlopCount = 3;
            // With a count of 3, the alternating road sends the bet to Player, ahead of the rule.
            Assert.EndsWith("Player 10000", BetOn(controller, "g2", "PBPB"));
            betting.PlopBetEnable = false;
            AppConfig.Instance.MainConfig.ReverseBetting = true;
            // Reverse betting turns the rule's Banker into Player.
            Assert.EndsWith("Player 10000", BetOn(controller, "g3", "BP"));
            betting.NrPattern = StringTable.Geok;
            // With reverse still on, this NR pattern flips the side back to Banker.
            Assert.EndsWith("Banker 10000", BetOn(controller, "g4", "BP"));
            AppConfig.Instance.MainConfig.ReverseBetting = false;
            betting.NrPattern = StringTable.Jeong + StringTable.Geok;
            // Hands = 1 reads the pattern's second character, which reverses even with
            // ReverseBetting off.
            controller.GetProgression().Hands = 1;
            Assert.EndsWith("Player 10000", BetOn(controller, "g5", "BP"));
        }
        finally
        {
            Support.Stop(controller);
        }
    }

    [Fact]
    public void Take_profit_stop_loss_and_max_step_stop_betting_and_a_new_high_asks_for_the_firecracker()
    {
        var main = Support.UseSettings(Support.NewFolder());
        AppSetting.Instance.BettingSet.MaxStepStop = true;
        var controller = StartAtTable();
        var stops = new List<bool>();
        var offered = new List<long>();
        controller.BettingStopped += (_, takeProfit) => stops.Add(takeProfit);
        controller.ProfitChangeRequested += (object _, long _, long newValue, ref bool changable) => { offered.Add(newValue); changable = true; };
        try
        {
            main.StopEarnMoney = 5000;
            // A 9500 profit passes the 5000 take profit: the stop reports true, and 9500 is
            // offered as a new high.
            PlayRound(controller, "g1", "BP", "Banker");
            Assert.Equal(new[] { true }, stops);
            Assert.Equal(new long[] { 9500 }, offered);

            main.StopEarnMoney = 0;
            main.StopLossMoney = 1000;
            // The profit drops to -500, short of the 1000 stop loss, so there is no stop. The loss
            // raises the level to 1.
            PlayRound(controller, "g2", "BP", "Player");
            Assert.Equal(new[] { true }, stops);
            Assert.Equal(1, controller.GetProgression().GetLevel());
            PlayRound(controller, "g3", "BP", "Player");
            // The level-1 stake of 20000 is lost: -500 - 20000 = -20500. That passes the stop
            // loss, and the stop reports false.
            Assert.Equal(-20500, controller.GetProfit());
            Assert.Equal(new[] { true, false }, stops);

            main.StopLossMoney = 0;
            PlayRound(controller, "g4", "BP", "Banker");
            Assert.Equal(new[] { true, false }, stops);
            controller.GetProgression().SetLevel(2);
            // A loss at level 2 with MaxStepStop on stops betting. The profit never exceeds 9500
            // again, so nothing further is offered.
            PlayRound(controller, "g5", "BP", "Player");
            Assert.Equal(new[] { true, false, false }, stops);
            Assert.Equal(new long[] { 9500 }, offered);
        }
        finally
        {
            Support.Stop(controller);
        }
    }

    [Fact]
    public void A_single_table_moves_after_a_result_and_past_the_round_limit()
    {
        var main = Support.UseSettings(Support.NewFolder());
        main.AutoTableChange = true;
        var controller = StartAtTable();
        var events = new List<TableEvent>();
        var log = new List<string>();
        controller.TableEvent += (_, e) => events.Add(e);
        controller.LogMessage += (_, text, _) => log.Add(text);
        try
        {
            PlayRound(controller, "g1", "BP", "Banker");
            Assert.Contains(log, line => line.Contains("방이동 합니다."));
            // With a single table and AutoTableChange on, the table is left and entered again
            // between the bet and its result.
            Assert.Equal(new[] { TableEvent.ROAD, TableEvent.BETTING, TableEvent.EXIT, TableEvent.ENTER, TableEvent.RESULT }, events);

            AppSetting.Instance.MoveSet.RoundLimit = true;
            AppSetting.Instance.MoveSet.EndRound = 3;
            // The road "PBPBP" holds 5 rounds, more than EndRound = 3.
            Feed(controller, Evo.Shoe("PBPBP"), Evo.NewGame("g2"));
            Assert.Contains(log, line => line.Contains("회차 제한"));
        }
        finally
        {
            Support.Stop(controller);
        }
    }

    [Fact]
    public void In_multiplay_a_table_is_taken_when_its_rule_would_bet()
    {
        var main = Support.UseSettings(Support.NewFolder());
        main.IsMultiplayMode = true;
        var controller = Support.Start();
        try
        {
            Feed(controller, Evo.Configs(), Evo.Tables(), Evo.Balance(1000000), Evo.Shoe("PB"));
            int sent = Support.BetCount();
            // The rule places no bet on the road "PB", so the table is not taken and nothing is
            // sent within 1.5 s.
            Feed(controller, Evo.BetsOpen("g1"));
            Thread.Sleep(1500);
            Assert.Equal("", Support.LastBetSince(sent));

            Assert.Equal("bet tbl1 g2 Banker 10000", BetOn(controller, "g2", "BP"));
        }
        finally
        {
            Support.Stop(controller);
        }
    }

    [Fact]
    public void A_new_shoe_resets_the_step_and_a_road_update_reaches_the_strategy()
    {
        var main = Support.UseSettings(Support.NewFolder());
        AppSetting.Instance.BettingSet.NewShoeResetStep = true;
        main.RuleType = RuleType.PatternProbability;
        var controller = StartAtTable();
        var events = new List<TableEvent>();
        controller.TableEvent += (_, e) => events.Add(e);
        try
        {
            controller.GetProgression().SetLevel(2);
            // With NewShoeResetStep on, an empty road resets the level to 0.
            Feed(controller, Evo.Shoe(""));
            Assert.Equal(0, controller.GetProgression().GetLevel());
            Feed(controller, Evo.Shoe("PBPBPBP"));
            Assert.Equal(new[] { TableEvent.ROAD, TableEvent.UPDATED }, events);
            // In "PBPBPBP" every P is followed by B, so the Banker probability is 1.
            Assert.Equal(1d, controller.GetProgression().Strategy.GetBankerProbability());
        }
        finally
        {
            Support.Stop(controller);
        }
    }

    [Fact]
    public void Stop_ends_a_session_while_it_waits_for_the_popup_and_after_it_connected_and_reset_clears_the_statistics()
    {
        Support.UseSettings(Support.NewFolder());
        var controller = AutoBetController.Instance();
        var stopped = 0;
        controller.AutoStopRequested += (_, _) => stopped++;

        // No popup ever comes here, so StartAsync stays pending until RequestStop, then returns
        // false and reports one stop.
        Task<bool> waiting = controller.StartAsync();
        Thread.Sleep(700);
        Assert.False(waiting.IsCompleted);
        controller.RequestStop();
        Assert.True(waiting.Wait(3000));
        Assert.False(waiting.Result);
        Support.WaitFor(() => stopped == 1, "the stop while waiting");

        controller = StartAtTable();
        PlayRound(controller, "g1", "BP", "Player");
        Support.Stop(controller);
        // Stopping a connected session reports the stop a second time.
        Assert.Equal(2, stopped);
        int sent = Support.BetCount();
        // After the stop, an open round gets no bet.
        Feed(controller, Evo.BetsOpen("g2"));
        Thread.Sleep(1500);
        Assert.Equal("", Support.LastBetSince(sent));

        // The profit survives the stop. Only ResetStatistics clears it, together with the level.
        Assert.Equal(-10000, controller.GetProfit());
        controller.ResetStatistics();
        Assert.Equal(0, controller.GetProfit());
        Assert.Equal(0, controller.GetProgression().GetLevel());
    }
}
