// Stand-in for the device programmer's host program: the console start that loads a driver and
// runs one job on the socket stand-in (see JobRunner).
using System;
using System.Reflection;
using log4net;
using log4net.Config;

namespace Host {
    public static class Program {
        public static int Main(string[] args) {
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));
            return JobRunner.Run(args, Console.Out);
            }
        }
    }
