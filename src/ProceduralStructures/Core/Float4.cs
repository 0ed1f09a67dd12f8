namespace ProceduralStructures.Core
{
    /// <summary>
    /// A colour (X, Y, Z, W as red, green, blue, alpha) without any engine type. It is not called
    /// Color so it never clashes with UnityEngine.Color where both namespaces are imported.
    /// </summary>
    public struct Float4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Float4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }
}
