/*
 * Pairs a list of SwarmDrawID ints with a NumUsed count; copies of the struct share the same list.
 */
using System.Collections.Generic;

namespace Swarm
{
    public struct SwarmFrame
    {
        public List<int> SwarmDrawID;
        public int NumUsed;
    }
}
