// The host's part: creates ScaleAgent, prints its events, runs it to the end and prints GetResult().
//   ScaleAgentExample [--window] [<input ScaleList.xml> <output ScaleList.xml>]
using System;
using System.Linq;
using GarsaVik;

namespace ScaleAgentExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // "--window" is removed from the positional arguments wherever it appears, so only the
            // remaining arguments count as paths.
            bool window = args.Contains("--window");
            string[] paths = args.Where(a => a != "--window").ToArray();

            ScaleAgent agent = new ScaleAgent();
            agent.PrepareData += () => Console.WriteLine("PrepareData");
            agent.ScalePrepareData += (device, command) => Console.WriteLine("ScalePrepareData {0} {1}", device, command);
            agent.ScaleTransferData += (device, command, total, ok, failed) =>
                Console.WriteLine("ScaleTransferData {0} {1} total={2} succeeded={3} failed={4}", device, command, total, ok, failed);
            agent.ScaleTransferComplete += (device, command, total, ok, failed) =>
                Console.WriteLine("ScaleTransferComplete {0} {1} total={2} succeeded={3} failed={4}", device, command, total, ok, failed);
            agent.ScaleTransferError += (device, command, error) => Console.WriteLine("ScaleTransferError {0} {1} {2}", device, command, error);
            agent.TransferComplete += () => Console.WriteLine("TransferComplete");
            agent.TransferError += error => Console.WriteLine("TransferError {0}", error);

            // With exactly two non-flag arguments, the overload that takes input and output paths
            // runs. Any other count (zero, one or three) falls back to the overload without paths,
            // and both calls pass true as the last argument.
            if (paths.Length == 2)
                agent.Run(paths[0], paths[1], window, true);
            else
                agent.Run(window, true);

            // The result is printed once Run returns, and Main returns 0 whatever the result.
            Console.WriteLine(agent.GetResult());
            return 0;
        }
    }
}
