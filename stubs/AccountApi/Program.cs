// Starts the account API stand-in: dotnet run --project stubs/AccountApi -- [port]
using System;
using System.IO;
using System.Threading;

namespace AccountApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var server = new AccountApiServer(port, Path.Combine(AppContext.BaseDirectory, "data.json"));
            server.Start();
            Console.WriteLine("Account API stand-in on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
