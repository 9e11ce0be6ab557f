using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs the example, the host's part, as a user runs it: arguments, a visit on standard input.</summary>
    public static class Host
    {
        public static string Run(string visit, params string[] args)
        {
            var output = new StringWriter();
            Console.SetIn(new StringReader(visit));
            Console.SetOut(output);
            Console.SetError(output);
            Example.Program.Main(args);
            return output.ToString();
        }

        /// <summary>The IsMatch answers of a visit, one word per request.</summary>
        public static string Matches(string visit, params string[] args)
        {
            return string.Join(" ", Run(visit, args).Split('\n').Where(l => l.StartsWith("IsMatch: ")).Select(l => l.Substring(9).Trim()));
        }
    }
}
