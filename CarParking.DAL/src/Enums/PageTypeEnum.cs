/*
 * Levels of an interface entry, from module (0) through page (1) to button (2).
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("JieMianLeiXing")]
    public enum PageTypeEnum
    {
        // 界面类型（0:模块 1:页面 2:按钮）
        [EnumDescription("MoKuai")]
        Model,

        [EnumDescription("YeMian")]
        Page,

        [EnumDescription("AnNiu")]
        Button
    }
}
