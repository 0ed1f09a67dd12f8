/*
 * One point of a space colonization graph. Nodes refer to one another by index into a shared list:
 * a parent index of -1 marks a root, and child indices are added through AddChild. Depth is one
 * more than the given parent depth. A node also holds the attractors influencing it during a
 * growth step and a child depth that other code sets through SetChildDepth.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [Serializable]
    public class SCNode
    {
        #region public methods

        public List<int> ChildIndices => _childIndices;
        public Vector3 Position => _position;
        public IEnumerable<SCAttractor> InfluencingAttractors => _influencingAttractors;
        public int ParentIndex => _parentIndex;
        public int Depth => _depth;
        public int GenerationStep => _generationStep;

        [SerializeField] private List<SCAttractor> _influencingAttractors = new List<SCAttractor>();
        [SerializeField] private List<int> _childIndices = new List<int>();
        [SerializeField] private Vector3 _position;
        [SerializeField] private int _parentIndex;
        [SerializeField] private int _depth;
        [SerializeField] private int _generationStep;
        /// <summary>
        /// A value of -1 means no child depth has been set.
        /// </summary>
        [SerializeField] private int _childDepth = -1;

        /// <summary>
        /// Copies geometry, links and child depth into a new child-index list. Influencing
        /// attractors are not copied, so the copy starts with the empty initialised list.
        /// </summary>
        public SCNode(SCNode source)
        {
            _position = source._position;
            _parentIndex = source._parentIndex;
            _depth = source._depth;
            _generationStep = source._generationStep;
            _childDepth = source._childDepth;
            _childIndices = new List<int>();
            _childIndices.AddRange(source._childIndices);
        }
        
        public SCNode(Vector3 position, int parentIndex, int parentDepth, int generationStep = -1)
        {
            _position = position;
            _parentIndex = parentIndex;
            _depth = parentDepth + 1;
            // For example, parentDepth 4 with no step gives depth 5 and step 5, while an explicit
            // step of 12 keeps 12.
            _generationStep = generationStep < 0 ? _depth : generationStep;
            _childDepth = -1;
        }
        
        /// <summary>
        /// Returns the value last passed to SetChildDepth, or -1.
        /// </summary>
        public int GetChildDepth(int limitChildDepth = 100000, bool forceRecalculate = false)
        {
            return _childDepth;
        }
        
        public void ResetInfluencingAttractors()
        {
            _influencingAttractors.Clear();
        }

        public void AddInfluencingAttractor(SCAttractor attractor)
        {
            _influencingAttractors.Add(attractor);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Returns the child's position in this node's child list, not the child's node index.
        /// </summary>
        internal int AddChild(int childIndex)
        {
            _childIndices.Add(childIndex);
            return _childIndices.Count - 1;
        }

        internal int GetChildCount()
        {
            return _childIndices.Count;
        }

        internal void SetChildDepth(int childDepth)
        {
            _childDepth = childDepth;
        }

        #endregion
    }
}
