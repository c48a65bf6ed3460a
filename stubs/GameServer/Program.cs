// Stand-in for the game's backend server: the command line (GameServer --port N --apikey KEY [--version V] [--force]).
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = -1;
            string apiKey = null;
            int version = 1;
            bool force = false;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                string next = i + 1 < args.Length ? args[i + 1] : null;
                if (a == "--port" && next != null && int.TryParse(next, NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
                {
                    i++;
                }
                else if (a == "--apikey" && next != null)
                {
                    apiKey = next;
                    i++;
                }
                else if (a == "--version" && next != null && int.TryParse(next, NumberStyles.Integer, CultureInfo.InvariantCulture, out version))
                {
                    i++;
                }
                else if (a == "--force")
                {
                    force = true;
                }
                else
                {
                    return Usage("unexpected argument: " + a);
                }
            }
            if (port < 0 || port > 65535 || string.IsNullOrEmpty(apiKey))
            {
                return Usage("--port and --apikey are required");
            }
            if (port == 0)
            {
                port = Server.FreePort();
            }

            Server server = new Server(port, apiKey, version, force) { Verbose = true };
            server.Start();
            Console.WriteLine("GameServer listening on " + server.BaseUrl);
            Console.Out.Flush();

            ManualResetEvent done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                done.Set();
            };
            // Runs until standard input closes (a parent process ends it that way) or the process is killed. With
            // standard input on /dev/null (started in the background) it runs until killed.
            if (!StdinIsDevNull())
            {
                Thread reader = new Thread(() =>
                {
                    try
                    {
                        while (Console.In.ReadLine() != null)
                        {
                        }
                    }
                    catch (Exception)
                    {
                    }
                    done.Set();
                }) { IsBackground = true };
                reader.Start();
            }
            done.WaitOne();
            server.Stop();
            return 0;
        }

        static bool StdinIsDevNull()
        {
            try
            {
                return new FileInfo("/proc/self/fd/0").LinkTarget == "/dev/null";
            }
            catch (Exception)
            {
                return false;
            }
        }

        static int Usage(string problem)
        {
            Console.Error.WriteLine(problem);
            Console.Error.WriteLine("usage: GameServer --port N --apikey KEY [--version V] [--force]   (port 0: any free port)");
            return 2;
        }
    }
}
