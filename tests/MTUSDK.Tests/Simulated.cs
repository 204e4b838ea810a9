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
    }
}
