using System;

namespace Assets.TheDemo.Scripts.LSystems
{
    /// <summary>
    /// Each iteration replaces every Variable character with Rule.
    /// </summary>
    [Serializable]
    public class LSystemRule
    {
        public char Variable;
        public string Rule;
    }
}
