// Debian 12's xsp4 (mono-xsp4 4.2) was built against Mono.Security.Protocol.Tls, which the Mono.Security of its Mono 6.8
// no longer has: it stops at start with a TypeLoadException (PrivateKeySelectionCallback). This assembly holds stand-ins for
// the five types it names (Tls.cs; https is not served) and writes into the folder given a copy of xsp4.exe that takes them
// from here, with this assembly beside it.
using System.IO;
using Mono.Cecil;

namespace Xsp4
{
    static class Program
    {
        static void Main(string[] args)
        {
            var self = typeof(Program).Assembly;
            var xsp = AssemblyDefinition.ReadAssembly("/usr/lib/mono/4.5/xsp4.exe");
            var tls = AssemblyNameReference.Parse(self.FullName);
            xsp.MainModule.AssemblyReferences.Add(tls);
            foreach (var type in xsp.MainModule.GetTypeReferences())
                if (type.Namespace == "Mono.Security.Protocol.Tls") type.Scope = tls;
            Directory.CreateDirectory(args[0]);
            xsp.Write(Path.Combine(args[0], "xsp4.exe"));
            File.Copy(self.Location, Path.Combine(args[0], Path.GetFileName(self.Location)), true);
        }
    }
}
