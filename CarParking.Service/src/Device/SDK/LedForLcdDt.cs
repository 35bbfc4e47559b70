/*
 * Builds the byte packets for a colour LCD lane sign: clock sync, volume, a connect packet, a
 * four-row text packet (command 0x6F) and a text-to-speech packet (command 0x30). The public Set
 * and GetData methods first pad the caller's rows to four slots with PadFourLines, then remap them
 * with PackToVisibleTwoLines, then encode them with BuildMultiLine6F. BuildTtsVoice turns the lane
 * status into a spoken phrase, and NormalizeTtsVoice cleans it for Chinese or English reading; a
 * shortened form rides inside the 0x6F packet. Every builder writes address, VR, 0xFF 0xFF,
 * command and length, and FinishPacket then appends a two-byte CRC. Most public methods catch
 * exceptions and log them, returning an empty list or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.Comm.Helper;
using CarParking.Comm.Logs;

namespace CarParking.Service.Device.SDK
{
    /// <summary>
    /// DT-LCD 彩屏电子屏（上下行协议文档.docx）
    /// 屏显统一下发 0x6F（最多 4 行 + 短语音），完整语音另经 0x30 TTS 下发。
    /// </summary>
    public class LedForLcdDt : iLed
    {
        /// <summary>
        /// Every packet starts with the same header: address, protocol VR byte, two 0xFF bytes, the
        /// command byte, then a payload length byte that excludes these six bytes and the CRC.
        /// </summary>
        private const byte DefaultAddr = 0x00;
        private const byte ProtocolVr = 0x64; // VR=100
        private const byte FontIndex = 0x03;
        private const byte DisplayModeShift = 0x15; // 21
        private const byte DisplaySpeed = 0x01;
        private const byte DisplayStay = 0x02;
        private const byte IconFlag = 0x10;
        private const byte IconIndex = 0x00;
        private const byte IconColor = 0x06;
        private const byte TtsOtp = 0x01;

        /// <summary>
        /// Each instance creates its own log service; the static helpers never log.
        /// </summary>
        private readonly ILogServices _log = new LogServices();

        /// <summary>
        /// UTF-8 is the wire encoding for line text and TTS text, so every byte limit in this class
        /// counts UTF-8 bytes, not characters.
        /// </summary>
        private static System.Text.Encoding Utf8 { get { return System.Text.Encoding.UTF8; } }

        /// <summary>
        /// Only the clock sync packet is sent at start-up, stamped with the local time at the
        /// moment of the call.
        /// </summary>
        public List<LedData> Init()
        {
            return new List<LedData> { SetDatetime(DateTime.Now) };
        }

        /// <summary>init（空闲）：4 行缓存；区域从上往下累加显示</summary>
        public List<LedData> SetDefault(List<LedDisplay> array = null)
        {
            List<LedData> list = new List<LedData>();
            try
            {
                // An empty or null list yields no packet at all, so the idle screen is left as it
                // was.
                if (array == null || array.Count == 0)
                    return list;
                // This shifts the caller's own LedDisplay objects in place from 1-based to 0-based
                // rows when every row is at least 1; PadFourLines runs the same check again on the
                // shifted list.
                NormalizeLineIndex(array);
                var four = PadFourLines(array, 5);
                var three = PackToVisibleTwoLines(four);
                // saveFlag 1 with 10 seconds gives a timeout byte of 10; the delays passed to
                // PadFourLines never reach the wire because PackToVisibleTwoLines resets every row
                // to DisplayStay.
                LedData packet = BuildMultiLine6F(three, null, 1, 10);
                if (packet != null) list.Add(packet);
            }
            catch (Exception ex)
            {
                _log.LogError("[LCD_DT] SetDefault 失败", ex);
            }
            return list;
        }

        public List<LedData> SetDisplay(List<LedDisplay> array)
        {
            List<LedData> list = new List<LedData>();
            try
            {
                // Unlike SetDisplayWithVoice, an empty list returns before any packet is built.
                if (array == null || array.Count == 0)
                    return list;
                var four = PadFourLines(array, 60);
                var three = PackToVisibleTwoLines(four);
                // saveFlag 0 forces the timeout byte to 10 in BuildMultiLine6F, so the 60 passed
                // here has no effect on the packet.
                LedData packet = BuildMultiLine6F(three, null, 0, 60);
                if (packet != null) list.Add(packet);
            }
            catch (Exception ex)
            {
                _log.LogError("[LCD_DT] SetDisplay 失败", ex);
            }
            return list;
        }

        /// <summary>仅语音（0x30 TTS）</summary>
        public LedData SetVoice(string playString)
        {
            try
            {
                // English reading is chosen when the text is pure ASCII or the UI culture is not
                // Chinese; a Chinese phrase under an English UI is still routed through the
                // English space-joined path.
                bool asciiUi = IsAsciiText(playString) || !System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
                // A null or blank phrase normalizes to an empty string, and BuildPlayVoiceTts then
                // returns null rather than an empty packet.
                return BuildPlayVoiceTts(NormalizeTtsVoice(playString ?? "", asciiUi));
            }
            catch (Exception ex)
            {
                _log.LogError("[LCD_DT] SetVoice 失败", ex);
                return null;
            }
        }

        public List<LedData> SetDisplayWithVoice(List<LedDisplay> array, string voice)
        {
            List<LedData> list = new List<LedData>();
            try
            {
                // A null list is accepted here: PadFourLines turns it into four empty rows, so a
                // voice-only call still sends a blank 0x6F screen.
                var four = PadFourLines(array, 60);
                // Content counts as ASCII only if all four padded rows and the voice are ASCII;
                // empty rows and a null voice count as ASCII.
                bool asciiContent = four.All(l => IsAsciiText(l.DisplayText)) && IsAsciiText(voice ?? "");
                bool asciiUi = asciiContent || !System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
                string ttsVoice = NormalizeTtsVoice(voice ?? "", asciiUi);
                var three = PackToVisibleTwoLines(four);
                // The 0x6F packet carries only one short word taken from the end of the normalized
                // TTS phrase, while the full phrase goes out in the separate 0x30 packet.
                string voice6f = ShortVoiceFor6F(ttsVoice);
                _log.LogInfo("[LCD_DT][下发内容]",
                    $"threadCulture={System.Globalization.CultureInfo.CurrentUICulture.Name} defaultCulture={System.Globalization.CultureInfo.DefaultThreadCurrentUICulture?.Name} asciiContent={asciiContent} asciiUi={asciiUi} " +
                    $"src L1=\"{four[0].DisplayText}\" L2=\"{four[1].DisplayText}\" L3=\"{four[2].DisplayText}\" L4=\"{four[3].DisplayText}\" " +
                    $"out L1=\"{three[0].DisplayText}\" L2=\"{three[1].DisplayText}\" L3=\"{three[2].DisplayText}\" L4=\"{three[3].DisplayText}\" " +
                    $"voiceRaw=\"{voice}\" voice6f=\"{voice6f}\" voice30=\"{ttsVoice}\" cmd=0x6F+0x30");
                LedData packet = BuildMultiLine6F(three, voice6f, 0, 60);
                if (packet != null) list.Add(packet);
                LedData voicePacket = BuildPlayVoiceTts(ttsVoice); // 强制第二包 0x30 合成，避免设备不读 0x6F 附带语音
                if (voicePacket != null) list.Add(voicePacket);
            }
            catch (Exception ex)
            {
                _log.LogError("[LCD_DT] SetDisplayWithVoice 失败", ex);
            }
            return list;
        }

        /// <summary>音量：界面 1～10 或协议百分比 0～100</summary>
        public LedData SetVolume(int size)
        {
            // Values 10 and below are treated as a 1–10 UI scale and multiplied by ten, larger
            // ones as a percentage: 7 becomes 70, 50 stays 50, 150 is clamped to 100, -3 becomes
            // -30 and is clamped to 0.
            int vol = size <= 10 ? size * 10 : size;
            if (vol < 0) vol = 0;
            if (vol > 100) vol = 100;
            return BuildSetVolume((byte)vol);
        }

        public LedData SetDatetime(DateTime dt)
        {
            // DayOfWeek numbers Sunday as 0, so the sign receives Sunday as 1 through Saturday as
            // 7.
            byte week = (byte)((int)dt.DayOfWeek + 1);
            return BuildSyncTime(dt.Year, (byte)dt.Month, (byte)dt.Day, week, (byte)dt.Hour, (byte)dt.Minute, (byte)dt.Second);
        }

        public LedData Version()
        {
            // Sends a connect packet carrying this fixed password string.
            return BuildConnect("159753");
        }

        /// <summary>主流程：一律 0x6F；文案换行（@ / \n / |）拆 4 行</summary>
        public List<LedData> GetData(ParkWayModel way, DeviceResponse response, string message, int lines)
        {
            List<LedData> list = new List<LedData>();
            try
            {
                // A non-positive line count falls back to four lines.
                if (lines <= 0)
                    lines = 4;
                string text = ParseService.ParseDisplay(message, way, response);
                List<string> parts = ParseService.ConvertLines(text, lines);
                List<LedDisplay> lineList = new List<LedDisplay>();
                // Only the first four parsed parts become rows, numbered 0 to 3 in order.
                for (int i = 0; i < parts.Count && i < 4; i++)
                {
                    string line = parts[i] ?? "";
                    // Rows longer than five characters get colour 1 and shorter ones 0, but only
                    // each row's text survives PackToVisibleTwoLines, which assigns its own
                    // colours and timing.
                    byte color = (byte)(line.Length > 5 ? 1 : 0);
                    byte delay = 60;
                    // The per-row delay is 60, or 30 for Welcome and GoodTrip; a message
                    // containing 收费 or 扫码 overrides either to 255.
                    if (response.Code == CarParking.DAL.Enums.WayCarStatus.Welcome ||
                        response.Code == CarParking.DAL.Enums.WayCarStatus.GoodTrip)
                        delay = 30;

                    if (!string.IsNullOrEmpty(message))
                    {
                        if (message.Contains("收费") || message.Contains("扫码"))
                            delay = 255;
                    }
                    lineList.Add(new LedDisplay(i, color, line, 1, delay));
                }

                // 界面非中文或文案全为 ASCII 时，语音走英文
                bool asciiContent = !System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase)
                                    || (!string.IsNullOrWhiteSpace(text) && text.All(ch => ch <= 127));
                // The voice is English when the UI culture is not Chinese or when the whole
                // display text is non-blank ASCII; blank text under a Chinese UI keeps Chinese.
                string voice = BuildTtsVoice(way, response, asciiContent);
                byte saveFlag = 0; // 0x6F 模式：区域累加缓存，超时删除，不落盘
                byte iface = 60; // 行默认停留时间
                if (response.Code == CarParking.DAL.Enums.WayCarStatus.Welcome ||
                    response.Code == CarParking.DAL.Enums.WayCarStatus.GoodTrip)
                    iface = 30;

                if (!string.IsNullOrEmpty(message))
                {
                    if (message.Contains("收费") || message.Contains("扫码"))
                        iface = 255;
                }

                // The same delay rules as the per-row loop pick the padding default, used for rows
                // that carry no DisplayTime of their own.
                var three = PackToVisibleTwoLines(PadFourLines(lineList, iface));
                // saveFlag 0 means the timeout byte becomes 10 no matter what interface value is
                // passed.
                LedData packet = BuildMultiLine6F(three, ShortVoiceFor6F(voice), saveFlag, 10);
                if (packet != null) list.Add(packet);
            }
            catch (Exception ex)
            {
                _log.LogError("[LCD_DT] GetData 失败", ex);
            }
            return list;
        }

        /// <summary>
        /// 语音原串规范化：中文语音按逗号分段，英文语音按空格连读。
        /// </summary>
        private static string NormalizeTtsVoice(string voice, bool preferEnglish = false)
        {
            // Blank input returns an empty string so callers can skip the 0x30 packet.
            if (string.IsNullOrWhiteSpace(voice))
                return "";
            // Full-width commas and @ separators both become ASCII commas, so one split below
            // handles all of them.
            string s = voice.Trim().Replace("，", ",").Replace("@", ",");
            // A 临时车类型 label followed by optional digits is cut back to 临时车, so 临时车类型2 is spoken as
            // 临时车.
            s = System.Text.RegularExpressions.Regex.Replace(s, @"临时车类型\d*", "临时车");
            // 全英文语音（文案非中文 或 当前区域为英文）必须走空格词拼接，禁止英文逗号直读。
            bool useComma = !preferEnglish && HasCjk(s);
            // Comma joining is used only for Chinese reading of text that contains ideographs; any
            // English preference or ideograph-free text takes the space path.
            if (useComma)
            {
                // 中文语音保留逗号停顿：每个语义词段后加逗号
                var parts = s.Split(new[] { ',', '。', '\n', '\r', '|', ';' }, StringSplitOptions.RemoveEmptyEntries)
                             .Select(p => p.Trim()).Where(p => p.Length > 0);
                // Example: "临时车类型2，请交费@5元" becomes "临时车,请交费,5元"; the result is capped at 240 UTF-8
                // bytes.
                return TruncateUtf8(string.Join(",", parts), 240);
            }
            // 全英文（ASCII / 英文区域）：统一用空格分隔连读，避免逗号导致按字母读
            s = s.Replace('|', ' ').Replace(';', ' ').Replace('\n', ' ').Replace('\r', ' ');
            s = System.Text.RegularExpressions.Regex.Replace(s, @"(?<!\d)\.|\.(?!\d)", " ").Replace(',', ' '); // 清除句点与逗号（保留数字间小数点），再压缩空白
            // Periods outside numbers are also turned into spaces, while "pay 12.5" keeps its
            // decimal point, before the whitespace runs collapse to single spaces.
            s = System.Text.RegularExpressions.Regex.Replace(s, @"\s+", " ").Trim();
            return TruncateUtf8(s, 240);
        }

        /// <summary>文案是否含中文</summary>
        private static bool HasCjk(string text)
        {
            // Only the CJK Unified Ideographs block 0x4E00–0x9FFF counts, so full-width
            // punctuation alone does not make text Chinese.
            if (string.IsNullOrEmpty(text)) return false;
            foreach (char ch in text)
                if (ch >= 0x4E00 && ch <= 0x9FFF) return true;
            return false;
        }

        /// <summary>是否全 ASCII</summary>
        private static bool IsAsciiText(string text)
        {
            // Null and empty count as ASCII, so a missing string never forces Chinese.
            if (string.IsNullOrEmpty(text))
                return true;
            foreach (char ch in text)
            {
                if (ch > 127)
                    return false;
            }
            return true;
        }

        /// <summary>PC 界面常用 1～4 或 1～8 行号；协议区域 0～ 连续即为协议下标</summary>
        private static void NormalizeLineIndex(List<LedDisplay> lines)
        {
            if (lines == null || lines.Count == 0)
                return;
            // The shift is all or nothing: one row already at 0 leaves the whole list untouched,
            // so 1..4 becomes 0..3 but 0..3 stays as is.
            bool all1Based = lines.All(x => x.Line >= 1);
            if (!all1Based)
                return;
            // The byte cast wraps if a Line is 0, but the All check above guarantees every Line
            // here is at least 1.
            foreach (var l in lines)
                l.Line = (byte)(l.Line - 1);
        }

        // 设备最多 4 行（0～3）；0x6F 以 \r 分隔，第 4 行为最后一段
        private static List<LedDisplay> PadFourLines(List<LedDisplay> array, byte defaultDelay)
        {
            // A null input becomes four empty rows; a non-null list is normalized in place, which
            // changes the caller's objects.
            if (array == null)
                array = new List<LedDisplay>();
            else
                NormalizeLineIndex(array);
            List<LedDisplay> four = new List<LedDisplay>();
            for (int i = 0; i < 4; i++)
            {
                // Rows are matched by Line number 0–3; entries with any other number are dropped,
                // and for duplicate numbers the first entry wins.
                LedDisplay src = array.FirstOrDefault(x => x.Line == i);
                string text = StripColorPrefix(src?.DisplayText ?? "");
                byte displayMode = 0x15;
                // A row keeps its own DisplayTime only when it is positive, otherwise it takes the
                // caller's default.
                byte delay = src != null && src.DisplayTime > 0 ? src.DisplayTime : defaultDelay;
                // Missing rows alternate colour 1 on even slots and 2 on odd slots.
                int panelColor = src?.DisplayColor ?? (i % 2 == 0 ? 1 : 2);
                four.Add(new LedDisplay(i, displayMode, text, panelColor, delay));
            }
            return four;
        }

        /// <summary>
        /// 设备静屏仅打满前两行：将 4 段合为可见行
        /// L0←L0（空则 L2、L1）, L1←L1（空则 L2）, L2←L0, L3←L3（空则 L2、L1）
        /// </summary>
        private static List<LedDisplay> PackToVisibleTwoLines(List<LedDisplay> four)
        {
            // CleanLine removes colour prefixes and replaces no-plate text with the localized
            // label before the rows are chosen.
            string l0 = CleanLine(four[0].DisplayText);
            string l1 = CleanLine(four[1].DisplayText);
            string l2 = CleanLine(four[2].DisplayText);
            string l3 = CleanLine(four[3].DisplayText);

            // Example: rows ["A", "", "临时车", ""] give l0 "A", line2 "临时车" and line3 "临时车", sent as
            // A / 临时车 / A / 临时车.
            if (string.IsNullOrWhiteSpace(l0))
                l0 = FirstNonEmpty(l2, l1);

            string line2 = FirstNonEmpty(l1, l2);

            // L3：优先 L3，为空再用 L2、L1
            string line3 = FirstNonEmpty(l3, l2, l1);

            // Row 2 always repeats row 0, and colours are fixed at 1, 2, 1, 2 with DisplayStay
            // timing, so the caller's colours and delays are discarded here.
            return new List<LedDisplay>
            {
                new LedDisplay(0, DisplayModeShift, l0, 1, DisplayStay),
                new LedDisplay(1, DisplayModeShift, line2, 2, DisplayStay),
                new LedDisplay(2, DisplayModeShift, l0, 1, DisplayStay),
                new LedDisplay(3, DisplayModeShift, line3, 2, DisplayStay)
            };
        }

        // 去颜色前缀；无牌车标识替换为本地化文案
        private static string CleanLine(string text)
        {
            // Empty or whitespace rows come back as an empty string and are skipped by
            // FirstNonEmpty.
            text = StripColorPrefix(text ?? "").Trim();
            if (string.IsNullOrEmpty(text))
                return text;
            // The label language follows the UI culture, not the language of the row text.
            if (PlateNoHelper.IsNoPlate(text))
                return NoPlateLabel(!System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase));
            return text;
        }

        private static string FirstNonEmpty(params string[] parts)
        {
            foreach (string p in parts)
            {
                // Whitespace-only strings are skipped the same as null, and an all-blank set
                // yields an empty string.
                if (!string.IsNullOrWhiteSpace(p))
                    return p;
            }
            return "";
        }

        /// <summary>
        /// 0x6F 语音字段限长 8 字节：取 TTS 最后一个词（小写），超 8 字符截断，不足 3 字符用 good。
        /// </summary>
        private static string ShortVoiceFor6F(string voice)
        {
            if (string.IsNullOrWhiteSpace(voice))
                return "good";
            // Splitting on spaces and both comma widths takes the last word: "临时车,欢迎光临,请入场停车"
            // gives 请入场停车 and "a123 please pay 5" gives "5".
            string[] tokens = voice.Trim().ToLowerInvariant().Split(new[] { ' ', ',', '，', '.', ';', '|' }, StringSplitOptions.RemoveEmptyEntries);
            string v = tokens.Length == 0 ? "good" : tokens[tokens.Length - 1];
            if (v.Length > 8)
                v = v.Substring(0, 8);
            // Words under three characters, such as "5", become "good"; the cap is in characters,
            // and BuildMultiLine6F cuts it again to 8 UTF-8 bytes, so 请入场停车 (15 bytes) arrives as
            // 请入.
            if (v.Length < 3) v = "good";
            return v;
        }

        private static string StripColorPrefix(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            // Only a leading #RRGGBB and the whitespace after it are removed; a colour code
            // elsewhere in the text stays.
            return System.Text.RegularExpressions.Regex.Replace(text.Trim(), @"^#[0-9A-Fa-f]{6}\s*", "");
        }

        /// <summary>0=黄 1=红 2=绿 3=蓝</summary>
        private static string ColorHex(int colorIndex)
        {
            // Any index other than 1, 2 or 3 falls back to yellow.
            switch (colorIndex)
            {
                case 2: return "#00ff00";
                case 3: return "#0000ff";
                case 1: return "#ff0000";
                default: return "#ffff00";
            }
        }

        /// <summary>0x6F 区域文本 = #RRGGBB + 空格 + 正文</summary>
        private static string FormatLineText(string text, int colorIndex)
        {
            // An empty row is sent as a single space so every area still receives a non-empty
            // text.
            text = StripColorPrefix(text ?? "").Trim();
            // The 8-byte "#rrggbb " prefix leaves 24 bytes of text within the 32-byte cap, for
            // example 8 Chinese characters.
            if (string.IsNullOrEmpty(text))
                text = " ";
            // 颜色前缀 + 正文，限 32 字节
            return TruncateUtf8(ColorHex(colorIndex) + " " + text, 32);
        }

        /// <param name="voice">单行语音；null 或空则语音长度 0</param>
        private LedData BuildMultiLine6F(List<LedDisplay> lines, string voice, byte saveFlag, byte interfaceSeconds)
        {
            // Returns null for no rows; callers only add a packet when it is not null.
            if (lines == null || lines.Count == 0)
                return null;

            // When saveFlag is 0 the timeout byte is always 10; otherwise interfaceSeconds is
            // used, with values 1–5 raised to 10 and 0 kept as 0.
            byte timeout = saveFlag == 0 ? (byte)10 : interfaceSeconds;
            if (timeout > 0 && timeout < 6)
                timeout = 10;

            // 512 bytes covers the worst case: each row uses at most 45 bytes (12 header bytes, 32
            // text bytes, 1 terminator).
            byte[] buff = new byte[512];
            int n = 0;
            buff[n++] = DefaultAddr;
            buff[n++] = ProtocolVr;
            buff[n++] = 0xFF;
            buff[n++] = 0xFF;
            buff[n++] = 0x6F;
            buff[n++] = 0x00; // len 占位
            buff[n++] = saveFlag;
            buff[n++] = timeout;

            // Rows beyond the fourth are ignored.
            int count = Math.Min(lines.Count, 4);
            buff[n++] = (byte)count;   // 文本行数 1～4（设备最多 4 行）

            for (int i = 0; i < count; i++)
            {
                LedDisplay line = lines[i];
                // The #RRGGBB prefix in the text follows the row's DisplayColor, while the RGBA
                // bytes written below follow the row position i.
                string text = FormatLineText(line.DisplayText ?? "", line.DisplayColor);
                byte[] tb = Utf8.GetBytes(text);
                // The area index comes from the row's Line value, not from its position in the
                // list.
                buff[n++] = line.Line;      // area_index 0～3
                buff[n++] = DisplayModeShift; // 21
                buff[n++] = 0x01;           // SPD
                buff[n++] = 0x02;           // TIM
                buff[n++] = 0x00;           // LED_IconFlag=0
                buff[n++] = FontIndex;      // 3
                buff[n++] = 0x00;           // LED_Alignment
                // RGBA：按行号取色（第 1 行红、第 2 行绿、第 3 行黄、第 4 行蓝）
                WriteRgba(buff, ref n, i == 0 ? 1 : i == 1 ? 2 : i == 2 ? 0 : 3);
                // A single length byte holds the UTF-8 text length, which FormatLineText keeps at
                // 32 or less.
                buff[n++] = (byte)tb.Length;
                Buffer.BlockCopy(tb, 0, buff, n, tb.Length);
                n += tb.Length;
                // Rows are separated by carriage return and the final row ends with a zero byte.
                buff[n++] = (byte)(i == count - 1 ? '\0' : '\r');
            }

            // The voice field is marker 0x0A, a length byte, up to 8 UTF-8 bytes of lower-case
            // text and a zero volume byte; with no voice a single zero length byte takes its
            // place.
            if (!string.IsNullOrWhiteSpace(voice))
            {
                byte[] vb = Utf8.GetBytes(TruncateUtf8(voice.Trim().ToLowerInvariant(), 8));
                buff[n++] = 0x0A;
                buff[n++] = (byte)vb.Length;
                Buffer.BlockCopy(vb, 0, buff, n, vb.Length);
                n += vb.Length;
                buff[n++] = 0x00; // 音量
            }
            else
            {
                buff[n++] = 0x00; // sz=0
            }

            // Three icon bytes always close the payload, after the text and voice fields.
            buff[n++] = IconFlag; // 图标标志
            buff[n++] = IconIndex;
            buff[n++] = IconColor;

            // The length counts every byte after the length field up to here, excluding the CRC
            // that FinishPacket appends.
            int packetLen = n - 6;
            if (packetLen > 255)
            {
                _log.LogError("[LCD_DT] 0x6F 包超长 len=" + packetLen, new Exception("packet too long"));
                return null;
            }
            // The placeholder written at offset 5 is filled only now, once the payload size is
            // known.
            buff[5] = (byte)packetLen;

            return FinishPacket(buff, n);
        }

        /// <summary>
        /// Writes four colour bytes with a zero last byte; indexes 1, 2 and 3 give red, green and
        /// blue, and anything else gives yellow.
        /// </summary>
        private static void WriteRgba(byte[] buff, ref int pos, int colorIndex)
        {
            switch (colorIndex)
            {
                case 2: // 绿
                    buff[pos++] = 0x00;
                    buff[pos++] = 0xFF;
                    buff[pos++] = 0x00;
                    buff[pos++] = 0x00;
                    break;
                case 3: // 蓝
                    buff[pos++] = 0x00;
                    buff[pos++] = 0x00;
                    buff[pos++] = 0xFF;
                    buff[pos++] = 0x00;
                    break;
                case 1: // 红
                    buff[pos++] = 0xFF;
                    buff[pos++] = 0x00;
                    buff[pos++] = 0x00;
                    buff[pos++] = 0x00;
                    break;
                default: // 黄（与 #FFFF00 一致）
                    buff[pos++] = 0xFF;
                    buff[pos++] = 0xFF;
                    buff[pos++] = 0x00;
                    buff[pos++] = 0x00;
                    break;
            }
        }

        /// <summary>0x30 TTS：文字最长 254 字节</summary>
        private LedData BuildPlayVoiceTts(string voiceText)
        {
            // Blank text produces no packet, which is why callers null-check the result.
            if (string.IsNullOrWhiteSpace(voiceText))
                return null;
            // The text is cut at 254 bytes on a character boundary, so the length byte (option
            // byte plus text) never exceeds 255.
            byte[] tb = Utf8.GetBytes(TruncateUtf8(voiceText.Trim(), 254));
            if (tb.Length == 0)
                return null;
            if (1 + tb.Length > 255)
                tb = tb.Take(254).ToArray();
            byte[] buff = new byte[512];
            int n = 0;
            buff[n++] = DefaultAddr;
            buff[n++] = ProtocolVr;
            buff[n++] = 0xFF;
            buff[n++] = 0xFF;
            buff[n++] = 0x30;
            buff[n++] = (byte)(1 + tb.Length);
            // The option byte is counted in the length byte above, hence the 1 + text length.
            buff[n++] = TtsOtp;
            Buffer.BlockCopy(tb, 0, buff, n, tb.Length);
            n += tb.Length;
            return FinishPacket(buff, n);
        }

        /// <summary>
        /// The opt argument is not used; this always sends the same 0x30 TTS packet.
        /// </summary>
        private LedData BuildPlayVoice(string voiceText, byte opt)
        {
            return BuildPlayVoiceTts(voiceText);
        }

        private LedData BuildSetVolume(byte vol)
        {
            byte[] buff = new byte[32];
            int n = 0;
            buff[n++] = 0x00;
            buff[n++] = 0x64;
            buff[n++] = 0xFF;
            buff[n++] = 0xFF;
            buff[n++] = 0x0D;
            // The payload is two bytes, and both carry the same volume value.
            buff[n++] = 0x02;
            buff[n++] = vol;
            buff[n++] = vol;
            return FinishPacket(buff, n);
        }

        private LedData BuildSyncTime(int year, byte month, byte day, byte week, byte hour, byte minute, byte second)
        {
            byte[] buff = new byte[32];
            int n = 0;
            buff[n++] = 0x00;
            buff[n++] = 0x64;
            buff[n++] = 0xFF;
            buff[n++] = 0xFF;
            buff[n++] = 0x05;
            // The payload is eight bytes: year low byte, year high byte, then month, day, weekday,
            // hour, minute and second.
            buff[n++] = 0x08;
            buff[n++] = (byte)(year & 0xFF);
            buff[n++] = (byte)((year >> 8) & 0xFF);
            buff[n++] = month;
            buff[n++] = day;
            buff[n++] = week;
            buff[n++] = hour;
            buff[n++] = minute;
            buff[n++] = second;
            return FinishPacket(buff, n);
        }

        private LedData BuildConnect(string password)
        {
            byte[] pwd = System.Text.Encoding.ASCII.GetBytes(password ?? "");
            // Passwords under 6 ASCII bytes are replaced by the same fixed string Version uses,
            // and longer ones are cut to 32 bytes.
            if (pwd.Length < 6)
                pwd = System.Text.Encoding.ASCII.GetBytes("159753");
            if (pwd.Length > 32)
                pwd = pwd.Take(32).ToArray();

            byte[] buff = new byte[64];
            int n = 0;
            buff[n++] = 0x00;
            buff[n++] = 0x64;
            buff[n++] = 0xFF;
            buff[n++] = 0xFF;
            buff[n++] = 0x00;
            // For the connect command, the length byte equals the password length, since the
            // password is the whole payload.
            buff[n++] = (byte)pwd.Length;
            Buffer.BlockCopy(pwd, 0, buff, n, pwd.Length);
            n += pwd.Length;
            return FinishPacket(buff, n);
        }

        private LedData FinishPacket(byte[] buff, int pos)
        {
            // The CRC comes from Crc16Helper.MB_CRC16 over the first pos bytes, and the caller's
            // buffers are sized to leave two spare bytes after the payload.
            ushort crc = Crc16Helper.MB_CRC16(ref buff, pos);
            // The CRC is appended low byte first, and pos then marks the true packet length.
            buff[pos++] = (byte)(crc & 0xFF);
            buff[pos++] = (byte)((crc >> 8) & 0xFF);
            // LedData holds the whole oversized buffer; only the first pos bytes are meant to be
            // sent.
            LedData data = new LedData { text = buff, pos = pos };
            // Logging failures are swallowed so that a logging error never loses an already built
            // packet.
            try
            {
                _log.LogInfo("[LCD_DT][组包]", $"{LedPacketLog.SummarizeCmd(buff, pos)} {LedPacketLog.DescribePayload(buff, pos)} HEX={LedPacketLog.ToHex(buff, pos)}");
            }
            catch { }
            return data;
        }

        private static string TruncateUtf8(string text, int maxBytes)
        {
            return TruncateByEncoding(text, maxBytes, Utf8);
        }

        private static string TruncateByEncoding(string text, int maxBytes, System.Text.Encoding enc)
        {
            // Null and empty both return an empty string.
            if (string.IsNullOrEmpty(text))
                return "";
            byte[] b = enc.GetBytes(text);
            // Text already within the limit is returned unchanged without re-encoding.
            if (b.Length <= maxBytes)
                return text;
            // Exception fallbacks make decoding a cut that splits a multi-byte character throw
            // instead of producing a replacement character.
            System.Text.Encoding strict = System.Text.Encoding.GetEncoding(enc.CodePage, System.Text.EncoderFallback.ExceptionFallback, System.Text.DecoderFallback.ExceptionFallback);
            int cut = maxBytes;
            // Example: 临时车 is 9 bytes with a limit of 8; cuts of 8 and 7 bytes end mid-character
            // and throw, and 6 bytes gives 临时.
            while (cut > 0)
            {
                try
                {
                    return strict.GetString(b, 0, cut);
                }
                catch
                {
                    cut--;
                }
            }
            return "";
        }

        /// <summary>
        /// 按车道状态组装播报文本：车牌 → 卡类型 → 提示 / 剩余天数 / 储值余额 / 交费金额。
        /// </summary>
        public static string BuildTtsVoice(ParkWayModel way, DeviceResponse response, bool? preferEnglish = null)
        {
            try
            {
                // Without an explicit preference, English is chosen whenever the UI culture name
                // does not start with zh.
                bool english = preferEnglish ?? !System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
                List<string> parts = new List<string>();

                #region 车牌

                // The lane's plate wins over the response plate, and no-plate markers are never
                // read aloud.
                string plate = !string.IsNullOrWhiteSpace(way?.CarNo) ? way.CarNo.Trim() : (response?.CarNo ?? "").Trim();
                if (!string.IsNullOrWhiteSpace(plate) && !PlateNoHelper.IsNoPlate(plate))
                {
                    parts.Add(plate);
                }
                #endregion
                // A special whitelist car is announced as a whitelist vehicle, and its
                // remaining-days and balance phrases are suppressed.
                bool specialWhitelist = way?.SpecialCar == 1;
                #region 语音 - 车辆类型 / 剩余天数 / 储值余额（分段，按车牌→类型→天数→余额→交费）
                string voiceCardType = specialWhitelist
                    ? (english ? LocalizationHelper.GetString("BaiMingDanCheLiang") : "白名单车辆")
                    : CardTypeVoice(response?.CardType ?? CarParking.DAL.Enums.CardTypeEnum.Temp, english);
                string voiceExpireRemain = specialWhitelist ? null : ExpireRemainVoice(response, english);
                string voiceStoredBalance = specialWhitelist ? null : StoredBalanceVoice(response, english);
                #endregion
                // A null response falls to the default branch, giving the card type and a
                // please-wait phrase.
                switch (response?.Code)
                {
                    case CarParking.DAL.Enums.WayCarStatus.NoThrough_Way:
                    case CarParking.DAL.Enums.WayCarStatus.NoThrough_LotOver_Out:
                    case CarParking.DAL.Enums.WayCarStatus.NoThrough_CardNo:
                        AppendIf(parts, voiceCardType);
                        // The lane-closed phrase is added only when a lane is given and
                        // IsAllowEnter is 0.
                        if (way != null && way.IsAllowEnter == 0)
                            parts.Add(english ? LocalizationHelper.GetString("CheDaoGuanBi") : "车道关闭");
                        parts.Add(english ? LocalizationHelper.GetString("JingZhiTongXing") : "禁止通行");
                        break;

                    case CarParking.DAL.Enums.WayCarStatus.NoThrough_Black:
                        parts.Add(english ? LocalizationHelper.GetString("HeiMingDanCheLiang") : "此车为黑名单车辆");
                        parts.Add(english ? LocalizationHelper.GetString("JingZhiTongXing") : "禁止通行");
                        break;

                    case CarParking.DAL.Enums.WayCarStatus.NoThrough_WayTime:
                        parts.Add(english ? LocalizationHelper.GetString("CiShiDuan") : "该时段不允许进入");
                        parts.Add(english ? LocalizationHelper.GetString("JingZhiTongXing") : "禁止通行");
                        break;

                    case CarParking.DAL.Enums.WayCarStatus.NoThrough_LotOver_In:
                        parts.Add(english ? LocalizationHelper.GetString("CheWeiYiMan") : "车位已满");
                        parts.Add(english ? LocalizationHelper.GetString("JingZhiTongXing") : "禁止通行");
                        break;

                    case CarParking.DAL.Enums.WayCarStatus.WaitingPay:
                        AppendIf(parts, voiceCardType);
                        // The fee is the response's NeedPayMoney when positive, otherwise the
                        // lane's WaitPay, otherwise 0.
                        decimal need = response != null && response.NeedPayMoney > 0 ? response.NeedPayMoney : (way?.WaitPay ?? 0);
                        string amt = FormatMoney(need);
                        // Example: plate A12345, temporary car, 12.50 owed, Chinese gives
                        // "A12345,临时车,请交费,12.5,元".
                        if (english)
                            parts.Add(LocalizationHelper.GetString("QingZhiFu") + " " + amt);
                        else
                        {
                            parts.Add("请交费");
                            parts.Add(amt);
                            parts.Add("元");
                        }
                        break;

                    case CarParking.DAL.Enums.WayCarStatus.Welcome:
                        // Order is card type, welcome, remaining days, balance, then the enter
                        // prompt.
                        AppendIf(parts, voiceCardType);
                        parts.Add(english ? LocalizationHelper.GetString("HuanYingGuangLin") : "欢迎光临");
                        AppendIf(parts, voiceExpireRemain);
                        AppendIf(parts, voiceStoredBalance);
                        parts.Add(english ? LocalizationHelper.GetString("QingRuChang") : "请入场停车");
                        break;

                    case CarParking.DAL.Enums.WayCarStatus.GoodTrip:
                        AppendIf(parts, voiceCardType);
                        parts.Add(english ? LocalizationHelper.GetString("YiLuPingAn") : "一路顺风");
                        AppendIf(parts, voiceExpireRemain);
                        AppendIf(parts, voiceStoredBalance);
                        // Only the English form ends with a pass-through phrase; the Chinese form
                        // ends after the balance.
                        if (english)
                            parts.Add(LocalizationHelper.GetString("QingTongXing"));
                        break;

                    case CarParking.DAL.Enums.WayCarStatus.CarNo_Unlicensed:
                        // CarNo_Unlicensed always announces the no-plate label, whatever plate
                        // text is present.
                        parts.Add(NoPlateLabel(english));
                        parts.Add(english ? LocalizationHelper.GetString("QingSaoMaDengJi") : "请扫码");
                        break;

                    case CarParking.DAL.Enums.WayCarStatus.CarPlateRepeat:
                    case CarParking.DAL.Enums.WayCarStatus.WayLastCarSame:
                    case CarParking.DAL.Enums.WayCarStatus.ExistsParkingIn:
                        AppendIf(parts, voiceCardType);
                        parts.Add(english ? "Duplicate recognition" : "重复识别");
                        parts.Add(english ? LocalizationHelper.GetString("QingDengDai") : "请稍等");
                        break;

                    case CarParking.DAL.Enums.WayCarStatus.ExistsParkingIn_No:
                    case CarParking.DAL.Enums.WayCarStatus.NotFindParkingRecord:
                        parts.Add(english ? "No entry record" : "重复出场");
                        parts.Add(english ? LocalizationHelper.GetString("QingDengDai") : "请稍等");
                        break;

                    case CarParking.DAL.Enums.WayCarStatus.NoThrough_LotOver_ParkSpace:
                        parts.Add(english ? "Space occupied" : "车位已占用");
                        parts.Add(english ? LocalizationHelper.GetString("JingZhiTongXing") : "禁止通行");
                        break;

                    case CarParking.DAL.Enums.WayCarStatus.Error_Device:
                        AppendIf(parts, voiceCardType);
                        parts.Add(english ? "Wait for staff" : "请等待人工放行");
                        break;

                    case CarParking.DAL.Enums.WayCarStatus.LicensePlateMismatch:
                        parts.Add(english ? "Plate mismatch" : "车牌不符");
                        break;

                    default:
                        AppendIf(parts, voiceCardType);
                        parts.Add(english ? LocalizationHelper.GetString("QingDengDai") : "请稍等");
                        break;
                }
                // Chinese parts are comma-joined for pauses and English parts space-joined; blank
                // parts are dropped.
                string sep = english ? " " : ",";
                return string.Join(sep, parts.Where(p => !string.IsNullOrWhiteSpace(p)));
            }
            catch
            {
                // Any exception falls back to a wait phrase in the UI language, so this method
                // never throws.
                return System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase) ? "请稍等" : "Please wait";
            }
        }

        private static string L(string key)
        {
            return CarParking.Comm.Helper.LocalizationHelper.GetString(key);
        }

        private static string NoPlateLabel(bool english)
        {
            // English goes through GetString, Chinese through GetStringWithDefault, both with the
            // same key.
            string v = english ? L("WuPaiChe") : CarParking.Comm.Helper.LocalizationHelper.GetStringWithDefault("WuPaiChe");
            // A blank lookup result, or one that returns the key itself, is treated as missing and
            // replaced by a built-in label.
            if (string.IsNullOrWhiteSpace(v) || v == "WuPaiChe")
            {
                return english ? "Unlicensed" : "无牌车";
            }
            return v;
        }

        private static void AppendIf(List<string> parts, string phrase)
        {
            // Null and whitespace phrases are skipped, so optional phrases can be passed in
            // unchecked.
            if (!string.IsNullOrWhiteSpace(phrase))
                parts.Add(phrase);
        }

        /// <summary>入出口播报卡类型</summary>
        private static string CardTypeVoice(CarParking.DAL.Enums.CardTypeEnum cardType, bool english)
        {
            // Month and Reserve share the same phrase.
            switch (cardType)
            {
                case CarParking.DAL.Enums.CardTypeEnum.Temp:
                    return english ? L("LinShiCheLiang") : "临时车";
                case CarParking.DAL.Enums.CardTypeEnum.Month:
                case CarParking.DAL.Enums.CardTypeEnum.Reserve:
                    return english ? L("ChangZuCheLiang") : "月租车";
                case CarParking.DAL.Enums.CardTypeEnum.Stored:
                    return english ? "Stored value" : "储值车辆";
                case CarParking.DAL.Enums.CardTypeEnum.Free:
                    return english ? L("MianFeiCheLiang") : "免费车";
                case CarParking.DAL.Enums.CardTypeEnum.Black:
                    return english ? L("HeiMingDanCheLiang") : "黑名单车辆";
                // Unlisted card types return null, so no card type is spoken.
                default:
                    return null;
            }
        }

        /// <summary>剩余天数；0/负数或储值/黑名单不播</summary>
        private static string ExpireRemainVoice(DeviceResponse response, bool english)
        {
            // Zero or negative remaining days are not spoken.
            if (response == null || response.RemainDays <= 0)
                return null;
            // Stored and Black cards never announce days, even with a positive
            // RemainDays.
            if (response.CardType == CarParking.DAL.Enums.CardTypeEnum.Stored
                || response.CardType == CarParking.DAL.Enums.CardTypeEnum.Black)
                return null;
            // Example: 30 days gives "剩余天数为,30" in Chinese or "30 {Tian text} remaining" in
            // English.
            if (!english)
                return $"剩余天数为,{response.RemainDays}";
            return $"{response.RemainDays} {L("Tian")} remaining";
        }

        /// <summary>储值车余额；非储值车或余额为 0 不播</summary>
        private static string StoredBalanceVoice(DeviceResponse response, bool english)
        {
            // A balance is spoken only for stored-value cards with a positive RemainAmount.
            if (response == null || response.CardType != CarParking.DAL.Enums.CardTypeEnum.Stored || response.RemainAmount <= 0)
                return null;
            string amt = FormatMoney(response.RemainAmount);
            // Example: 8.5 gives "余额,8.5,元"; the commas become pauses after NormalizeTtsVoice.
            if (!english)
                return "余额," + amt + ",元";
            return "Balance " + amt;
        }

        private static string FormatMoney(decimal amount)
        {
            // Negative amounts are spoken as 0.
            decimal v = amount < 0 ? 0 : amount;
            // Whole amounts print without decimals, so 12.00 gives "12".
            if (v == decimal.Truncate(v))
                return ((long)v).ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Otherwise at most two decimals are kept with invariant formatting, so 12.50 gives
            // "12.5" and 3.456 gives "3.46".
            return v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
