/*
 * The booth's live channel (/userHub). A booth joins the group of each lane it shows and the
 * space group; whenever the server changes a lane it pushes WayMessage (the lane's JSON) to that
 * lane's group, and SpaceMessage ({total, used, remain}) to the space group when the count changes.
 */
using System.Text.Json;
using CarParking.Comm.Extension;
using CarParking.DAL;
using CarParking.Service.Manager;
using Microsoft.AspNetCore.SignalR;

namespace CarParking.Web.Service
{
    /// <summary>
    /// Lanes map to groups named way_ plus the lane id and the counts to the group space; the
    /// static push methods send to those groups from outside any hub call through HubContext.
    /// </summary>
    public class UserHub : Hub
    {
        /// <summary>由程序启动时设置，供推送使用</summary>
        public static IHubContext<UserHub>? HubContext { get; set; }

        /// <summary>
        /// Looks the user up and compares the token with the one Login stored; an empty token is
        /// refused even if the stored one is empty, and the failure reaches the client as a
        /// HubException with the message token.
        /// </summary>
        public async Task JoinWaysForUser(string user, string token, int[] wayIds)
        {
            var op = new UserManager().GetByUsername(user);
            if (op == null || string.IsNullOrEmpty(token) || op.Token != token)
                throw new HubException("token");
            await JoinWays(wayIds);
        }

        public async Task JoinWays(int[] wayIds)
        {
            foreach (var id in wayIds)
                await Groups.AddToGroupAsync(Context.ConnectionId, "way_" + id);
        }

        public Task JoinSpace() => Groups.AddToGroupAsync(Context.ConnectionId, "space");

        /// <summary>推送车道当前状态</summary>
        public static async Task PushWay(int wayId)
        {
            var way = new ParkWayManager().GetById(wayId);
            // Returns without sending when HubContext is unset or the lane is gone.
            if (HubContext == null || way == null) return;
            var model = new ParkWayManager().ToModel(way);
            var carIn = way.CarInId > 0 ? new ParkingInRecordManager().GetById(way.CarInId) : null;
            // The JSON is built here and sent as one string argument; inTime follows the same rule
            // as GetWays: 0 with no car, else the entry record's time, else the lane's.
            var json = JsonSerializer.Serialize(new
            {
                id = way.Id, wayName = way.WayName, carNo = way.CarNo, cardName = model.CardName,
                waitPay = way.WaitPay, amount = way.Amount, discount = way.Discount, paid = way.Paid,
                remark = way.Remark, carStatus = (int)way.CarStatus, orderId = way.OrderId, carInId = way.CarInId,
                carTypeId = way.CarTypeId, isLock = way.IsLock, isAllowEnter = way.IsAllowEnter,
                inTime = string.IsNullOrWhiteSpace(way.CarNo) ? 0 : carIn?.InTime ?? way.InTime,
                inImage = way.InImage, entryWayName = carIn == null ? "" : DataService.GetWayNameById(carIn.InWayId),
            });
            await HubContext.Clients.Group("way_" + wayId).SendAsync("WayMessage", json);
        }

        /// <summary>推送车位总数、已用与剩余</summary>
        public static async Task PushSpace()
        {
            if (HubContext == null) return;
            var setting = new ParkSettingManager().GetEntity();
            // remain is clamped at zero, as in GetSpace.
            var json = JsonSerializer.Serialize(new { total = setting.TotalCars, used = setting.UsedLots, remain = Math.Max(0, setting.TotalCars - setting.UsedLots) });
            await HubContext.Clients.Group("space").SendAsync("SpaceMessage", json);
        }
    }
}
