/*
 * Groups axis-aligned XNA bounding boxes into one object. The public list starts empty, and
 * callers add, remove or test boxes on it directly, since the class has no other members.
 */
using System.Collections.Generic;
using SwarmData.GameObject;
using SwarmData.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.Input;
using Microsoft.Xna.Framework.Input;

namespace Swarm
{
    public class CollisionObject
    {
        public List<BoundingBox> Objects = new List<BoundingBox>();
        public CollisionObject(){}
    }
}
