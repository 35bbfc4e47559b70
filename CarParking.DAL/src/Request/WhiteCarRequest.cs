/*
 * Holds a plate number, which starts empty, and a check type.
 */
namespace CarParking.DAL.Request
{
    public class WhiteCarRequest:BaseRequest
    {
        public string CarNo { get; set; } = "";
        public int CheckType { get; set; }
    }


    
}
