/*
 * Groups one draw record: a state, a frame number, world matrices and per-instance transparency
 * values. Copying the struct still shares the same List objects, and a default value holds null
 * lists.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Swarm
{
    public struct SwarmDraw
    {
        public int SwarmID;

        public SwarmEntityState State;
        public int FrameNumber;
        public List<Matrix> World;
        public bool InUse;
        public bool Complete;
        public int NumUsed;
        public List<float> Transparency;
    }
}
