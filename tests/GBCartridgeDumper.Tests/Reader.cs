/*
 * Starts stubs/reader.py with python3 as a child process for the length of one test. It passes the
 * script a cartridge image and, optionally, a save file through temporary files. The constructor
 * returns only after the script writes its first output line. Pause and Dispose then control the
 * process with POSIX signals sent through kill. Cartridge and Pattern build the data the tests
 * later compare saved files against.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace GBCartridgeDumper.Tests
{
    /// <summary>
    /// Runs stubs/reader.py, the stand-in for the cartridge reader, on a cartridge image that the test writes.
    /// </summary>
    internal sealed class Reader : IDisposable
    {
        private readonly Process _process;

        public Reader(byte[] image, byte[] sav = null)
        {
            // Paths are quoted so each stays one argument even with spaces; the image, when given,
            // comes before the save file.
            string arguments = "\"" + Path.Combine(Root(), "stubs", "reader.py") + "\"";
            if (image != null)
            {
                arguments += " \"" + TempFile(image) + "\"";
            }
            if (sav != null)
            {
                arguments += " \"" + TempFile(sav) + "\"";
            }

            ProcessStartInfo startInfo = new ProcessStartInfo("python3", arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            this._process = Process.Start(startInfo);
            // Blocks until the script prints a line, so the tests open the port only after that
            // first line.
            this._process.StandardOutput.ReadLine();
        }

        public static string TempFile(byte[] content)
        {
            // GetTempFileName creates an empty file with a unique name, which is then overwritten
            // with the content.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// A cartridge image: the header fields the tests read, the rest a pattern that differs from bank to bank.
        /// </summary>
        public static byte[] Cartridge(int cassetteType, int romSize, int ramSize, int oldMaker = 0x33)
        {
            // romSize is the header size code: 0 gives 0x8000 = 32768 bytes, and 1 gives 65536.
            byte[] image = new byte[0x8000 << romSize];
            for (int i = 0; i < image.Length; i++)
            {
                // Adding the bank number times 13 makes banks differ. Byte 0 of bank 0 is 0, while
                // byte 0x4000, the first of bank 1, is (0x1C000 + 13) & 0xFF = 13.
                image[i] = (byte)(i * 7 + (i / 0x4000) * 13);
            }
            // Clears 0x134 to 0x14F, so the title ends in zeros after TESTCART and every field not
            // set below, such as the destination at 0x14A, reads 0.
            Array.Clear(image, 0x134, 0x1C);
            Encoding.ASCII.GetBytes("TESTCART").CopyTo(image, 0x134);
            Encoding.ASCII.GetBytes("TEST").CopyTo(image, 0x13F);
            image[0x143] = 0xC0;
            Encoding.ASCII.GetBytes("A4").CopyTo(image, 0x144);
            image[0x146] = 0x03;
            image[0x147] = (byte)cassetteType;
            image[0x148] = (byte)romSize;
            image[0x149] = (byte)ramSize;
            image[0x14B] = (byte)oldMaker;
            image[0x14C] = 0x02;
            return image;
        }

        public static byte[] Pattern(int length, int seed)
        {
            byte[] data = new byte[length];
            new Random(seed).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Stops the reader where it is: the port stays, nothing answers.
        /// </summary>
        public void Pause()
        {
            // SIGSTOP freezes the process without closing anything it holds open.
            this.Signal("STOP");
        }

        public void Dispose()
        {
            // A stopped process acts on SIGTERM only after SIGCONT, so both are sent; this also
            // ends a paused reader. The wait is capped at five seconds.
            this.Signal("TERM");
            this.Signal("CONT");
            this._process.WaitForExit(5000);
        }

        private void Signal(string name)
        {
            // Waits for kill to finish, so the signal has been sent before the caller continues.
            Process.Start("kill", "-" + name + " " + this._process.Id).WaitForExit();
        }

        private static string Root()
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(directory, "stubs", "reader.py")))
            {
                directory = Path.GetDirectoryName(directory.TrimEnd(Path.DirectorySeparatorChar));
            }
            return directory;
        }
    }
}
