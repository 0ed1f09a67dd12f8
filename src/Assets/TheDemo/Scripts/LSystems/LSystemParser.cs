/*
 * Turns an expanded l-system string into turtle geometry. The constructor fills a table that maps
 * characters to turtle actions. Build resets all state, walks the formula and runs the action for
 * each character it knows. Draw commands record segments in Connections and add nodes to a branch
 * graph, each linked to the node the turtle stood on. Brackets save and restore the turtle,
 * including its current node, on a stack. After the walk the graph goes to
 * ProceduralStructureBaker. Results are only meaningful after Build, and each call to Build
 * replaces them.
 */
using System;
using System.Collections.Generic;
using Assets.Code.ProceduralStructures;
using UnityEngine;

namespace Assets.TheDemo.Scripts.LSystems
{
    public class LSystemParser
    {
        #region public methods

        /// <summary>
        /// Both properties expose the internal lists directly, so the next Build clears what a
        /// caller is holding.
        /// </summary>
        public IEnumerable<LSystemConnection> Connections => _connections;
        public IEnumerable<LSystemDecoration> Decorations => _decorations;

        /// <summary>
        /// Parsed branch graph derived from the l-system iteration result.
        /// </summary>
        public ProceduralBranchGraph BranchGraph => _branchGraph;

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each character can be registered only once.
        /// </summary>
        public LSystemParser()
        {
            // ParserState is a struct, so the push stores a copy of position, rotation and current
            // node. After the matching ']', drawing links from the branch point again.
            _commands.Add('[', () =>
            {
                Push();
            });

            _commands.Add(']', () =>
            {
                Pop();
            });

            _commands.Add('F', () =>
            {
                DrawForward();
            });

            _commands.Add('f', () =>
            {
                MoveForward();
            });

            _commands.Add('B', () =>
            {
                DrawBackwards();
            });

            _commands.Add('b', () =>
            {
                MoveBackwards();
            });

            _commands.Add('+', () =>
            {
                RotateYPositive();
            });

            _commands.Add('-', () =>
            {
                RotateYNegative();
            });
            
            _commands.Add('{', () =>
            {
                RotateXPositive();
            });

            _commands.Add('}', () =>
            {
                RotateXNegative();
            });
            
            _commands.Add('<', () =>
            {
                RotateZPositive();
            });

            _commands.Add('>', () =>
            {
                RotateZNegative();
            });

            // Replaces the heading with the inverse of the current rotation; it is not a turn by a
            // configured angle.
            _commands.Add('|', () =>
            {
                RotateFull();
            });

            _commands.Add('*', () =>
            {
                AddDecoration();
            });
        }

        /// <summary>
        /// StackDepth records how deeply bracketed the turtle is at this point.
        /// </summary>
        private void AddDecoration()
        {
            _decorations.Add(new LSystemDecoration()
            {
                Position = _currentState.Position,
                Rotation = _currentState.Rotation,
                StackDepth = _stack.Count,
            });
        }

        public void Build(string formula, LSystemVisualisationConfiguration configuration)
        {
            _conf = configuration;

            // The lists and the graph would build up across calls without this reset.
            _connections.Clear();
            _decorations.Clear();
            // The turtle restarts at the origin with identity rotation and no current node.
            _currentState.Clear();
            _stack.Clear();
            _branchGraph = new ProceduralBranchGraph();
            // The draw step counter restarts at zero for each formula.
            _drawStep = 0;

            // The root node sits at the origin with parent -1 and step 0, and it becomes current
            // so that the first draw links from it.
            _currentState.CurrentNodeIndex = AddNode(_currentState.Position, -1, 0);

            for (int i = 0; i < formula.Length; i++)
            {
                var command = formula[i];
                // Characters without an action, such as rule variables like X, are skipped.
                if (_commands.ContainsKey(command))
                {
                    _commands[command]();
                }
            }

            // Both values scale with the step length, so a Length of 1 passes 0.05 and 0.25.
            ProceduralStructureBaker.BakeBranchGraph(_branchGraph,
                                                     _conf.Length * 0.05f,
                                                     _conf.Length * 0.25f);
        }
        #endregion

        #region private methods

        private Dictionary<char, Action> _commands = new Dictionary<char, Action>();
        /// <summary>
        /// The stack's Count is used as the nesting depth for connections and decorations.
        /// </summary>
        private Stack<ParserState> _stack = new Stack<ParserState>();
        private ParserState _currentState;
        /// <summary>
        /// Counts every draw in the build. Pop does not restore it, so a node's GenerationStep is
        /// its global draw order.
        /// </summary>
        private int _drawStep;
        private List<LSystemConnection> _connections = new List<LSystemConnection>();
        private List<LSystemDecoration> _decorations = new List<LSystemDecoration>();
        private ProceduralBranchGraph _branchGraph = new ProceduralBranchGraph();
        private LSystemVisualisationConfiguration _conf;

