/*
 * Expands an l-system string. Generate starts from the axiom and calls Iterate once per configured
 * iteration. Each pass swaps every character that has a rule for that rule's text and copies the
 * other characters as they are.
 */
using System.Linq;
using System.Text;

namespace Assets.TheDemo.Scripts.LSystems
{
    public class LSystemGenerator
    {
        public string Generate(LSystemConfiguration configuration)
        {
            var current = configuration.Axiom;

            for (var i = 0; i < configuration.Iterations; i++)
            {
                current = Iterate(current, configuration);
            }
            return current;
        }

        public string Iterate(string current, LSystemConfiguration configuration)
        {
            var sb = new StringBuilder();
            // Characters are read from the input string and not from the builder, so text added in
            // this pass is only rewritten in the next pass.
            foreach (var command in current)
            {
                // If several rules share a variable, First picks the earliest in list order. Each
                // character scans the rule list twice.
                if (configuration.Rules.Any(rule => rule.Variable == command))
                {
                    sb.Append(configuration.Rules.First(rule => rule.Variable == command).Rule);
                }
                else
                {
                    sb.Append(command);
                }
            }

            return sb.ToString();
        }

    }
}
