using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SwarmData.GameObject
{
    /// <summary>
    /// A loaded model resource and the absolute transforms of its bones in model space.
    /// </summary>
    public class GameResourceModel
    {
        public Model model;

        /// <summary>Each bone's transform relative to the model's root.</summary>
        internal readonly Matrix[] absoluteBoneTransforms;

        public GameResourceModel(Model model)
        {
            this.model = model;
            absoluteBoneTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(absoluteBoneTransforms);
        }
    }
}
