#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace Swarm
{
    /// <summary>
    /// Helper for emitting particles from a moving position
    /// </summary>
    public class ParticleEmitter
    {
        #region Constructors
        public ParticleEmitter(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;

            timeBetweenParticles = 1.0f / particlesPerSecond;

            previousPosition = initialPosition;
        }
        #endregion

        #region Methods
        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            if (gameTime == null)
                throw new ArgumentNullException("gameTime");

            // Work out how much time has passed since the previous update
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (elapsedTime > 0)
            {
                // Work out the velocity of the particle emitter based on its 
                // current and previous positions
                Vector3 velocity = (newPosition - previousPosition) / elapsedTime;

                // Add the time left over from the previous update
                float timeLeftOver = this.timeLeftOver + elapsedTime;

                float currentTime = -this.timeLeftOver;

                // Counter for looping over the time interval
                while (timeLeftOver > timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    timeLeftOver -= timeBetweenParticles;

                    // Work out the interpolation value between the previous
                    // and the current position.
                    float mu = currentTime / elapsedTime;

                    Vector3 position = Vector3.Lerp(previousPosition, newPosition, mu);

                    particleSystem.AddParticle(position, velocity);
                }

                this.timeLeftOver = timeLeftOver;
            }

            // Store the current position for use next frame
            previousPosition = newPosition;
        }
        #endregion
        #region Fields
        ParticleSystem particleSystem;

        float timeBetweenParticles;

        Vector3 previousPosition;

        float timeLeftOver;
        #endregion
    }

}
