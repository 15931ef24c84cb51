/// <summary>
/// A struct holding a shared array: copies share the same tallies. The Player, Banker and Tie
/// getters return element copies, so updates must go through tallies[i].
/// </summary>
public struct BetTally
{
	/// <summary>
	/// default(BetTally) skips this constructor and leaves tallies null.
	/// </summary>
	public BetTally()
	{
		this.RoundCount = 0U;
		this.ShoeCount = 0U;
		this.tallies = new BetTally.OutcomeTally[]
		{
			new BetTally.OutcomeTally
			{
				Amount = 0.0,
				WinCount = 0U,
				LossCount = 0U
			},
			new BetTally.OutcomeTally
			{
				Amount = 0.0,
				WinCount = 0U,
				LossCount = 0U
			},
			new BetTally.OutcomeTally
			{
				Amount = 0.0,
				WinCount = 0U,
				LossCount = 0U
			}
		};
	}

	public void Reset()
	{
		this.RoundCount = 0U;
		this.ShoeCount = 0U;
		// Index 0 is Player, 1 is Banker and 2 is Tie, matching the getters.
		for (int i = 0; i < 3; i++)
		{
			this.tallies[i].Amount = 0.0;
			this.tallies[i].WinCount = 0U;
			this.tallies[i].LossCount = 0U;
		}
	}

	public BetTally.OutcomeTally Player
	{
		get
		{
			return this.tallies[0];
		}
	}

	public BetTally.OutcomeTally Banker
	{
		get
		{
			return this.tallies[1];
		}
	}

	public BetTally.OutcomeTally Tie
	{
		get
		{
			return this.tallies[2];
		}
	}

	public uint RoundCount;

	public uint ShoeCount;

    public OutcomeTally[] tallies;

	public struct OutcomeTally
	{
		public double Amount;

        public uint WinCount;

        public uint LossCount;
	}
}
