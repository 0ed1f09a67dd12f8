using UnityEngine;

namespace Assets.TheDemo.Scripts.LSystems
{
    /// <summary>
    /// One drawn segment of the turtle; StackDepth is the bracket depth it was drawn at.
    /// </summary>
    public struct LSystemConnection
    {
        public Vector3 Start;
        public Vector3 End;
        public int StackDepth;
    }
}
