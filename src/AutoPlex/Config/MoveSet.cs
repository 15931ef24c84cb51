/*
 * Stores the move settings as an XML Move element: win and loss flags, win and loss counts, and an
 * optional round window set by StartRound and EndRound. The ContLossMove property is saved under
 * the attribute name loss_win_move.
 */
using System;
using System.Xml.Serialization;

namespace AutoPlex.Config
{
    [XmlType("Move")]
    [Serializable]
    public class MoveSet
    {
        [XmlAttribute("winloss_move")]
        public bool WinLossMove { get; set; }

        [XmlAttribute("cont_win_move")]
        public bool ContWinMove { get; set; }

        [XmlAttribute("loss_win_move")]
        public bool ContLossMove { get; set; }

        [XmlAttribute("move_win")]
        public int MoveWins { get; set; }

        [XmlAttribute("move_loss")]
        public int MoveLosses { get; set; }

        [XmlAttribute("round_limit")]
        public bool RoundLimit;

        [XmlAttribute("start_round")]
        public int StartRound;

        [XmlAttribute("end_round")]
        public int EndRound;

        /// <summary>
        /// Turns every flag off and sets every count and round bound to zero.
        /// </summary>
        public void Default()
        {
            WinLossMove = false;
            ContWinMove = false;
            ContLossMove = false;
            MoveWins = 0;
            MoveLosses = 0;
            RoundLimit = false;
            StartRound = 0;
            EndRound = 0;
        }
    }
}
