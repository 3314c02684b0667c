using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SwarmData;
using SwarmData.Camera;
using SwarmData.Collision;
using SwarmData.Input;

namespace Swarm
{
    /// <summary>
    /// The player: walks, turns, looks, jumps and crouches on the ground (Y = 0), is stopped by
    /// the buildings, fires, reloads and changes its weapons, uses shields and tick-tocks, and
    /// drives the follow camera. Each frame it tells the rest of the game (the bug AI, the HUD)
    /// where it is, where it goes and where it fires. Input comes from the keyboard and the pad
    /// of SwarmGame.GamePadUsed, as the GameKey actions.
    /// </summary>
    public class GamePlayer : GameUnit
    {
        /// <summary>The look pitch stays within this angle up or down.</summary>
        private const float LookLimit = 1.4f;

        /// <summary>Speed of the 180 degree quick rotation, in radians per second.</summary>
        private const float QuickRotateSpeed = MathHelper.TwoPi;

        /// <summary>
        /// The ground the player may walk: the area the bugs live in (SwarmAI kills a bug that
        /// leaves it).
        /// </summary>
        private const float WorldLimitX = 2330f;
        private const float WorldLimitZ = 1900f;

        /// <summary>Keys of the GameKey actions (Stand is the release of Crouch).</summary>
        private static readonly Keys[] actionKeys = new Keys[]
        {
            Keys.W, Keys.S, Keys.A, Keys.D, Keys.Left, Keys.Right, Keys.Up, Keys.Down,
            Keys.LeftControl, Keys.R, Keys.Tab, Keys.LeftShift, Keys.F, Keys.T, Keys.V, Keys.Z,
            Keys.M, Keys.Space, Keys.C, Keys.C,
        };

        /// <summary>
        /// Pad buttons of the GameKey actions; moving, turning and looking also follow the sticks.
        /// </summary>
        private static readonly Buttons[] actionButtons = new Buttons[]
        {
            Buttons.None, Buttons.None, Buttons.None, Buttons.None, Buttons.None, Buttons.None,
            Buttons.None, Buttons.None, Buttons.RightTrigger, Buttons.X, Buttons.Y, Buttons.LeftStick,
            Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.RightStick, Buttons.LeftTrigger,
            Buttons.DPadUp, Buttons.A, Buttons.B, Buttons.B,
        };

        private readonly GamePlayerSpec specData;
        private readonly GameLevel level;
        private readonly GameWeapon[] weapons;
        private int currentWeaponIndex;

        private Vector3 position;
        private float yaw;
        private float pitch;
        private float verticalSpeed;
        private bool onGround = true;
        private bool missionEnded;
        private InputComponent input;

        /// <summary>
        /// Creates the player of level from its spec, standing at spawnPoint and facing
        /// spawnAngle degrees (0 looks along -Z, growing to the left), with the weapons of the
        /// spec; it holds the weapon SwarmGame.CurrentWeapon names.
        /// </summary>
        public GamePlayer(GamePlayerSpec spec, GameLevel level, Vector3 spawnPoint, float spawnAngle)
        {
            specData = spec;
            this.level = level;
            Life = spec.Life;

            position = spawnPoint;
            position.Y = 0f;
            yaw = MathHelper.ToRadians(spawnAngle);

            weapons = new GameWeapon[spec.WeaponSpecFilePathList.Count];
            for (int i = 0; i < weapons.Length; i++)
            {
                GameWeaponSpec weaponSpec = (GameWeaponSpec)GameDataSpecManager.Load(spec.WeaponSpecFilePathList[i], typeof(GameWeaponSpec));
                weapons[i] = new GameWeapon(weaponSpec);
            }

            currentWeaponIndex = SwarmGame.CurrentWeapon;
            CurrentWeapon.AttachOwner(this);

            PlaceUnit();
            SwarmGame.PlayerPosition = position;
            SwarmGame.PlayerRotation = yaw;
        }

        /// <summary>Lives left; the mission fails at 0 (Health sets it when the player dies).</summary>
        public int Life { get; set; }

        /// <summary>The weapon in hand.</summary>
        public GameWeapon CurrentWeapon
        {
            get { return weapons[currentWeaponIndex]; }
        }

        public GamePlayerSpec SpecData
        {
            get { return specData; }
        }

