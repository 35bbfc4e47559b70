/*
 * Adds display text to a lane voice-prompt record: the lane name from DataService and the
 * start–end time as HH:mm~HH:mm. If parsing fails, each value is padded to two digits instead.
 */
using System;
using CarParking.DAL.Entity;

namespace CarParking.DAL.Model
{
    /// <summary>
	/// 通道语音提示时间
	/// </summary>
	public class ParkWayVoiceModel : ParkWayVoice
    {
        public string WayName { get { return DataService.GetWayNameById(this.WayId); } }

        public string Time
        {
            get
            {
                try
                {
                    return DateTime.Parse(this.StartHour.ToString() + ":" + this.StartMinute.ToString()).ToString("HH:mm") + "~" + DateTime.Parse(this.EndHour.ToString() + ":" + this.EndMinute.ToString()).ToString("HH:mm");
                }
                catch
                {
                    // Out-of-range hours or minutes still display, zero-padded, instead of
                    // throwing.
                    return $"{this.StartHour:D2}:{this.StartMinute:D2}~{this.EndHour:D2}:{this.EndMinute:D2}";
                }
            }
        }
    }
}
