// Stand-in for the GalroVex cloud server: command line `GalroVexCloud <port> [seed.json]`.
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace GalroVexCloud
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 0;
            var (app, baseUrl) = await CloudServer.StartAsync(port, args.Length > 1 ? args[1] : null);
            Console.WriteLine($"GalroVexCloud listening on {baseUrl}");
            await app.WaitForShutdownAsync();
        }
    }
}
