/*
 * Declares a callback type with no arguments and no result, plus session property keys.
 */
namespace Menus
{
    public delegate void EXEC_FUNC();

    public enum SessionProperty { Wins = 0, Points, IsRoom, Version };
}
