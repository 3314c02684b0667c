using System;

namespace Swarm
{
    /// <summary>Lists all possible high score types.</summary>
    public enum GamePlayTypeId {
        /// <summary>Unknown high score type.</summary>
        Unknown = 0,

        /// <summary>Stage clear high score type.</summary>
        StageClear = 1,

        /// <summary>Versus high score type.</summary>
        Versus = 2
    }

    /// <summary>Lists the available instancing techniques.</summary>
    public enum InstancingTechnique
    {
        /// <summary>
        /// Use instancing with instance data uploaded to a vertex buffer,
        /// and with the instance data fetched recieved by the shader through
        /// the vfetch syntax
        /// </summary>
        VFetchInstancing = 0,

        /// <summary>
        /// No instancing; each instance is a separate draw call
        /// </summary>
        NoInstancing,

        /// <summary>
        /// No instancing and no state batching; each instance requires
        /// a separate draw call and also separate effect/parameter changes
        /// </summary>
        NoInstancingOrStateBatching
    }

    ///<summary>Is the delegate that gets called when highscores change.</summary>
    ///<param name="sender">The HighScoreComponent. Never null.</param>
    ///<param name="highestScore">The current highest score for a user and game play type.</param>
    public delegate void HighscoresChanged(HighscoreComponent sender, Highscore highestScore);

    /// <summary>Used to lookup particle parameters for the<see cref="ParticleManager"/>.</summary>
    public enum ParticleType
    {
        /// <summary>No particle effect.</summary>
        None = 0,

        /// <summary>Creates smoke that lifts away from the person.</summary>
        EnvironmentSmoke,

        /// <summary>Creates embers and smoke slightly lifting from the ground.</summary>
        EnvironmentFire,

        /// <summary>Creates explosion for destroyed light mech. Part1.</summary>
        DestroyLightMech1,

        /// <summary>Creates explosion for destroyed light mech. Part2.</summary>
        DestroyLightMech2,

        /// <summary>Creates explosion for destroyed heavy mech. Part1.</summary>
        DestroyHeavyMech1,

        /// <summary>Creates explosion for destroyed heavy mech. Part2.</summary>
        DestroyHeavyMech2,

        /// <summary>Creates explosion for destroyed tank. Part1.</summary>
        DestroyTank1,

        /// <summary>Creates explosion for destroyed tank. Part2.</summary>
        DestroyTank2,

        /// <summary>Creates explosion for destroyed tank. Part3.</summary>
        DestroyTank3,

        /// <summary>Muzzle flash for using the light machine.</summary>
        PlayerMachineGunFire,

        /// <summary>Enemy hit by light machine gun fire.</summary>
        PlayerMachineGunUnitHit,

        /// <summary>Environment hit by light machine gun fire.</summary>
        PlayerMachineGunWorldHit,

        /// <summary>Displays an ammo belt being loaded into the weapon.</summary>
        PlayerMachineGunReload,

        /// <summary>Muzzle flash for using the shotgun.</summary>
        PlayerShotgunFire,

        /// <summary>Enemy hit by shotgun fire.</summary>
        PlayerShotgunUnitHit,

        /// <summary>Environment hit by shotgun fire.</summary>
        PlayerShotgunWorldHit,

        /// <summary>Muzzle flash for using the handgun.</summary>
        PlayerHandgunFire,

        /// <summary>Enemy hit by handgun fire.</summary>
        PlayerHandgunUnitHit,

        /// <summary>Environment hit by handgun fire.</summary>
        PlayerHandgunWorldHit,

        /// <summary>Displays a magazine eject during reload with a handgun.</summary>
        PlayerHandgunReload,

        /// <summary>Muzzle flash for enemy gun mount.</summary>
        EnemyGunFire,

        /// <summary>Player hit by enemy gun mount.</summary>
        EnemyGunUnitHit,

        /// <summary>Environment hit by enemy gun mount.</summary>
        EnemyGunWorldHit,

        /// <summary>Muzzle flash for enemy cannon mount.</summary>
        EnemyCannonFire,

        /// <summary>Player hit by enemy cannon mount.</summary>
        EnemyCannonUnitHit,

        /// <summary>Environment hit by enemy cannon mount.</summary>
        EnemyCannonWorldHit,

        /// <summary>Player hit by enemy close combat attack.</summary>
        EnemyMeleeUnitHit,

        /// <summary>Creates jet stream effect while the boosters are on.</summary>
        BoosterOn,

        /// <summary>Creates fire on the boosters prior to liftoff.</summary>
        BoosterPrepare,

        /// <summary>Creates fire on the ground right after liftoff.</summary>
        BoosterGround,

        /// <summary>Creates streams from the spray canister.</summary>
        BugSpray,

        /// <summary>Creates explosion for destroyed heavy mech in aliens part1.</summary>
        DestroyHeavyMech1Alien,

        /// <summary>Creates explosion for destroyed tank in aliens part3.</summary>
        DestroyTank3Alien,

        /// <summary>Used for initialization purposes.</summary>
        Count
    }

