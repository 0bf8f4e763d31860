/*
 * Robot modes; values index Lang.ModeNames rows and the cycle order.
 */
namespace ShopkeeperMood
{
    public enum Mood
    {
        Vanilla = 0,
        AlwaysDiscount = 1,
        AlwaysRefuse = 2,
    }
}
