/*
 * Live video of an XLT camera in a native window, through the vendor's xlt/HvDeviceVideo library
 * (the camera's RTSP stream on port 554). The constructor creates the player for a window handle
 * and camera IP and keeps its handle, IntPtr.Zero meaning creation failed; Play starts the
 * stream, and Stop stops it and releases the player, after which the handle is zero again.
 */
using System;
using System.Runtime.InteropServices;

namespace CarParking.Service.Device.SDK
{
    public class HvPlayer
    {
        private const string DllName = "xlt/HvDeviceVideo";

        [DllImport(DllName, CharSet = CharSet.Ansi)]
        private static extern IntPtr create_player(IntPtr hWnd, string szIp);

        [DllImport(DllName)]
        private static extern int play_player(IntPtr hPlayer);

        [DllImport(DllName)]
        private static extern int stop_player(IntPtr hPlayer);

        [DllImport(DllName)]
        private static extern void release_player(IntPtr hPlayer);

        /// <summary>
        /// 播放器句柄，IntPtr.Zero 表示未创建或已释放
        /// </summary>
        public IntPtr _handle = IntPtr.Zero;

        public HvPlayer(IntPtr hwnd, string ip)
        {
            _handle = create_player(hwnd, ip);
        }

        /// <summary>
        /// 开始播放；没有播放器时返回 false
        /// </summary>
        public bool Play()
        {
            if (_handle == IntPtr.Zero)
                return false;
            return play_player(_handle) == 0;
        }

        /// <summary>
        /// 停止播放并释放播放器
        /// </summary>
        public void Stop()
        {
            if (_handle == IntPtr.Zero)
                return;
            try
            {
                stop_player(_handle);
            }
            finally
            {
                release_player(_handle);
                _handle = IntPtr.Zero;
            }
        }
    }
}
