namespace ProceduralStructures.Core
{
    /// <summary>
    /// A position or direction without any engine type, so Core stays free of Unity.
    /// </summary>
    public struct Float3
    {
        public float X;
        public float Y;
        public float Z;

        public Float3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
