/*
 * The outcome of resolving which card type a plate uses at a lane: the card type id (0 for a free
 * car) and whether the car must be refused for lack of space on that card.
 */
namespace CarParking.Service.Way
{
    public class CardTypeResult
    {
        public int cardId { get; set; }

        public bool noPass { get; set; }
    }
}
