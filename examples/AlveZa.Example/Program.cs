/*
 * Chooses a mode from the arguments: "servers" starts the echo, telnet and time servers, prints
 * their status messages and telnet commands, and stops all three once Enter is read; "convert"
 * loads a DataSet from the XML file and prints the text that TagUtils.Convert_DSEOldToTaglist
 * returns for it and the PLC argument. Any other argument list prints usage to standard error and
 * returns exit code 1.
 */
using System;
using System.Data;
using AlveZa.Components.Tags;

namespace AlveZa.Example
{
    /// <summary>
    /// servers [echoPort telnetPort timePort]: runs AlveZa's three servers until Enter is pressed.
    /// convert FILE PLC: prints the tag list converted from a DataSet XML file with a "Tags" table.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // "servers" is accepted with any number of extra arguments. Only exactly four
            // arguments change the ports.
            if (args.Length > 0 && args[0] == "servers")
            {
                RunServers(args);
                return 0;
            }

            if (args.Length == 3 && args[0] == "convert")
            {
                DataSet ds = new DataSet();
                ds.ReadXml(args[1]);
                Console.Write(TagUtils.Convert_DSEOldToTaglist(ds, args[2]));
                return 0;
            }

            Console.Error.WriteLine("usage: AlveZa.Example.exe servers [echoPort telnetPort timePort]");
            Console.Error.WriteLine("       AlveZa.Example.exe convert FILE PLC");
            return 1;
        }

        private static void RunServers(string[] args)
        {
            EchoServer echo = new EchoServer();
            TelnetServer telnet = new TelnetServer();
            TimeServer time = new TimeServer();
            // With any other count, such as "servers 7", the extra arguments are ignored and each
            // server keeps its cServer's existing Port. A port that is not a number makes
            // int.Parse throw FormatException out of Main.
            if (args.Length == 4)
            {
                echo.cServer.Port = int.Parse(args[1]);
                telnet.cServer.Port = int.Parse(args[2]);
                time.cServer.Port = int.Parse(args[3]);
            }

            // The handlers are attached before StartServer, so any status raised while the servers
            // start is printed.
            echo.StatusUpdate += status => Console.WriteLine("echo: " + status);
            telnet.StatusUpdate += status => Console.WriteLine("telnet: " + status);
            time.StatusUpdate += status => Console.WriteLine("time: " + status);
            telnet.CommandReceived += (sender, command) => Console.WriteLine("telnet command: " + command);

            echo.StartServer();
            telnet.StartServer();
            time.StartServer();
            Console.WriteLine("Press Enter to stop.");
            // This blocks the main thread while the servers run on their own threads. Enter, or
            // the end of standard input, stops all three.
            Console.ReadLine();
            echo.StopServer();
            telnet.StopServer();
            time.StopServer();
        }
    }
}
