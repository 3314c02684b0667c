/*
 * Holds one serializable record of settings, achievement flags, weapon unlocks, running totals and
 * per-level high scores, all as plain public fields with no logic.
 */
using System;

namespace Swarm
{
    /// <summary>
    /// Being a struct, each assignment copies every field, so changing a copy leaves the original
    /// as it was; default(Scores) has zero volume levels, all flags false and all counts zero.
    /// </summary>
    [Serializable]
    public struct Scores
    {
        public float VoiceLevel;
        public float SFXLevel;
        public float MusicLevel;
        public bool InvertY;
        public int Difficulty;

        public bool Kill10000Bugs;
        public bool JumpOn100Bugs;
        public bool Get50XCombo;
        public bool Get100XCombo;
        public bool Score1000000Points;
        public bool CompleteAllLevels;

        public bool BugSprayUnlocked;
        public bool M4Unlocked;
        public bool ShotgunUnlocked;
        public bool SMGUnlocked;
        public bool SniperUnlocked;
        public bool RocketLauncherUnlocked;
        public bool MiniGunUnlocked;
        public bool HammerHeadUnlocked;

        public int TotalBugsKilled;
        public int TotalBugsJumpedOn;
        public int ExtraLives;
        public int LevelsCompleted;

        /// <summary>
        /// There are sixteen separate fields rather than an array, so each level's best score is
        /// reached by its own name.
        /// </summary>
        public long LevelHighScores1;
        public long LevelHighScores2;
        public long LevelHighScores3;
        public long LevelHighScores4;
        public long LevelHighScores5;
        public long LevelHighScores6;
        public long LevelHighScores7;
        public long LevelHighScores8;
        public long LevelHighScores9;
        public long LevelHighScores10;
        public long LevelHighScores11;
        public long LevelHighScores12;
        public long LevelHighScores13;
        public long LevelHighScores14;
        public long LevelHighScores15;
        public long LevelHighScores16;

        public long TotalHighScore;
    }
}