        /// <summary>
        /// Ends the player's part in the mission: controls and fire stop. A message, if any, is
        /// shown on the HUD.
        /// </summary>
        public void MissionEnd(string message)
        {
            missionEnded = true;
            CurrentWeapon.StopFireSound();
            SwarmGame.FiringDirection = Vector3.Zero;
            SwarmGame.WalkingDirection = Vector3.Zero;

            if (message.Length > 0)
            {
                SwarmGame.CurrentStage.DisplayPickup((int)SwarmGame.GamePadUsed, message, 3f);
            }
        }

        /// <summary>
        /// Weapon fire hit the player: it costs one point of health.
        /// </summary>
        public override void ActionHit(GameUnit attacker)
        {
            SwarmGame.Health.AdjustHealth(-1f, false, 0);
        }

        /// <summary>
        /// Fires the weapon in hand from the camera, where the view (and the reticle) points.
        /// </summary>
        public override void WeaponFire()
        {
            CameraBase camera = FrameworkCore.CurrentCamera.FirstCamera;
            Vector3 direction = Matrix.Invert(camera.ViewMatrix).Forward;
            CollisionLayer targetLayer = level.CollisionLayerTarget;
            CollisionLayer worldLayer = level.CollisionLayerHitWorld;

            CurrentWeapon.Fire(camera.Position, direction, specData.FireDistance, ref targetLayer, ref worldLayer,
                null, null, SwarmGame.WalkingDirection);
        }

        /// <summary>
        /// Puts weapon number index of the weapon selector in hand.
        /// </summary>
        public void ChangeWeapon(int index)
        {
            if (index == currentWeaponIndex)
            {
                return;
            }

            CurrentWeapon.StopFireSound();
            CurrentWeapon.StopReloadSound();
            CurrentWeapon.DetachOwner();

            currentWeaponIndex = index;
            CurrentWeapon.AttachOwner(this);
            CurrentWeapon.LoadWeapon();
        }

        /// <summary>
        /// Nothing of the player moves while the game is paused; the weapon selector updates the
        /// weapon in hand itself while it is open.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (SwarmGame.PauseGame || SwarmGame.PauseGame2)
            {
                return;
            }

            base.Update(gameTime);
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            input = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            Vector3 walked = Vector3.Zero;
            bool firing = false;

            if (!missionEnded && Life > 0)
            {
                Look(elapsed);
                walked = Walk(elapsed);
                JumpAndCrouch(elapsed);
                firing = UseWeapon();
                UseItems();

                if (IsStroke(GameKey.SniperScope))
                {
                    SwarmGame.Reticles.ToggleScope();
                }

                if (IsStroke(GameKey.MapZoom))
                {
                    SwarmGame.MapZoomed = !SwarmGame.MapZoomed;
                }

                if (IsStroke(GameKey.WeaponChange))
                {
                    OpenWeaponSelector();
                }
            }

            PlaceUnit();

            Matrix look = Matrix.CreateRotationX(pitch) * Matrix.CreateRotationY(yaw);
            FollowCamera camera = FrameworkCore.CurrentCamera.FirstCamera as FollowCamera;
            if (camera != null)
            {
                camera.SetFollowTarget(look * Matrix.CreateTranslation(position + Vector3.Up * (specData.EyeHeight - SwarmGame.CrouchPosition)));
            }

            SwarmGame.PlayerPosition = position;
            SwarmGame.PlayerRotation = yaw;
            SwarmGame.PlayerVelocity = elapsed > 0f ? (walked + Vector3.Up * verticalSpeed * elapsed) / elapsed : Vector3.Zero;
            SwarmGame.WalkingDirection = walked;
            SwarmGame.LookingDirection = look.Forward;
            SwarmGame.FiringDirection = firing ? look.Forward : Vector3.Zero;
            SwarmGame.CurrentAmmo = CurrentWeapon.CurrentAmmo;

            base.OnUpdate(gameTime);
        }

