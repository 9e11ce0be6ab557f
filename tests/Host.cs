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
        /// <summary>What the last run wrote to standard error: the log.</summary>
        public static string Log { get; private set; }

        /// <summary>What the run wrote to standard output.</summary>
        public static string Run(string visit, params string[] args)
        {
            var output = new StringWriter();
            var log = new StringWriter();
            Console.SetIn(new StringReader(visit));
            Console.SetOut(output);
            Console.SetError(log);
            Example.Program.Main(args);
            Log = log.ToString();
            return output.ToString();
        }

        /// <summary>One text a request: its IsMatch answer, then its response headers.</summary>
        public static string[] Responses(string visit, params string[] args)
        {
            return Run(visit, args).Split(new[] { "IsMatch: " }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The IsMatch answers of a visit, one word a request.</summary>
        public static string Matches(string visit, params string[] args)
        {
            return string.Join(" ", Responses(visit, args).Select(response => response.Split('\n')[0]));
        }
    }
}
