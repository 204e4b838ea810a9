using System;
using System.IO;
using Xunit;

// The simulated device is read from one file named by a process-wide variable: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MTUSDK.Tests
{
    /// <summary>
    /// Writes the simulation file of the simulated device (stubs/DeviceSdk/Simulation.cs) and points DEVICE_SIMULATION at it
    /// </summary>
    internal static class Simulated
    {
        public static void Device(params string[] lines)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.simulation");
            File.WriteAllLines(path, lines);
            Environment.SetEnvironmentVariable("DEVICE_SIMULATION", path);
        }

        /// <summary>The lines that MTUSDK.WEBAPI.Logger writes (to NLog, as to its file) while the action runs</summary>
        public static string Logged(Action action)
        {
            var lines = new NLog.Targets.MemoryTarget { Layout = "${message}" };
            var config = new NLog.Config.LoggingConfiguration();
            config.AddRuleForAllLevels(lines);
            NLog.LogManager.Configuration = config;
            try
            {
                action();
            }
            finally
            {
                NLog.LogManager.Configuration = null;
            }
            return string.Join("\n", lines.Logs);
        }
    }
}
