// Stands in for the outside services as a program: starts the stand-in server and keeps it
// running until Enter, end of input or Ctrl-C.
//   Server --port N --data DIR --account email:password [--account ...]
using System;
using System.Collections.Generic;
using System.Threading;

namespace torroFen.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string data = "server-data";
            List<string> accounts = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--account") accounts.Add(args[i + 1]);
                else
                {
                    Console.Error.WriteLine("usage: Server --port N --data DIR --account email:password ...");
                    return 2;
                }
            }

            using (StandInServer server = new StandInServer(data, accounts.ToArray()))
            {
                port = server.Start(port);
                Console.WriteLine("listening on http://127.0.0.1:" + port + "/ (data in " + server.DataDir + ")");
                ManualResetEvent quit = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
                new Thread(() => { Console.ReadLine(); quit.Set(); }) { IsBackground = true }.Start();
                quit.WaitOne();
            }
            return 0;
        }
    }
}
