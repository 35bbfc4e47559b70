/*
 * Stored plate-correction pair: CarNo holds the plate as read and ConvertCarNo the plate to use in
 * its place.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 车牌转换
    /// </summary>
    public class CarConvert : BaseEntity
    {
        /// <summary>
        /// The key is a database-generated identity. Nothing in these attributes stops two rows
        /// from sharing the same CarNo.
        /// </summary>
        [Column("aysn_id")]
        [Key()]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 原车牌号
        /// </summary>
        [Column("car_no")]
        public string CarNo { get; set; } = "";

        /// <summary>
        /// 转换车牌号
        /// </summary>
        [Column("convert_car_no")]
        public string ConvertCarNo { get; set; } = "";
    }
}
