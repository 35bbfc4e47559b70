using CarParking.Comm.Extension;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 临时授权卡表
    /// </summary>
    public class ParkSettingCard : BaseEntity
    {
        /// <summary>
        /// 主键
        /// </summary> 
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; } = 0;
        /// <summary>
        /// 车牌颜色
        /// </summary>
        [Column("car_color")]
        public int CarColor { get; set; } = 0;
        /// <summary>
        /// 授权卡编号
        /// </summary>
        [Column("card_no")]
        public int CardNo { get; set; } = 0;
        /// <summary>
        /// 车辆类型
        /// </summary>
        [Column("car_type")]
        public int CarType { get; set; } = 0;
        /// <summary>
        /// 修改时间
        /// </summary>
        [Column("update_dt")]
        public Int64 UpdateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();
        /// <summary>
        /// 修改人
        /// </summary>
        [Column("update_user")]
        public string UpdateUser { get; set; } = "";
    }
}
