/*
 * Describes one vehicle passage on a lane: lane id and name, plate, card, time text, image, and
 * creation time.
 */
namespace CarParking.Service.Service.Device.Model
{
    public class WayCarRecordModel
    {
        public int WayId { get;  set; }

        public string WayName { get; set; } = "";
        public string CarNo { get; set; } = "";
        public string Card { get; set; } = "";
        public string Time { get; set; } = "";
        public string Image { get; set; } = "";
        public DateTime Date { get; set; } = DateTime.Now;
    }
}
