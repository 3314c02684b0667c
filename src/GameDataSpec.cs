/*
 * Serializable data classes: GameDataSpec records a source file path, and ItemBoxSpec adds an item
 * type, model settings with identity transform defaults, and recovery amounts.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Swarm
{
    [Serializable]
    public class GameDataSpec
    {
        public string sourceFilePath = String.Empty;
    }

    [Serializable]
    public class ItemBoxSpec : GameDataSpec
    {
        public ItemType Type;
        public float ModelRadius;
        public string ModelFilePath = String.Empty;
        public Vector3 Rotation = Vector3.Zero;
        /// <summary>
        /// Defaults to 1 on each axis, so an unset scale leaves the model at its authored size.
        /// </summary>
        public Vector3 Scale = new Vector3(1, 1, 1);
        public Vector3 Offset = Vector3.Zero;
        public int RecoveryLife;
        public int RecoveryBullet;
    }
}
