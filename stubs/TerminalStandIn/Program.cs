// STAND-IN for the card terminal: starts Terminal on a new pseudo-terminal and tells the port path
// that the SDK should open. Not part of the SDK.
using System;
using System.Threading;

namespace TerminalStandIn
{
    /// <summary>
    /// Usage: TerminalStandIn [--layout 0|1]; the layout is that of the I9 terminal information
    /// reply (1 unless given). Runs until it is stopped.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            int layout = args.Length == 2 && args[0] == "--layout" ? int.Parse(args[1]) : 1;
            Terminal terminal = new Terminal(layout);
            Console.WriteLine("Terminal stand-in (I9 info layout " + layout + ") on port " + terminal.PortName);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