        /// <summary>
        /// Turns and looks (keys or the right stick, slowed by the scope, up and down swapped by
        /// the Invert Y option), and runs the quick rotation.
        /// </summary>
        private void Look(float elapsed)
        {
            GamePadState pad = input.GamePadState;

            float turn = Axis(GameKey.TurnLeft, GameKey.TurnRight) - pad.ThumbSticks.Right.X;
            float lookUp = Axis(GameKey.LookUp, GameKey.LookDown) + pad.ThumbSticks.Right.Y;
            if (SwarmGame.scores.InvertY)
            {
                lookUp = -lookUp;
            }

            float speed = SwarmGame.Reticles.CameraSpeed * elapsed;
            yaw += MathHelper.Clamp(turn, -1f, 1f) * specData.TurnSpeed * speed;
            pitch = MathHelper.Clamp(pitch + MathHelper.Clamp(lookUp, -1f, 1f) * specData.LookSpeed * speed, -LookLimit, LookLimit);

            if (IsStroke(GameKey.QuickRotate) && SwarmGame.QuickRotate <= 0f)
            {
                SwarmGame.QuickRotate = MathHelper.Pi;
            }

            if (SwarmGame.QuickRotate > 0f)
            {
                float step = Math.Min(SwarmGame.QuickRotate, QuickRotateSpeed * elapsed);
                yaw += step;
                SwarmGame.QuickRotate -= step;
            }
        }

        /// <summary>
        /// Walks and strafes (keys or the left stick, faster with the booster). A building in the
        /// way pushes the player back out instead. Returns the move made.
        /// </summary>
        private Vector3 Walk(float elapsed)
        {
            GamePadState pad = input.GamePadState;

            Vector2 move = new Vector2(
                Axis(GameKey.MoveRight, GameKey.MoveLeft) + pad.ThumbSticks.Left.X,
                Axis(GameKey.MoveForward, GameKey.MoveBackward) + pad.ThumbSticks.Left.Y);
            if (move.LengthSquared() > 1f)
            {
                move.Normalize();
            }

            float speed = specData.MoveSpeed * elapsed;
            if (IsDown(GameKey.Booster))
            {
                speed *= specData.BoosterFactor;
            }

            Matrix heading = Matrix.CreateRotationY(yaw);
            Vector3 step = (heading.Forward * move.Y + heading.Right * move.X) * speed;
            Vector3 next = position + step;

            Vector3 repel;
            if (SwarmGame.BuildingsPhysicsReady &&
                !SwarmGame.BuildingsPhysics.CollisionTest(next + Vector3.Up * specData.CollisionRadius, specData.CollisionRadius, out repel))
            {
                repel.Y = 0f;
                next = position + repel * step.Length();
            }

            next.X = MathHelper.Clamp(next.X, -WorldLimitX, WorldLimitX);
            next.Z = MathHelper.Clamp(next.Z, -WorldLimitZ, WorldLimitZ);

            Vector3 walked = next - position;
            walked.Y = 0f;
            position.X = next.X;
            position.Z = next.Z;
            return walked;
        }

        /// <summary>
        /// Jumps off the ground and falls back to it, squashing any bug landed on; crouches while
        /// the crouch action is held and stands up when it is let go.
        /// </summary>
        private void JumpAndCrouch(float elapsed)
        {
            if (onGround && IsStroke(GameKey.Jump))
            {
                onGround = false;
                verticalSpeed = specData.JumpSpeed;
            }

            if (!onGround)
            {
                verticalSpeed -= specData.Gravity * elapsed;
                position.Y += verticalSpeed * elapsed;
                if (position.Y <= 0f)
                {
                    position.Y = 0f;
                    verticalSpeed = 0f;
                    onGround = true;
                    SquashBugs();
                }
            }

            SwarmGame.IsCroching = IsDown(GameKey.Crouch);
            if (SwarmGame.IsCroching)
            {
                SwarmGame.CrouchPosition = Math.Min(SwarmGame.CrouchAmount, SwarmGame.CrouchPosition + SwarmGame.CrouchIncrement);
            }
            else
            {
                SwarmGame.CrouchPosition = Math.Max(0f, SwarmGame.CrouchPosition - SwarmGame.CrouchIncrement);
            }
        }

