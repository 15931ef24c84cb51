/*
 * Status values for a betting list item, from Pending through Win, Loss or Tie.
 */
namespace AutoPlex.UI.ViewModel;

public enum BettingViewItemStatus : int
{
    None = 0,
    Pending,
    Done,
    Fail,
    Cancel,

    Win,
    Loss,
    Tie,
};
