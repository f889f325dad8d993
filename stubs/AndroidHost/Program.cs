// Stand-in for the phone itself: `AndroidHost [hostsettings.json]` starts the app as Android does,
// prints the screen whenever it changes and takes one command a line from standard input (see
// Phone.Run). End of input quits.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Xamarin.Forms.Platform.Android;

namespace GalroVex.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "hostsettings.json");
            using (var phone = new Phone(HostSettings.Load(path)))
            {
                var lines = new BlockingCollection<string>();
                var reader = new Thread(() =>
                {
                    string read;
                    while ((read = Console.ReadLine()) != null)
                    {
                        lines.Add(read);
                    }
                    lines.CompleteAdding();
                });
                reader.IsBackground = true;
                try
                {
                    phone.Start();
                    reader.Start();
                    Loop(phone, lines);
                }
                catch (Exception e) when (!(e is PhoneException))
                {
                    // What Android does when the app throws on its main thread: the app stops.
                    Console.WriteLine("[crash] " + e);
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Prints the screen each time it has changed and settled, and runs each line read.
        /// </summary>
        static void Loop(Phone phone, BlockingCollection<string> lines)
        {
            string shown = null;
            while (true)
            {
                phone.Settle();
                var screen = phone.Screen();
                if (screen != shown)
                {
                    Console.WriteLine(screen);
                    Console.WriteLine();
                    shown = screen;
                }
                MainThread.PumpUntil(() => lines.Count > 0 || lines.IsCompleted, TimeSpan.FromMilliseconds(200));
                string line;
                if (!lines.TryTake(out line))
                {
                    if (lines.IsCompleted)
                    {
                        return;
                    }
                    continue;
                }
                Console.WriteLine("> " + line);
                try
                {
                    if (!phone.Run(line))
                    {
                        return;
                    }
                }
                catch (PhoneException e)
                {
                    Console.WriteLine("? " + e.Message);
                }
            }
        }
    }
}
