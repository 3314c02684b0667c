using Microsoft.Xna.Framework;
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace Swarm
{
    // FrameRate tracks statistics on frame rate and garbage collections.
    // FrameRate is a DrawableGameComponent, which means that the XNA
    // engine will call FrameRate.Draw and Frame.Update once each per
    // frame, in addition to calling it on the game each frame. This
    // lets us put some local variables that will be updated once per
    // frame.
    public class FrameRate : DrawableGameComponent
    {

        float fps;
        float updateInterval = 1.0f;
        float timeSinceLastUpdate = 0.0f;
        float framecount = 0;
        WeakReference gcTracker = new WeakReference(new object());
        float gcs = 0;

        public FrameRate(Game game, bool synchWithVerticalRetrace, bool isFixedTimeStep)
            : this(game, synchWithVerticalRetrace, isFixedTimeStep, game.TargetElapsedTime) { }

        public FrameRate(Game game)
            : this(game, false, true) { }


        public FrameRate(Game game, bool synchWithVerticalRetrace, bool isFixedTimeStep, TimeSpan targetElapsedTime)
            : base(game)
        {
            GraphicsDeviceManager gdm = (GraphicsDeviceManager)Game.Services.GetService(typeof(IGraphicsDeviceManager));
            gdm.SynchronizeWithVerticalRetrace = synchWithVerticalRetrace;
            Game.IsFixedTimeStep = isFixedTimeStep;
            Game.TargetElapsedTime = targetElapsedTime;
        }

        public sealed override void Initialize()
        {
            base.Initialize();
        }

        public sealed override void Update(GameTime gameTime)
        {
            if (!gcTracker.IsAlive)
            {
                gcs++;
                gcTracker = new WeakReference(new object());
            }
            base.Update(gameTime);
        }

        // Draw is called by the XNA Framework each frame. We'll use
        // it to update our once per frame timings.
        public sealed override void Draw(GameTime gameTime)
        {
            // Get the time elapsed since the last call to Draw...
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // ...count the number of times Draw has been called.
            // (this will be averaged to get frames per second)
            framecount++;
            // count the time since our last averaging
            timeSinceLastUpdate += elapsed;
            // if we've passed our time interval
            // then recompute our frame data
            if (timeSinceLastUpdate > updateInterval)
            {
                // compute the averages
                fps = framecount / timeSinceLastUpdate;
                framecount = 0;
                timeSinceLastUpdate -= updateInterval;
            }
            base.Draw(gameTime);
        }
    }
}
