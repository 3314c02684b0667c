#region File Description
//-----------------------------------------------------------------------------
// SoundMixer.cs
//
// To handle the sound track playback.
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using SwarmData.Helper;
#endregion

namespace Swarm
{
    /// <summary>
    /// To handle the music for game.
    /// </summary>
    public class SoundMixer
    {
        /// <summary>
        /// The song changes only when the current cue has stopped and more than 180 seconds have
        /// passed since the last change. Before that point, a cue that ends is simply replayed.
        /// </summary>
        private float songLength = 180.0f; // estimated song length = 3 mins
        private float elapsedTime = 0.0f;
        private SoundTrack song;
        protected Cue soundBGM;

        public bool IsPlaying;

        public SoundMixer()
        {
        }

        public void Update(GameTime gameTime)
        {
            if (!IsPlaying)
            {
                return;
            }
            // Milliseconds is the truncated millisecond part of the frame span, converted here to
            // seconds.
            elapsedTime += gameTime.ElapsedGameTime.Milliseconds / 1000.0f;
            // soundBGM is dereferenced without a null check; Start assigns it in the same call
            // that sets IsPlaying.
            if (!soundBGM.IsPlaying)
            {
                // Example: if the cue stops at 150 s the same song restarts. If it stops at 190 s,
                // the timer resets and a random song is picked, which may be the same one again.
                if (elapsedTime > songLength)
                {
                    elapsedTime = 0.0f;
                    song = GetNextSong();
                }
                soundBGM = GameSound.Play(song);
            }
        }

        public void Start()
        {
            IsPlaying = true;
            
            // Pick any one to start off with (between two first)
            int r = HelperMath.Random.Next(0, 2);
            // Next(0, 2) returns 0 or 1, so only FightSong1 or FightSong3 can open the playback.
            if( r == 0)
                song = SoundTrack.FightSong1;
            else
                song = SoundTrack.FightSong3;
            
            soundBGM = GameSound.Play(song);
        }

        public void Stop()
        {
            // IsPlaying is cleared first so that Update returns early and does not restart the
            // stopped cue.
            IsPlaying = false;
            
            if(soundBGM != null)
                soundBGM.Stop(AudioStopOptions.Immediate);
        }

        private SoundTrack GetNextSong()
        {
            // Next(0, 3) returns 0, 1 or 2 with equal odds, one value for each of the three songs.
            int r = HelperMath.Random.Next(0, 3);
            if (r == 0)
                return SoundTrack.FightSong1;
            else if (r == 1)
                return SoundTrack.FightSong2;
            else
                return SoundTrack.FightSong3;
        }


    }
}
