/*
 * Maps one vehicle alert row to its table columns through data annotations, with the database
 * generating the aysn_id identity key. The alert refers to its lane only by the plain WayId
 * number, with no navigation property. Times are stored as Int64 values produced by the
 * ToUnixTimeStamp extension: CreateDate takes the moment the object is built, while InTime starts
 * from the converted DateTime.MinValue. String fields default to empty rather than null.
 */
using CarParking.Comm.Extension;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 车辆告警表
    /// </summary>
    public class ParkingWarn : BaseEntity
    {
        ///<summary>
        ///主键
        ///</summary>
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; } = 0;

        ///<summary>
        ///等待缴费
        ///</summary>
        [Column("wait_pay")]
        public decimal WaitPay { get; set; } = 0;

        ///<summary>
        ///通道Id
        ///</summary>
        [Column("way_id")]
        public int WayId { get; set; } = 0;

        /// <summary>
        /// 车牌图片
        /// </summary>
        [Column("car_image")]
        public string CarImage { get; set; } = "";

        /// <summary>
        /// 车牌号
        /// </summary>
        [Column("car_no")]
        public string CarNo { get; set; } = "";

        /// <summary>
        /// 车辆创建时间
        /// </summary>
        [Column("create_date")]
        public Int64 CreateDate { get; set; } = DateTime.Now.ToUnixTimeStamp();

        /// <summary>
        /// 车辆图片
        /// </summary>
        [Column("in_image")]
        public string InImage { get; set; } = "";

        ///<summary>
        ///入场时间
        ///</summary>
        [Column("in_time")]
        public long InTime { get; set; } = DateTime.MinValue.ToUnixTimeStamp();
        /// <summary>
        /// Business serial number of the alert, stored in order_id; it starts as an empty string,
        /// so a new instance does not carry null.
        /// </summary>
        [Column("order_id")]
        public string OrderId { get; set; } = "";

        ///<summary>
        ///备注
        ///</summary>
        [Column("remark")]
        public string Remark { get; set; } = "";
    }
}
