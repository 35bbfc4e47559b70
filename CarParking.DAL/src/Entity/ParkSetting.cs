/*
 * Holds the park-wide settings as an Entity Framework Core entity; the park keeps a single row
 * with Id 1, which ParkSettingRepository creates with its defaults and repairs. Every option is an
 * int bound by a Column attribute to a snake_case column; currency_display_type, month_warn_day
 * and country_code are also the names the schema repair adds to older databases.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CarParking.DAL.Entity
{
    /// <summary>
    /// 停车场设置实体类
    /// </summary>
    public class ParkSetting : BaseEntity
    {
        [Column("aysn_id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("park_name")]
        public string ParkName { get; set; } = "";

        [Column("merchant_name")]
        public string MerchantName { get; set; } = "";

        [Column("country_code")]
        [MaxLength(8)]
        public string CountryCode { get; set; } = "";

        [Column("currency_display_type")]
        public int CurrencyDisplayType { get; set; }

        [Column("month_warn_day")]
        public int MonthWarnDay { get; set; } = 30;

        [Column("abnormal_setting")]
        public int AbnormalSetting { get; set; }

        [Column("auto_match")]
        public int AutoMatch { get; set; }

        [Column("car_upper_limit")]
        public int CarUpperLimit { get; set; }

        [Column("car_upper_limit_process")]
        public int CarUpperLimitProcess { get; set; }

        [Column("change_temp_car")]
        public int ChangeTempCar { get; set; }

        [Column("default_card_id")]
        public int DefaultCardId { get; set; }

        [Column("delay_by_space")]
        public int DelayBySpace { get; set; }

        [Column("delay_time")]
        public int DelayTime { get; set; }

        [Column("entry_way_waitting_car")]
        public int EntryWayWaittingCar { get; set; }

        [Column("free_time")]
        public int FreeTime { get; set; }

        [Column("is_need_reason")]
        public int IsNeedReason { get; set; }

        [Column("is_self_entry")]
        public int IsSelfEntry { get; set; }

        [Column("motorbike_default_card")]
        public int MotorbikeDefaultCard { get; set; }

        [Column("free_car_occupy_space")]
        public int FreeCarOccupySpace { get; set; }

        [Column("mul_space")]
        public int MulSpace { get; set; }

        [Column("mul_space_expired")]
        public int MulSpaceExpired { get; set; }

        [Column("one_lot_more_car_enter")]
        public int OneLotMoreCarEnter { get; set; }

        [Column("one_lot_more_car_temp_car")]
        public int OneLotMoreCarTempCar { get; set; }

        [Column("parking_full")]
        public int ParkingFull { get; set; }

        [Column("res_can_open_time")]
        public int ResCanOpenTime { get; set; }

        [Column("show_today_income")]
        public int ShowTodayIncome { get; set; }

        [Column("temp_car_manager")]
        public int TempCarManager { get; set; }

        [Column("unlicensed_model")]
        public int UnlicensedModel { get; set; }

        [Column("unsave_in_abnormal")]
        public int UnsaveInAbnormal { get; set; }

        [Column("unsave_manual_abnormal")]
        public int UnsaveManualAbnormal { get; set; }

        [Column("unsave_out_abnormal")]
        public int UnsaveOutAbnormal { get; set; }

        [Column("value_card_deduction")]
        public int ValueCardDeduction { get; set; }

        [Column("one_more_car")]
        public int OneMoreCar { get; set; }

        [Column("one_more_car_delay")]
        public int OneMoreCarDelay { get; set; }

        [Column("temp_car_check_in")]
        public int TempCarCheckIn { get; set; }

        [Column("total_cars")]
        public int TotalCars { get; set; }

        [Column("used_lots")]
        public int UsedLots { get; set; }

        [Column("used_lots_temp_car")]
        public int UsedLots_TempCar { get; set; }

        [Column("leave_date")]
        public int LeaveDate { get; set; }

        [Column("log_save_day")]
        public int LogSaveDay { get; set; }

        [Column("pic_save_day")]
        public int PicSaveDay { get; set; }
    }
}