        private void Push()
        {
            _stack.Push(_currentState);
        }

        private void Pop()
        {
            // An unmatched ']' makes Stack.Pop throw InvalidOperationException.
            _currentState = _stack.Pop();
        }

        private void DrawForward()
        {
            // The parent is resolved before stepping, so the parent node sits at the segment's
            // start.
            var parentNodeIndex = EnsureCurrentNode();

            var connection = new LSystemConnection();
            connection.Start = _currentState.Position;

            Step(Vector3.forward, false);

            connection.End = _currentState.Position;
            connection.StackDepth = _stack.Count;

            _connections.Add(connection);
            _drawStep++;
            // The new node at the segment end becomes current, so consecutive 'F's form a chain.
            _currentState.CurrentNodeIndex = AddNode(_currentState.Position, parentNodeIndex, _drawStep);
        }

        /// <summary>
        /// Moving detaches the current node. The next draw then starts a new parentless node at the
        /// new position.
        /// </summary>
        private void MoveForward()
        {
            Step(Vector3.forward, true);
        }
        
        private void DrawBackwards()
        {
            var parentNodeIndex = EnsureCurrentNode();

            var connection = new LSystemConnection();
            connection.Start = _currentState.Position;

            Step(Vector3.back, false);

            connection.End = _currentState.Position;
            connection.StackDepth = _stack.Count;

            _connections.Add(connection);
            _drawStep++;
            _currentState.CurrentNodeIndex = AddNode(_currentState.Position, parentNodeIndex, _drawStep);
        }

        private void MoveBackwards()
        {
            Step(Vector3.back, true);
        }

        private void RotateFull()
        {
            _currentState.Rotation = Quaternion.Inverse(_currentState.Rotation);
        }

        private void RotateZPositive()
        {
            // Multiplying on the right turns the turtle about its own local axes. For example,
            // with Angle 90 and identity rotation, '+' followed by 'F' at Length 1 moves from the
            // origin to (1,0,0).
            _currentState.Rotation = _currentState.Rotation * Quaternion.AngleAxis(_conf.Angle, Vector3.forward);
        }

        private void RotateZNegative()
        {
            _currentState.Rotation = _currentState.Rotation * Quaternion.AngleAxis(-_conf.Angle, Vector3.forward);
        }
        
        private void RotateYPositive()
        {
            _currentState.Rotation = _currentState.Rotation * Quaternion.AngleAxis(_conf.Angle, Vector3.up);
        }

        private void RotateYNegative()
        {
            _currentState.Rotation = _currentState.Rotation * Quaternion.AngleAxis(-_conf.Angle, Vector3.up);
        }

        private void RotateXPositive()
        {
            _currentState.Rotation = _currentState.Rotation * Quaternion.AngleAxis(_conf.Angle, Vector3.right);
        }

        private void RotateXNegative()
        {
            _currentState.Rotation = _currentState.Rotation * Quaternion.AngleAxis(-_conf.Angle, Vector3.right);
        }

        /// <summary>
        /// The step is the rotated axis times Length. For example, identity rotation, forward and
        /// Length 2 add (0,0,2).
        /// </summary>
        private void Step(Vector3 axis, bool detachCurrentNode)
        {
            var direction = _currentState.Rotation * axis;
            _currentState.Position = _currentState.Position + (direction * _conf.Length);
            if (detachCurrentNode)
            {
                _currentState.CurrentNodeIndex = -1;
            }
        }

        /// <summary>
        /// After a move or at the start, this creates a parentless node that carries the current
        /// draw step.
        /// </summary>
        private int EnsureCurrentNode()
        {
            if (_currentState.CurrentNodeIndex >= 0)
            {
                return _currentState.CurrentNodeIndex;
            }

            _currentState.CurrentNodeIndex = AddNode(_currentState.Position, -1, _drawStep);
            return _currentState.CurrentNodeIndex;
        }

        /// <summary>
        /// The returned index is the node's position in the graph list, which later nodes use as
        /// ParentIndex.
        /// </summary>
        private int AddNode(Vector3 position, int parentIndex, int generationStep)
        {
            _branchGraph.Nodes.Add(new ProceduralBranchNode
            {
                Position = position,
                ParentIndex = parentIndex,
                GenerationStep = generationStep,
                Color = Color.white,
            });
            return _branchGraph.Nodes.Count - 1;
        }
        #endregion

        /// <summary>
        /// Value semantics matter here: Push and Pop copy the whole state.
        /// </summary>
        private struct ParserState
        {
            public Quaternion Rotation;
            public Vector3 Position;
            public int CurrentNodeIndex;

            public void Clear()
            {
                Position = Vector3.zero;
                // A zero-degree rotation is the identity.
                Rotation = Quaternion.AngleAxis(0, Vector3.up);
                CurrentNodeIndex = -1;
            }
        }
    }
}
