using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Swarm
{
    struct BodyParts
    {
        // the home matrix specifies where its joint goes on a parent body part
        public Matrix homeMatrix;

        // the matrix specifies how it moves relative to other body parts
        public List<Matrix> matrixList;

        public List<Vector3> directions;
        public List<Vector3> rotations;
        public List<float> elapsedTime;
        public List<bool> completed;
        public List<bool> doneMoving;
        public float power;
    }
}
