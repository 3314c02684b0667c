using System.Collections.Generic;
using SwarmData.Render;

namespace SwarmData
{
    /// <summary>
    /// Keeps a stage's views by name and chooses which one the scene is drawn through
    /// (FrameworkCore.CurrentCamera).
    /// </summary>
    public class Viewer
    {
        private readonly Dictionary<string, ViewCamera> cameras = new Dictionary<string, ViewCamera>();

        /// <summary>
        /// Registers a view under a name (replacing one of the same name).
        /// </summary>
        public void AddCamera(string name, ViewCamera camera)
        {
            cameras[name] = camera;
        }

        /// <summary>
        /// Forgets the named view; if it was the current one, the default view is current afterwards.
        /// </summary>
        public void RemoveCamera(string name)
        {
            if (FrameworkCore.CurrentCamera == cameras[name])
            {
                FrameworkCore.CurrentCamera = FrameworkCore.DefaultCamera;
            }
            cameras.Remove(name);
        }

        /// <summary>
        /// Makes the named view the one the scene is drawn through.
        /// </summary>
        public void SetCurrentCamera(string name)
        {
            FrameworkCore.CurrentCamera = cameras[name];
        }

        public ViewCamera GetViewCamera(string name)
        {
            return cameras[name];
        }
    }
}
