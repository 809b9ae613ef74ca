using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Managers
{
    /// <summary>
    /// Plays the machines' and menus' sounds by name, one instance per sound.
    /// </summary>
    public static class SoundManager
    {
        const int DefaultVolume = 100;

        static Game game;
        internal static Dictionary<string, SoundEffectInstance> Sounds = new Dictionary<string, SoundEffectInstance>();

        public static void Initialize(Game theGame)
        {
            game = theGame;
            Sounds.Clear();
        }

        public static void AddSound(string asset, string name)
        {
            AddSound(asset, name, DefaultVolume);
        }

        /// <summary>
        /// The volume is in percent of full.
        /// </summary>
        public static void AddSound(string asset, string name, int volume)
        {
            SoundEffectInstance sound = game.Content.Load<SoundEffect>(asset).CreateInstance();
            sound.Volume = volume / 100.0f;
            Sounds[name] = sound;
        }

        /// <summary>
        /// Plays the sound from its start, stopping it first if it is already playing.
        /// </summary>
        public static void PlaySound(string name)
        {
            Sounds[name].Stop();
            Sounds[name].Play();
        }

        public static void StopSound(string name)
        {
            Sounds[name].Stop();
        }

        public static void StopAll()
        {
            foreach (SoundEffectInstance sound in Sounds.Values)
                sound.Stop();
        }

        public static void Shutdown()
        {
            StopAll();
        }
    }
}
