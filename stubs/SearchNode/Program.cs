// Stand-in for an Elasticsearch 7 node and the password reset service, for this app's calls
// only, in memory. Run: dotnet run --project stubs/SearchNode -- 9200
using System;
using System.Threading;

namespace SearchNodeStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 9200;
            using (var node = SearchNode.Start(port))
            {
                Console.WriteLine("search node listening on " + node.Url);
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
            return 0;
        }
    }
}
