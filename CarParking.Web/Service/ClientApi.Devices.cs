/*
 * The booth's device calls. GetRemainLedDevices lists the enabled remaining-space LED boards from
 * ParkRemainLedManager, with each board's address, port, display window and text settings, so the
 * booth can push the space count to them itself.
 */
using CarParking.Service.Manager;

namespace CarParking.Web.Service
{
    public static partial class ClientApi
    {
        /// <summary>启用的余位屏：地址、端口、显示区域与文本样式</summary>
        private static object GetRemainLedDevices(ApiCall call) =>
            ApiCall.Ok(new ParkRemainLedManager().GetEnabled().Select(d => new
            {
                id = d.Id, name = d.Name, enabled = d.Enabled, ipAddress = d.IpAddress, tcpPort = d.TcpPort,
                textTemplate = d.TextTemplate, fontColor = d.FontColor, fontSize = d.FontSize, wid = d.Wid,
                temporary = d.Temporary, entryEffect = d.EntryEffect, speed = d.Speed, stayTime = d.StayTime,
                alignH = d.AlignH, alignV = d.AlignV,
            }).ToList());
    }
}