    /// <summary>Determines the projectile used by the pilot weapon.</summary>
    public enum ProjectileTypes
    {
        /// <summary>Missile projectile.</summary>
        Missle = 0,

        /// <summary>Hammerhead machine gun.</summary>
        Hammerhead = 1,

        /// <summary>Bug spray gun.</summary>
        BugSpray = 2,

        /// <summary>Game controlled projectile.</summary>
        Raptor = 3,

        /// <summary>No projectile.</summary>
        None = 4,
    }

    /// <summary>Determines the active reticle from a pilot's weapon.</summary>
    public enum ReticleType
    {
        /// <summary>No reticle.</summary>
        None = 0,

        /// <summary>Pilot's sniper rifle.</summary>
        SniperScope = 1,

        /// <summary>Coming soon.</summary>
        SMGScope = 2,

        /// <summary>Coming soon.</summary>
        Sniper = 3,

        /// <summary>Pilot's bug spray.</summary>
        BugSpray = 4,

        /// <summary>Pilot's M4 sub machine gun.</summary>
        M4 = 5,

        /// <summary>Pilot's hammerhead lmg.</summary>
        HammerHead = 6,

        /// <summary>Mounted light machine gun.</summary>
        MiniGun = 7,

        /// <summary>Mounted rocket launcher.</summary>
        RocketLauncher = 8,

        /// <summary>Pilot's Model 870 shotgun.</summary>
        ShotGun = 9,

        /// <summary>Pilot's M12 hand gun.</summary>
        SMG = 10
    }

    ///<summary>Lists all possible usable items in the game.</summary>
    public enum ItemType
    {
        ///<summary>List hold, shouldn't happen, for error checking.</summary>
        Unknown = 0,

        ///<summary>Item that restores pilot health.</summary>
        RemedyBox = 1,

        ///<summary>Item that restores pilot ammunition.</summary>
        MagazineBox = 2,

        ///<summary>Item that is collected when a gernade explodes.</summary>
        Energy = 3,

        ///<summary>Item to restore the pilot's shield.</summary>
        Shield = 4,

        ///<summary>Item useful in time trial mode.</summary>
        TickTock = 5
    }

    /// <summary>Lists which options are selectable.</summary>
    enum OptionsState {
        /// <summary>Music volume options.</summary>
        Music = 0, 

        /// <summary>Sound effects volume options.</summary>
        SFX = 1,

        /// <summary>Voice volume options.</summary>
        Voices = 2,

        /// <summary>Invert control pad up and down options.</summary>
        Invert = 3,

        /// <summary>Game play difficulty option.</summary>
        Difficulty = 4
    };

    /// <summary>Lists which options are selectable. (No game play difficulty option)</summary>
    enum OptionsState2 {
        /// <summary>Music volume options.</summary>
        Music = 0,

        /// <summary>Sound effects volume options.</summary>
        SFX = 1,

        /// <summary>Invert control pad up and down options.</summary>
        Invert = 2
    };

    /// <summary>Lists the kinds of decals.</summary>
    public enum DecalType
    {
        /// <summary>Damage from weaponry.</summary>
        BulletHole,

        /// <summary>Aftermath of bugs being crushed.</summary>
        BugSplat,

        /// <summary>Fire damage or other environmental.</summary>
        Damage,

        /// <summary>Damage decals for pools of water.</summary>
        Pool,
    }

    /// <summary>Lists the actions that can be taken with a controller or keyboard.</summary>
    public enum GameKey
    {
		/// <summary>Move pilot forward.</summary>
        MoveForward = 0,

        /// <summary>Move pilot backward.</summary>
        MoveBackward,

        /// <summary>Move pilot left (strafe).</summary>
        MoveLeft,

        /// <summary>Move pilot right (strafe).</summary>
        MoveRight,

        /// <summary>Rotate pilot left.</summary>
        TurnLeft,

        /// <summary>Rotate pilot right.</summary>
        TurnRight,

        /// <summary>Rotate pilot's look upward.</summary>
        LookUp,

        /// <summary>Rotate pilot's look downward.</summary>
        LookDown,

        /// <summary>Fire current selected weapon.</summary>
        WeaponFire,

        /// <summary>Reload current selected weapon.</summary>
        WeaponReload,

        /// <summary>Change current selected weapon.</summary>
        WeaponChange,

        /// <summary>Immediately increases pilot speed.</summary>
        Booster,

        /// <summary>Decreases damage to pilot over short period.</summary>
        Shield,

        /// <summary>Gains more time during time trial.</summary>
        TickTock,

        /// <summary>Combined with LookUp or LookDown to rotate the pilot 180 degress.</summary>
        QuickRotate,

        /// <summary>Zooms once into the current scope.</summary>
        SniperScope,

        /// <summary>Zooms into and out of the mini map.</summary>
        MapZoom,

        /// <summary>Applies a jetpack action to the pilot.</summary>
        Jump,

        /// <summary>Negative jetpack/gravity action to pilot.</summary>
        Crouch,

        /// <summary>Disables jump and crouch action.</summary>
        Stand,

		/// <summary>Used to determine array size.</summary>
        Count
    }


}
