/*
 * Plays the break-apart effect for defeated enemies of one unit type. The constructor picks that
 * type's shattering model. Add queues an entity, and Update moves queued entities into the live
 * list with a timer at zero, then drops each one once its timer reaches 0.2. Draw renders the one
 * model once per live entity. The entity list and the times list run in parallel and must stay
 * index-aligned. SetupEffect passes each entity's timer into the model's effect, and the fragment
 * motion it drives grows with that timer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.Render;

namespace Swarm
{
    public class Desintigration
    {
        /// <summary>
        /// Scales the timer into the shader's TranslationAmount; at time 0.1 the value is 1.0.
        /// </summary>
        private const float translationRate = 10.0f;
        /// <summary>
        /// Scales the timer into RotationAmount; at time 0.1 this is about 0.94.
        /// </summary>
        private const float rotationRate = 9.424778f;
        /// <summary>
        /// Upper cap for a timer in Update; timers are removed at 0.2, before this cap is reached.
        /// </summary>
        private const float duration = 2.0f;

        private Model model;
        private List<SwarmEntity> entities = new List<SwarmEntity>();
        private Queue<SwarmEntity> newWork = new Queue<SwarmEntity>();
        private List<float> times = new List<float>();

        /// <summary>
        /// Fixed lighting inputs, copied into every mesh part's effect on each draw.
        /// </summary>
        private Vector3 lightPosition = Vector3.UnitY;
        private Vector4 ambientColor = Color.DarkGray.ToVector4();
        private Vector4 diffuseColor = Color.White.ToVector4();
        private Vector4 specularColor = Color.White.ToVector4();
        private float specularPower = 50;
        private float rot;

        /// <summary>
        /// Loads the shatter model for the given type; a type not listed leaves model null, and
        /// Draw then renders nothing.
        /// </summary>
        public Desintigration(UnitTypeId type)
        {
            switch(type)
            {
                case UnitTypeId.AlienFly:
                    model = FrameworkCore.ContentManager.Load<Model>("Models/Enemies/AlienFly/Desintigrate/AlienFlyDesintigrate1");
                    break;
                case UnitTypeId.AlienGround:
                    model = FrameworkCore.ContentManager.Load<Model>("Models/Enemies/AlienGround/Desintigrate/AlienGroundDesintigrate1");
                    break;
                case UnitTypeId.Ant:
                    model = FrameworkCore.ContentManager.Load<Model>("Models/Enemies/Ant/Desintigrate/AntDesintigrate1");
                    break;
                case UnitTypeId.Spider:
                    model = FrameworkCore.ContentManager.Load<Model>("Models/Enemies/BlackWidow/Desintigrate/BlackWidowDesintigrate1");
                    break;
                case UnitTypeId.ButterFly:
                    model = FrameworkCore.ContentManager.Load<Model>("Models/Enemies/ButterFly/Desintigrate/ButterFlyDesintigrate1");
                    break;
                case UnitTypeId.DragonFly:
                    model = FrameworkCore.ContentManager.Load<Model>("Models/Enemies/DragonFly/Desintigrate/DragonFlyDesintigrate1");
                    break;
                case UnitTypeId.Roach:
                    model = FrameworkCore.ContentManager.Load<Model>("Models/Enemies/Roach/Desintigrate/RoachDesintigrate1");
                    break;
                case UnitTypeId.Wasp:
                    model = FrameworkCore.ContentManager.Load<Model>("Models/Enemies/Wasp/Desintigrate/WaspDesintigrate1");
                    break;
                case UnitTypeId.Beetle:
                    model = FrameworkCore.ContentManager.Load<Model>("Models/Enemies/Beetle/Desintigrate/BeetleDesintigrate1");
                    break;
                case UnitTypeId.Worm:
                    model = FrameworkCore.ContentManager.Load<Model>("Models/Enemies/Worm/Desintigrate/WormDesintigrate1");
                    break;
            }
        }

        /// <summary>
        /// Only queues the entity; it joins the live list on the next Update that is not paused, so
        /// it is not drawn before then.
        /// </summary>
        public void Add(ref SwarmEntity entity)
        {
            newWork.Enqueue(entity);
        }

        public void Update(GameTime gameTime)
        {
            // While TickTockActive is set nothing advances: queued entities stay queued and live
            // timers freeze.
            if (SwarmGame.TickTockActive)
            {
                return;
            }
            // Turns this frame's milliseconds into timer units: a 30 ms frame adds 0.001, so
            // reaching the 0.2 removal point takes about 6000 ms of game time.
            float elapsedTime = gameTime.ElapsedGameTime.Milliseconds / 30000f;
            // Each dequeued entity gets a matching zero timer, so the two lists keep the same
            // length and order.
            while(newWork.Count > 0)
            {
                entities.Add(newWork.Dequeue());
                times.Add(0);
            }
            for(int i=0; i < entities.Count; i++)
            {
                times[i] = Math.Min(duration, times[i] + elapsedTime);
            }
            for(int i=0; i < entities.Count; i++)
            {
                // Timer and entity are removed at the same index together to keep the parallel
                // lists aligned.
                if(times[i] >= 0.2f)
                {
                    times.RemoveAt(i);
                    entities.RemoveAt(i);
                    i--;
                }
            }
        }

        public void Draw(SwarmData.Render.RenderTracer renderTracer)
        {
            if (model == null)
            {
                return;
            }
            // Culling is off so fragment faces show from both sides; only the cull mode is set
            // back afterwards, and the other render-state changes stay in place for later drawing.
            GraphicsDevice device = renderTracer.Device;
            device.RasterizerState = RasterizerState.CullNone;
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            for(int a=0; a < entities.Count; a++)
            {
                SwarmEntity ent = entities[a];
                // The single shared model is drawn once per entity; the effect parameters are
                // rewritten before each entity's mesh draws, so each copy uses its own timer and
                // world matrix.
                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        SetupEffect(mesh, meshPart, times[a], ref ent, renderTracer);
                    }
                    mesh.Draw();
                }
            }

            device.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Fills one mesh part's effect with this entity's transform, its timer-driven fragment
        /// motion and the fixed lighting.
        /// </summary>
        private void SetupEffect(ModelMesh mesh, ModelMeshPart part, float time, ref SwarmEntity entity, SwarmData.Render.RenderTracer renderTracer)
        {
            float rotationAmt=0;
            // Picks a fixed yaw offset in degrees per unit type, with 0 for types not listed; for
            // an Ant with rot at 0, 90 degrees becomes about 1.571 radians.
            switch (entity.Type)
            {
                case UnitTypeId.ButterFly:
                    rotationAmt = 0f;
                    break;
                case UnitTypeId.Ant:
                    rotationAmt = 90f;
                    break;
                case UnitTypeId.AlienGround:
                    rotationAmt = 0f;
                    break;
                case UnitTypeId.Spider:
                    rotationAmt = 0f;
                    break;
                case UnitTypeId.Wasp:
                    rotationAmt = -90f;
                    break;
                case UnitTypeId.Roach:
                    rotationAmt = 180f;
                    break;
                case UnitTypeId.Worm:
                    rotationAmt = 0f;
                    break;
                case UnitTypeId.DragonFly:
                    rotationAmt = 0f;
                    break;
                case UnitTypeId.Beetle:
                    rotationAmt = 0f;
                    break;
                case UnitTypeId.AlienFly:
                    rotationAmt = 0f;
                    break;
            }
            // The yaw is applied in model space, before the entity's own world transform.
            Matrix wm = Matrix.CreateRotationY(MathHelper.ToRadians(rotationAmt+rot)) * entity.World;
            // For climbing entities a quarter-turn pitch about X is multiplied in front, so it
            // acts in model space before both the yaw and the world transform; up and down use
            // opposite signs.
            if (entity.IsClimbingUp)
            {
                wm = Matrix.CreateRotationX(-MathHelper.PiOver2) * wm;
            }
            else if (entity.IsClimbingDown)
            {
                wm = Matrix.CreateRotationX(MathHelper.PiOver2) * wm;
            }
            
            Effect effect = part.Effect;
            // All three timer-driven values grow linearly from 0 as the entity's timer runs.
            effect.Parameters["TranslationAmount"].SetValue(translationRate * time);
            effect.Parameters["RotationAmount"].SetValue(rotationRate * time);
            effect.Parameters["time"].SetValue(time);
            // Combined per entity on the CPU; View and Projection come from the render tracer,
            // while eyePosition below comes from the current camera.
            effect.Parameters["WorldViewProjection"].SetValue(wm * renderTracer.View * renderTracer.Projection);
            effect.Parameters["World"].SetValue(wm);
            effect.Parameters["eyePosition"].SetValue(FrameworkCore.CurrentCamera.FirstCamera.Position);
            effect.Parameters["lightPosition"].SetValue(lightPosition);
            effect.Parameters["ambientColor"].SetValue(ambientColor);
            effect.Parameters["diffuseColor"].SetValue(diffuseColor);
            effect.Parameters["specularColor"].SetValue(specularColor);
            effect.Parameters["specularPower"].SetValue(specularPower);
        }
    }
}
