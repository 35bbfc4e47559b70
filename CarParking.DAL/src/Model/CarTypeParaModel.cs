/*
 * Extends CarTypePara with the card type name for CardNo, looked up through DataService on each
 * read; null when nothing matches.
 */
using CarParking.DAL.Entity;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace CarParking.DAL.Model
{
    public class CarTypeParaModel : CarTypePara
    {
        public string CardName
        {
            get
            {
                var cardType = DataService.GetCardTypeById(CardNo);
                return cardType?.CardName;
            }
        }
    }
}
