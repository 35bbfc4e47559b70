/*
 * Plate-type codes of the numbering that QianYiHelper converts older plate-type ids into. Only the
 * five codes it names are listed, each set explicitly: CarNoTypeBlack 7, CarNoTypeNewEnergyGreen
 * 10, CarNoTypeNong 15, CarNoTypeNewEnergyYellow 18 and CarNoTypeNewEnergyBlack 19. This numbering
 * differs from CarTypeEnum, so the two can't be cast into each other.
 */
using CarParking.Comm.Helper;

namespace CarParking.DAL.Enums
{
    [EnumDescription("ChePaiLeiXing")]
    public enum CarNoType
    {
        [EnumDescription("HeiPaiXiaoQiChe")]
        CarNoTypeBlack = 7, //7:黑牌

        [EnumDescription("XinNengYuanLvPai")]
        CarNoTypeNewEnergyGreen = 10, //10:新能源绿牌

        [EnumDescription("NongYongChePai")]
        CarNoTypeNong = 15, //15:农用车牌

        [EnumDescription("XinNengYuanHuangPai")]
        CarNoTypeNewEnergyYellow = 18, //18:新能源黄牌

        [EnumDescription("XinNengYuanHeiPai")]
        CarNoTypeNewEnergyBlack = 19, //19:新能源黑牌
    }
}
