/*
 * Adds display text to an abnormal-parking record: the entry gate name from DataService, the entry
 * and update times as text, and enum descriptions for the abnormal type and the processing status.
 * Only the entry time is guarded against empty values.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using CarParking.DAL.Entity;
using CarParking.DAL.Enums;
using System;

namespace CarParking.DAL.Model
{
    public class ParkingAbnormalModel : ParkingAbnormal
    {
        /// <summary>
        /// 入口
        /// </summary>
        public string InWayIdName { get { return DataService.GetWayNameById(InWayId); } }

        /// <summary>
        /// 入场时间
        /// </summary>
        public string InTimeName
        {
            get
            {
                // A zero stamp, or one that converts to 1970-01-01 midnight or earlier, gives an
                // empty string instead of a date.
                if (this.InTime != 0 && this.InTime.FromUnixTimeStamp() > new DateTime(1970, 1, 1))
                {
                    return this.InTime.FromUnixTimeStamp().ToDateTimeSecondString();
                }
                return "";
            }
        }

        /// <summary>
        /// 异常类型名称
        /// </summary>
        public string AbnormalTypeName { get { return EnumDescription.GetFieldText(this.AbnormalType); } }

        /// <summary>
        /// 处理状态
        /// </summary>
        public string RecStatusName { get { return EnumDescription.GetFieldText((RecordStatusEnum)this.RecStatus); } }

        /// <summary>
        /// 更新时间
        /// </summary>
        public string UpdateDateName
        {
            get
            {
                // There is no guard here, so a zero UpdateDate is still converted and formatted.
                return this.UpdateDate.FromUnixTimeStamp().ToDateTimeSecondString();
            }
        }
    }
}
