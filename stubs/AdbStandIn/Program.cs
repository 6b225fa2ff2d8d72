// Stand-in for adb, the Android debug bridge, which is an outside program. It answers as adb does for its
// stand-in phones, each of whose state is a folder: the environment variable ADB_STANDIN_PHONE names them,
// separated as paths are (by default the folder "phone" beside this program); "-s serial" picks one, and
// without it the first answers. In each folder:
//   device.prop   the phone's system properties, one "name=value" a line; ro.serialno is its serial
//   state         adb's state of the phone (device, offline, unauthorized, recovery, bootloader); device when absent
//   forwards      the port forwards, one "tcp:local tcp:remote" a line
//   storage/      the phone's file system: /sdcard/a.txt is storage/sdcard/a.txt
// Installed packages are copied to storage/data/app. A forward is recorded only: no phone listens behind it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace AdbStandIn
{
    internal static class Program
    {
        private static string home;

        private static int Main(string[] args)
        {
            home = Environment.GetEnvironmentVariable("ADB_STANDIN_PHONE");
            if (string.IsNullOrEmpty(home))
            {
                home = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "phone");
            }
            string[] phones = home.Split(Path.PathSeparator);
            home = phones[0];
            List<string> words = new List<string>(args);
            string serial = null;
            if (words.Count >= 2 && words[0] == "-s")
            {
                serial = words[1];
                words.RemoveRange(0, 2);
            }
            if (words.Count == 0)
            {
                return Fail("adb: no command");
            }
            string command = words[0];
            List<string> rest = words.Skip(1).ToList();
            switch (command)
            {
                case "devices":
                    Console.WriteLine("List of devices attached");
                    foreach (string phone in phones)
                    {
                        home = phone;
                        Console.WriteLine(Serial + "\t" + State);
                    }
                    Console.WriteLine();
                    return 0;
                case "kill-server":
                    return 0;
            }
            for (int i = 1; i < phones.Length && serial != null && serial != Serial; i++)
            {
                home = phones[i];
            }
            if (serial != null && serial != Serial)
            {
                return Fail("error: device '" + serial + "' not found");
            }
            switch (command)
            {
                case "get-state":
                    Console.WriteLine(State);
                    return 0;
                case "get-serialno":
                    Console.WriteLine(Serial);
                    return 0;
                case "shell":
                    return Shell(rest);
                case "forward":
                    return Forward(rest);
                case "install":
                    return Install(rest);
                case "push":
                    return Push(rest);
                case "pull":
                    return Pull(rest);
                default:
                    return Fail("adb: unknown command " + command);
            }
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 1;
        }

        private static Dictionary<string, string> Properties
        {
            get
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                string file = Path.Combine(home, "device.prop");
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        int equals = line.IndexOf('=');
                        if (equals > 0 && !line.StartsWith("#"))
                        {
                            properties[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                        }
                    }
                }
                return properties;
            }
        }

        private static string Serial
        {
            get
            {
                string serial;
                return Properties.TryGetValue("ro.serialno", out serial) ? serial : "standin";
            }
        }

        private static string State
        {
            get
            {
                string file = Path.Combine(home, "state");
                return File.Exists(file) ? File.ReadAllText(file).Trim() : "device";
            }
        }

        private static int Shell(List<string> rest)
        {
            if (rest.Count == 2 && rest[0] == "getprop")
            {
                string value;
                Console.WriteLine(Properties.TryGetValue(rest[1], out value) ? value : string.Empty);
                return 0;
            }
            return Fail("/system/bin/sh: " + string.Join(" ", rest) + ": not found");
        }

        private static int Forward(List<string> rest)
        {
            string file = Path.Combine(home, "forwards");
            List<string> forwards = File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Length > 0).ToList() : new List<string>();
            if (rest.Count == 2 && rest[0] == "--remove")
            {
                if (forwards.RemoveAll(f => f.Split(' ')[0] == rest[1]) == 0)
                {
                    return Fail("adb: error: listener '" + rest[1] + "' not found");
                }
                File.WriteAllLines(file, forwards);
                return 0;
            }
            if (rest.Count == 2 && rest[0].StartsWith("tcp:") && rest[1].StartsWith("tcp:"))
            {
                string local = rest[0];
                if (local == "tcp:0")
                {
                    // As adb does, a local port of 0 takes a free port and prints it.
                    TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                    listener.Stop();
                    local = "tcp:" + port;
                    Console.WriteLine(port);
                }
                forwards.RemoveAll(f => f.Split(' ')[0] == local);
                forwards.Add(local + " " + rest[1]);
                File.WriteAllLines(file, forwards);
                return 0;
            }
            return Fail("adb: usage: forward LOCAL REMOTE");
        }

        private static string PhonePath(string remote)
        {
            return Path.Combine(home, "storage", remote.Replace('\\', '/').TrimStart('/'));
        }

        private static int Install(List<string> rest)
        {
            string package = rest.LastOrDefault(a => !a.StartsWith("-"));
            if (package == null || !File.Exists(package))
            {
                return Fail("adb: error: failed to stat " + package + ": No such file or directory");
            }
            string target = PhonePath("/data/app/" + Path.GetFileName(package));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(package, target, true);
            Console.WriteLine("Success");
            return 0;
        }

        private static int Push(List<string> rest)
        {
            if (rest.Count != 2 || !File.Exists(rest[0]))
            {
                return Fail("adb: error: cannot stat '" + rest.FirstOrDefault() + "': No such file or directory");
            }
            string target = PhonePath(rest[1]);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(rest[0], target, true);
            Console.WriteLine(rest[0] + ": 1 file pushed.");
            return 0;
        }

        private static int Pull(List<string> rest)
        {
            string source = rest.Count == 2 ? PhonePath(rest[0]) : null;
            if (source == null || !File.Exists(source))
            {
                return Fail("adb: error: failed to stat remote object '" + rest.FirstOrDefault() + "': No such file or directory");
            }
            File.Copy(source, rest[1], true);
            Console.WriteLine(rest[0] + ": 1 file pulled.");
            return 0;
        }
    }
}
