using Microsoft.Xna.Framework.Audio;

namespace SwarmData
{
    /// <summary>
    /// Owns the XACT audio engine with its wave bank and sound bank: loads them, hands out their
    /// cues, sets the volume of a sound category and lets the engine do its work each frame.
    /// </summary>
    public class SoundManager
    {
        private AudioEngine audioEngine;
        private SoundBank soundBank;

        /// <summary>
        /// Loads the XACT global settings, the in-memory wave bank and the sound bank. MonoGame opens
        /// them through TitleContainer, so each path is relative to the game's folder.
        /// </summary>
        public void Load(string settingsFile, string waveBankFile, string soundBankFile)
        {
            audioEngine = new AudioEngine(settingsFile);
            // The audio engine keeps the wave bank; the sound bank finds it there by its name.
            new WaveBank(audioEngine, waveBankFile);
            soundBank = new SoundBank(audioEngine, soundBankFile);
        }

        /// <summary>Returns a new cue of the sound bank, prepared and not yet played.</summary>
        public Cue GetCue(string name)
        {
            return soundBank.GetCue(name);
        }

        /// <summary>Sets the volume of the XACT category with that name (1 is full volume).</summary>
        public void SetVolume(string category, float volume)
        {
            audioEngine.GetCategory(category).SetVolume(volume);
        }

        /// <summary>
        /// Lets the audio engine update its cues. There is no audio engine until the game has
        /// loaded its banks (Load), and so nothing to update.
        /// </summary>
        public void Update()
        {
            if (audioEngine != null)
            {
                audioEngine.Update();
            }
        }
    }
}
