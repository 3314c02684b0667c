/*
 * Loads a model as a list of InstancedModelPart objects read from a ContentReader and draws every
 * part for a whole set of instance transforms. The constructor reads the parts, picks an
 * instancing technique and hands it to each part through SetInstancingTechnique. Both
 * DrawInstances overloads then pass that technique, the transforms and the camera matrices to
 * every part, and one of them also passes a normal texture.
 */
#region Using statements
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Swarm
{
    /// <summary>
    /// Custom model class supports advanced instancing techniques.
    /// </summary>
    public class InstancedModel 
    {
        /// <summary>
        /// Taken from the content manager's graphics service and shared with every part.
        /// </summary>
        GraphicsDevice graphicsDevice;
        InstancingTechnique instancingTechnique;
        /// <summary>
        /// Filled once in the constructor, in the order the parts were read.
        /// </summary>
        List<InstancedModelPart> modelParts = new List<InstancedModelPart>();


        /// <summary>
        /// Constructs a new InstancedModel. This is called by the custom model
        /// content pipeline processor, and should not be used from user code.
        /// </summary>
        internal InstancedModel(ContentReader input)
        {
            graphicsDevice = GetGraphicsDevice(input);

            // Read the model parts.
            int numModelParts = input.ReadInt32();

            // Each part reads its own data from the same reader in sequence, so this order must
            // match the order the content was written in.
            for (int i = 0; i < numModelParts; i++)
            {
                modelParts.Add(new InstancedModelPart(input, graphicsDevice));
            }

            // Automatically detect which instancing techniques this
            // model supports by trying them all in turn.
            InstancingTechnique technique = InstancingTechnique.VFetchInstancing;

            // Starts from VFetchInstancing and steps through the enum until a technique is
            // supported; since IsTechniqueSupported always returns true, VFetchInstancing is
            // always chosen.
            while (!IsTechniqueSupported(technique))
            {
                technique++;
            }

            SetInstancingTechnique(technique);
        }


        /// <summary>
        /// Gets the graphics device that should be used to construct a model.
        /// </summary>
        static GraphicsDevice GetGraphicsDevice(ContentReader input)
        {
            // Looks up IGraphicsDeviceService in the service provider of the ContentManager doing
            // the load.
            IServiceProvider serviceProvider = input.ContentManager.ServiceProvider;

            IGraphicsDeviceService graphicsDeviceService =
                        (IGraphicsDeviceService)serviceProvider.GetService(
                                                    typeof(IGraphicsDeviceService));

            return graphicsDeviceService.GraphicsDevice;
        }


        /// <summary>
        /// The current instancing technique.
        /// </summary>
        public InstancingTechnique InstancingTechnique
        {
            get { return instancingTechnique; }
        }


        /// <summary>
        /// Changes the instancing technique.
        /// </summary>
        public void SetInstancingTechnique(InstancingTechnique technique)
        {
            instancingTechnique = technique;

            // Every part is re-initialized, so a technique changed after loading applies to all
            // parts.
            foreach (InstancedModelPart part in modelParts)
            {
                part.Initialize(technique);
            }
        }


        /// <summary>
        /// Reports whether a particular instancing technique is supported;
        /// every technique is treated as supported.
        /// </summary>
        public bool IsTechniqueSupported(InstancingTechnique technique)
        {
            return true;
        }

        /// <summary>
        /// Draws all the parts of this model.
        /// </summary>
        public void DrawInstances(ref RefMatrix instanceTransforms, Matrix view, Matrix projection)
        {
            // An empty transform list draws nothing and skips the per-part draw calls.
            if (instanceTransforms.instanceTransforms.Count == 0)
                return;

            foreach (InstancedModelPart modelPart in modelParts)
            {
                modelPart.Draw(instancingTechnique, ref instanceTransforms, view, projection);
            }
        }

        /// <summary>
        /// Draws all the parts of this model.
        /// </summary>
        public void DrawInstances(ref RefMatrix instanceTransforms, ref Texture2D normal, Matrix view, Matrix projection)
        {
            if (instanceTransforms.instanceTransforms.Count == 0)
                return;

            foreach (InstancedModelPart modelPart in modelParts)
            {
                // Works like the other overload but also passes the normal texture to each part.
                modelPart.Draw(instancingTechnique, ref normal, ref instanceTransforms, view, projection);
            }
        }
    }
}
