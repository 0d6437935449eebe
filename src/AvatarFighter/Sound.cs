/*
 * Keeps the XACT audio engine, wave bank and sound bank in static fields and maps each Sounds
 * value to a cue name by its position in cueNames. Initialize must run before any other call,
 * Update pumps the engine each frame, and Shutdown disposes the three objects. Effect playback
 * checks muted, Game1.sfxEnabled and whether the sound bank is disposed, and returns null instead
 * of a cue when any of these blocks it. Music is the single cue held in Game1.music, which the
 * play, pause, resume and stop methods act on.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace AvatarFighter
{
    public static class Sound
    {
        public static bool muted = false;

        private static AudioEngine engine;
        private static WaveBank wavebank;
        private static SoundBank soundbank;

        /// <summary>
        /// Indexed by casting a Sounds value to int, so this order must match that enum; a value
        /// past the end throws IndexOutOfRangeException.
        /// </summary>
        private static string[] cueNames = new string[] 
        {   "lightHit",
            "heavyHit",
            "wooshLight",
            "wooshHeavy",
            "fallThud",
            "lightBlock",
            "heavyBlock",
            "footstep",
            "jump",
            "explosion",
            "music_menu",
             "music_charSelect",
            "gong",
            "blip",
            "swoosh",
            "laser",
            "fire",
            "ninjaStar",
            "alienBall",
            "ultimate",
            "ultFire",
            "music_fight1",
            "music_fight2",
            "music_fight3",
            "music_fight4",
            "music_ending",
            "round1",
            "round2",
            "round3",
            "round4",
            "round5",
            "ryan",
            "bill",
            "alex",
            "sid",
            "jimmy",
            "mike",
            "cyndi",
            "jill",
            "perfect",
            "gruntLight",
            "gruntHeavy",
            "throw",
            "roar",
            "pain",
            "attack",
            "billCharge"
        };

        /// <summary>
        /// Returns an unplayed cue with no mute or disposal check, so the caller decides when to
        /// play it.
        /// </summary>
        public static Cue GetCue(Sounds sound)
        {
            return soundbank.GetCue(cueNames[(int)sound]);
        }

        /// <summary>
        /// Callers must handle null, which means the sound was suppressed and no cue exists.
        /// </summary>
        public static Cue Play(Sounds sound)
        {
            if (muted)
                return null;

            if (!Game1.sfxEnabled)
                return null;

            if (soundbank.IsDisposed)
                return null;

            Cue cue = soundbank.GetCue(cueNames[(int)sound]);
            cue.Play();
            return cue;
        }

        public static void ResumeMusic()
        {
            // A null Game1.music makes this a no-op, as it is after StopMusic.
            if (Game1.music != null)
            {
                if (Game1.music.IsPaused)
                    Game1.music.Resume();
            }
        }

        public static void PauseMusic()
        {
            if (Game1.music != null)
            {
                Game1.music.Pause();
            }
        }

        /// <summary>
        /// Clears Game1.music even if it was already null, so pause and resume do nothing until
        /// PlayMusic runs again.
        /// </summary>
        public static void StopMusic(AudioStopOptions o = AudioStopOptions.AsAuthored)
        {
            if (Game1.music != null)
                Game1.music.Stop(o);
            Game1.music = null;
        }

        /// <summary>
        /// Checks only musicEnabled, not muted or disposal; any cue held in Game1.music before is
        /// not stopped here.
        /// </summary>
        public static void PlayMusic(Sounds sound)
        {
            if (!Game1.musicEnabled)
                return;

            Game1.music = soundbank.GetCue(cueNames[(int)sound]);
            Game1.music.Play();
        }

        public static Cue Play(Sounds sound, Vector2 pos)
        {
            if (muted || !Game1.sfxEnabled || soundbank.IsDisposed)
                return null;

            // The listener keeps its default settings, so the emitter position (pos with Z = 0) is
            // heard relative to that default; Apply3D has to be called before Play for the 3D
            // settings to take effect.
            AudioListener listener = new AudioListener();
            AudioEmitter emitter = new AudioEmitter();
            Cue cue = soundbank.GetCue(cueNames[(int)sound]);
            emitter.Position = new Vector3(pos,0);
            cue.Apply3D(listener, emitter);
            cue.Play();
            return cue;
        }

        /// <summary>
        /// Plays without returning a cue and skips the mute, sfxEnabled and disposal checks.
        /// </summary>
        public static void PlayCue(Sounds sound)
        {
            soundbank.PlayCue(cueNames[(int)sound]);
        }

        public static void Update()
        {
            engine.Update(); 
        }

        public static void Play(Cue cue)
        {
            cue.Play();
        }

        public static void Initialize()
        {
            // Paths are relative to the working directory, and the wave and sound banks need the
            // engine created first.
            engine = new AudioEngine("Content/Audio/sound.xgs");
            wavebank = new WaveBank(engine, "Content/Audio/Wave Bank.xwb");
            soundbank = new SoundBank(engine, "Content/Audio/Sound Bank.xsb");
        }

        public static void Shutdown()
        {
            // Once disposed, the sound bank makes both effect Play overloads return null through
            // IsDisposed.
            soundbank.Dispose();
            wavebank.Dispose();
            engine.Dispose();
        }
    }
}
