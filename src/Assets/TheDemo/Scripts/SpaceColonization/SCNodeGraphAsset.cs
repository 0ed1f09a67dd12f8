using System.Collections.Generic;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    public class SCNodeGraphAsset : ScriptableObject
    {
        /// <summary>
        /// Serialized copy of a grown structure; nodes refer to each other by list index.
        /// </summary>
        public List<SCNode> Nodes;   // Store nodes in the graph
    }
}
