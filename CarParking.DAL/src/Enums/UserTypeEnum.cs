/*
 * Account roles, with Admin at 0, which is also the enum's default value, then User, Fee and Shop
 * at 1 to 3.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    public enum UserTypeEnum
    {
        [EnumDescription("ChaoJiGuanLiYuan")]
        Admin, //0：超级管理员

        [EnumDescription("PuTongYongHu")]
        User, //1：普通用户

        [EnumDescription("ShouFeiRenYuan")]
        Fee, //2：收费人员

        [EnumDescription("ShangJiaZhangHao")]
        Shop, //3：商家账号
    }
}
