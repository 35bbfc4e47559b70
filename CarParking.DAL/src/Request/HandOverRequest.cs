/*
 * HandOver query fields covering car counts and fee totals by payment channel, plus a time window.
 */
namespace CarParking.DAL.Request
{
    public class HandOverRequest : BaseRequest
    {
        public int AbCar { get; set; }
        public int ArrearsCar { get; set; }
        public decimal CashFee { get; set; }
        public decimal Etcfee { get; set; }
        public int InCar { get; set; }
        public int IsFinished { get; set; }
        public int OutCar { get; set; }
        public decimal PhoneFee { get; set; }
        public decimal TotalFee { get; set; }
        public int UserId { get; set; }
        public decimal ValueCardFee { get; set; }
        /// <summary>
        /// EndTime is declared before StartTime; together the defaults span every date.
        /// </summary>
        public DateTime EndTime { get; set; } = DateTime.MaxValue;
        public DateTime StartTime { get; set; } = DateTime.MinValue;
        public string Username { get; set; }
    }
}
