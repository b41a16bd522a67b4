/*
 * Names the player models' animation clips by their index in ModelExtra.Clips. The skinned model
 * processor stores the clips sorted by name, so the members are listed in that (ordinal) order.
 */
namespace LastMinuteGame.Core.Animation
{
    public enum ClipID
    {
        Cooking,
        Defusing,
        Idle,
        TrapCatched,
        Walking,
        WalkingDay,
        WalkingNight
    }
}