        /// <summary>
        /// Kills the live bugs under the player's feet after a jump; each counts as a kill and as a
        /// bug jumped on.
        /// </summary>
        private void SquashBugs()
        {
            SwarmGroups groups = level.SwarmManager.swarmGroups;
            int cellX = (int)Math.Round(position.X / 100f) + 30;
            int cellZ = (int)Math.Round(position.Z / 100f) + 30;

            for (int i = cellX - 1; i <= cellX + 1; i++)
            {
                for (int j = cellZ - 1; j <= cellZ + 1; j++)
                {
                    if (i < 0 || i > 59 || j < 0 || j > 59)
                    {
                        continue;
                    }

                    for (int k = 0; k < groups.arrayGroups[i, 0, j].listSwarm.Count; k++)
                    {
                        SwarmEntity entity;
                        lock (groups.arrayGroups)
                        {
                            entity = groups.arrayGroups[i, 0, j].listSwarm[k];
                        }

                        if (!entity.IsDead &&
                            Vector3.Distance(entity.Position, position) < specData.CollisionRadius + entity.CollisionRadius)
                        {
                            entity.IsDead = true;
                            SwarmGame.scores.TotalBugsJumpedOn++;
                            SwarmGame.scores.TotalBugsKilled++;
                            SwarmGame.currentComboKills++;
                            SwarmGame.currentElapsedCombo = 0f;
                            entity.Emitter.Position = entity.Position;
                            GameSound.Play3D(SoundTrack.Splat, entity.Emitter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fires while the fire action is held and reloads on the reload action, or by itself
        /// when the clip is empty. Returns whether the player is firing.
        /// </summary>
        private bool UseWeapon()
        {
            GameWeapon weapon = CurrentWeapon;
            bool firing = IsDown(GameKey.WeaponFire);

            if (firing && weapon.IsPossibleToFire())
            {
                WeaponFire();
            }

            if ((IsStroke(GameKey.WeaponReload) || (firing && weapon.NeedToReload)) && weapon.IsPossibleToReload())
            {
                weapon.Reload(specData.UnitType);
            }

            return firing;
        }

        /// <summary>
        /// Uses a collected shield or tick-tock: it runs for the spec's time (SwarmGame counts it
        /// down).
        /// </summary>
        private void UseItems()
        {
            if (IsStroke(GameKey.Shield) && SwarmGame.Shields > 0 && !SwarmGame.ShieldActive)
            {
                SwarmGame.Shields--;
                SwarmGame.ShieldTime = specData.ShieldTime;
                SwarmGame.ShieldActive = true;
            }

            if (IsStroke(GameKey.TickTock) && SwarmGame.TickTocks > 0 && !SwarmGame.TickTockActive)
            {
                SwarmGame.TickTocks--;
                SwarmGame.TickTockTime = specData.TickTockTime;
                SwarmGame.TickTockActive = true;
            }
        }

        /// <summary>
        /// Opens the weapon wheel over the paused game; a chosen weapon is put in hand.
        /// </summary>
        private void OpenWeaponSelector()
        {
            WeaponSelector selector = new WeaponSelector();
            selector.Accepted += OnWeaponSelected;
            selector.Cancelled += OnWeaponSelectorClosed;

            SwarmGame.WeaponSelector = selector;
            SwarmGame.PauseGame = true;
            FrameworkCore.ScreenManager.AddScreen(selector, true);
        }

        private void OnWeaponSelected(object sender, EventArgs e)
        {
            ChangeWeapon(SwarmGame.CurrentWeapon);
            SwarmGame.WeaponSelector = null;
        }

        private void OnWeaponSelectorClosed(object sender, EventArgs e)
        {
            SwarmGame.WeaponSelector = null;
        }

        /// <summary>
        /// Sets the node's matrix: standing at position, turned to the heading.
        /// </summary>
        private void PlaceUnit()
        {
            WorldTransform = Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(position);
        }

        /// <summary>1 while positive is held, -1 while negative is held, 0 for both or neither.</summary>
        private float Axis(GameKey positive, GameKey negative)
        {
            return (IsDown(positive) ? 1f : 0f) - (IsDown(negative) ? 1f : 0f);
        }

        private bool IsDown(GameKey action)
        {
            Buttons button = actionButtons[(int)action];
            return input.IsPressKey(actionKeys[(int)action]) ||
                (button != Buttons.None && input.GamePadState.IsButtonDown(button));
        }

        private bool IsStroke(GameKey action)
        {
            Buttons button = actionButtons[(int)action];
            return input.IsStrokeKey(actionKeys[(int)action]) ||
                (button != Buttons.None && input.IsStrokeButton(button));
        }
    }
}
