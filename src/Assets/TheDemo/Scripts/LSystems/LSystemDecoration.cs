using UnityEngine;

namespace Assets.TheDemo.Scripts.LSystems
{
    /// <summary>
    /// Where the turtle stood, and how it faced, when it met a decoration command.
    /// </summary>
    public struct LSystemDecoration
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public int StackDepth;
    }
}
