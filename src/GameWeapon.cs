/*
 * Models a weapon that a unit carries or that lies in the world. It builds one or more
 * first-person models from a GameWeaponSpec, finds their muzzle bones, and then runs a Ready,
 * Firing, Reloading state machine each frame in OnUpdate. While carried, it places the models in
 * camera space with recoil, walk bob and a load swing. When dropped, it spins a single model at
 * the node's position instead. Fire spends ammo, plays sound, muzzle flash and camera kick, and
 * then either launches a projectile or ray-tests the swarm grid and the collision layers, scoring
 * kills and spawning decals. Reload only enters the Reloading state; OnUpdate moves the bullets
 * once the spec's reload time has passed.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SwarmData;
using SwarmData.Helper;
using SwarmData.Render;
using SwarmData.GameObject;
using SwarmData.Collision;
using SwarmData.Camera;
using SwarmData.Input;

namespace Swarm
{
    /// <summary>
    /// A scene node whose children are the weapon meshes. The parent node is the owner, which is
    /// either a unit carrying the weapon or a world node when the weapon is dropped.
    /// </summary>
    public class GameWeapon : GameSceneNode
    {
        /// <summary>
        /// The weapon's action state. Fire and Reload set Firing and Reloading, and OnUpdate
        /// returns to Ready once the spec's interval time has run out. Count is never assigned to
        /// the state in this class.
        /// </summary>
        public enum WeaponState
        {
            Ready,
            Firing,
            Reloading,

            Count
        }

        private Matrix lastBoneTransform = Matrix.Identity;
        /// <summary>
        /// Extra X rotation in radians added to the view model. It starts at PiOver2, so a new
        /// weapon begins turned away and swings in toward 0 while loaded. UnloadWeapon makes it
        /// swing back to PiOver2. At 1/800 radian per millisecond, a full swing of about 1.571
        /// radians takes roughly 1257 ms.
        /// </summary>
        private float rotateLoad = MathHelper.PiOver2;
        /// <summary>
        /// Degrees per second of the spin shown while the weapon lies in the world. At 40, one full
        /// turn takes 9 seconds.
        /// </summary>
        private float rotateAnglePerSecond = 40;
        /// <summary>
        /// Only Y is used. Fire sets it to 0.5 times RecoilFactor, and OnUpdate lowers it by 10
        /// times RecoilFactor per second. The kick therefore always settles in 0.05 s, whatever the
        /// factor is. For example, a factor of 2 gives 1.0, which falls at 20 per second. The value
        /// is subtracted from the view-model translation.
        /// </summary>
        private Vector3 recoil = Vector3.Zero;

        /// <summary>
        /// Set by UnloadWeapon and cleared by LoadWeapon. While set, OnUpdate swings the model out,
        /// and the rocket launcher's waiting beep is not restarted.
        /// </summary>
        private bool unloadWeapon = false;

        /// <summary>
        /// Fetched lazily on the first OnUpdate. The explicit cast requires the first camera to be
        /// a FollowCamera, whose WalkOffset drives the view-model bob.
        /// </summary>
        private FollowCamera camera;

        private Vector3 modelOffset1 = Vector3.Zero;
        private Vector3 modelOffset2 = Vector3.Zero;
        /// <summary>
        /// Scratch vector holding the spec's PostOffset with X negated, used to place the second
        /// model row on the opposite side.
        /// </summary>
        private Vector3 mirroredOffset = Vector3.Zero;

        /// <summary>
        /// Reserve bullets outside the magazine. Reset fills it from TotalBulletCount, and the
        /// Reloading state draws from it.
        /// </summary>
        private int remainAmmo;
        public int RemainAmmo
        {
            get { return remainAmmo; }
            set { remainAmmo = value; }
        }

        /// <summary>
        /// Bullets in the magazine. Fire takes one per shot and refuses to fire at zero or below,
        /// so it never goes below zero through Fire.
        /// </summary>
        private int currentAmmo;
        public int CurrentAmmo
        {
            get { return currentAmmo; }
            set { currentAmmo = value; }
        }

        /// <summary>
        /// Counts the fire intervals that have elapsed in the Firing state. Fire reads 0 and 1 to
        /// choose the right or left muzzle for multi-shot bursts.
        /// </summary>
        private int fireCount;

        /// <summary>
        /// Seconds spent in the current Firing or Reloading state. It is set back to 0 on every
        /// transition and while Ready.
        /// </summary>
        private float actionElapsedTime;
        /// <summary>
        /// Accumulated spin of the dropped model in degrees. It wraps to 0 once it passes 360.
        /// </summary>
        private float rotateAngleAccm;

        /// <summary>
        /// Flips between 0 and 1 on each single-shot Fire, so a two-muzzle weapon alternates which
        /// muzzle the tracer starts from.
        /// </summary>
        private int dummySwichingIndex;

        /// <summary>
        /// True from Drop until Pickup or Discard. Exposed as InWorld, and while it is set OnUpdate
        /// shows the spinning dropped model.
        /// </summary>
        private bool isDropped;

        private GameWeaponSpec specData;
        public GameWeaponSpec SpecData
        {
            get { return specData; }
        }

        private GameWeapon.WeaponState state;
        public WeaponState State
        {
            get { return state; }
        }

        public WeaponType WeaponType
        {
            get { return specData.Type; }
        }
        public bool InWorld
        {
            get { return isDropped; }
        }
        /// <summary>
        /// True when the parent node is a GamePlayer, as opposed to another unit or a world node.
        /// </summary>
        public bool InPlayer
        {
            get { return (Owner is GamePlayer); }
        }
        /// <summary>
        /// True only when the magazine is exactly empty. IsPossibleToReload is the separate check
        /// for whether a reload can actually start.
        /// </summary>
        public bool NeedToReload
        {
            get { return (this.CurrentAmmo == 0); }
        }

        /// <summary>
        /// Rows are model instances, so there are ModelCount of them and row 1 is the left-hand
        /// copy. Columns are up to four alternate meshes. When ModelAlone is set, the constructor
        /// replaces this default array. Column 0 is always filled in that case, and the other
        /// columns only when the spec gives a path for them.
        /// </summary>
        public GameModel[,] modelWeapon = new GameModel[2,4];

        /// <summary>
        /// Created only when the spec names a projectile model. Its presence makes Fire launch a
        /// projectile instead of doing a hitscan.
        /// </summary>
        private GameModel modelProjectile;

        /// <summary>
        /// Ray reused across hitscan shots. It is created on the first one and afterwards
        /// repositioned with Transform2 before each test.
        /// </summary>
        private CollideRay sourceCollide;

        public NodeBase Owner
        {
            get { return Parent; }
        }

        /// <summary>
        /// Yields null when the parent is not a GameUnit, for example while the weapon is attached
        /// to a world node after Drop.
        /// </summary>
        public GameUnit OwnerUnit
        {
            get { return Owner as GameUnit; }
        }

        public CollideElement Collide
        {
            get { return modelCollide; }
            protected set { modelCollide = value; }
        }
        /// <summary>
        /// The first row's primary mesh doubles as the pickup model shown while the weapon lies in
        /// the world.
        /// </summary>
        public GameModel DroppedModel
        {
            get { return modelWeapon[0, 0]; }
        }
        private CollideElement modelCollide;

        /// <summary>
        /// Per model row, the bone index of the spec's MuzzleBone, found by name in the
        /// constructor. A row with no matching bone keeps index 0.
        /// </summary>
        int[] indexWeaponFireDummy;
        /// <summary>
        /// Per model row, the bone index of the spec's AttachBone, found in the same scan as the
        /// muzzle bone.
        /// </summary>
        int[] indexWeaponAttachDummy;

        /// <summary>
        /// The left muzzle belongs to model row 1, so this needs a second row. It returns that
        /// bone's current transform.
        /// </summary>
        public Matrix LeftFireBone
        {
            get
            {
                int numDummy = this.indexWeaponFireDummy[1];
                return modelWeapon[1, 0].BoneTransforms[numDummy];
            }
        }
        /// <summary>
        /// The right muzzle belongs to model row 0.
        /// </summary>
        public Matrix RightFireBone
        {
            get
            {
                int numDummy = this.indexWeaponFireDummy[0];
                return modelWeapon[0, 0].BoneTransforms[numDummy];
            }
        }

        #region operation system
        /// <summary>
        /// Stores the spec and builds the models only when ModelAlone is set. Otherwise no meshes
        /// or bone indices exist, and Fire relies on the bones the caller passes in. Reset runs
        /// last in both cases, so the ammo starts full.
        /// </summary>
        public GameWeapon(GameWeaponSpec spec)
        {
            specData = spec;

            if (spec.ModelAlone == true)
            {
                // An empty projectile path leaves modelProjectile null, which later selects the
                // hitscan path in Fire.
                if (spec.ModelProjectilePath.Length > 0)
                {
                    modelProjectile = new GameModel(spec.ModelProjectilePath);
                    modelProjectile.Visible = false;
                }

                // Replaces the default 2x4 array so that there is one row per model instance.
                modelWeapon = new GameModel[spec.ModelCount, 4];

                indexWeaponFireDummy = new int[spec.ModelCount];
                indexWeaponAttachDummy = new int[spec.ModelCount];

                for (int i = 0; i < spec.ModelCount; i++)
                {
                    modelWeapon[i, 0] = new GameModel(spec.ModelFilePath);
                    modelWeapon[i, 0].Name = spec.ModelFilePath;

                    if (spec.ModelFilePath2.Length > 0)
                    {
                        modelWeapon[i, 1] = new GameModel(spec.ModelFilePath2);
                        modelWeapon[i, 1].Name = spec.ModelFilePath2;
                        // NumWeapons counts each extra mesh column once, on row 0 only, on top of
                        // its starting value of 1. For example, setting the second and third paths
                        // but not the fourth gives 3. OnUpdate treats columns 0 to NumWeapons-1 as
                        // the meshes it cycles through.
                        if (i == 0)
                        {
                            NumWeapons++;
                        }
                    }
                    
                    if (spec.ModelFilePath3.Length > 0)
                    {
                        modelWeapon[i, 2] = new GameModel(spec.ModelFilePath3);
                        modelWeapon[i, 2].Name = spec.ModelFilePath3;
                        if (i == 0)
                        {
                            NumWeapons++;
                        }
                    }
                    
                    if (spec.ModelFilePath4.Length > 0)
                    {
                        modelWeapon[i, 3] = new GameModel(spec.ModelFilePath4);
                        modelWeapon[i, 3].Name = spec.ModelFilePath4;
                        if (i == 0)
                        {
                            NumWeapons++;
                        }
                    }

                    // Scans the primary mesh's bones for the muzzle and attach names. If a name
                    // appears more than once, the last match wins.
                    for (int bi = 0; bi < modelWeapon[i, 0].ModelData.model.Bones.Count; bi++)
                    {
                        ModelBone bone = modelWeapon[i, 0].ModelData.model.Bones[bi];
                        if (bone.Name == spec.MuzzleBone)
                        {
                            indexWeaponFireDummy[i] = bone.Index;
                        }
                        if (bone.Name == spec.AttachBone)
                        {
                            indexWeaponAttachDummy[i] = bone.Index;
                        }
                    }
                }
                // Hooks every created mesh to OnEffectProcess after all rows are built, so each
                // draw gets this class's lighting and camera parameters.
                for (int i = 0; i < spec.ModelCount; i++)
                {
                    modelWeapon[i, 0].RenderingCustomEffect += new EventHandler<GameModel.RenderingCustomEffectEventArgs>(OnEffectProcess);
                    if (modelWeapon[i, 1] != null)
                    {
                        modelWeapon[i, 1].RenderingCustomEffect += new EventHandler<GameModel.RenderingCustomEffectEventArgs>(OnEffectProcess);
                    }
                    if (modelWeapon[i, 2] != null)
                    {
                        modelWeapon[i, 2].RenderingCustomEffect += new EventHandler<GameModel.RenderingCustomEffectEventArgs>(OnEffectProcess);
                    }
                    if (modelWeapon[i, 3] != null)
                    {
                        modelWeapon[i, 3].RenderingCustomEffect += new EventHandler<GameModel.RenderingCustomEffectEventArgs>(OnEffectProcess);
                    }
                }
            }

            // Fills the reserve and magazine from the spec and starts the weapon in Ready.
            Reset();
        }

        /// <summary>
        /// Skips drawing during the shadow pass, so the weapon meshes cast no shadows.
        /// </summary>
        protected override void OnDraw(RenderTracer renderTracer)
        {
            if (FrameworkCore.IsShadowPass)
                return;

            base.OnDraw(renderTracer);
        }

        /// <summary>
        /// Fills the mesh effect's parameters before each draw. The effect must expose every
        /// parameter named here. The light comes from the render tracer, and the environment map
        /// comes from the current level's world.
        /// </summary>
        void OnEffectProcess(object sender, GameModel.RenderingCustomEffectEventArgs e)
        {
            RenderLighting lighting = e.RenderTracer.Lighting;
            e.Effect.Parameters["LightColor" ].SetValue(lighting.diffuseColor.ToVector4());
            e.Effect.Parameters["AmbientLightColor"].SetValue(lighting.ambientColor.ToVector4());
            e.Effect.Parameters["Shininess"].SetValue(1f);
            e.Effect.Parameters["SpecularPower"].SetValue(12f);

            e.Effect.Parameters["EnvironmentMap"].SetValue(SwarmGame.CurrentGameLevel.GameWorld.TextureCubeMap);

            e.Effect.Parameters["World"].SetValue(e.World);
            e.Effect.Parameters["View"].SetValue(e.RenderTracer.View);
            e.Effect.Parameters["Projection"].SetValue(e.RenderTracer.Projection);
            // Places a point light 1000 units back along the light direction, so a directional
            // light can feed an effect that takes a light position.
            e.Effect.Parameters["LightPosition"].SetValue(-lighting.direction * 1000f);
        }

        /// <summary>
        /// Calls DetachOwner first, so the weapon hangs under at most one parent. It then re-adds
        /// every mesh and the projectile model as children with identity root axes, and finally
        /// joins the new owner.
        /// </summary>
        public void AttachOwner(NodeBase owner)
        {
            DetachOwner();
            if (specData.ModelAlone == true)
            {
                for (int i = 0; i < specData.ModelCount; i++)
                {
                    AddChild(modelWeapon[i, 0]);
                    if (modelWeapon[i, 1] != null)
                    {
                        AddChild(modelWeapon[i, 1]);
                    }
                    if (modelWeapon[i, 2] != null)
                    {
                        AddChild(modelWeapon[i, 2]);
                    }
                    if (modelWeapon[i, 3] != null)
                    {
                        AddChild(modelWeapon[i, 3]);
                    }
                    modelWeapon[i, 0].SetRootAxis(Matrix.Identity);
                    if (modelWeapon[i, 1] != null)
                    {
                        modelWeapon[i, 1].SetRootAxis(Matrix.Identity);
                    }
                    if (modelWeapon[i, 2] != null)
                    {
                        modelWeapon[i, 2].SetRootAxis(Matrix.Identity);
                    }
                    if (modelWeapon[i, 3] != null)
                    {
                        modelWeapon[i, 3].SetRootAxis(Matrix.Identity);
                    }
                }

                if (modelProjectile != null)
                {
                    AddChild(modelProjectile);
                }
            }
            owner.AddChild(this);
        }

        public void DetachOwner()
        {
            // Only the column-0 mesh of each row is removed here. The node itself then leaves its
            // parent.
            if (specData.ModelAlone == true)
            {
                for (int i = 0; i < specData.ModelCount; i++)
                {
                    modelWeapon[i, 0].RemoveFromParent();
                }
            }
            RemoveFromParent();
        }
        #endregion operation system

        #region runtime system
        /// <summary>
        /// Also used by the constructor. It refills the reserve and magazine from the spec, clears
        /// the burst counter and returns to Ready.
        /// </summary>
        public void Reset()
        {
            remainAmmo = specData.TotalBulletCount;
            currentAmmo = specData.ReloadBulletCount;
            fireCount = 0;
            state = WeaponState.Ready;
        }

        /// <summary>
        /// The 1-based column of the mesh OnUpdate shows. For the rocket launcher it is 1 while
        /// Ready and 2 while Firing. For other weapons it cycles through 1 to NumWeapons while
        /// isFiring is set.
        /// </summary>
        private int lastWeaponUsed = 1;
        /// <summary>
        /// Number of mesh columns in use: 1 for the primary mesh plus one for each extra path the
        /// spec gives.
        /// </summary>
        int NumWeapons = 1;

        /// <summary>
        /// These accumulate raw ticks as floats. elapsedTime times the step to the next mesh
        /// column, and firingTime limits the cycling to one second after the last shot.
        /// </summary>
        private float elapsedTime = 0;
        private float firingTime = 0;

        /// <summary>
        /// Set by every Fire call and cleared by OnUpdate one second later. It only drives the mesh
        /// cycling for non-rocket weapons.
        /// </summary>
        private bool isFiring = false;

        /// <summary>
        /// Per-frame driver with four steps: it decays recoil, shows and spins the dropped model
        /// while in the world, advances the state machine, and then places each row's view model
        /// relative to the camera.
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {

            // Recoil decays at 10 times RecoilFactor per second and is clamped at 0.
            recoil.Y -= (float)FrameworkCore.ElapsedDeltaTime.TotalSeconds * 10 * specData.RecoilFactor;
            if (recoil.Y < 0)
                recoil.Y = 0;

            if (camera == null)
                camera = (FollowCamera)FrameworkCore.CurrentCamera.FirstCamera;

            // While lying in the world, only the first row's primary mesh is shown, at the node's
            // position. The other rows are disabled.
            if (InWorld == true)
            {
                GameModel m = modelWeapon[0, 0];
                m.Enabled = true;
                m.Visible = true;
                m.Position = Position;

                for (int i = 1; i < modelWeapon.GetLength(0); i++)
                {
                    modelWeapon[i, 0].Enabled = false;
                    modelWeapon[i, 0].Visible = false;
                }

                this.rotateAngleAccm += this.rotateAnglePerSecond * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (this.rotateAngleAccm > 360f)
                    this.rotateAngleAccm = 0f;


                // The spin is applied before the node's transform, so the model turns about its
                // own Y axis at its location.
                m.WorldTransform = Matrix.CreateRotationY(MathHelper.ToRadians(this.rotateAngleAccm)) * TransformedMatrix;

                // The pickup collide follows the node's transform, so it stays on the dropped
                // weapon.
                if (modelCollide != null)
                {
                    modelCollide.Transform(TransformedMatrix);
                }
            }

            switch (state)
            {
                // On return to Ready, the rocket launcher stops the shared waiting beep. It plays
                // the ready beep once, only after the model has fully swung in (rotateLoad is 0)
                // and no ready cue is held. The cue is released again after each fire interval, so
                // the beep repeats after every shot.
                case WeaponState.Ready:
                    if (this.WeaponType == Swarm.WeaponType.RocketLauncher)
                    {
                        if (SwarmGame.RocketLauncherBeep != null)
                        {
                            GameSound.Stop(SwarmGame.RocketLauncherBeep);
                        }
                        SwarmGame.RocketLauncherBeep = null;
                        if (soundReady == null && rotateLoad == 0)
                        {
                            soundReady = GameSound.Play(SoundTrack.Ready_Beep);
                        }
                    }
                    // Ready clears recoil and the action timer, so no leftover state carries into
                    // the next shot.
                    recoil.Y = 0;
                    this.actionElapsedTime = 0;
                    if ( specData.Type == WeaponType.RocketLauncher )
                        lastWeaponUsed = 1;
                    break;

                // Each time FireIntervalTime passes, fireCount goes up. Below FireCount, the owner
                // unit's WeaponFire is called again; at FireCount the weapon returns to Ready. For
                // example, with FireCount 3 the state lasts three intervals and calls WeaponFire
                // twice, at counts 1 and 2.
                case WeaponState.Firing:
                    if (specData.Type == WeaponType.RocketLauncher)
                        lastWeaponUsed = 2;

                    if (specData.FireIntervalTime <= actionElapsedTime)
                    {
                        fireCount++;
                        if (fireCount >= specData.FireCount)
                        {
                            state = WeaponState.Ready;
                            fireCount = 0;
                        }
                        else
                        {
                            this.OwnerUnit.WeaponFire();
                        }
                        actionElapsedTime = 0;
                        soundReady = null;
                    }
                    else
                    {
                        // The Firing timer stops while the game is paused. The Reloading timer
                        // below has no such check.
                        if (SwarmGame.PauseGame == false)
                        {
                            this.actionElapsedTime += (float)FrameworkCore.ElapsedDeltaTime.TotalSeconds;
                        }
                        // While the rocket launcher is firing, the waiting beep restarts whenever
                        // it is not playing, unless the weapon is unloaded. The cue is stored on
                        // SwarmGame, so it is shared by all weapons.
                        if (this.WeaponType == Swarm.WeaponType.RocketLauncher)
                        {
                            if (SwarmGame.RocketLauncherBeep == null ||
                                GameSound.IsPlaying(SwarmGame.RocketLauncherBeep) == false)
                            {
                                if (unloadWeapon == false)
                                {
                                    SwarmGame.RocketLauncherBeep = GameSound.Play(SoundTrack.Waiting_Beep);
                                }
                            }
                        }
                    }
                    break;

                // Once ReloadIntervalTime has passed, bullets move from the reserve into the
                // magazine, and then the state returns to Ready.
                case WeaponState.Reloading:
                    if (specData.ReloadIntervalTime <= actionElapsedTime)
                    {
                        // A TotalBulletCount of -1 means an endless reserve. Both counts are set
                        // to ReloadBulletCount, so the transfer below moves nothing and both end
                        // full.
                        if (specData.TotalBulletCount == -1)
                        {
                            this.currentAmmo = specData.ReloadBulletCount;
                            this.remainAmmo = specData.ReloadBulletCount;
                        }

                        // The magazine is topped up as far as the reserve allows. With a size of
                        // 30, 5 loaded and 40 in reserve, 25 move, leaving 30 and 15. With only 10
                        // in reserve, all 10 move, leaving 15 and 0.
                        if ((specData.ReloadBulletCount - currentAmmo) <= remainAmmo)
                        {
                            int bulletCount = specData.ReloadBulletCount - currentAmmo;
                            remainAmmo -= bulletCount;
                            currentAmmo += bulletCount;
                        }
                        else
                        {
                            int bulletCount = remainAmmo;
                            remainAmmo -= bulletCount;
                            currentAmmo += bulletCount;
                        }

                        state = WeaponState.Ready;
                        this.actionElapsedTime = 0;
                    }
                    else
                    {
                        this.actionElapsedTime += (float)FrameworkCore.ElapsedDeltaTime.TotalSeconds;
                    }
                    break;
            }

            // Per model row, this hides every mesh column, picks one to show, updates the load
            // swing and builds the camera-space transform.
            for (int i = 0; i < specData.ModelCount; i++)
            {
                for (int j = 0; j < NumWeapons; j++)
                {
                    modelWeapon[i, j].Visible = false;
                }
                // The column advances whenever more than one millisecond of ticks has gathered. At
                // normal frame rates that is every frame, so the meshes cycle frame by frame. The
                // loop runs once per row, so with two rows the timers advance twice per frame.
                // Cycling stops after one second of accumulated ticks.
                if (isFiring == true && specData.Type != Swarm.WeaponType.RocketLauncher)
                {
                    elapsedTime += gameTime.ElapsedGameTime.Ticks;
                    firingTime += gameTime.ElapsedGameTime.Ticks;
                    if (elapsedTime > TimeSpan.TicksPerMillisecond)
                    {
                        lastWeaponUsed++;
                        elapsedTime = 0;
                    }
                    // Wraps the column back to 1, which keeps lastWeaponUsed within 1 to
                    // NumWeapons.
                    if (lastWeaponUsed > NumWeapons)
                    {
                        lastWeaponUsed = 1;
                    }
                    if (firingTime > TimeSpan.TicksPerSecond)
                    {
                        isFiring = false;
                        firingTime = 0;
                    }
                }

                modelWeapon[i, lastWeaponUsed - 1].Visible = true;

                // While unloaded, the model turns out toward PiOver2 at 1/800 radian per
                // millisecond, and the turn is clamped at PiOver2.
                if (unloadWeapon == true && rotateLoad < MathHelper.PiOver2)
                {
                    rotateLoad += (float)gameTime.ElapsedGameTime.Milliseconds / 800;
                    if (rotateLoad > MathHelper.PiOver2)
                        rotateLoad = MathHelper.PiOver2;
                }

                // While loaded, the model turns back in toward 0 at the same rate, and the turn is
                // clamped at 0.
                if (unloadWeapon == false && rotateLoad > 0)
                {
                    rotateLoad -= (float)gameTime.ElapsedGameTime.Milliseconds / 800;
                    if (rotateLoad < 0)
                        rotateLoad = 0;
                }

                if (modelWeapon[i, 0] != null)
                {
                    // Walk bob from the follow camera: X is scaled by 30 sideways and Y by 60
                    // along Z. For example, a WalkOffset of (0.1, 0.05) gives (3, 0, -3), which
                    // moves the model by (-3, 0, +3) once subtracted.
                    Vector3 offset = new Vector3(camera.WalkOffset.X * 30, 0f, -camera.WalkOffset.Y * 60);
                    if (i == 0)
                    {
                        // The transforms apply in order: scale, then shift by PostOffset minus bob
                        // minus recoil, then tilt about X by the spec rotation minus a quarter
                        // turn minus the load swing, and finally the inverse view matrix, which
                        // carries the result from camera space into world space.
                        modelWeapon[i, 0].WorldTransform =
                            Matrix.CreateScale(specData.Scale) *
                            Matrix.CreateTranslation(specData.PostOffset - offset - recoil)
                            * Matrix.CreateRotationX(specData.Rotation.X - MathHelper.PiOver2 - rotateLoad)
                            * Matrix.Invert(FrameworkCore.CurrentCamera.FirstCamera.ViewMatrix);
                    }
                    else
                    {
                        // Rows after the first use PostOffset with X negated, so the second copy
                        // sits mirrored across the view.
                        mirroredOffset = specData.PostOffset;
                        mirroredOffset.X *= -1;
                        modelWeapon[i, 0].WorldTransform =
                            Matrix.CreateScale(specData.Scale) *
                            Matrix.CreateTranslation(mirroredOffset - offset - recoil)
                            * Matrix.CreateRotationX(specData.Rotation.X - MathHelper.PiOver2 - rotateLoad)
                            * Matrix.Invert(FrameworkCore.CurrentCamera.FirstCamera.ViewMatrix);
                    }
                }

                // The extra mesh columns copy the primary mesh's transform, so whichever column is
                // visible appears in the same place.
                if ( NumWeapons > 1 )
                {
                    modelWeapon[i, 1].WorldTransform = modelWeapon[i, 0].WorldTransform;
                }
                if ( NumWeapons > 2 )
                {
                    modelWeapon[i, 2].WorldTransform = modelWeapon[i, 0].WorldTransform;
                }
                if ( NumWeapons > 3 )
                {
                    modelWeapon[i, 3].WorldTransform = modelWeapon[i, 0].WorldTransform;
                }
            }
                       
            base.OnUpdate(gameTime);
        }

        /// <summary>
        /// Shared by every weapon. FireHitTest returns one of these objects, so its contents are
        /// only valid until the next FireHitTest call by any weapon.
        /// </summary>
        static CollisionResult fireResult = new CollisionResult();
        static CollisionResult worldResult = new CollisionResult();

        /// <summary>
        /// Per-weapon scratch result. Fire clears it for each bug it tests against.
        /// </summary>
        CollisionResult result = new CollisionResult();
        
        /// <summary>
        /// Fires one shot along direction. It returns true only when a hitscan shot strikes a
        /// GameUnit found in the collision layers; projectile shots and empty magazines return
        /// false. The position is used for line of sight, the ship check and the splat distance,
        /// while the bug and layer ray tests start from the camera position. The velocity moves
        /// single-shot muzzle flashes along with the shooter.
        /// </summary>
        public bool Fire(Vector3 position, Vector3 direction, float distance,
            ref CollisionLayer targetCollisionLayer, ref CollisionLayer worldCollisionLayer,
            Matrix? fireBone1, Matrix? fireBone2, Vector3 velocity)
        {
            recoil.Y = 0.5f * specData.RecoilFactor;

            // The direction is normalized, then randomly spread per weapon type, then normalized
            // again. A larger divisor gives a tighter cone: the sniper uses 1/5000, while the
            // minigun uses 1/30. The HammerHead instead gets a fixed upward tilt of 0.01. The
            // spread is added on world X and Y, not relative to the aim.
            direction.Normalize();

            if (this.WeaponType == WeaponType.SMG)
            {
                direction.X += HelperMath.RandomNormal2() / 50 ;
                direction.Y += HelperMath.RandomNormal2() / 50;
            }
            else if (this.WeaponType == WeaponType.BugSpray)
            {
                direction.X += HelperMath.RandomNormal2() / 300;
                direction.Y += HelperMath.RandomNormal2() / 300;
            }
            else if (this.WeaponType == WeaponType.M4)
            {
                direction.X += HelperMath.RandomNormal2() / 80;
                direction.Y += HelperMath.RandomNormal2() / 80;
            }
            else if (this.WeaponType == WeaponType.ShotGun)
            {
                direction.X += HelperMath.RandomNormal2() / 50;
                direction.Y += HelperMath.RandomNormal2() / 50;
            }
            else if (this.WeaponType == WeaponType.PlayerShotgun)
            {
                direction.X += HelperMath.RandomNormal2() / 50;
                direction.Y += HelperMath.RandomNormal2() / 50;
            }
            else if (this.WeaponType == WeaponType.RocketLauncher)
            {
                direction.X += HelperMath.RandomNormal2() / 50;
                direction.Y += HelperMath.RandomNormal2() / 50;
            }
            else if (this.WeaponType == WeaponType.HammerHead)
            {
                direction.Y += 0.01f;
            }
            else if (this.WeaponType == WeaponType.Sniper)
            {
                direction.X += HelperMath.RandomNormal2() / 5000;
                direction.Y += HelperMath.RandomNormal2() / 5000;
            }
            else if (this.WeaponType == WeaponType.MiniGun)
            {
                direction.X += HelperMath.RandomNormal2() / 30;
                direction.Y += HelperMath.RandomNormal2() / 30;
            }

            direction.Normalize();

            // Set before the ammo check, so even an empty click starts the one-second mesh cycling
            // in OnUpdate.
            isFiring = true;

            bool hit = false;
            Vector3 fireLoc = Vector3.Zero;
            // The default tracer end point is the full range along the spread direction. A layer
            // hit replaces it.
            Vector3 hitlocation = position + direction * (distance);

            // Count is used here as "not chosen yet". Weapon types without a case keep these
            // values.
            SoundTrack soundTrack = SoundTrack.Count;
            ParticleType particleType = ParticleType.Count;
            ParticleType partTypeHit1 = ParticleType.Count;
            ParticleType partTypeHit2 = ParticleType.Count;
            // Extra -90 degree X rotation passed with every muzzle flash particle.
            Matrix reviseMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(-90));

            // The state is set before the ammo check, so an empty magazine still enters Firing and
            // the OnUpdate interval cycle.
            state = WeaponState.Firing;

            // Nothing is spent and no effects play when the magazine is empty.
            if (currentAmmo <= 0)
                return hit;

            currentAmmo--;

            // Chooses the sound, the muzzle particle and the two hit particles (unit hit and world
            // hit) for each type. CameraKickBack's two arguments only scale the gamepad vibration;
            // the camera kick itself is chosen inside that method by weapon type.
            switch (this.WeaponType)
            {
                case WeaponType.BugSpray:
                    soundTrack = SoundTrack.BugSpray;
                    particleType = ParticleType.BugSpray;
                    CameraKickBack(1.0f, 0.5f);
                    break;
                case WeaponType.HammerHead:
                    soundTrack = SoundTrack.HammerHead;
                    particleType = ParticleType.None;
                    partTypeHit1 = ParticleType.PlayerMachineGunUnitHit;
                    partTypeHit2 = ParticleType.PlayerMachineGunWorldHit;

                    CameraKickBack(1.0f, 2.5f);
                    break;
                case WeaponType.M4:
                    soundTrack = SoundTrack.PlayerMachineGunFire;
                    particleType = ParticleType.PlayerMachineGunFire;
                    partTypeHit1 = ParticleType.PlayerMachineGunUnitHit;
                    partTypeHit2 = ParticleType.PlayerMachineGunWorldHit;
                    CameraKickBack(0.2f, 0.2f);
                    break;
                case WeaponType.MiniGun:
                    soundTrack = SoundTrack.PlayerMachineGunFire;
                    particleType = ParticleType.PlayerMachineGunFire;
                    partTypeHit1 = ParticleType.PlayerMachineGunUnitHit;
                    partTypeHit2 = ParticleType.PlayerMachineGunWorldHit;
                    CameraKickBack(0.5f, 1.8f);
                    break;
                case WeaponType.Sniper:
                    soundTrack = SoundTrack.Sniper;
                    particleType = ParticleType.PlayerMachineGunFire;
                    partTypeHit1 = ParticleType.PlayerMachineGunUnitHit;
                    partTypeHit2 = ParticleType.PlayerMachineGunWorldHit;
                    CameraKickBack(0.5f, 10f);
                    break;
                case WeaponType.RocketLauncher:
                    soundTrack = SoundTrack.MissleFire;
                    particleType = ParticleType.EnemyCannonFire;
                    partTypeHit1 = ParticleType.EnemyCannonUnitHit;
                    partTypeHit2 = ParticleType.EnemyCannonWorldHit;

                    CameraKickBack(3f, 25f);
                    break;

                case WeaponType.ShotGun:
                    soundTrack = SoundTrack.PlayerShotgunFire;
                    particleType = ParticleType.PlayerMachineGunFire;
                    partTypeHit1 = ParticleType.PlayerMachineGunUnitHit;
                    partTypeHit2 = ParticleType.PlayerMachineGunWorldHit;
                    CameraKickBack(0.5f, 15f);
                    break;
                case WeaponType.SMG:
                    soundTrack = SoundTrack.PlayerMachineGunFire;
                    particleType = ParticleType.PlayerMachineGunFire;
                    partTypeHit1 = ParticleType.PlayerMachineGunUnitHit;
                    partTypeHit2 = ParticleType.PlayerMachineGunWorldHit;

                    CameraKickBack(0.5f, 2.5f);
                    break;

                case WeaponType.PlayerMachineGun:
                    soundTrack = SoundTrack.PlayerMachineGunFire;
                    particleType = ParticleType.PlayerMachineGunFire;
                    partTypeHit1 = ParticleType.PlayerMachineGunUnitHit;
                    partTypeHit2 = ParticleType.PlayerMachineGunWorldHit;
                    CameraKickBack(0.5f, 15f);
                    break;
                case WeaponType.PlayerShotgun:
                    soundTrack = SoundTrack.PlayerShotgunFire;
                    particleType = ParticleType.PlayerShotgunFire;
                    partTypeHit1 = ParticleType.PlayerShotgunUnitHit;
                    partTypeHit2 = ParticleType.PlayerShotgunWorldHit;
                    CameraKickBack(0.5f, 15f);
                    break;
                case WeaponType.PlayerHandgun:
                    soundTrack = SoundTrack.PlayerHandgunFire;
                    particleType = ParticleType.PlayerHandgunFire;
                    partTypeHit1 = ParticleType.PlayerHandgunUnitHit;
                    partTypeHit2 = ParticleType.PlayerHandgunWorldHit;
                    break;

                case WeaponType.CameleerGun:
                    soundTrack = SoundTrack.CameleerFire;
                    particleType = ParticleType.EnemyGunFire;
                    partTypeHit1 = ParticleType.EnemyGunUnitHit;
                    partTypeHit2 = ParticleType.EnemyGunWorldHit;
                    break;
                case WeaponType.MaomingGun:
                    soundTrack = SoundTrack.MaomingFire;
                    particleType = ParticleType.PlayerMachineGunFire;
                    partTypeHit1 = ParticleType.EnemyGunUnitHit;
                    partTypeHit2 = ParticleType.EnemyGunWorldHit;
                    break;
                case WeaponType.DuskmasCannon:
                    soundTrack = SoundTrack.DuskmasFire;
                    particleType = ParticleType.EnemyCannonFire;
                    partTypeHit1 = ParticleType.EnemyCannonUnitHit;
                    partTypeHit2 = ParticleType.EnemyCannonWorldHit;
                    break;
                case WeaponType.TigerCannon:
                    soundTrack = SoundTrack.TankFire;
                    particleType = ParticleType.EnemyCannonFire;
                    partTypeHit1 = ParticleType.EnemyCannonUnitHit;
                    partTypeHit2 = ParticleType.EnemyCannonWorldHit;
                    break;
                case WeaponType.HammerCannon:
                    soundTrack = SoundTrack.HammerFire;
                    particleType = ParticleType.EnemyCannonFire;
                    partTypeHit1 = ParticleType.EnemyCannonUnitHit;
                    partTypeHit2 = ParticleType.EnemyCannonWorldHit;
                    break;
                case WeaponType.PhantomMelee:
                    soundTrack = SoundTrack.BossMelee;
                    particleType = ParticleType.Count;
                    partTypeHit1 = ParticleType.EnemyMeleeUnitHit;
                    partTypeHit2 = ParticleType.EnemyCannonWorldHit;
                    break;
            }
            // The previous fire sound is cut off for every type except ShotGun, RocketLauncher and
            // HammerHead, whose shots can overlap.
            if (this.WeaponType != WeaponType.ShotGun &&
                this.WeaponType != WeaponType.RocketLauncher &&
                this.WeaponType != WeaponType.HammerHead )
            {
                this.StopFireSound();
            }
            // In Versus play, the sound comes from the single player's emitter instead of the
            // owner unit's.
            if (SwarmGame.CurrentGameLevel.Info.GamePlayType == GamePlayTypeId.Versus)
            {
                soundFire = GameSound.Play3D(soundTrack, SwarmGame.SinglePlayer.Emitter);
            }
            else
            {
                soundFire = GameSound.Play3D(soundTrack, this.OwnerUnit.Emitter);
            }

            // Models built from the spec supply their own muzzle bones. Otherwise the
            // caller-supplied bones are used.
            if (specData.ModelAlone == true)
            {
                // A single-shot weapon flashes at every row's muzzle, except BugSpray and
                // HammerHead, which show no flash. The tracer then alternates between the two
                // rows: starting from 0, the first shot flips to row 1 and the next one back to
                // row 0.
                if (SpecData.FireCount == 1)
                {
                    for (int j = 0; j < SpecData.ModelCount; j++)
                    {
                        int foreDummyIndex = indexWeaponFireDummy[j];
                        Matrix world = this.modelWeapon[j, 0].BoneTransforms[foreDummyIndex];
                        if ( this.WeaponType != WeaponType.BugSpray &&
                             this.WeaponType != WeaponType.HammerHead )
                        {
                            GameParticle.PlayParticle(particleType, world * Matrix.CreateTranslation(velocity), reviseMatrix);
                        }
                    }

                    if (SpecData.ModelCount > 1)
                    {
                        if (dummySwichingIndex == 0)
                        {
                            dummySwichingIndex = 1;
                        }
                        else
                        {
                            dummySwichingIndex = 0;
                        }
                    }

                    int switchedDummyIndex = indexWeaponFireDummy[dummySwichingIndex];
                    fireLoc = modelWeapon[dummySwichingIndex, 0].BoneTransforms[switchedDummyIndex].Translation;
                }
                else
                {
                    // In a burst, the first shot (fireCount 0) uses the right muzzle and the
                    // second (fireCount 1) the left one when there are two rows. Later shots in
                    // the burst play no flash and leave fireLoc at zero.
                    if (fireCount == 0)
                    {
                        GameParticle.PlayParticle(particleType, RightFireBone, reviseMatrix);
                        fireLoc = RightFireBone.Translation;
                    }
                    else if (SpecData.ModelCount > 1 && fireCount == 1)
                    {
                        GameParticle.PlayParticle(particleType, LeftFireBone, reviseMatrix);
                        fireLoc = LeftFireBone.Translation;
                    }
                }
            }
            else
            {
                // With caller-supplied bones, each given bone flashes. When both are given, the
                // tracer origin alternates between them using the same toggle. When one is given,
                // it is used alone. When none is given, the origin is the identity translation.
                Matrix requestFireBone = Matrix.Identity;
                if (fireBone1 != null)
                {
                    GameParticle.PlayParticle(particleType, fireBone1.Value, reviseMatrix);
                }
                if (fireBone2 != null)
                {
                    GameParticle.PlayParticle(particleType, fireBone2.Value, reviseMatrix);
                }
                if (fireBone1 != null && fireBone2 != null)
                {
                    if (dummySwichingIndex == 0)
                    {
                        requestFireBone = fireBone1.Value;
                        dummySwichingIndex = 1;
                    }
                    else
                    {
                        requestFireBone = fireBone2.Value;
                        dummySwichingIndex = 0;
                    }
                }
                else
                {
                    if (fireBone1 != null)
                    {
                        requestFireBone = fireBone1.Value;
                    }
                    else if (fireBone2 != null)
                    {
                        requestFireBone = fireBone2.Value;
                    }
                }
                fireLoc = requestFireBone.Translation;
            }

            // Projectile weapons launch from the first row's muzzle and return false at once.
            // There is no hitscan, no tracer and no bug scoring on this path.
            if (this.modelProjectile != null ||
                this.WeaponType == WeaponType.BugSpray )
            {
                int leftDummyIndex = this.indexWeaponFireDummy[0];
                Matrix leftWorld = modelWeapon[0, 0].BoneTransforms[leftDummyIndex];

                FireProjectile(leftWorld.Translation, direction, distance, 
                                ref targetCollisionLayer, ref worldCollisionLayer,
                                    fireBone1, fireBone2);

                return false;
            }

            {
                // A 750-unit sphere around the enemy ship. A shot whose ray passes through it
                // plays the ship-hit sound.
                BoundingSphere infectedSpace = new BoundingSphere(SwarmGame.CurrentGameLevel.EnemyShip.Position, 750);

                if (sourceCollide == null)
                {
                    sourceCollide = new CollideRay(position, direction);
                }
                else
                {
                    sourceCollide.Transform2(position, direction);
                }

                float? intersectDistance = sourceCollide.Ray.Intersects(infectedSpace);
                if (intersectDistance != null)
                {
                    soundDeath = GameSound.Play(SoundTrack.SpaceShipHit);
                }

                // Becomes true when this shot kills a bug. A later surface hit then leaves a
                // bug-splat decal instead of a bullet hole.
                bool interact = false;

                #region Process bug is hit
                // The swarm grid is 60 by 60 cells of 100 units, offset by 30 so that the origin
                // falls in cell 30. For example, a camera at (250, y, -1240) gives X round(2.5)=2
                // (Math.Round rounds to even) +30 = 32, and Z -12+30 = 18. With a range of 10, i
                // runs from 22 to 41. The sniper searches 20 cells in each direction.
                Vector3 camPos = FrameworkCore.CurrentCamera.FirstCamera.Position;
                int cellRange = 10;
                if ( this.WeaponType == WeaponType.Sniper )
                {
                    cellRange = 20;
                }
                int posX = (int)Math.Round(camPos.X / 100f) + 30;
                int posZ = (int)Math.Round(camPos.Z / 100f) + 30;
                for (int i = (posX - cellRange); i < (posX + cellRange); i++)
                {
                    for (int j = (posZ - cellRange); j < (posZ + cellRange); j++)
                    {
                        // Cells outside the 0 to 59 grid are skipped.
                        if ( i < 0 || i > 59 || j < 0 || j > 59 )
                            continue;
                        sourceCollide.Transform2(camPos, direction);

                        sourceCollide.Ray.Intersects(ref 
                            SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.arrayGroups[i, 0, j].boundingBox, out intersectDistance);
                        // A cell's bugs are tested when the camera ray crosses the cell's bounding
                        // box, and the camera's own cell is always tested.
                        if ( (intersectDistance != null || ( i == posX && j == posZ ) ) )
                        {
                            for (int bug = 0; bug < SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.arrayGroups[i, 0, j].listSwarm.Count; bug++)
                            {
                                SwarmEntity entity;
                                // arrayGroups is locked while each entity is read from its cell's
                                // list.
                                lock (SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.arrayGroups)
                                {
                                    entity = SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.arrayGroups[i, 0, j].listSwarm[bug];
                                }

                                // Rockets skip bugs that are already dead. Other weapons keep
                                // hitting corpses, which adds hits and can add combo points.
                                if (this.WeaponType == WeaponType.RocketLauncher && entity.IsDead == true)
                                    continue;
                                result.Clear();

                                // Tolerance for the near-miss test in TestRayintersectBox: 0.2 for
                                // the player shotgun, 0.3 for spray and 0.5 for the HammerHead. A
                                // value of 0 accepts only exact box hits.
                                float radius = 0;

                                if (this.WeaponType == WeaponType.PlayerShotgun)
                                {
                                    radius = 0.2f;
                                }
                                else if (this.WeaponType == WeaponType.BugSpray)
                                {
                                    radius = 0.3f;
                                }
                                else if (this.WeaponType == WeaponType.HammerHead)
                                {
                                    radius = 0.5f;
                                }

                                if (entity.Dimembered == false && entity.Desintigrated == false)
                                {
                                    // The ray is reset to the camera before each test, because a
                                    // near miss in TestRayintersectBox re-aims the ray at the bug
                                    // it caught.
                                    sourceCollide.Transform2(camPos, direction);
                                    TestRayintersectBox(sourceCollide, entity.BoundingBox, ref result, radius);
                                    if (result.intersect != null)
                                    {
                                        // A ray hit only counts when the buildings leave the bug
                                        // visible from the shot position.
                                        if (SwarmGame.Buildings.CanISeePoint(ref entity, position))
                                        {
                                            // The impact point is stored only for bugs whose Y is
                                            // below 2.
                                            if (entity.Position.Y < 2)
                                            {
                                                entity.ImpactLocation = (Vector3)result.intersect;
                                            }

                                            // Hit points added per shot. Types not listed add 0.
                                            // For example, a bug with HitsToKill 20 dies from one
                                            // sniper shot, while the SMG needs 20 hits.
                                            int hitIncrement = 0;

                                            switch (this.WeaponType)
                                            {
                                               case WeaponType.BugSpray:
                                                    hitIncrement = 1;
                                                    break;
                                                case WeaponType.M4:
                                                    hitIncrement = 2;
                                                    break;
                                                case WeaponType.PlayerShotgun:
                                                    hitIncrement = 4;
                                                    break;
                                                case WeaponType.SMG:
                                                    hitIncrement = 1;
                                                    break;
                                                case WeaponType.Sniper:
                                                    hitIncrement = 20;
                                                    break;
                                                case WeaponType.RocketLauncher:
                                                    hitIncrement = 50;
                                                    break;
                                                case WeaponType.MiniGun:
                                                    hitIncrement = 5;
                                                    break;
                                                case WeaponType.HammerHead:
                                                    hitIncrement = 100;
                                                    break;
                                                default:
                                                    break;
                                            }


                                            // Every counted hit flags the bug's AI and adds hits.
                                            // While the bug is alive, each hit also adds one combo
                                            // point.
                                            entity.entityAI.bugHit = true;
                                            entity.HitsRecorded += hitIncrement;
                                            if (entity.IsDead == false)
                                            {
                                                SwarmGame.currentComboScore++;
                                            }
                                            // A kill is counted once, on the hit that takes a live
                                            // bug to HitsToKill or more. It resets the combo timer
                                            // and raises the combo kill and total kill counts.
                                            if (entity.IsDead == false && entity.HitsRecorded >= entity.HitsToKill)
                                            {
                                                SwarmGame.currentElapsedCombo = 0f;
                                                SwarmGame.currentComboKills++;
                                                SwarmGame.scores.TotalBugsKilled++;

                                                // Kill points depend on bug type and difficulty 0,
                                                // 1, or any higher value. The roach adds a flat 15
                                                // first, giving 22, 30 or 45 in total. Types not
                                                // listed add nothing.
                                                switch (entity.Type)
                                                {
                                                    case UnitTypeId.AlienFly:
                                                        if (SwarmGame.scores.Difficulty == 0)
                                                        {
                                                            SwarmGame.currentComboScore += 40;
                                                        }
                                                        else if (SwarmGame.scores.Difficulty == 1)
                                                        {
                                                            SwarmGame.currentComboScore += 40;
                                                        }
                                                        else
                                                        {
                                                            SwarmGame.currentComboScore += 80;
                                                        }
                                                        break;
                                                    case UnitTypeId.AlienGround:
                                                        if (SwarmGame.scores.Difficulty == 0)
                                                        {
                                                            SwarmGame.currentComboScore += 12;
                                                        }
                                                        else if (SwarmGame.scores.Difficulty == 1)
                                                        {
                                                            SwarmGame.currentComboScore += 25;
                                                        }
                                                        else
                                                        {
                                                            SwarmGame.currentComboScore += 50;
                                                        }
                                                        break;
                                                    case UnitTypeId.Ant:
                                                        if (SwarmGame.scores.Difficulty == 0)
                                                        {
                                                            SwarmGame.currentComboScore += 2;
                                                        }
                                                        else if (SwarmGame.scores.Difficulty == 1)
                                                        {
                                                            SwarmGame.currentComboScore += 5;
                                                        }
                                                        else
                                                        {
                                                            SwarmGame.currentComboScore += 10;
                                                        }
                                                        break;
                                                    case UnitTypeId.Beetle:
                                                        if (SwarmGame.scores.Difficulty == 0)
                                                        {
                                                            SwarmGame.currentComboScore += 75;
                                                        }
                                                        else if (SwarmGame.scores.Difficulty == 1)
                                                        {
                                                            SwarmGame.currentComboScore += 150;
                                                        }
                                                        else
                                                        {
                                                            SwarmGame.currentComboScore += 300;
                                                        }
                                                        break;
                                                    case UnitTypeId.ButterFly:
                                                        if (SwarmGame.scores.Difficulty == 0)
                                                        {
                                                            SwarmGame.currentComboScore += 10;
                                                        }
                                                        else if (SwarmGame.scores.Difficulty == 1)
                                                        {
                                                            SwarmGame.currentComboScore += 20;
                                                        }
                                                        else
                                                        {
                                                            SwarmGame.currentComboScore += 40;
                                                        }
                                                        break;
                                                    case UnitTypeId.DragonFly:
                                                        if (SwarmGame.scores.Difficulty == 0)
                                                        {
                                                            SwarmGame.currentComboScore += 25;
                                                        }
                                                        else if (SwarmGame.scores.Difficulty == 1)
                                                        {
                                                            SwarmGame.currentComboScore += 50;
                                                        }
                                                        else
                                                        {
                                                            SwarmGame.currentComboScore += 100;
                                                        }
                                                        break;
                                                    case UnitTypeId.Roach:
                                                        SwarmGame.currentComboScore += 15;
                                                        if (SwarmGame.scores.Difficulty == 0)
                                                        {
                                                            SwarmGame.currentComboScore += 7;
                                                        }
                                                        else if (SwarmGame.scores.Difficulty == 1)
                                                        {
                                                            SwarmGame.currentComboScore += 15;
                                                        }
                                                        else
                                                        {
                                                            SwarmGame.currentComboScore += 30;
                                                        }
                                                        break;
                                                    case UnitTypeId.Spider:
                                                        if (SwarmGame.scores.Difficulty == 0)
                                                        {
                                                            SwarmGame.currentComboScore += 10;
                                                        }
                                                        else if (SwarmGame.scores.Difficulty == 1)
                                                        {
                                                            SwarmGame.currentComboScore += 20;
                                                        }
                                                        else
                                                        {
                                                            SwarmGame.currentComboScore += 40;
                                                        }
                                                        break;
                                                    case UnitTypeId.Wasp:
                                                        if (SwarmGame.scores.Difficulty == 0)
                                                        {
                                                            SwarmGame.currentComboScore += 5;
                                                        }
                                                        else if (SwarmGame.scores.Difficulty == 1)
                                                        {
                                                            SwarmGame.currentComboScore += 10;
                                                        }
                                                        else
                                                        {
                                                            SwarmGame.currentComboScore += 20;
                                                        }
                                                        break;
                                                    case UnitTypeId.Worm:
                                                        if (SwarmGame.scores.Difficulty == 0)
                                                        {
                                                            SwarmGame.currentComboScore += 125;
                                                        }
                                                        else if (SwarmGame.scores.Difficulty == 1)
                                                        {
                                                            SwarmGame.currentComboScore += 250;
                                                        }
                                                        else
                                                        {
                                                            SwarmGame.currentComboScore += 500;
                                                        }
                                                        break;
                                                    default:
                                                        break;
                                                }

                                                // Records whether the bug died while climbing up or
                                                // down.
                                                if (entity.CurrentAction == Action.ClimbingUp)
                                                {

                                                    entity.IsClimbingUp = true;
                                                }
                                                else if (entity.CurrentAction == Action.ClimbingDown)
                                                {
                                                    entity.IsClimbingDown = true;
                                                }
                                                // Marks the bug dead and plays its death cry at the
                                                // owner's emitter. The previous cry is stopped
                                                // first, so each weapon holds one cry cue at a time.
                                                // Types without a case use BugDie.
                                                if (entity.IsDead == false)
                                                {
                                                    entity.IsDead = true;

                                                    GameSound.Stop(soundScream);

                                                    SoundTrack scream = SoundTrack.BugDie;
                                                    switch (entity.Type)
                                                    {
                                                        case UnitTypeId.AlienFly:
                                                        case UnitTypeId.AlienGround:
                                                            scream = SoundTrack.AlienDie;
                                                            break;
                                                        case UnitTypeId.Ant:
                                                            scream = SoundTrack.AlienDie;
                                                            break;
                                                        case UnitTypeId.Beetle:
                                                            scream = SoundTrack.BeetleScream;
                                                            break;
                                                        case UnitTypeId.ButterFly:
                                                            scream = SoundTrack.ButterFlyDie;
                                                            break;
                                                        case UnitTypeId.DragonFly:
                                                            scream = SoundTrack.DragonFlyDie;
                                                            break;
                                                        case UnitTypeId.Roach:
                                                            scream = SoundTrack.RoachDie;
                                                            break;
                                                        case UnitTypeId.Spider:
                                                            scream = SoundTrack.SpiderDie;
                                                            break;
                                                        case UnitTypeId.Wasp:
                                                            scream = SoundTrack.WaspDie;
                                                            break;
                                                        case UnitTypeId.Worm:
                                                            scream = SoundTrack.WormScream;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                    soundScream = GameSound.Play3D(scream, this.OwnerUnit.Emitter);

                                                    if (entity.Dimembered == false && entity.Desintigrated == false)
                                                    {

                                                        interact = true;
                                                    }
                                                }
                                            }
                                            // This runs on every counted hit, not only on kills.
                                            // Whole non-worm bugs hit by the player shotgun,
                                            // sniper, rocket or minigun get DeathBy 2 and, except
                                            // for rockets, a DismembermentPower of 2, 5 or 7. All
                                            // other cases get DeathBy 1.
                                            if (entity.Dimembered == false && entity.Desintigrated == false &&
                                                entity.Type != UnitTypeId.Worm)
                                            {
                                                if (this.WeaponType == WeaponType.PlayerShotgun ||
                                                    this.WeaponType == WeaponType.Sniper ||
                                                    this.WeaponType == WeaponType.RocketLauncher ||
                                                    this.WeaponType == WeaponType.MiniGun )
                                                {
                                                    entity.DeathBy = 2;
                                                    switch (this.WeaponType)
                                                    {
                                                        case WeaponType.BugSpray:
                                                            break;
                                                        case WeaponType.PlayerShotgun:
                                                            entity.DismembermentPower = 2;
                                                            break;
                                                        case WeaponType.Sniper:
                                                            entity.DismembermentPower = 5;
                                                            break;
                                                        case WeaponType.MiniGun:
                                                            entity.DismembermentPower = 7;
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }
                                                else
                                                {
                                                    entity.DeathBy = 1;
                                                }
                                            }
                                            else
                                            {
                                                entity.DeathBy = 1;
                                            }

                                            // The gore particle is chosen by DeathBy: the
                                            // HeavyMech effect for 1 and the Tank effect for 2.
                                            // Levels from 16 on use the alien variants. The
                                            // particle is aimed along the normal when there is
                                            // one; otherwise it is placed at the intersect point
                                            // only.
                                            if (result.normal != null)
                                            {
                                                if (entity.DeathBy == 1)
                                                {
                                                    if (SwarmGame.CurrentLevel < 16)
                                                    {
                                                        GameParticle.PlayParticle(ParticleType.DestroyHeavyMech1, (Vector3)result.intersect,
                                                                            (Vector3)result.normal, Matrix.CreateRotationX(MathHelper.ToRadians(-90)));
                                                    }
                                                    else
                                                    {
                                                        GameParticle.PlayParticle(ParticleType.DestroyHeavyMech1Alien, (Vector3)result.intersect,
                                                                            (Vector3)result.normal, Matrix.CreateRotationX(MathHelper.ToRadians(-90)));
                                                    }
                                                }
                                                else if (entity.DeathBy == 2)
                                                {
                                                    if (SwarmGame.CurrentLevel < 16)
                                                    {
                                                        GameParticle.PlayParticle(ParticleType.DestroyTank3, (Vector3)result.intersect,
                                                                            (Vector3)result.normal, Matrix.CreateRotationX(MathHelper.ToRadians(-90)));
                                                    }
                                                    else
                                                    {
                                                        GameParticle.PlayParticle(ParticleType.DestroyTank3Alien, (Vector3)result.intersect,
                                                                (Vector3)result.normal, Matrix.CreateRotationX(MathHelper.ToRadians(-90)));

                                                    }
                                                }
                                            }
                                            else if (entity.DeathBy == 1)
                                            {
                                                if (SwarmGame.CurrentLevel < 16)
                                                {
                                                    GameParticle.PlayParticle(ParticleType.DestroyHeavyMech1, Matrix.CreateTranslation((Vector3)result.intersect),
                                                            Matrix.CreateRotationX(MathHelper.ToRadians(-90)));
                                                }
                                                else
                                                {
                                                    GameParticle.PlayParticle(ParticleType.DestroyHeavyMech1Alien, Matrix.CreateTranslation((Vector3)result.intersect),
                                                            Matrix.CreateRotationX(MathHelper.ToRadians(-90)));
                                                }
                                            }
                                            else if (entity.DeathBy == 2 || entity.DeathBy == 0)
                                            {
                                                if (SwarmGame.CurrentLevel < 16)
                                                {
                                                    GameParticle.PlayParticle(ParticleType.DestroyTank3, Matrix.CreateTranslation((Vector3)result.intersect),
                                                        Matrix.CreateRotationX(MathHelper.ToRadians(-90)));
                                                }
                                                else
                                                {
                                                    GameParticle.PlayParticle(ParticleType.DestroyTank3Alien, Matrix.CreateTranslation((Vector3)result.intersect),
                                                        Matrix.CreateRotationX(MathHelper.ToRadians(-90)));

                                                }
                                            }
                                            // Restarts the splat sound. A bug within 50 units of
                                            // the shot position also resets the screen splat, with
                                            // distance / 5 rounded: at 23 units,
                                            // Convert.ToInt32(4.6) gives 5.
                                            if (GameSound.IsPlaying(soundDeath) == true)
                                            {
                                                GameSound.Stop(soundDeath);
                                            }
                                            soundDeath = GameSound.Play3D(SoundTrack.Splat, this.OwnerUnit.Emitter);
                                            float bugDistance = Vector3.Distance(position, entity.Position);
                                            if (bugDistance > 0 && bugDistance < 50)
                                            {
                                                SwarmGame.BugSplat.Reset(Convert.ToInt32(bugDistance / 5));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion Collide the bugs

                // Ray-tests the target and world layers from the camera and returns the nearest
                // hit within range, or null.
                CollisionResult resultFire = FireHitTest(camPos, direction, distance, ref targetCollisionLayer, ref worldCollisionLayer);
                if (resultFire != null)
                {
                    if (resultFire.detectedCollide != null)
                    {
                        ParticleType partTypeHit = ParticleType.Count;
                        // For a unit hit, the result is replaced with a point on the target's
                        // collision sphere. Small arms use the direction toward the shooter with
                        // random jitter, so impacts scatter over the sphere. Cannons and melee use
                        // the exact direction from the sphere center but put the impact at the
                        // center itself. These cases read the collide as a CollideSphere.
                        if (resultFire.detectedCollide.Owner is GameUnit)
                        {
                            GameUnit target = resultFire.detectedCollide.Owner as GameUnit;

                            CollideSphere tempCollideSphere = resultFire.detectedCollide as CollideSphere;

                            switch (this.WeaponType)
                            {
                                case WeaponType.CameleerGun:
                                case WeaponType.MaomingGun:
                                case WeaponType.PlayerMachineGun:
                                case WeaponType.PlayerHandgun:
                                case WeaponType.PlayerShotgun:
                                case WeaponType.BugSpray:
                                case WeaponType.Sniper:
                                case WeaponType.HammerHead:
                                case WeaponType.M4:
                                case WeaponType.MiniGun:
                                case WeaponType.RocketLauncher:
                                case WeaponType.SMG:
                                case WeaponType.ShotGun:
                                    Vector3 N = this.OwnerUnit.Position - target.Position;
                                    N.Normalize();
                                    N.X += HelperMath.RandomNormal2();
                                    N.Y += HelperMath.RandomNormal2();
                                    N.Normalize();
                                    resultFire.normal = N;
                                    resultFire.intersect = tempCollideSphere.BoundingSphere.Center + N * tempCollideSphere.Radius;
                                    break;
                                case WeaponType.DuskmasCannon:
                                case WeaponType.HammerCannon:
                                case WeaponType.TigerCannon:
                                case WeaponType.PhantomMelee:
                                    N = this.OwnerUnit.Position - tempCollideSphere.BoundingSphere.Center;
                                    N.Normalize();
                                    resultFire.normal = N;
                                    resultFire.intersect = tempCollideSphere.BoundingSphere.Center;
                                    break;
                                default:
                                    break;
                            }
                            partTypeHit = partTypeHit1;

                            hitlocation = resultFire.intersect.Value;
                        }
                        else
                        {
                            // A non-unit hit keeps the ray-test point and uses the world hit
                            // particle.
                            partTypeHit = partTypeHit2;
                            hitlocation = resultFire.intersect.Value;
                        }

                        // BugSpray, HammerHead and RocketLauncher leave no hit particle or decal
                        // here.
                        if (this.WeaponType != WeaponType.BugSpray &&
                            this.WeaponType != WeaponType.HammerHead &&
                            this.WeaponType != WeaponType.RocketLauncher )
                        {
                            if (resultFire.normal != null)
                            {
                                GameParticle.PlayParticle(partTypeHit, (Vector3)resultFire.intersect,
                                     (Vector3)resultFire.normal, Matrix.CreateRotationX(MathHelper.ToRadians(-90)));
                                // A bug-splat decal goes on the surface when this shot killed a
                                // bug and the surface is within 500 units. Otherwise a bullet hole
                                // is added.
                                if (interact == true && resultFire.distance < 500 &&
                                    this.WeaponType != WeaponType.BugSpray)
                                {
                                    SwarmGame.DecalManager.AddDecal2(DecalType.BugSplat, (Vector3)resultFire.intersect,
                                        (Vector3)resultFire.normal, 50, 10,
                                        resultFire.triangles[0], resultFire.triangles[1], resultFire.triangles[2]);
                                }
                                else
                                {
                                    if (this.WeaponType != WeaponType.PlayerShotgun)
                                    {
                                        SwarmGame.DecalManager.AddDecal(DecalType.BulletHole, (Vector3)resultFire.intersect,
                                            (Vector3)resultFire.normal, 0.7f, 10,
                                            resultFire.triangles[0], resultFire.triangles[1], resultFire.triangles[2]);
                                    }
                                    else
                                    {
                                        // The player shotgun scatters Randomi(5, 10) holes. The
                                        // offsets grow with distance / 30, so at 300 units each
                                        // axis offset is RandomNormal2 times 10. The offset plane
                                        // follows the normal: X and Y when the normal's X is 0, Y
                                        // and Z when its Z is 0, and X and Z otherwise.
                                        Vector3 v3 = Vector3.Zero;
                                        int randomLocation = HelperMath.Randomi(5, 10);
                                        for (int count = 0; count < randomLocation; count++)
                                        {
                                            if (resultFire.normal.Value.X == 0)
                                            {
                                                v3 = new Vector3(HelperMath.RandomNormal2(), HelperMath.RandomNormal2(), 0) * resultFire.distance / 30;
                                            }
                                            else if (resultFire.normal.Value.Z == 0)
                                            {
                                                v3 = new Vector3(0, HelperMath.RandomNormal2(), HelperMath.RandomNormal2()) * resultFire.distance / 30;
                                            }
                                            else
                                            {
                                                v3 = new Vector3(HelperMath.RandomNormal2(), 0, HelperMath.RandomNormal2()) * resultFire.distance / 30;
                                            }
                                            SwarmGame.DecalManager.AddDecal(DecalType.BulletHole, (Vector3)resultFire.intersect + v3,
                                            (Vector3)resultFire.normal, 0.7f, 10,
                                            resultFire.triangles[0], resultFire.triangles[1], resultFire.triangles[2]);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                GameParticle.PlayParticle(partTypeHit, Matrix.CreateTranslation((Vector3)resultFire.intersect),
                                     Matrix.CreateRotationX(MathHelper.ToRadians(-90)));
                            }
                        }

                        // Unit hits are passed to the target's ActionHit with the shooter, and
                        // only these make Fire return true.
                        if (resultFire.detectedCollide.Owner is GameUnit)
                        {
                            GameUnit target = (GameUnit)resultFire.detectedCollide.Owner;
                            

                            target.ActionHit(this.OwnerUnit);
                            hit = true;
                        }


                    }
                }


                // The tracer runs from the muzzle location chosen above to the hit point, or to
                // full range when nothing was struck.
                if (specData.TracerBulletFire == true)
                {
                    SwarmGame.CurrentStage.TracerBulletManager.Fire(0, fireLoc, hitlocation,
                         specData.TracerBulletSpeed, specData.TracerBulletLength,
                         specData.TracerBulletThickness, true);
                }

                return hit;
            }
        }

        /// <summary>
        /// Launches the spec's projectile from the given position. A hit within range shortens the
        /// flight to that distance and passes on the hit point, normal and triangle for the
        /// projectile manager. Missiles fly at 20, HammerHead shells at 40, and BugSpray at 100
        /// with a fixed range of 200 that overrides any hit distance. Other types pass None with
        /// speed 0.
        /// </summary>
        private void FireProjectile(Vector3 position, Vector3 direction, float distance, 
                                     ref CollisionLayer targetCollisionLayer, ref CollisionLayer worldCollisionLayer,
                                     Matrix? fireBone1, Matrix? fireBone2 )
        {
            CollisionResult result = FireHitTest(position, direction, distance, ref targetCollisionLayer, ref worldCollisionLayer);
            Vector3 intersectLoc = Vector3.Zero;
            Vector3 normal = Vector3.Zero;
            if (result != null && result.detectedCollide != null)
            {
                distance = result.distance;
                intersectLoc = (Vector3)result.intersect;
                normal = (Vector3)result.normal;
            }

            ProjectileTypes type = ProjectileTypes.None;
            float speed = 0;

            if (specData.Type == WeaponType.RocketLauncher)
            {
                type = ProjectileTypes.Missle; speed = 20;
            }
            else if (specData.Type == WeaponType.HammerHead)
            {
                type = ProjectileTypes.Hammerhead; speed = 40;
            }
            else if (specData.Type == WeaponType.BugSpray)
            {
                type = ProjectileTypes.BugSpray;
                speed = 100;
                distance = 200;
            }

            // Without any hit result, zero vectors stand in for the triangle corners.
            if (result != null)
            {
                SwarmGame.CurrentGameLevel.ProjectileManager.AddProjectile(type, position, direction, distance, speed,
                                                    ref targetCollisionLayer, ref worldCollisionLayer, fireBone1, fireBone2, intersectLoc, normal,
                                                    result.triangles[0], result.triangles[1], result.triangles[2]);
            }
            else
            {
                SwarmGame.CurrentGameLevel.ProjectileManager.AddProjectile(type, position, direction, distance, speed,
                                                    ref targetCollisionLayer, ref worldCollisionLayer, fireBone1, fireBone2, intersectLoc, normal,
                                                    Vector3.Zero, Vector3.Zero, Vector3.Zero);
            }
        }

        /// <summary>
        /// Returns true only when a fire sound was playing and was stopped.
        /// </summary>
        public bool StopFireSound()
        {
            if (GameSound.IsPlaying(soundFire) == true)
            {
                GameSound.Stop(soundFire);
                return true;
            }
            return false;
        }

        public bool StopReloadSound()
        {
            if (GameSound.IsPlaying(soundReload) == true)
            {
                GameSound.Stop(soundReload);
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only while Ready with at least one bullet in the magazine. Fire itself does not
        /// check this.
        /// </summary>
        public bool IsPossibleToFire()
        {
            if (this.state == WeaponState.Ready && this.CurrentAmmo > 0)
                return true;

            return false;
        }

        /// <summary>
        /// True while Ready when the magazine is not full and there is reserve ammo or the reserve
        /// is endless (-1).
        /// </summary>
        public bool IsPossibleToReload()
        {
            if (this.state == WeaponState.Ready)
            {
                if ((this.RemainAmmo > 0 || specData.TotalBulletCount == -1) && this.CurrentAmmo < specData.ReloadBulletCount)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Names the collide after this node and makes the weapon its owner. Drop, Pickup and
        /// Discard then use it, so it must be set before any of them.
        /// </summary>
        public void SetCollide(CollideElement collide)
        {
            modelCollide = collide;
            modelCollide.Name = Name + "_Collide";
            modelCollide.Owner = this;
        }

        /// <summary>
        /// These three setters affect only the dropped model, which is the first row's primary
        /// mesh.
        /// </summary>
        public void SetDroppedModelEnableCulling(bool enable)
        {
            GameModel m = modelWeapon[0, 0];
            m.EnableCulling = enable;
        }

        public void SetDroppedModelActiveFog(bool enable)
        {
            GameModel m = modelWeapon[0, 0];
            m.ActiveFog = enable;
        }

        public void SetDroppedModelActiveLighting(bool enable)
        {
            GameModel m = modelWeapon[0, 0];
            m.ActiveLighting = enable;
        }

        /// <summary>
        /// Attaches the weapon to the new owner, re-enables and shows every row's primary mesh with
        /// an identity transform, and removes the pickup collide from its layer. The node itself is
        /// then disabled and hidden, and it is no longer counted as in the world.
        /// </summary>
        public void Pickup(NodeBase owner)
        {
            AttachOwner(owner);
            for ( int i = 0; i < modelWeapon.GetLength(0); i++ )
            {
                modelWeapon[i, 0].Enabled = true;
                modelWeapon[i, 0].Visible = true;
                modelWeapon[i, 0].WorldTransform = Matrix.Identity;
            }
            Collide.RemoveInLayer();

            DroppedModel.SetRootAxis(Matrix.Identity);

            WorldTransform = Matrix.Identity;

            isDropped = false;
            Enabled = false;
            Visible = false;
        }

        /// <summary>
        /// Attaches the weapon to a world node, registers the pickup collide when a layer is given,
        /// and tips the model -90 degrees about X. While it is in the world, OnUpdate spins it in
        /// place at the given position.
        /// </summary>
        public void Drop(Vector3 position, NodeBase parent, CollisionLayer layer)
        {
            AttachOwner(parent);

            if (layer != null)
            {
                layer.AddCollide(this.Collide);
            }

            DroppedModel.SetRootAxis(Matrix.CreateRotationX(MathHelper.ToRadians(-90)));

            Position = position;

            isDropped = true;
            Enabled = true;
            Visible = true;
        }

        /// <summary>
        /// Leaves every parent and every collision layer and resets the transforms, so the weapon
        /// is neither carried nor in the world.
        /// </summary>
        public void Discard()
        {
            DetachOwner();
            Collide.RemoveInLayer();

            DroppedModel.SetRootAxis(Matrix.Identity);

            WorldTransform = Matrix.Identity;

            isDropped = false;
            Enabled = false;
            Visible = false;
        }

        /// <summary>
        /// Sound cues held between calls so later calls can stop or test them. The death cue is
        /// used for both the ship hit and the splat.
        /// </summary>
        private Cue soundScream;
        private Cue soundDeath;
        private Cue soundFire;
        private Cue soundReload;
        private Cue soundReady;

        /// <summary>
        /// Only starts the reload: it sets Reloading, plays the effects and stops the fire sound.
        /// OnUpdate moves the bullets after ReloadIntervalTime. It does not check
        /// IsPossibleToReload and always returns true. For the machine-gun family, the sound
        /// depends on the reloading unit's type; unit types other than the four listed get no
        /// sound.
        /// </summary>
        public bool Reload(UnitTypeId type)
        {
            state = WeaponState.Reloading;

            ParticleType particleType = ParticleType.Count;
            SoundTrack soundTrack = SoundTrack.Count;
            switch (this.WeaponType)
            {
                case WeaponType.PlayerMachineGun:
                case WeaponType.BugSpray:
                case WeaponType.Sniper:
                case WeaponType.HammerHead:
                case WeaponType.M4:
                case WeaponType.MiniGun:
                case WeaponType.RocketLauncher:
                case WeaponType.SMG:
                case WeaponType.ShotGun:
                    particleType = ParticleType.PlayerMachineGunReload;
                    switch (type)
                    {
                        case UnitTypeId.Grund:
                        case UnitTypeId.Kiev:
                            soundTrack = SoundTrack.PlayerMachineGunGrundReload;
                            break;
                        case UnitTypeId.Mark:
                        case UnitTypeId.Yager:
                            soundTrack = SoundTrack.PlayerMachineGunMarkReload;
                            break;
                        default:
                            break;
                    }
                    break;
                case WeaponType.PlayerShotgun:
                    soundTrack = SoundTrack.PlayerShotgunReload;
                    break;
                case WeaponType.PlayerHandgun:
                    particleType = ParticleType.PlayerHandgunReload;
                    soundTrack = SoundTrack.PlayerHandgunReload;
                    break;
                case WeaponType.MaomingGun:
                default:
                    break;
            }

            // The reload particle plays at each row's muzzle, which needs the bone indices built
            // by the constructor.
            if (particleType != ParticleType.Count)
            {
                for ( int i = 0; i < this.SpecData.ModelCount; i++ )
                {
                    int foreDummyIndex = -1;
                    Matrix world = Matrix.Identity;
                    foreDummyIndex = indexWeaponFireDummy[i];
                    world = modelWeapon[i, 0].BoneTransforms[foreDummyIndex];

                    if (particleType != ParticleType.Count)
                    {
                        GameParticle.PlayParticle(particleType, world, Matrix.CreateRotationX(MathHelper.ToRadians(-90)));
                    }
                }
            }

            switch (this.WeaponType)
            {
                case WeaponType.PlayerMachineGun:
                case WeaponType.BugSpray:
                case WeaponType.Sniper:
                case WeaponType.HammerHead:
                case WeaponType.M4:
                case WeaponType.MiniGun:
                case WeaponType.RocketLauncher:
                case WeaponType.SMG:
                case WeaponType.ShotGun:
                    if (GameSound.IsPlaying(soundFire) == true)
                    {
                        GameSound.Stop(soundFire);
                    }
                    break;
                default:
                    break;
            }
            // In Versus play, the reload sound uses the single player's emitter, like the fire
            // sound.
            if (soundTrack != SoundTrack.Count)
            {
                if (SwarmGame.CurrentGameLevel.Info.GamePlayType == GamePlayTypeId.Versus)
                {
                    soundReload = GameSound.Play3D(soundTrack, SwarmGame.SinglePlayer.Emitter);
                }
                else
                {
                    soundReload = GameSound.Play3D(soundTrack, this.OwnerUnit.Emitter);
                }
            }
            return true;
        }
        #endregion runtime system

        /// <summary>
        /// Tests the same ray against the target layer and the world layer and returns the closer
        /// hit within distance, or null. For example, with a range of 100, a target at 80 and a
        /// wall at 50 returns the wall, while a target at 80 and a wall at 120 returns the target.
        /// The returned object is one of the shared static results.
        /// </summary>
        protected static SwarmData.Collision.CollisionResult FireHitTest(Vector3 position, Vector3 direction, float distance, 
            ref CollisionLayer targetCollisionLayer, ref CollisionLayer worldCollisionLayer)
        {
            bool hit = false;
            CollideRay sphereRay = new CollideRay(position, direction);
            fireResult.Clear();
            FrameworkCore.CollisionContext.HitTest(sphereRay, ref targetCollisionLayer, ResultType.Min, ref fireResult);
            if (fireResult.detectedCollide != null && fireResult != null)
            {
                if (fireResult.distance <= distance)
                    hit = true;
            }

            worldResult.Clear();
            FrameworkCore.CollisionContext.HitTest(sphereRay, ref worldCollisionLayer, ResultType.Min, ref worldResult);
            if (worldResult != null)
            {
                if (worldResult.distance <= distance)
                {
                    if (hit == true)
                    {
                        if (worldResult.distance < fireResult.distance)
                            return worldResult;
                    }
                    else
                        return worldResult;
                }
            }

            if (hit == true)
                return fireResult;

            return null;
        }

        private bool TestRayintersectSphere(CollideRay sourceCollide, CollideSphere targetCollide, ref CollisionResult result)
        {
            float? hitDistance = sourceCollide.Ray.Intersects(targetCollide.BoundingSphere);

            if (hitDistance != null)
            {
                if (result != null)
                {
                    Vector3 NegativeNormal = Vector3.Normalize(sourceCollide.Ray.Position - targetCollide.BoundingSphere.Center);
                    Vector3 Scalar = NegativeNormal * targetCollide.Radius;
                    result.distance = (float)hitDistance;
                    result.detectedCollide = targetCollide;
                    result.intersect = targetCollide.BoundingSphere.Center + Scalar;
                    result.normal = null;
                    result.collideCount++;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// On a true ray hit, the point is placed 5 units from the box center toward the ray
        /// origin, and the normal is left null. With a nonzero radius, a miss still counts when the
        /// box center is within 300 units and each component of the ray direction is within radius
        /// of the direction to the center. In that case the caller's ray is re-aimed at the center,
        /// and the center becomes the hit point.
        /// </summary>
        public bool TestRayintersectBox(CollideRay sourceCollide, CollideBox targetCollide, ref CollisionResult result, float radius)
        {
            float? hitDistance = sourceCollide.Ray.Intersects(targetCollide.BoundingBox);

            if (hitDistance != null)
            {
                if (result != null)
                {
                    Vector3 center = (targetCollide.BoundingBox.Max + targetCollide.BoundingBox.Min) / 2;
                    Vector3 NegativeNormal = Vector3.Normalize(sourceCollide.Ray.Position - center);
                    Vector3 Scalar = NegativeNormal * 5;
                    result.distance = (float)hitDistance;
                    result.detectedCollide = targetCollide;
                    result.intersect = center + Scalar;
                    result.normal = null;
                    result.collideCount++;
                }
                return true;
            }

            if (radius == 0)
                return false;

            Vector3 boxCenter = (targetCollide.BoundingBox.Max + targetCollide.BoundingBox.Min) / 2;
            Vector3 NegativeNormal2 = -Vector3.Normalize(sourceCollide.Ray.Position - boxCenter);
            float distance = Vector3.Distance(boxCenter, sourceCollide.Ray.Position);
            // For example, with radius 0.2, a direction of (0, 0, -1) and a direction to the
            // center of (0.1, 0, -0.99), the differences are 0.1, 0 and 0.01, all under 0.2, so it
            // counts as a hit.
            if (distance < 300 && Math.Abs(sourceCollide.Ray.Direction.X - NegativeNormal2.X) < radius &&
                Math.Abs(sourceCollide.Ray.Direction.Y - NegativeNormal2.Y) < radius &&
                Math.Abs(sourceCollide.Ray.Direction.Z - NegativeNormal2.Z) < radius)
            {
                sourceCollide.Ray = new Ray(sourceCollide.Ray.Position, NegativeNormal2);
                result.intersect = boxCenter;
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Stops the ready beep and the shared rocket waiting beep, then sets the unload flag, so
        /// OnUpdate swings the model out and stops restarting the beep.
        /// </summary>
        public void UnloadWeapon()
        {
            if (soundReady != null)
            {
                if (GameSound.IsPlaying(soundReady) == true)
                {
                    GameSound.Stop(soundReady);
                }
            }
            if (SwarmGame.RocketLauncherBeep != null)
            {
                if (GameSound.IsPlaying(SwarmGame.RocketLauncherBeep) == true)
                {
                    GameSound.Stop(SwarmGame.RocketLauncherBeep);
                }
            }
            SwarmGame.RocketLauncherBeep = null;
            this.unloadWeapon = true;
        }
        /// <summary>
        /// Clears the unload flag, so OnUpdate swings the model back in. The rocket ready beep can
        /// then play once the swing ends.
        /// </summary>
        public void LoadWeapon()
        {
            this.unloadWeapon = false;
        }

        /// <summary>
        /// Acts only when the first camera is a FollowCamera. The kickback values come from the
        /// weapon type, and types not listed get none. The gamepad vibration is one tenth of time
        /// and energy: a rocket's (3, 25) gives 0.3, 2.5 and 2.5.
        /// </summary>
        void CameraKickBack(float time, float energy)
        {
            if (FrameworkCore.CurrentCamera.FirstCamera as FollowCamera != null)
            {
                ViewCamera viewCamera = FrameworkCore.CurrentCamera;
                FollowCamera followCamera = viewCamera.GetCamera(0) as FollowCamera;
                switch (this.WeaponType)
                {
                    case WeaponType.BugSpray:
                        followCamera.SetKickback(0.2f, 0.1f, 0.001f);
                        break;
                    case WeaponType.M4:
                        followCamera.SetKickback(0.2f, 0.2f, 0.002f);
                        break;
                    case WeaponType.PlayerShotgun:
                        followCamera.SetKickback(0.5f, 0.5f, 0.01f);
                        break;
                    case WeaponType.SMG:
                        followCamera.SetKickback(0.1f, 0.2f, 0.002f);
                        break;
                    case WeaponType.Sniper:
                        followCamera.SetKickback(0.5f, 0.5f, 0.01f);
                        break;
                    case WeaponType.RocketLauncher:
                        followCamera.SetKickback(0.5f, 0.5f, 0.015f);
                        break;
                    case WeaponType.ShotGun:
                        followCamera.SetKickback(0.5f, 0.5f, 0.01f);
                        break;
                    case WeaponType.MiniGun:
                        followCamera.SetKickback(0.1f, 0.3f, 0.002f);
                        break;
                    case WeaponType.HammerHead:
                        followCamera.SetKickback(0.2f, 0.5f, 0.005f);
                        break;
                }

                InputComponent inputXBOX360 = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);
                inputXBOX360.SetGamePadVibration(0.1f * time, 0.1f * energy,0.1f * energy);        
            }
        }
    }
}
