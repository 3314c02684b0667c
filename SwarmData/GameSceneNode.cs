using System;
using Microsoft.Xna.Framework;
using SwarmData.Render;

namespace SwarmData
{
    /// <summary>
    /// A node of the scene: it has a world matrix (relative to its parent) and is updated and drawn
    /// with its children. A node that is not <see cref="Enabled"/> is not updated, nor are its
    /// children; one that is not <see cref="Visible"/> is not drawn, nor are its children.
    /// </summary>
    public class GameSceneNode : NodeBase, IDisposable
    {
        private Matrix worldTransform = Matrix.Identity;

        public GameSceneNode()
        {
            Visible = true;
            Enabled = true;
        }

        public bool Visible { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// Set-up hook for derived nodes, which call it after their own set-up; a plain node has
        /// nothing to set up.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>The translation of <see cref="WorldTransform"/>.</summary>
        public Vector3 Position
        {
            get { return worldTransform.Translation; }
            set { worldTransform.Translation = value; }
        }

        /// <summary>The Forward axis of <see cref="WorldTransform"/>.</summary>
        public Vector3 Direction
        {
            get { return worldTransform.Forward; }
            set { worldTransform.Forward = value; }
        }

        /// <summary>The Up axis of <see cref="WorldTransform"/>.</summary>
        public Vector3 Up
        {
            get { return worldTransform.Up; }
            set { worldTransform.Up = value; }
        }

        /// <summary>The Right axis of <see cref="WorldTransform"/>.</summary>
        public Vector3 Right
        {
            get { return worldTransform.Right; }
            set { worldTransform.Right = value; }
        }

        /// <summary>The node's matrix relative to its parent.</summary>
        public Matrix WorldTransform
        {
            get { return worldTransform; }
            set { worldTransform = value; }
        }

        /// <summary>
        /// The node's matrix in world space: <see cref="WorldTransform"/> followed by the parent's
        /// transformed matrix.
        /// </summary>
        public Matrix TransformedMatrix
        {
            get
            {
                GameSceneNode parentNode = Parent as GameSceneNode;
                return parentNode == null ? worldTransform : worldTransform * parentNode.TransformedMatrix;
            }
        }

        /// <summary>Draws this node alone; derived nodes override it.</summary>
        protected virtual void OnDraw(RenderTracer renderTracer)
        {
        }

        /// <summary>Draws this node, then its children, when the node is visible.</summary>
        public virtual void Draw(RenderTracer renderTracer)
        {
            if (!Visible)
            {
                return;
            }

            OnDraw(renderTracer);
            for (int i = 0; i < ChildCount; i++)
            {
                if (GetChild(i) is GameSceneNode child)
                {
                    child.Draw(renderTracer);
                }
            }
        }

        /// <summary>Updates this node alone; derived nodes override it.</summary>
        protected virtual void OnUpdate(GameTime gameTime)
        {
        }

        /// <summary>Updates this node, then its children, when the node is enabled.</summary>
        public virtual void Update(GameTime gameTime)
        {
            if (!Enabled)
            {
                return;
            }

            OnUpdate(gameTime);
            for (int i = 0; i < ChildCount; i++)
            {
                if (GetChild(i) is GameSceneNode child)
                {
                    child.Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Releases what the node loaded; called when the node is disposed. A plain node loads
        /// nothing.
        /// </summary>
        protected virtual void UnloadContent()
        {
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unloads the node's content and disposes its children.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnloadContent();
                RemoveAllChild(true);
            }
        }
    }
}
