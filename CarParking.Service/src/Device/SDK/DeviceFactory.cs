/*
 * Picks the sign driver for a lane's LED type and turns the raw LED type stored with a lane into
 * LedTypeEnum. Every camera wrapper asks for its driver here in its constructor, before any plate
 * or serial text is decoded, so the static constructor is where the code-pages encodings (GB2312,
 * which the cameras' plate and serial text arrive in) are registered for the whole process.
 */
using System.Text;
using CarParking.DAL.Enums;

namespace CarParking.Service.Device.SDK
{
    public static class DeviceFactory
    {
        static DeviceFactory()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// YB（安卓主板）→ LedForYb，DT（彩屏）→ LedForLcdDt；其它类型没有驱动，返回 null。
        /// </summary>
        public static iLed GetLedCard(LedTypeEnum ledType)
        {
            switch (ledType)
            {
                case LedTypeEnum.YB:
                    return new LedForYb();
                case LedTypeEnum.DT:
                    return new LedForLcdDt();
                default:
                    return null;
            }
        }

        /// <summary>
        /// 车道保存的屏类型数值（1=YB 2=DT 3=FK）转枚举。0 表示未设置，按 DT 处理；
        /// 其它数值原样转换，调用方可据此显示 "LED#n"。
        /// </summary>
        public static LedTypeEnum NormalizeLedType(int ledType)
        {
            if (ledType == 0)
                return LedTypeEnum.DT;
            return (LedTypeEnum)ledType;
        }
    }
}
