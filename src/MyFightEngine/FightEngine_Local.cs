/*
 * A local fight engine that adds only an empty parameterless constructor to FightEngine.
 */
namespace MyFightEngine
{
    public class FightEngine_Local : FightEngine
    {
        public FightEngine_Local()
        {
        }
    }
}
