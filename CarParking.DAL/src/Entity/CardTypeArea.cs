/*
 * Link record that pairs one card type id with one area id; each row allows that card type in that
 * area. UpdateDate defaults to the time the object is built. Neither id has a foreign-key
 * attribute here, so the pairing is kept only by the values stored.
 */
using System;
using CarParking.DAL.Entity;
using CarParking.Comm.Extension;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
	/// 卡类型区域使用
	/// </summary>
	public class CardTypeArea : BaseEntity
    {

        /// <summary>
        /// 记录序号，自增字段
        /// </summary>
        [Column("aysn_id")]
        [Key()]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 卡类型ID
        /// </summary>
        [Column("card_id")]
        public int CardId { get; set; }

        /// <summary>
        /// 区域id
        /// </summary>
        [Column("area_id")]
        public int AreaId
        {
            // Plain auto-property. An unset AreaId is 0, which is stored as is.
            get;
            set;
        }


        /// <summary>
        /// 最后修改时间
        /// </summary>
        [Column("update_dt")]
        public long UpdateDate { get; set; }  = DateTime.Now.ToUnixTimeStamp();
    }
}
