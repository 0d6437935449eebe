/*
 * Base for a running game: a fighting flag and an overridable Quit.
 */
namespace MovieClips
{
    public class GameInstance : MovieClip
    {
        public bool fighting;

        public virtual void Quit()
        {
        }
    }
}
