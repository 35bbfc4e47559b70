/*
 * The contract of a lane sign driver: each method builds the byte packets for one job (clock sync
 * at start-up, idle screen, display rows, voice, volume, version query, or the screen for a lane
 * state) and returns them as LedData for a camera's SendLed. Nothing is sent from here.
 */
using System;
using System.Collections.Generic;
using CarParking.DAL.Model;

namespace CarParking.Service.Device.SDK
{
    public interface iLed
    {
        /// <summary>
        /// 上电初始化报文
        /// </summary>
        List<LedData> Init();

        /// <summary>
        /// 空闲时的默认显示
        /// </summary>
        List<LedData> SetDefault(List<LedDisplay> array = null);

        List<LedData> SetDisplay(List<LedDisplay> array);

        LedData SetVoice(string playString);

        LedData SetVolume(int size);

        LedData SetDatetime(DateTime dt);

        LedData Version();

        /// <summary>
        /// 按车道状态组装显示报文
        /// </summary>
        List<LedData> GetData(ParkWayModel way, DeviceResponse response, string message, int lines);
    }
}
