/*
 * Passes each lane device event to the right handler. Plate reads and card swipes each build their
 * own WayProcess for the lane and return its response, with the display and voice text that
 * ParseService makes of its code when the lane processing left them empty, so the service keeps
 * no state between events; each plate read also joins the lane's recent passages in
 * WayRecordHelper. Calls and QR scans return a new empty DeviceResponse.
 */
namespace CarParking.Service
{
    using CarParking.DAL.Enums;
    using CarParking.DAL;
    using CarParking.DAL.Entity;
    using CarParking.DAL.Model;
    using Microsoft.EntityFrameworkCore;
    using CarParking.Service.IService;
    using CarParking.Service.Service.Device;
    using CarParking.Service.Service.Device.Model;
    /// <summary>
    /// 道口设备业务处理
    /// </summary>
    public class WayService : IWayService
    {
        public DeviceResponse Call(int wayId, CallSourceEnum source)
        {
            return new DeviceResponse();
        }
        public DeviceResponse Qrcode(int wayId, string qrcode, QrcodeSourceEnum source)
        {
            return new DeviceResponse();
        }
        public DeviceResponse Receive(int wayId, string carNo, int carNoColor, int carNoType, string image, CarNoSourceEnum source, string userName, string plateId, bool isPlateModify = false)
        {
            // A new WayProcess is built for every read; the source value is not passed on.
            var hand = new WayProcess(wayId);
            var result = WithText(hand.Receive(carNo, carNoColor, carNoType, image, userName, plateId, isPlateModify));
            // 车道最近识别记录
            if (hand.way != null)
                WayRecordHelper.Add(wayId, new WayCarRecordModel { WayId = wayId, WayName = hand.way.WayName, CarNo = hand.way.CarNo, Card = AutoMap.Mapper.Map<ParkWayModel>(hand.way).CardName, Image = image });
            return result;
        }
        public DeviceResponse Receive(int wayId,string card, CardSourceEnum source, string userName)
        {
            var hand = new WayProcess(wayId);
            // The card number goes through the same plate path, with colour and type 0, an empty
            // image and plate id, and not marked as modified.
            return WithText(hand.Receive(card, 0, 0, "", userName, "", false));
        }

        /// <summary>
        /// 根据处理结果生成显示屏与语音文字
        /// </summary>
        private static DeviceResponse WithText(DeviceResponse result)
        {
            if (string.IsNullOrEmpty(result.Display) && result.Data is ParkWay way)
            {
                var parse = ParseService.Parse(result);
                result.Display = ParseService.ParseDisplay(parse.ProcessResult, AutoMap.Mapper.Map<ParkWayModel>(way), result);
                result.Voice = result.Display;
            }
            return result;
        }

    }
}
