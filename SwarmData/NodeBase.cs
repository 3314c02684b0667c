using System;
using System.Collections.Generic;

namespace SwarmData
{
    /// <summary>
    /// A node of a tree: a name, a parent and an ordered list of children.
    /// </summary>
    public class NodeBase
    {
        private readonly List<NodeBase> children = new List<NodeBase>();
        private NodeBase parent;

        public string Name { get; set; }

        /// <summary>The node this one hangs under, or null.</summary>
        public NodeBase Parent
        {
            get { return parent; }
        }

        /// <summary>Number of children.</summary>
        protected int ChildCount
        {
            get { return children.Count; }
        }

        /// <summary>
        /// The child at <paramref name="index"/>. Walk the children by index (not with foreach), as
        /// a child may add or remove nodes while the tree is updated or drawn.
        /// </summary>
        protected NodeBase GetChild(int index)
        {
            return children[index];
        }

        /// <summary>Hangs <paramref name="node"/> under this node, after the existing children.</summary>
        public virtual void AddChild(NodeBase node)
        {
            children.Add(node);
            node.parent = this;
        }

        /// <summary>
        /// Takes <paramref name="node"/> off this node; with <paramref name="disposeChild"/> it is
        /// disposed too.
        /// </summary>
        public virtual void RemoveChild(NodeBase node, bool disposeChild)
        {
            if (children.Remove(node))
            {
                node.parent = null;
                if (disposeChild && node is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes every child off this node; with <paramref name="disposeChild"/> they are disposed too.
        /// </summary>
        public virtual void RemoveAllChild(bool disposeChild)
        {
            while (children.Count > 0)
            {
                RemoveChild(children[children.Count - 1], disposeChild);
            }
        }

        /// <summary>Takes this node off its parent, if it has one.</summary>
        public void RemoveFromParent()
        {
            if (parent != null)
            {
                parent.RemoveChild(this, false);
            }
        }
    }
}
