using BravaZoShare;
using System;
using System.Text;

namespace BravaZoExample
{
    /// <summary>
    /// Calls Cloud9BravaZo as a point-of-sale program does and prints what getReadMsg returns.
    /// Usage: BravaZoExample I9|M6 PORT [AMOUNT] [Sale|Refund|Inquiry]
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: BravaZoExample I9|M6 PORT [AMOUNT] [Sale|Refund|Inquiry]");
                return 1;
            }
            Cloud9BravaZo bravaZo = new Cloud9BravaZo();
            if (!bravaZo.openPort(args[0], args[1]))
            {
                Console.WriteLine("openPort " + args[1] + ": false");
                return 1;
            }
            StringBuilder msg;
            bravaZo.getTerminalInfo();
            print("getTerminalInfo", bravaZo.getReadMsg(out msg, 10), msg);
            // Each download's result ends one of the pauses inside updateAIDAndCaKey; a wait of 0
            // returns at once with the last of them.
            bravaZo.updateAIDAndCaKey();
            print("updateAIDAndCaKey (last download)", bravaZo.getReadMsg(out msg, 0), msg);
            bravaZo.processSwipeCard(args.Length > 2 ? args[2] : "1000", args.Length > 3 ? args[3] : "Sale");
            print("processSwipeCard", bravaZo.getReadMsg(out msg, 60), msg);
            bravaZo.close();
            return 0;
        }

        private static void print(string call, int status, StringBuilder msg)
        {
            Console.WriteLine(call + ": " + (READ_STATUS)status + " " + msg);
        }
    }
}
