using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Renderer
{
    /// <summary>
    /// Loads sound effects from Content/&lt;name&gt;.wav once each and plays them. Without a usable
    /// audio device it goes silent: GetSoundEffect answers null and nothing is played.
    /// </summary>
    public static class SoundManager
    {
        private static Dictionary<string, SoundEffect> m_sounds = new Dictionary<string, SoundEffect>();
        private static bool m_bSilent;

        public static SoundEffect GetSoundEffect(string name)
        {
            if (m_bSilent)
            {
                return null;
            }
            SoundEffect sound;
            if (!m_sounds.TryGetValue(name, out sound))
            {
                try
                {
                    using (FileStream stream = File.OpenRead(Path.Combine("Content", name + ".wav")))
                    {
                        sound = SoundEffect.FromStream(stream);
                    }
                }
                catch (Exception e) when (IsAudioFailure(e))
                {
                    m_bSilent = true;
                    return null;
                }
                m_sounds.Add(name, sound);
            }
            return sound;
        }

        /// <summary>
        /// Plays the sound now, with the arguments of SoundEffect.Play: volume (clamped to 0..1),
        /// pitch and pan (each clamped to -1..1).
        /// </summary>
        public static void AddSoundToPlay(SoundEffect sound, float volume, float pitch = 0, float pan = 0)
        {
            if (sound == null || m_bSilent)
            {
                return;
            }
            try
            {
                sound.Play(MathHelper.Clamp(volume, 0, 1), MathHelper.Clamp(pitch, -1, 1), MathHelper.Clamp(pan, -1, 1));
            }
            catch (Exception e) when (IsAudioFailure(e))
            {
                m_bSilent = true;
            }
        }

        private static bool IsAudioFailure(Exception e)
        {
            return e is NoAudioHardwareException || e is TypeInitializationException || e is DllNotFoundException;
        }
    }
}
