/*
 * Extra notification settings, saved as an XML Other element: a firecrack at an earned amount,
 * stop music and a step alarm.
 */
using System.Xml.Serialization;

namespace AutoPlex.Config
{
    [XmlType("Other")]
    public class OtherSet
    {
        /// <summary>
        /// AlarmStep resets to 5 here, but a new instance starts at 0 because nothing sets it
        /// before Default is called.
        /// </summary>
        public void Default()
        {
            EarnFirecrackEnable = false;
            FireEarnMoney = 0UL;
            EarnStopMusicEnable = false;
            StepAlarmEnable = false;
            AlarmStep = 5;
        }

        [XmlAttribute("earn_fire")]
        public bool EarnFirecrackEnable { get; set; }

        [XmlAttribute("fire_earn_money")]
        public ulong FireEarnMoney { get; set; }

        [XmlAttribute("earn_stop_music")]
        public bool EarnStopMusicEnable { get; set; }

        [XmlAttribute("step_alarm_enable")]
        public bool StepAlarmEnable { get; set; }

        [XmlAttribute("alarm_step")]
        public int AlarmStep { get; set; }
    }
}
