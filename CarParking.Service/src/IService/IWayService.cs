/*
 * The lane device contract: a plate read, a card swipe, an intercom call or a QR scan at a lane,
 * each answered with the DeviceResponse the lane acts on (open or not, display and voice text).
 */
using CarParking.DAL.Enums;

namespace CarParking.Service.IService
{
    public interface IWayService
    {
        DeviceResponse Call(int wayId, CallSourceEnum source);

        DeviceResponse Qrcode(int wayId, string qrcode, QrcodeSourceEnum source);

        DeviceResponse Receive(int wayId, string carNo, int carNoColor, int carNoType, string image, CarNoSourceEnum source, string userName, string plateId, bool isPlateModify = false);

        DeviceResponse Receive(int wayId, string card, CardSourceEnum source, string userName);
    }
}
