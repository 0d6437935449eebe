/*
 * Lists text alignment options, with Left at zero as the default.
 */
namespace MovieClips
{
    public enum FontAlignment { Left, Right, Center, CenterWidth };
}
