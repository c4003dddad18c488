/*
 * Supplies fixed user and activity names for the demo data. Each property is an iterator, so every
 * read yields a fresh sequence of the same values in the same order.
 */
using System.Collections.Generic;

namespace ScrumBoard.Model.Demo
{
    public class DemoConstants
    {
        public static IEnumerable<string> Users { get
        {
            yield return "Demo User 1";
            yield return "Demo User 2";
            yield return "Demo User 3";
        } }
        public static IEnumerable<string> Activities { get
        {
            yield return "Deployment";
            yield return "Design";
            yield return "Development";
            yield return "Documentation";
            yield return "Requirements";
            yield return "Testing";
        } }
    }
}
