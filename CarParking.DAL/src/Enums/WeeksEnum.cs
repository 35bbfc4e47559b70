/*
 * Days of the week, numbered from Sunday at 0 to Saturday at 6.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("XingQiShu")]
    public enum WeeksEnum
    {
        //星期类型（0:星期日 1:星期一 2:星期二 3:星期三 4:星期四 5:星期五 6:星期六）

        [EnumDescription("XingQiRi")]
        Sunday, //0:星期日

        /// <summary>
        /// This numbering matches System.DayOfWeek, so a cast between the two keeps the same day;
        /// for example, Monday is 1 in both.
        /// </summary>
        [EnumDescription("XingQiYi")]
        Monday, //1:星期一

        [EnumDescription("XingQiEr")]
        Tuesday, //2:星期二

        [EnumDescription("XingQiSan")]
        Wednesday, //3:星期三

        [EnumDescription("XingQiSi")]
        Thursday, //4星期四

        [EnumDescription("XingQiWu")]
        Friday, //5:星期五

        [EnumDescription("XingQiLiu")]
        Saturday, //6:星期六
    }
}
