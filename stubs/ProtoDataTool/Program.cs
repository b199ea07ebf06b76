// Stands in for the maker's data tool: reads the readable proto source (protodata.txt) and packs
// it into the binary data file the game's loader (RTSData.Load) reads.
using System;
using System.IO;

namespace ProtoDataTool
{
    public static class Program
    {
        /// <summary>
        /// ProtoDataTool [source.txt] [output.bytes]; the defaults are the source next to this
        /// project and the data file shipped with the game's code.
        /// </summary>
        public static int Main(string[] args)
        {
            string root = FindRepositoryRoot();
            string source = args.Length > 0 ? args[0] : Path.Combine(root, "stubs", "ProtoDataTool", "protodata.txt");
            string output = args.Length > 1 ? args[1] : Path.Combine(root, "src", "EVVONEX", "PELMEVEL", "RTS", "ProtoData", "Data", "protodata.bytes");

            byte[] data = Packer.Pack(File.ReadAllText(source));
            Directory.CreateDirectory(Path.GetDirectoryName(output));
            File.WriteAllBytes(output, data);
            Console.WriteLine("Packed {0} bytes into {1}", data.Length, output);
            return 0;
        }

        static string FindRepositoryRoot()
        {
            var dir = new DirectoryInfo(Directory.GetCurrentDirectory());
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.sln")))
            {
                dir = dir.Parent;
            }
            return dir != null ? dir.FullName : Directory.GetCurrentDirectory();
        }
    }
}
