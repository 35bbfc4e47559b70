/*
 * All is 0, then Normal, ExpirySoon and ExpiryAlready are 1 to 3; an unset value reads as All.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("DangQianZhuangTai")]
    public enum CurrentStateEnum
    {
        [EnumDescription("SuoYouZhuangTai")]
        All = 0,

        [EnumDescription("ZhengChang")]
        Normal = 1,

        [EnumDescription("JiJiangGuoQi")]
        ExpirySoon=2,

        [EnumDescription("YiJingGuoQi")]
        ExpiryAlready=3
    }
}
