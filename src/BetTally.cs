/// <summary>
/// Holds the betting totals for a round: bettor and watcher counts plus three per-outcome tallies
/// of amount, bettor count and percentage, indexed 0 Player, 1 Banker and 2 Tie. Reset zeroes them
/// in place, and the getters return copies because OutcomeTally is a struct.
/// </summary>
public struct BetTally
{
	public BetTally()
	{
		this.BettorCount = 0U;
		this.WatcherCount = 0U;
		this.tallies = new OutcomeTally[]
		{
			new OutcomeTally
			{
				Amount = 0.0,
				BettorCount = 0U,
				Percentage = 0U
			},
			new OutcomeTally
			{
				Amount = 0.0,
				BettorCount = 0U,
				Percentage = 0U
			},
			new OutcomeTally
			{
				Amount = 0.0,
				BettorCount = 0U,
				Percentage = 0U
			}
		};
	}

	public void Reset()
	{
		this.BettorCount = 0U;
		this.WatcherCount = 0U;
		// Reset expects tallies to hold the three entries the constructor creates.
		for (int i = 0; i < 3; i++)
		{
			this.tallies[i].Amount = 0.0;
			this.tallies[i].BettorCount = 0U;
			this.tallies[i].Percentage = 0U;
		}
	}

	public OutcomeTally Player
	{
		get
		{
			return this.tallies[0];
		}
	}

	public OutcomeTally Banker
	{
		get
		{
			return this.tallies[1];
		}
	}

	public OutcomeTally Tie
	{
		get
		{
			return this.tallies[2];
		}
	}

	public uint BettorCount;

	public uint WatcherCount;

    public OutcomeTally[] tallies;

	public struct OutcomeTally
	{
		public double Amount;

        public uint BettorCount;

        public uint Percentage;
	}
}
