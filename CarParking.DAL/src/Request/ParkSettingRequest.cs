/*
 * Holds park-wide setting values as a request object extending BaseRequest, with every option an
 * Int32 that starts at 0. The names match fields of the ParkSetting entity that
 * ParkSettingRepository seeds and repairs. This type does not carry TotalCars, LogSaveDay or
 * PicSaveDay.
 */
namespace CarParking.DAL.Request
{
    public class ParkSettingRequest:BaseRequest
    {
        public Int32 AbnormalSetting { get; set; }= 0;
        public Int32 AutoMatch { get; set; }= 0;
        public Int32 CarUpperLimit { get; set; }= 0;
        public Int32 CarUpperLimitProcess { get; set; }= 0;
        public Int32 ChangeTempCar { get; set; }= 0;
        /// <summary>
        /// Starts at 0 here, while ParkSettingRepository treats 0 as out of range for the stored
        /// setting and resets it to 1.
        /// </summary>
        public Int32 DefaultCardId { get; set; }= 0;
        public Int32 DelayBySpace { get; set; }= 0;
        public Int32 DelayTime { get; set; }= 0;
        public Int32 EntryWayWaittingCar { get; set; }= 0;
        public Int32 FreeTime { get; set; }= 0;
        public Int32 IsNeedReason { get; set; }= 0;
        public Int32 IsSelfEntry { get; set; }= 0;
        /// <summary>
        /// Defaults to 0 here, whereas a freshly created ParkSetting gets 15 for this field.
        /// </summary>
        public Int32 LeaveDate { get; set; }= 0;
        public Int32 MotorbikeDefaultCard { get; set; }= 0;
        public Int32 MulSpace { get; set; }= 0;
        public Int32 MulSpaceExpired { get; set; }= 0;
        public Int32 OneLotMoreCarEnter { get; set; }= 0;
        public Int32 OneLotMoreCarTempCar { get; set; }= 0;
        public Int32 ParkingFull { get; set; }= 0;
        public Int32 ResCanOpenTime { get; set; }= 0;
        public Int32 ShowTodayIncome { get; set; }= 0;
        public Int32 TempCarManager { get; set; }= 0;
        public Int32 UnlicensedModel { get; set; }= 0;
        public Int32 UnsaveInAbnormal { get; set; }= 0; 
        public Int32 UnsaveManualAbnormal { get; set; }= 0;
        public Int32 UnsaveOutAbnormal { get; set; }= 0;
        public Int32 ValueCardDeduction { get; set; }= 0;






    }

}
