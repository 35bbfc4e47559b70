/*
 * Car type parameter fields; CardNo is an integer, while Height and Width are strings.
 */
namespace CarParking.DAL.Request
{
    public class CarTypeParaRequest : BaseRequest
    {
        public int CardNo { get; set; }
        public string CarTypeName { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
    }
}
