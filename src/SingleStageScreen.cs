/*
 * Runs the end-of-mission logic for one stage on each CheckMission call. The failure and clear
 * flags latch once set, and failure is tested first. The missionCompleted flag makes the one-time
 * steps (hiding the HUD, lowering volumes, ending each player's mission and exiting the screen)
 * run only once. Later calls run a timer that shows the result sprite and resets shared game
 * values after MissionResultVisibleTime. Level 17 is handled apart: its music keeps playing, no
 * clear track plays, and it sets Level16Complete instead of exiting.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.Screen;
using System;

namespace Swarm
{
    public class SingleStageScreen : BaseStageScreen
    {
        private bool missionCompleted;

        /// <summary>
        /// Each new stage starts with both flags false and health at the full value of 1.
        /// </summary>
        public SingleStageScreen()
        {
            IsMissionClear = false;
            IsMissionFailed = false;
            SwarmGame.CurrentHealth = 1f;
        }

        protected override void CheckMission(GameTime gameTime)
        {
            // Once failed, the level is not asked again, and the clear test below is skipped, so
            // failure wins over clear.
            if (!IsMissionFailed)
            {
                IsMissionFailed = GameLevel.IsMissionFailed();
            }

            if (!IsMissionFailed && !IsMissionClear)
            {
                IsMissionClear = gameLevel.IsMissionClear();
            }

            if (IsMissionClear)
            {
                if (!missionCompleted)
                {
                    // Set before the one-time steps so they never repeat on later frames.
                    missionCompleted = true;

                    SetVisibleHud(false);

                    // Every category is set to 80% of its stored level; the default category uses
                    // a fixed 0.8.
                    SwarmData.FrameworkCore.SoundManager.SetVolume(SoundCategory.Default.ToString(), 0.8f);
                    SwarmData.FrameworkCore.SoundManager.SetVolume(SoundCategory.Effect.ToString(), SwarmGame.scores.SFXLevel * 0.8f);
                    SwarmData.FrameworkCore.SoundManager.SetVolume(SoundCategory.Music.ToString(), SwarmGame.scores.MusicLevel * 0.8f);
                    SwarmData.FrameworkCore.SoundManager.SetVolume(SoundCategory.Voices.ToString(), SwarmGame.scores.VoiceLevel * 0.8f);

                    // Level 17 keeps the current mixer running and plays no clear track.
                    if (SwarmGame.CurrentLevel != 17)
                    {
                        soundMixer.Stop();
                    }

                    if (SwarmGame.CurrentLevel != 17)
                    {
                        GameSound.Play(SoundTrack.MissionClear);
                    }

                    for (int i = 0; i < GameLevel.PlayerCountInLevel; i++)
                    {
                        GamePlayer player = GameLevel.GetPlayerInLevel(i);
                        player.MissionEnd("");
                    }
                    if (SwarmGame.CurrentLevel == 17)
                    {
                        SwarmGame.Level16Complete = true;
                    }
                    else
                    {
                        ExitScreen();
                    }
                }

                // Runs on every call after the one-time block, so Level16Complete is set again
                // each frame on level 17.
                if (SwarmGame.CurrentLevel == 17)
                {
                    SwarmGame.Level16Complete = true;
                }
                else
                {
                    // The timer grows until it passes MissionResultVisibleTime. From then on, each
                    // call shows the clear sprite, resets the map, reticle and item counts, and
                    // returns.
                    if (missionResultElapsedTime > MissionResultVisibleTime)
                    {
                        spriteObjMissionClear.Visible = true;
                        SwarmGame.Map.Reset();
                        SwarmGame.Map.Active = false;
                        SwarmGame.Reticles.Active = false;
                        SwarmGame.GreenCows = 0;
                        SwarmGame.Shields = 0;
                        SwarmGame.TickTocks = 0;
                        return;
                    }
                    else if (missionResultElapsedTime < MissionResultVisibleTime)
                    {
                        missionResultElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                    // Hidden until the timer has passed.
                    spriteObjMissionClear.Visible = false;
                }
            }
            else if (IsMissionFailed)
            {
                if (!missionCompleted)
                {
                    missionCompleted = true;

                    SetVisibleHud(false);

                    SwarmData.FrameworkCore.SoundManager.SetVolume(SoundCategory.Default.ToString(), 0.8f);
                    SwarmData.FrameworkCore.SoundManager.SetVolume(SoundCategory.Effect.ToString(), SwarmGame.scores.SFXLevel * 0.8f);
                    SwarmData.FrameworkCore.SoundManager.SetVolume(SoundCategory.Music.ToString(), SwarmGame.scores.MusicLevel * 0.8f);
                    SwarmData.FrameworkCore.SoundManager.SetVolume(SoundCategory.Voices.ToString(), SwarmGame.scores.VoiceLevel * 0.8f);

                    soundMixer.Stop();
                    GameSound.Play(SoundTrack.MissionFail);

                    for (int i = 0; i < GameLevel.PlayerCountInLevel; i++)
                    {
                        GamePlayer player = GameLevel.GetPlayerInLevel(i);
                        player.MissionEnd("");
                    }

                    // Failure always returns to the main menu, with an 8-second transition so the
                    // fail result can be shown.
                    NextScreen = new MainMenuScreen();
                    TransitionOffTime = TimeSpan.FromSeconds(8);
                    ExitScreen();
                }

                if (missionResultElapsedTime > MissionResultVisibleTime)
                {
                    spriteObjMissionFailed.Visible = true;

                    SwarmGame.Map.Reset();
                    SwarmGame.Map.Active = false;
                    SwarmGame.Reticles.Active = false;
                    SwarmGame.GreenCows = 0;
                    SwarmGame.Shields = 0;
                    SwarmGame.TickTocks = 0;
                    return;
                }
                else if (missionResultElapsedTime < MissionResultVisibleTime)
                {
                    missionResultElapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }

                spriteObjMissionFailed.Visible = false;
            }
        }
    }
}
