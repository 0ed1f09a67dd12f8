/*
 * Holds the inputs of one l-system expansion: a start string, character rewrite rules and a pass
 * count. LSystemGenerator reads all three.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.TheDemo.Scripts.LSystems
{
    [System.Serializable]
    public class LSystemConfiguration
    {
        [Tooltip("Axiom is initial state / function for starting generating the full l-system")]
        [SerializeField] public string Axiom = "X";

        [Tooltip("Rules describe conversion rules for given variables as part of the l-system generation")]
        [SerializeField] public List<LSystemRule> Rules = new List<LSystemRule>();

        [Tooltip("Number of iterations that are run for simulating this l-system")]
        [SerializeField] public int Iterations = 3;
    }
}
