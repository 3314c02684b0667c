using System;
using System.IO; //needed for the File operations
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.Collision;

namespace Swarm 
{

    class Collision2D
    {
        float[,] buildings = new float[6000, 6000];

        CollisionLayer collisionLayerMoveWorld;
        CollisionResult result = new CollisionResult();
        CollideRay simulateRay;

        public void CreateCollisionMap(string fileName)
        { 
            // Create the reference to the collision layers
            collisionLayerMoveWorld = SwarmGame.CurrentGameLevel.CollisionLayerMoveWorld;

            Vector3 pos = Vector3.Zero;
            Vector3 norm = new Vector3(0, -1.0f, 0);

            FileStream fs = new FileStream(fileName, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(fs);

            for (int x = -3000; x < 3000; ++x)
            {
                for (int y = -3000; y < 3000; ++y)
                {
                    result.Clear();

                    // Create a ray starting fairly high up in the level and see where it hits.  
                    // Note that you ray has to start above your tallest level geometry and below OriginatePlane.
                    pos.X = x;
                    pos.Y = 2000.0f;
                    pos.Z = y;

                    // Cast a new ray
                    if (simulateRay == null)
                        simulateRay = new CollideRay(pos, norm);
                    else
                        simulateRay.Transform2(pos, norm);

                    // Test the current camera ray with the terrain layer
                    FrameworkCore.CollisionContext.HitTest(simulateRay, ref collisionLayerMoveWorld, ResultType.Ordered, ref result);
                    
                    if (result.intersect != null && result.intersect.Value.Y > 5)
                    {
                      buildings[x+3000,y+3000] = result.intersect.Value.Y;
                    }
                    else
                    {
                        buildings[x + 3000, y + 3000] = 0;
                    }

                    byte data;

                    if ((buildings[x + 3000, y + 3000]/4) > 254)
                    {
                        data = 254;
                    }
                    else data = System.Convert.ToByte(Math.Round(buildings[x + 3000, y + 3000] / 4));

                    writer.Write(data);
                }
            }

            writer.Close();
            fs.Close();
        }

    } 

}
