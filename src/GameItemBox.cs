using Microsoft.Xna.Framework;
using SwarmData;
using SwarmData.GameObject;
using SwarmData.Render;

namespace Swarm
{
    /// <summary>
    /// A pickup lying in the level (health, ammo, green cow, shield or tick-tock, by its
    /// ItemBoxSpec). When the player comes within its radius it is collected: its effect is
    /// applied, the HUD names it, and it disappears from the level and the radar.
    /// </summary>
    public class GameItemBox : GameSceneNode
    {
        /// <summary>Seconds the HUD names a collected item.</summary>
        private const float PickupMessageTime = 2f;

        private readonly ItemBoxSpec specData;
        private GameModel model;

        /// <summary>
        /// Creates the item of spec at position; LoadContent loads its model.
        /// </summary>
        public GameItemBox(ItemBoxSpec spec, Vector3 position)
        {
            specData = spec;
            Position = position;
        }

        public ItemBoxSpec SpecData
        {
            get { return specData; }
        }

        /// <summary>
        /// Loads the item's model and places it (scaled, turned by the spec's Rotation in degrees
        /// and moved by its Offset).
        /// </summary>
        public void LoadContent()
        {
            model = new GameModel(specData.ModelFilePath);
            model.WorldTransform = Matrix.CreateScale(specData.Scale) * GameWorld.Rotation(specData.Rotation) *
                Matrix.CreateTranslation(Position + specData.Offset);
        }

        /// <summary>
        /// Applies the item to the game for player and takes it out of the level. Returns the
        /// name the HUD shows.
        /// </summary>
        public string Collect(GamePlayer player)
        {
            string message = string.Empty;
            switch (specData.Type)
            {
                case ItemType.RemedyBox:
                    SwarmGame.Health.AdjustHealth(specData.RecoveryLife, false, 0);
                    message = "HEALTH";
                    break;
                case ItemType.MagazineBox:
                    player.CurrentWeapon.RemainAmmo += specData.RecoveryBullet;
                    message = "AMMO";
                    break;
                case ItemType.Energy:
                    SwarmGame.GreenCows++;
                    message = "GREEN COW";
                    break;
                case ItemType.Shield:
                    SwarmGame.Shields++;
                    message = "SHIELD";
                    break;
                case ItemType.TickTock:
                    SwarmGame.TickTocks++;
                    message = "TICK TOCK";
                    break;
            }

            Visible = false;
            Enabled = false;
            return message;
        }

        /// <summary>
        /// Collects the item when the player's feet come within its radius (on the ground plan).
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            GamePlayer player = SwarmGame.SinglePlayer;
            Vector2 offset = new Vector2(player.Position.X - Position.X, player.Position.Z - Position.Z);

            if (Visible && offset.Length() < specData.ModelRadius)
            {
                GameSound.Play(SoundTrack.Select);
                SwarmGame.CurrentStage.DisplayPickup((int)SwarmGame.GamePadUsed, Collect(player), PickupMessageTime);
            }

            base.OnUpdate(gameTime);
        }

        protected override void OnDraw(RenderTracer renderTracer)
        {
            model.Draw(renderTracer);
            base.OnDraw(renderTracer);
        }
    }
}
