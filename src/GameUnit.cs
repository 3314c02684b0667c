using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using SwarmData;

namespace Swarm
{
    /// <summary>
    /// A unit of a level that carries weapons: weapon fire can hit it, and it fires its own
    /// weapon. Sounds of the unit and of its weapon are placed at its Emitter, which follows it.
    /// </summary>
    public abstract class GameUnit : GameSceneNode
    {
        private readonly AudioEmitter emitter = new AudioEmitter();

        /// <summary>Where the unit's sounds come from.</summary>
        public AudioEmitter Emitter
        {
            get { return emitter; }
        }

        /// <summary>
        /// Called when the fire of attacker's weapon hits this unit.
        /// </summary>
        public abstract void ActionHit(GameUnit attacker);

        /// <summary>
        /// Fires the unit's current weapon once. GameWeapon calls it again for each further shot
        /// of a burst.
        /// </summary>
        public abstract void WeaponFire();

        /// <summary>
        /// Keeps the emitter on the unit.
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            emitter.Position = Position;
            emitter.Forward = Direction;
            emitter.Up = Up;

            base.OnUpdate(gameTime);
        }
    }
}
