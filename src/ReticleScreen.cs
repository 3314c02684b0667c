/*
 * Draws the on-screen crosshair or scope overlay for the current weapon, and turns it red while a
 * swarm member lies under the screen centre. SwitchReticle sets the weapon, resets zoom and
 * restarts a one-second fade-in. ToggleScope cycles zoom levels for Sniper and SMG only, narrowing
 * the camera field of view and lowering CameraSpeed. Update advances the fade and, on every sixth
 * call, casts a ray from the camera through the screen centre against swarm members in nearby grid
 * cells; Draw reads the resulting bugSighted flag. LoadContent must run before Draw, and
 * UnloadContent disposes the sprite batch that Draw uses.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using SwarmData;
using SwarmData.Collision;

namespace Swarm
{
    public class ReticleScreen
    {
        public bool Active;
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Indices follow the load order in LoadContent: 0 and 8 are full-screen scope overlays,
        /// the others are per-weapon crosshairs.
        /// </summary>
        private Texture2D[] reticleTextures = new Texture2D[10];
        private ReticleType currentType;
        private ReticleType scopeType;
        /// <summary>
        /// Seconds since the last SwitchReticle; it drives the fade and stops growing once the
        /// alpha reaches 1.
        /// </summary>
        private float elapsedTime;
        private float tranparency;
        private bool bugSighted;
        /// <summary>
        /// Counts Update calls; the ray test runs only when this passes 5, which is every sixth
        /// call.
        /// </summary>
        private int loopsSinceDetect;
        /// <summary>
        /// Set by SwitchReticle and ToggleScope to 1, 0.3 or 0.05 as the zoom level rises.
        /// </summary>
        public float CameraSpeed = 1f;
        /// <summary>
        /// 0 is unzoomed, 1 and 2 are zoom steps; only Sniper reaches 2.
        /// </summary>
        private int scopeSetting = 0;

        /// <summary>
        /// Draw indexes this per weapon: BugSpray 0, M4 1, HammerHead 2, MiniGun 3, RocketLauncher
        /// 4, ShotGun 5, SMG 6, Sniper 7.
        /// </summary>
        private float[] scales = new float[] { .30f, .30f, .60f, .30f, .30f, .60f, .30f, .90f };
        private float[] distances = new float[] { 100, 1000, 1000, 1000, 1000, 1000, 2000, 1000 };

        public void LoadContent()
        {
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);
            reticleTextures[0] = FrameworkCore.ContentManager.Load<Texture2D>("textures/reticles/sniperscope");
            reticleTextures[1] = FrameworkCore.ContentManager.Load<Texture2D>("textures/reticles/bugsprayreticle");
            reticleTextures[2] = FrameworkCore.ContentManager.Load<Texture2D>("textures/reticles/m4reticle");
            reticleTextures[3] = FrameworkCore.ContentManager.Load<Texture2D>("textures/reticles/hammerheadreticle");
            reticleTextures[4] = FrameworkCore.ContentManager.Load<Texture2D>("textures/reticles/minigunreticle");
            reticleTextures[5] = FrameworkCore.ContentManager.Load<Texture2D>("textures/reticles/rlreticle");
            reticleTextures[6] = FrameworkCore.ContentManager.Load<Texture2D>("textures/reticles/shotgunreticle");
            reticleTextures[7] = FrameworkCore.ContentManager.Load<Texture2D>("textures/reticles/smgreticle");
            reticleTextures[8] = FrameworkCore.ContentManager.Load<Texture2D>("textures/reticles/smgscope");
            reticleTextures[9] = FrameworkCore.ContentManager.Load<Texture2D>("textures/reticles/sniperreticle");
        }

        public void UnloadContent()
        {
            spriteBatch.Dispose();
            spriteBatch = null;
        }

        /// <summary>
        /// Every weapon change drops any scope, restores the 45° field of view and full camera
        /// speed, and sets alpha back to 0 so the new crosshair fades in.
        /// </summary>
        public void SwitchReticle(ReticleType newType)
        {
            scopeType = ReticleType.None;
            FrameworkCore.CurrentCamera.FirstCamera.SetPespective(MathHelper.ToRadians(45), FrameworkCore.ViewWidth, FrameworkCore.ViewHeight, 0.1f, 100000f);
            CameraSpeed = 1f;
            scopeSetting = 0;
            currentType = newType;
            elapsedTime = 0;
            tranparency = 0;
        }

        /// <summary>
        /// Each call steps the zoom: Sniper goes 0 to 1 to 2 to 0 with fields of view of 45°, 12°
        /// and 4°, and SMG goes 0 to 1 to 0. Any other weapon is ignored.
        /// </summary>
        public void ToggleScope()
        {
            if (currentType == ReticleType.Sniper || currentType == ReticleType.SMG)
            {
                scopeSetting++;

                if (scopeSetting > 2)
                {
                    scopeSetting = 0;
                }
                // SMG has no second zoom step, so a value of 2 wraps straight back to unzoomed.
                if (scopeSetting == 2 && currentType == ReticleType.SMG)
                {
                    scopeSetting = 0;
                }

                if (scopeSetting == 0)
                {
                    scopeType = ReticleType.None;
                    FrameworkCore.CurrentCamera.FirstCamera.SetPespective(MathHelper.ToRadians(45), FrameworkCore.ViewWidth, FrameworkCore.ViewHeight, 0.1f, 100000f);
                    CameraSpeed = 1f;
                }
                if (scopeSetting == 1)
                {
                    if (currentType == ReticleType.Sniper)
                    {
                        scopeType = ReticleType.SniperScope;
                    }
                    else if (currentType == ReticleType.SMG)
                    {
                        scopeType = ReticleType.SMGScope;
                    }
                    FrameworkCore.CurrentCamera.FirstCamera.SetPespective(MathHelper.ToRadians(12), FrameworkCore.ViewWidth, FrameworkCore.ViewHeight, 0.1f, 100000f);
                    CameraSpeed = .3f;
                }
                if (scopeSetting == 2)
                {
                    if (currentType == ReticleType.Sniper)
                    {
                        scopeType = ReticleType.SniperScope;
                    }
                    else if (currentType == ReticleType.SMG)
                    {
                        scopeType = ReticleType.SMGScope;
                    }
                    FrameworkCore.CurrentCamera.FirstCamera.SetPespective(MathHelper.ToRadians(4), FrameworkCore.ViewWidth, FrameworkCore.ViewHeight, 0.1f, 100000f);
                    CameraSpeed = 0.05f;
                }
            }
        }

        #region ray checking
        /// <summary>
        /// Shared result and ray, reused across every test instead of being allocated per check.
        /// </summary>
        private SwarmData.Collision.CollisionResult result = new SwarmData.Collision.CollisionResult();
        private CollideRay sourceCollide = new CollideRay(Vector3.Zero, Vector3.Forward);

        public void Update(GameTime gameTime)
        {
            if (tranparency < 1.0f)
            {
                // The cast makes the division floating-point, so 16 ms adds 0.016 seconds.
                elapsedTime += (float)gameTime.ElapsedGameTime.Milliseconds / 1000;
                // Alpha equals elapsed seconds, so the fade lasts one second; at 60 updates per
                // second it takes about 60 calls.
                tranparency = elapsedTime / 1;
                if (tranparency > 1)
                {
                    tranparency = 1;
                }
            }
            loopsSinceDetect++;
            if (loopsSinceDetect > 5)
            {
                loopsSinceDetect = 0;

                // Cleared only when a check runs, so the flag holds its last value through the
                // five calls in between.
                bugSighted = false;
                Vector3 position = FrameworkCore.CurrentCamera.FirstCamera.Position;
                // The ray starts from the camera position, but its direction comes from the
                // screen-centre unprojection.
                Ray ray = CalculateCursorRay(FrameworkCore.CurrentCamera.FirstCamera.ProjectionMatrix, FrameworkCore.CurrentCamera.FirstCamera.ViewMatrix);
                Vector3 direction = ray.Direction;
                sourceCollide.Transform2(position, direction);

                // Maps world X and Z to grid indices in 100-unit cells shifted by 30. For example,
                // X = 1240 gives 12.4, which rounds to 12 and becomes cell 42.
                int xCell = (int)Math.Round(position.X / 100f) + 30;
                int yCell = (int)Math.Round(position.Z / 100f) + 30;

                // Scans an 8 by 8 block from 4 cells below to 3 cells above the camera's cell,
                // skipping negative indices.
                for (int i = xCell - 4; i < xCell + 4; i++)
                {
                    for (int j = yCell - 4; j < yCell + 4; j++)
                    {
                        if (i < 0 || j < 0)
                        {
                            continue;
                        }

                        // Leaving here ends the whole check with bugSighted still false.
                        if (SwarmGame.CurrentGameLevel.SwarmManager == null)
                        {
                            return;
                        }
                        for (int k = 0; k < SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.arrayGroups[i, 0, j].listSwarm.Count; k++)
                        {
                            SwarmEntity swarm;
                            // Each element is read under a lock on the shared group array.
                            lock (SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.arrayGroups)
                            {
                                swarm = SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.arrayGroups[i, 0, j].listSwarm[k];
                            }
                            // Dead members, and members below Y = -200, never count as sighted.
                            if (swarm.IsDead || swarm.Position.Y < -200)
                            {
                                continue;
                            }

                            // The result object is shared, so it is cleared before each test and
                            // the hit check reads only this member's result.
                            result.Clear();
                            TestRayintersectBox(sourceCollide, swarm.BoundingBox, ref result);
                            if (result.intersect != null)
                            {
                                bugSighted = true;
                                // The first hit ends the search; the two checks below carry the
                                // break out of the outer loops.
                                break;
                            }
                        }
                        if (bugSighted)
                        {
                            break;
                        }
                    }
                    if (bugSighted)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Ray.Intersects gives the distance to the box, or null on a miss. On a hit, the reported
        /// point is not the surface hit: it is the box centre moved 5 units toward the ray origin,
        /// and the normal is left null. The method returns true on any hit, even when result is
        /// null.
        /// </summary>
        public bool TestRayintersectBox(CollideRay sourceCollide, CollideBox targetCollide, ref SwarmData.Collision.CollisionResult result)
        {
            Nullable<float> hitDistance = sourceCollide.Ray.Intersects(targetCollide.BoundingBox);
            if (hitDistance.HasValue)
            {
                if (result != null)
                {
                    // For example, a box from (0,0,0) to (10,10,10) has its centre at (5,5,5);
                    // with the ray origin at (5,5,-20), the offset is (0,0,-5) and the stored
                    // point is (5,5,0).
                    Vector3 position = (targetCollide.BoundingBox.Max + targetCollide.BoundingBox.Min) / 2f;
                    Vector3 toRayOrigin = Vector3.Normalize(sourceCollide.Ray.Position - position);
                    Vector3 offset = toRayOrigin * 5f;
                    result.distance = hitDistance.Value;
                    result.detectedCollide = targetCollide;
                    result.intersect = new Vector3?(position + offset);
                    result.normal = null;
                    result.collideCount++;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unprojects the screen centre at depth 0 (the near plane) and depth 1 (the far plane)
        /// with an identity world matrix. The normalised difference between the two points is the
        /// direction, and the near point is the origin.
        /// </summary>
        public Ray CalculateCursorRay(Matrix projectionMatrix, Matrix viewMatrix)
        {
            Vector3 source = new Vector3(FrameworkCore.ViewWidth/2, FrameworkCore.ViewHeight/2, 0);
            Vector3 farSource = new Vector3(FrameworkCore.ViewWidth / 2, FrameworkCore.ViewHeight / 2, 1);
            Vector3 position = FrameworkCore.Game.GraphicsDevice.Viewport.Unproject(source, projectionMatrix, viewMatrix, Matrix.Identity);
            Vector3 farPosition = FrameworkCore.Game.GraphicsDevice.Viewport.Unproject(farSource, projectionMatrix, viewMatrix, Matrix.Identity);
            Vector3 direction = farPosition - position;
            direction.Normalize();
            return new Ray(position, direction);
        }

        #endregion

        public void Draw()
        {
            // Nothing is drawn while inactive or paused.
            if (!Active || SwarmGame.PauseGame || SwarmGame.PauseGame)
            {
                return;
            }
            

            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            Rectangle titleSafeArea = viewport.TitleSafeArea;
            float xRatio = viewport.Width / 1920.0f;
            // Sizes scale with viewport height against a 1080-pixel reference, so the crosshair
            // keeps its share of screen height at any width.
            float yRatio = viewport.Height / 1080.0f;
            Vector2 center = new Vector2(viewport.Width / 2f, viewport.Height / 2f);
            // Half of the 512-pixel texture size, scaled by height. Subtracting this times the
            // weapon scale from the centre places the rectangle so it is centred. For example, at
            // 1280x720 with scale 0.3 the rectangle is (588, 308, 102, 102).
            Vector2 textureCenter = new Vector2(256.0f * yRatio, 256.0f * yRatio);

            // Non-premultiplied blending lets the colour's alpha act directly as the fade
            // transparency.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // A crosshair is drawn only when unscoped with ammo. With no ammo and no scope,
            // control falls to the else branch, whose switch matches nothing, so nothing is drawn.
            if (scopeType == ReticleType.None && SwarmGame.CurrentAmmo > 0)
            {
                switch (currentType)
                {
                    case ReticleType.BugSpray:
                        {
                            Rectangle position = new Rectangle((int)(center.X - textureCenter.X * scales[0]), (int)(center.Y - textureCenter.Y * scales[0]), (int)(512*scales[0]*yRatio), (int)(512 * scales[0] * yRatio));

                            // Red while a swarm member is under the centre, cyan otherwise; both
                            // use the fade alpha.
                            if (bugSighted)
                            {
                                spriteBatch.Draw(reticleTextures[1], position, new Color(0.8f, 0, 0, tranparency));
                            }
                            else
                            {
                                spriteBatch.Draw(reticleTextures[1], position, new Color(0, 0.8f, 0.8f, tranparency));
                            }
                        }
                        break;
                    case ReticleType.M4:
                        {
                            Rectangle position = new Rectangle((int)(center.X - textureCenter.X * scales[1]), (int)(center.Y - textureCenter.Y * scales[1]), (int)(512 * scales[1] * yRatio), (int)(512 * scales[1] * yRatio));
                            if (bugSighted)
                            {
                                spriteBatch.Draw(reticleTextures[2], position, new Color(0.8f, 0, 0, tranparency));
                            }
                            else
                            {
                                spriteBatch.Draw(reticleTextures[2], position, new Color(0, 0.8f, 0.8f, tranparency));
                            }
                        }
                        break;
                    case ReticleType.HammerHead:
                        {
                            Rectangle position = new Rectangle((int)(center.X - textureCenter.X * scales[2]), (int)(center.Y - textureCenter.Y * scales[2]), (int)(512 * scales[2] * yRatio), (int)(512 * scales[2] * yRatio));
                            if (bugSighted)
                            {
                                spriteBatch.Draw(reticleTextures[3], position, new Color(0.8f, 0, 0, tranparency));
                            }
                            else
                            {
                                spriteBatch.Draw(reticleTextures[3], position, new Color(0, 0.8f, 0.8f, tranparency));
                            }
                        }
                        break;
                    case ReticleType.MiniGun:
                        {
                            Rectangle position = new Rectangle((int)(center.X - textureCenter.X * scales[3]), (int)(center.Y - textureCenter.Y * scales[3]), (int)(512 * scales[3] * yRatio), (int)(512 * scales[3] * yRatio));
                            if (bugSighted)
                            {
                                spriteBatch.Draw(reticleTextures[4], position, new Color(0.8f, 0, 0, tranparency));
                            }
                            else
                            {
                                spriteBatch.Draw(reticleTextures[4], position, new Color(0, 0.8f, 0.8f, tranparency));
                            }
                        }
                        break;
                    case ReticleType.RocketLauncher:
                        {
                            Rectangle position = new Rectangle((int)(center.X - textureCenter.X * scales[4]), (int)(center.Y - textureCenter.Y * scales[4]), (int)(512 * scales[4] * yRatio), (int)(512 * scales[4] * yRatio));
                            if (bugSighted)
                            {
                                spriteBatch.Draw(reticleTextures[5], position, new Color(0.8f, 0, 0, tranparency));
                            }
                            else
                            {
                                spriteBatch.Draw(reticleTextures[5], position, new Color(0, 0.8f, 0.8f, tranparency));
                            }
                        }
                        break;
                    case ReticleType.ShotGun:
                        {
                            Rectangle position = new Rectangle((int)(center.X - textureCenter.X * scales[5]), (int)(center.Y - textureCenter.Y * scales[5]), (int)(512 * scales[5] * yRatio), (int)(512 * scales[5] * yRatio));
                            if (bugSighted)
                            {
                                spriteBatch.Draw(reticleTextures[6], position, new Color(0.8f, 0, 0, tranparency));
                            }
                            else
                            {
                                spriteBatch.Draw(reticleTextures[6], position, new Color(0, 0.8f, 0.8f, tranparency));
                            }
                        }
                        break;
                    case ReticleType.SMG:
                        {
                            Rectangle position = new Rectangle((int)(center.X - textureCenter.X * scales[6]), (int)(center.Y - textureCenter.Y * scales[6]), (int)(512 * scales[6] * yRatio), (int)(512 * scales[6] * yRatio));
                            if (bugSighted)
                            {
                                spriteBatch.Draw(reticleTextures[7], position, new Color(0.8f, 0, 0, tranparency));
                            }
                            else
                            {
                                spriteBatch.Draw(reticleTextures[7], position, new Color(0, 0.8f, 0.8f, tranparency));
                            }
                        }
                        break;
                    case ReticleType.Sniper:
                        {
                            Rectangle position = new Rectangle((int)(center.X - textureCenter.X * scales[7]), (int)(center.Y - textureCenter.Y * scales[7]), (int)(512 * scales[7] * yRatio), (int)(512 * scales[7] * yRatio));
                            if (bugSighted)
                            {
                                // The sniper crosshair is capped at 70% of the fade alpha.
                                spriteBatch.Draw(reticleTextures[9], position, new Color(0.8f, 0, 0, tranparency*.7f));
                            }
                            else
                            {
                                spriteBatch.Draw(reticleTextures[9], position, new Color(0, 0.8f, 0.8f, tranparency * 0.7f));
                            }
                        }
                        break;
                }
            }
            else
            {
                // Keeps a 16:9 overlay at full viewport height and centres it horizontally. For
                // example, at 1280x1024 the width is 1820 and x is -270, so the sides spill off
                // screen.
                int width = 1920 * viewport.Height / 1080;
                Rectangle position = new Rectangle((int)((viewport.Width-width)/2f), 0, width, viewport.Height);

                switch (scopeType)
                {
                    case ReticleType.SniperScope:
                        // White leaves the scope texture unchanged; it ignores the fade alpha and
                        // bugSighted.
                        spriteBatch.Draw(reticleTextures[0], position, Color.White);
                        break;
                    case ReticleType.SMGScope:
                        spriteBatch.Draw(reticleTextures[8], position, Color.White);
                        break;
                }
            }

            spriteBatch.End();
        }
    }
}
