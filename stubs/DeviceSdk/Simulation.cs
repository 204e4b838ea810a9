// Stand-in for the card-reader SDK and the card reader itself: not the maker's code, written from the project's callers.
// What the simulated device holds and what the person at it does come from a key=value text file named by the
// environment variable DEVICE_SIMULATION, read afresh at every prompt. No variable or no file: no device is attached.
// Encryption is not simulated: a field that a real device encrypts carries the clear value's bytes.
//
// Keys ('#' starts a comment line):
//   devices      attached devices, ';'-separated TYPE,CONNECTION,ADDRESS (e.g. MTUSDKDYNAFLEX,USB,DF01;MPPSCRA,USB,PP01)
//   serial, ksn  the device's serial number (text) and KSN (hex)
//   track1, track2, track3            the swiped card's tracks
//   pan, expiry, name, aid            the EMV card inserted or tapped (expiry YYMM, aid hex)
//   pin                               the PIN the person types
//   manual.pan, manual.expiry, manual.cvv   the manual entry (expiry YYMM)
//   signature                         the signature's bytes (hex)
//   barcode                           the barcode scanned (text)
//   state, cardpresent                the device state byte (hex) and whether a card is in it (true/false)
//   action                            what the person does when prompted: present (default), cancel or timeout
//   delay                             milliseconds before the device answers (default 200)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace DeviceSimulation
{
    public static class Simulation
    {
        public static Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var path = Environment.GetEnvironmentVariable("DEVICE_SIMULATION");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return values;
            foreach (var line in File.ReadAllLines(path))
            {
                int i = line.IndexOf('=');
                if (i > 0 && !line.TrimStart().StartsWith("#")) values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
            return values;
        }

        public static string Get(string key, string fallback = "")
        {
            string value;
            return Read().TryGetValue(key, out value) ? value : fallback;
        }

        /// <summary>Attached devices as (type, connection, address).</summary>
        public static List<string[]> Devices()
        {
            return Get("devices").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(d => d.Split(',').Select(p => p.Trim()).ToArray()).Where(d => d.Length == 3).ToList();
        }

        public static string Action() { return Get("action", "present").ToLowerInvariant(); }

        /// <summary>ISO 9564 format 0 PIN block: (0, PIN length, PIN, F padding) XOR (0000, the 12 PAN digits before the check digit).</summary>
        public static byte[] PinBlock(string pin, string pan)
        {
            string digits = "000000000000" + (pan.Length > 0 ? pan.Substring(0, pan.Length - 1) : "");
            byte[] block = MagTek.utils.HexStringToByteArray(("0" + pin.Length.ToString("X") + pin).PadRight(16, 'F'));
            byte[] panField = MagTek.utils.HexStringToByteArray("0000" + digits.Substring(digits.Length - 12));
            for (int i = 0; i < 8; i++)
            {
                block[i] ^= panField[i];
            }
            return block;
        }

        /// <summary>Runs the device's answer on its own thread after the configured delay.</summary>
        public static void Later(Action answer)
        {
            int delay;
            if (!int.TryParse(Get("delay", "200"), out delay)) delay = 200;
            new Thread(() => { Thread.Sleep(delay); answer(); }) { IsBackground = true }.Start();
        }
    }
}
