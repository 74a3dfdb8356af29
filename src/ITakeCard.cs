/// <summary>
/// Contract for picking a card: given a Hand, an implementer returns a Card.
/// </summary>
public interface ITakeCard
{
    Card TakeCard(Hand hand);
}
