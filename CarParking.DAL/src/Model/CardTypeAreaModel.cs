/*
 * Exposes CardTypeArea unchanged for the model layer, adding no members.
 */
using CarParking.DAL.Entity;

namespace CarParking.DAL.Model
{
    public class CardTypeAreaModel : CardTypeArea
    {

    }
}
