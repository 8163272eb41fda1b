// Stand-in for the Live for Speed server: joins Host to the console.
using System;

namespace LFSHost
{
    static class Program
    {
        static void Main(string[] args)
        {
            Host host = new Host(args.Length > 0 ? int.Parse(args[0]) : 29999, Console.Out);
            Console.WriteLine("listening on 127.0.0.1:" + host.Port);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                host.Send(line);
            }
        }
    }
}
