/*
 * Holds the data shapes for an LED display driver: LedForYb implements iLed, and each of its
 * methods returns either a new empty LedData list or null, so callers get no frames from it.
 * LedDisplay carries one line's display settings in, and LedData carries raw bytes out.
 */
using CarParking.DAL.Model;
using System;
using System.Collections.Generic;

namespace CarParking.Service.Device.SDK
{
    public class LedForYb : iLed
    {
        public List<LedData> Init()
        {
            List<LedData> led = new List<LedData>();

            return led;
        }
        public List<LedData> SetDefault(List<LedDisplay> array = null)
        {
            List<LedData> led = new List<LedData>();

            return led;
        }

        public List<LedData> SetDisplay(List<LedDisplay> array)
        {
            List<LedData> led = new List<LedData>();

            return led;
        }

        public LedData SetVoice(string playString)
        {
            return null;
        }

        public LedData SetVolume(int size)
        {
            return null;
        }

        public LedData SetDatetime(DateTime dt)
        {
            return null;
        }

        public LedData Version()
        {
            return null;
        }

        public List<LedData> GetData(ParkWayModel way, DeviceResponse response, string message, int lines)
        {
            List<LedData> led = new List<LedData>();


            return led;
        }

    
    }



    /// <summary>
    /// One outgoing chunk for the display: text holds the bytes and pos is an int that starts at 0;
    /// no shown code sets either.
    /// </summary>
    public class LedData
    {
        public byte[] text = null;
        public int pos = 0;
    }

    public class LedDisplay
    {
        public byte Line { get; set; }
        public byte DisplayMode { get; set; }
        public string DisplayText { get; set; }
        public int DisplayColor { get; set; }
        public byte DisplayTime { get; set; }

        /// <summary>
        /// Line, mode and time are cast to byte, which keeps only the low eight bits, so a time of
        /// 300 is stored as 44; the color stays a full int.
        /// </summary>
        public LedDisplay(int _line, int _mode, string _text, int _color, int time)
        {
            this.Line = (byte)_line;
            this.DisplayColor = _color;
            this.DisplayText = _text;
            this.DisplayMode = (byte)_mode;
            this.DisplayTime = (byte)time;
        }
    }
}
