// Stand-in for the remote design service: starts DesignServiceStub until Enter or end of input.
using System;
using System.Collections.Generic;
using System.Threading;

namespace DesignService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 5080;
            var users = new List<string>();
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--user" && args[i + 1].Contains(":")) users.Add(args[i + 1]);
            }
            if (users.Count == 0)
            {
                Console.Error.WriteLine("usage: DesignService.exe [--port 5080] --user NAME:PASSWORD [--user ...]");
                return 2;
            }

            using (var service = new DesignServiceStub(port, users))
            {
                service.Start();
                Console.WriteLine($"Design service stand-in on {service.BaseUrl}, users: {string.Join(", ", users.ConvertAll(u => u.Split(':')[0]))}");
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
