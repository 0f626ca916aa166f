// Stand-in for the phone: `dotnet run --project stubs/PhoneHost -- PICTURES`, where PICTURES is the
// folder that stands for the phone's pictures. Commands are read from standard input; type help.
using System;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = new Host(args.Length > 0 ? args[0] : ".", Console.In, Console.Out);
            host.Start(typeof(PhotoLight.App));
            return host.Loop();
        }
    }
}
