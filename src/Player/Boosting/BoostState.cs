/*
 * Lists three boost states, Inactive, Idle and Boosting, with the underlying values 0, 1 and 2 in
 * that order.
 */
namespace torvavan.headshot.Player.Boosting
{
    public enum BoostState
    {
        Inactive,
        Idle,
        Boosting,
    }
}
