using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 车类型参数
    /// </summary>
    public class CarTypePara : BaseEntity
    {
        /// <summary>
        ///车类型参数序号
        /// </summary>
        [Column("aysn_id")]
        [Key]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 车类型号，NOT NULL，取值范围1，2，3
        /// </summary>
        [Column("card_no")]
        public int CardNo { get; set; }

        /// <summary>
        /// 高度mm 
        /// </summary>
        [Column("height")]
        public float Height { get; set; }

        /// <summary>
        /// 宽度，mm
        /// </summary>
        [Column("width")]
        public float Width { get; set; }
/// <summary>
/// 中文车辆类型名称，预留
/// </summary>
        [Column("car_type_name")]
        public string CarTypeName { get; set; } = "";
    }
}
