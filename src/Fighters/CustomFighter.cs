/*
 * Builds a fighter from a player's custom setup. The constructor takes the two special moves and
 * the ultimate from the Player record. SetStats reuses or creates the XboxAvatar, derives a voice
 * pitch from body height, and takes the stat block of the chosen move set.
 */
using Microsoft.Xna.Framework;
using AvatarFighter;

namespace Fighters
{
    class CustomFighter : MyFightEngine.Avatar
    {
        public CustomFighter(Player player, Vector2 pos) : base(player, pos)
        {
            ai = new AIBrain(this);
            // Both specials are cast straight from the player's stored values.
            specials = new MyFightEngine.SpecialMoves[] { (MyFightEngine.SpecialMoves)player.specialA, (MyFightEngine.SpecialMoves)player.specialB };
            ultimateType = (MyFightEngine.Ultimates)player.ultimate;
            // The same player.ultimate value both picks the enum above and indexes the ultimates
            // table.
            ULT_COOLDOWN = MyFightEngine.SpecialMove.ultimates[player.ultimate].ultCooldown;
        }

        //---------------------------------------------
        public override void SetStats()
        {
            if (recycleXboxAvatar != null)
            {
                xboxAvatar = recycleXboxAvatar;
                // Points the recycled avatar back at this fighter.
                xboxAvatar.avatar = this;
            }
            else
                xboxAvatar = new XboxAvatar(player.description, this);

            float dif = 0.25442278f;
            float lerp_factor = (player.description.Height - MinAvatarHeight) / dif;
            // Lerp does not clamp: at MinAvatarHeight the pitch is 40, at MinAvatarHeight plus dif
            // it is 10, and halfway it is 25.
            voicePitch = (int)MathHelper.Lerp(40, 10, lerp_factor);

            // Any other move-set value leaves stats unchanged.
            switch (player.moveSet)
            {
                case MyFightEngine.CharacterType.Abe:
                    this.stats = Abe.GetCharStats();
                    break;
                case MyFightEngine.CharacterType.Li:
                    this.stats = Li.GetCharStats();
                    break;
                case MyFightEngine.CharacterType.Alien:
                    this.stats = Alien.GetCharStats();
                    break;
                case MyFightEngine.CharacterType.Boxer:
                    this.stats = Boxer.GetCharStats();
                    break;
                case MyFightEngine.CharacterType.Cyndi:
                    this.stats = Cyndi.GetCharStats();
                    break;
                case MyFightEngine.CharacterType.Jeffy:
                    this.stats = Jeffy.GetCharStats();
                    break;
                case MyFightEngine.CharacterType.Punk:
                    this.stats = Punk.GetCharStats();
                    break;
                case MyFightEngine.CharacterType.Jill:
                    this.stats = Jill.GetCharStats();
                    break;
            }
            // The stats come from the chosen move set, but the fighter is tagged as Custom.
            this.stats.character = MyFightEngine.CharacterType.Custom;
        }
    }
}
