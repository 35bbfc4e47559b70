/*
 * Maps a link row that ties one UserId to an AreaId and a WayId, with an OrderNo number kept
 * beside them.
 */
using CarParking.Comm.Extension;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace CarParking.DAL.Entity
{
    public class UserWay:BaseEntity
    {
        /// <summary>
        /// The key column is named aysn_id, as in WhiteCar, and the database generates its value.
        /// </summary>
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("user_id")]
        public int UserId { get; set; }


        [Column("area_id")]
        public int AreaId { get; set; }

        [Column("way_id")]
        public int WayId { get; set; }

        [Column("order_no")]
        public int OrderNo { get; set; }
    }
}
