/*
 * Content pipeline reader that builds an InstancedModel by passing the ContentReader to its
 * constructor, ignoring any existing instance.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
#endregion

namespace Swarm
{
    /// <summary>
    /// The instanced model reader.
    /// </summary>
    public class InstancedModelReader : ContentTypeReader<InstancedModel>
    {
        protected override InstancedModel Read(ContentReader input, InstancedModel existingInstance)
        {
            return new InstancedModel(input);
        }
    }
}
