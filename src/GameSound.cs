using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using SwarmData;
using SwarmData.Camera;

namespace Swarm
{
    /// <summary>
    /// Plays the game's sound cues by their SoundTrack names, flat or placed in 3D against the
    /// current camera, and keeps the cues it started so StopAll can silence them. The swarms' AI
    /// thread plays sounds too (a bite hurts the player), so cues are started under a lock.
    /// </summary>
    public static class GameSound
    {
        private static readonly object syncRoot = new object();
        private static readonly List<Cue> startedCues = new List<Cue>();
        private static readonly AudioListener listener = new AudioListener();

        /// <summary>
        /// Loads the XACT files that Content/Audio/XactWriter writes into the game's Content/Audio
        /// folder (paths relative to the game's folder, AppContext.BaseDirectory).
        /// </summary>
        public static void Initialize()
        {
            string folder = Path.Combine("Content", "Audio");
            FrameworkCore.SoundManager.Load(
                Path.Combine(folder, "Swarm.xgs"),
                Path.Combine(folder, "SwarmWaves.xwb"),
                Path.Combine(folder, "SwarmSounds.xsb"));
        }

        /// <summary>Plays the cue named like the track and returns it.</summary>
        public static Cue Play(SoundTrack track)
        {
            lock (syncRoot)
            {
                return Start(FrameworkCore.SoundManager.GetCue(track.ToString()));
            }
        }

        /// <summary>
        /// Plays the cue named like the track, placed at the emitter as heard from the current
        /// camera, and returns it.
        /// </summary>
        public static Cue Play3D(SoundTrack track, AudioEmitter emitter)
        {
            lock (syncRoot)
            {
                Cue cue = FrameworkCore.SoundManager.GetCue(track.ToString());
                CameraBase camera = FrameworkCore.CurrentCamera.FirstCamera;
                Matrix cameraWorld = Matrix.Invert(camera.ViewMatrix);
                listener.Position = camera.Position;
                listener.Forward = cameraWorld.Forward;
                listener.Up = cameraWorld.Up;
                cue.Apply3D(listener, emitter);
                return Start(cue);
            }
        }

        /// <summary>Stops the cue at once; a cue not yet started (null) is left alone.</summary>
        public static void Stop(Cue cue)
        {
            if (cue != null)
            {
                cue.Stop(AudioStopOptions.Immediate);
            }
        }

        /// <summary>Stops at once every cue that GameSound started.</summary>
        public static void StopAll()
        {
            lock (syncRoot)
            {
                foreach (Cue cue in startedCues)
                {
                    cue.Stop(AudioStopOptions.Immediate);
                }
                startedCues.Clear();
            }
        }

        /// <summary>Tells whether the cue is playing; a cue not yet started (null) is not.</summary>
        public static bool IsPlaying(Cue cue)
        {
            return cue != null && cue.IsPlaying;
        }

        /// <summary>Plays the cue and keeps it, dropping the kept cues that have ended.</summary>
        private static Cue Start(Cue cue)
        {
            startedCues.RemoveAll(started => !started.IsPlaying);
            cue.Play();
            startedCues.Add(cue);
            return cue;
        }
    }
}
