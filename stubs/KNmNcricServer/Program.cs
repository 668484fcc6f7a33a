// Stand-in KNmNcric application server: KNmNcricServer.exe [net.tcp://host:port/Service] user:password ...
using System;
using System.Threading;

namespace KNmNcricServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            string address = "net.tcp://localhost:8523/KNmNcric";
            foreach (var arg in args)
            {
                if (arg.StartsWith("net.tcp://"))
                    address = arg;
                else
                {
                    var par = arg.Split(new[] { ':' }, 2);
                    KNmNcricService.Users[par[0]] = par.Length > 1 ? par[1] : "";
                }
            }
            KNmNcricService.Host(address);
            Console.WriteLine("KNmNcric escuchando en " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
