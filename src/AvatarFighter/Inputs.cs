/*
 * Lists directional inputs: None at zero, eight directions, then four ANY_ members.
 */
namespace AvatarFighter
{
    public enum Inputs
    {
        None = 0, Up, UpForward, Forward, DownForward, Down,
        DownBackward, Backward, UpBackward,

        ANY_Down, ANY_Backward, ANY_Forward, ANY_Up
    };
}
