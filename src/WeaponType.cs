/*
 * Lists weapons starting at Unknown (0), so an unset WeaponType reads as Unknown; ShotGun (17) is
 * last and there is no Count.
 */
namespace Swarm
{
    public enum WeaponType
    {
        Unknown,
        CameleerGun,
        MaomingGun,
        DuskmasCannon,
        HammerCannon,
        TigerCannon,
        PhantomMelee,
        PlayerMachineGun,
        PlayerHandgun,
        PlayerShotgun,
        BugSpray,
        Sniper,
        HammerHead,
        M4,
        MiniGun,
        RocketLauncher,
        SMG,
        ShotGun
    }
}
