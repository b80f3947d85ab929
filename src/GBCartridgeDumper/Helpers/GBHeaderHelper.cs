/*
 * Reads cartridge header fields over a serial port one byte at a time, and maps header codes to
 * controller types, battery presence and maker names. Every public getter goes through ReadByte,
 * which sends a READBYTE request with the decimal address and waits for a reply line of the form
 * +READBYTE=value. The text getters call ReadByte repeatedly through ReadText. No value is cached,
 * so each getter call is a fresh round trip. A failed or silent read yields 0 instead of an
 * exception. Apart from the two maker tables, built once when the type is initialized, the class
 * holds no state.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace GBCartridgeDumper.Helpers
{
    public static class GBHeaderHelper
    {
        /// <summary>
        /// Controller families recognised by GetMBCType; every cassette type outside its four
        /// ranges maps to NotSupported.
        /// </summary>
        public enum MBCType
        {
            MBC1,
            MBC2,
            MBC3,
            MBC5,
            NotSupported
        }

        /// <summary>
        /// Indexed directly by the one-byte old maker code. CreateOldMakers fills all 256 slots, so
        /// any value from 0 to 255 yields a name, "Unknown" where none is listed.
        /// </summary>
        public static readonly string[] OldMakers = CreateOldMakers();

        /// <summary>
        /// Keyed by int, not by the two header characters that GetMakerCode returns. Codes absent
        /// from the table have no entry, so the indexer throws KeyNotFoundException for them while
        /// TryGetValue returns false.
        /// </summary>
        public static readonly Dictionary<int, string> NewMakers = new Dictionary<int, string>
        {
            { 0, "None" }, { 1, "Nintendo R&D1" }, { 8, "Capcom" }, { 13, "Electronic Arts" },
            { 18, "Hudson Soft" }, { 19, "B-AI" }, { 20, "KSS" }, { 22, "Planning Office WADA" },
            { 24, "PCM Complete" }, { 25, "San-X" }, { 28, "Kemco" }, { 29, "SETA Corporation" },
            { 30, "Viacom" }, { 31, "Nintendo" }, { 32, "Bandai" }, { 33, "Ocean Software/Acclaim Entertainment" },
            { 34, "Konami" }, { 35, "HectorSoft" }, { 37, "Taito" }, { 38, "Hudson Soft" },
            { 39, "Banpresto" }, { 41, "Ubi Soft" }, { 42, "Atlus" }, { 44, "Malibu Interactive" },
            { 46, "Angel" }, { 47, "Bullet-Proof Software" }, { 49, "Irem" }, { 50, "Absolute" },
            { 51, "Acclaim Entertainment" }, { 52, "Activision" }, { 53, "Sammy USA Corporation" }, { 54, "Konami" },
            { 55, "Hi Tech Expressions" }, { 56, "LJN" }, { 57, "Matchbox" }, { 58, "Mattel" },
            { 59, "Milton Bradley Company" }, { 60, "Titus Interactive" }, { 61, "Virgin Games" }, { 64, "Lucasfilm Games" },
            { 67, "Ocean Software" }, { 69, "Electronic Arts" }, { 70, "Infogrames" }, { 71, "Interplay Entertainment" },
            { 72, "Broderbund" }, { 73, "Sculptured Software" }, { 75, "The Sales Curve" }, { 78, "THQ" },
            { 79, "Accolade" }, { 80, "Misawa Entertainment" }, { 83, "LOZC" }, { 86, "Tokuma Shoten" },
            { 87, "Tsukuda Original" }, { 91, "Chunsoft" }, { 92, "Video System" }, { 93, "Ocean Software/Acclaim Entertainment" },
            { 95, "Varie" }, { 96, "Yonezawa/S'Pal" }, { 97, "Kaneko" }, { 99, "Pack-In-Video" },
            { 104, "Konami (Yu-Gi-Oh!)" }
        };

        public static string GetGameTitle(SerialPort serialPort)
        {
            // Reads at most 15 bytes starting at 0x134 and stops at the first zero, so a title
            // padded with zeros comes back without the padding.
            return ReadText(serialPort, 0x134, 15);
        }

        public static string GetGameCode(SerialPort serialPort)
        {
            return ReadText(serialPort, 0x13F, 4);
        }

        public static string GetMakerCode(SerialPort serialPort)
        {
            // Returned as two characters of text; turning them into a NewMakers key is up to the
            // caller.
            return ReadText(serialPort, 0x144, 2);
        }

        /// <summary>
        /// These single-byte getters return the raw header byte as an int. A result of 0 can be a
        /// real zero in the header or a failed read, since ReadByte reports both the same way.
        /// </summary>
        public static int GetCGBSupport(SerialPort serialPort)
        {
            return ReadByte(serialPort, 0x143);
        }

        public static int GetSGBSupport(SerialPort serialPort)
        {
            return ReadByte(serialPort, 0x146);
        }

        public static int GetCassetteType(SerialPort serialPort)
        {
            return ReadByte(serialPort, 0x147);
        }

        public static int GetROMSize(SerialPort serialPort)
        {
            return ReadByte(serialPort, 0x148);
        }

        public static int GetRAMSize(SerialPort serialPort)
        {
            return ReadByte(serialPort, 0x149);
        }

        public static int GetDestinationCode(SerialPort serialPort)
        {
            return ReadByte(serialPort, 0x14A);
        }

        public static int GetOldMakerCode(SerialPort serialPort)
        {
            return ReadByte(serialPort, 0x14B);
        }

        public static int GetROMVersion(SerialPort serialPort)
        {
            return ReadByte(serialPort, 0x14C);
        }

        /// <summary>
        /// Ranges are inclusive and checked in order. For example, 0x1B lies in 0x19 to 0x1E and
        /// gives MBC5, while 0x00, 0x04 and 0x14 fall outside every range and give NotSupported.
        /// </summary>
        public static MBCType GetMBCType(int cassetteType)
        {
            if (cassetteType >= 0x01 && cassetteType <= 0x03)
            {
                return MBCType.MBC1;
            }
            if (cassetteType >= 0x05 && cassetteType <= 0x06)
            {
                return MBCType.MBC2;
            }
            if (cassetteType >= 0x0F && cassetteType <= 0x13)
            {
                return MBCType.MBC3;
            }
            if (cassetteType >= 0x19 && cassetteType <= 0x1E)
            {
                return MBCType.MBC5;
            }
            return MBCType.NotSupported;
        }

        public static bool GetBatteryPresent(int cassetteType)
        {
            // The list is independent of GetMBCType, so 0x22 and 0xFF count as battery-backed even
            // though GetMBCType returns NotSupported for them.
            switch (cassetteType)
            {
                case 0x03:
                case 0x06:
                case 0x09:
                case 0x0D:
                case 0x0F:
                case 0x10:
                case 0x13:
                case 0x1B:
                case 0x1E:
                case 0x22:
                case 0xFF:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Each character costs one serial round trip, and bytes are cast straight to char. The
        /// loop ends early on a zero byte, which is also what a timed-out or failed read returns,
        /// so a failure truncates the text instead of raising an error. Example: TESTCART followed
        /// by zeros takes nine reads and returns the eight letters.
        /// </summary>
        private static string ReadText(SerialPort serialPort, int address, int length)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                int value = ReadByte(serialPort, address + i);
                if (value == 0)
                {
                    break;
                }
                text.Append((char)value);
            }
            return text.ToString();
        }

        private static int ReadByte(SerialPort serialPort, int address)
        {
            try
            {
                // The address is sent in decimal, so 0x147 goes out as READBYTE=327 followed by a
                // carriage return.
                serialPort.Write("READBYTE=" + address + "\r");
                // Roughly five seconds in total; reply lines that do not match are discarded and
                // polling continues until this deadline.
                int endWaitTime = Environment.TickCount + 5000;
                while (Environment.TickCount < endWaitTime)
                {
                    // Polls without sleeping. ReadLine runs only once some data has arrived, and
                    // then waits for a complete line.
                    if (serialPort.BytesToRead > 0)
                    {
                        // Drops a trailing carriage return and splits on '=', so "+READBYTE=65"
                        // gives the parts "+READBYTE" and "65".
                        string[] parts = serialPort.ReadLine().Trim('\r').Split('=');
                        int ret = 0;
                        // Both the prefix and a parseable number are required. A line without '='
                        // makes parts[1] throw, and the catch turns that into 0.
                        if (parts[0] == "+READBYTE" && Int32.TryParse(parts[1], out ret))
                        {
                            return ret;
                        }
                    }
                }
                return 0;
            }
            catch
            {
                // Any exception, such as one from a closed port or a read timeout, is reported as
                // 0, the same value ReadText treats as the end of the string.
                return 0;
            }
        }

        private static string[] CreateOldMakers()
        {
            // Every slot starts as "Unknown" so the array has no null entries. The assignments
            // below then overwrite the known codes, and several codes share a name.
            string[] makers = new string[256];
            for (int i = 0; i < makers.Length; i++)
            {
                makers[i] = "Unknown";
            }

            makers[0x00] = "None";
            makers[0x01] = "Nintendo";
            makers[0x08] = "Capcom";
            makers[0x09] = "HOT-B";
            makers[0x0A] = "Jaleco";
            makers[0x0B] = "Coconuts Japan";
            makers[0x0C] = "Elite Systems";
            makers[0x13] = "Electronic Arts";
            makers[0x18] = "Hudson Soft";
            makers[0x19] = "ITC Entertainment";
            makers[0x1A] = "Yanoman";
            makers[0x1D] = "Japan Clary";
            makers[0x1F] = "Virgin Games";
            makers[0x24] = "PCM Complete";
            makers[0x25] = "San-X";
            makers[0x28] = "Kemco";
            makers[0x29] = "SETA Corporation";
            makers[0x30] = "Infogrames";
            makers[0x31] = "Nintendo";
            makers[0x32] = "Bandai";
            makers[0x34] = "Konami";
            makers[0x35] = "HectorSoft";
            makers[0x38] = "Capcom";
            makers[0x39] = "Banpresto";
            makers[0x3C] = "Entertainment Interactive";
            makers[0x3E] = "Gremlin";
            makers[0x41] = "Ubi Soft";
            makers[0x42] = "Atlus";
            makers[0x44] = "Malibu Interactive";
            makers[0x46] = "Angel";
            makers[0x47] = "Spectrum HoloByte";
            makers[0x49] = "Irem";
            makers[0x4A] = "Virgin Games";
            makers[0x4D] = "Malibu Interactive";
            makers[0x4F] = "U.S. Gold";
            makers[0x50] = "Absolute";
            makers[0x51] = "Acclaim Entertainment";
            makers[0x52] = "Activision";
            makers[0x53] = "Sammy USA Corporation";
            makers[0x54] = "GameTek";
            makers[0x55] = "Park Place";
            makers[0x56] = "LJN";
            makers[0x57] = "Matchbox";
            makers[0x59] = "Milton Bradley Company";
            makers[0x5A] = "Mindscape";
            makers[0x5B] = "Romstar";
            makers[0x5C] = "Naxat Soft";
            makers[0x5D] = "Tradewest";
            makers[0x60] = "Titus Interactive";
            makers[0x61] = "Virgin Games";
            makers[0x67] = "Ocean Software";
            makers[0x69] = "Electronic Arts";
            makers[0x6E] = "Elite Systems";
            makers[0x6F] = "Electro Brain";
            makers[0x70] = "Infogrames";
            makers[0x71] = "Interplay Entertainment";
            makers[0x72] = "Broderbund";
            makers[0x73] = "Sculptured Software";
            makers[0x75] = "The Sales Curve";
            makers[0x78] = "THQ";
            makers[0x79] = "Accolade";
            makers[0x7A] = "Triffix Entertainment";
            makers[0x7C] = "MicroProse";
            makers[0x7F] = "Kemco";
            makers[0x80] = "Misawa Entertainment";
            makers[0x83] = "LOZC";
            makers[0x86] = "Tokuma Shoten";
            makers[0x8B] = "Bullet-Proof Software";
            makers[0x8C] = "Vic Tokai";
            makers[0x8E] = "Ape";
            makers[0x8F] = "I'Max";
            makers[0x91] = "Chunsoft";
            makers[0x92] = "Video System";
            makers[0x93] = "Tsubaraya Productions";
            makers[0x95] = "Varie";
            makers[0x96] = "Yonezawa/S'Pal";
            makers[0x97] = "Kemco";
            makers[0x99] = "Arc";
            makers[0x9A] = "Nihon Bussan";
            makers[0x9B] = "Tecmo";
            makers[0x9C] = "Imagineer";
            makers[0x9D] = "Banpresto";
            makers[0x9F] = "Nova";
            makers[0xA1] = "Hori Electric";
            makers[0xA2] = "Bandai";
            makers[0xA4] = "Konami";
            makers[0xA6] = "Kawada";
            makers[0xA7] = "Takara";
            makers[0xA9] = "Technos Japan";
            makers[0xAA] = "Broderbund";
            makers[0xAC] = "Toei Animation";
            makers[0xAD] = "Toho";
            makers[0xAF] = "Namco";
            makers[0xB0] = "Acclaim Entertainment";
            makers[0xB1] = "ASCII Corporation or Nexsoft";
            makers[0xB2] = "Bandai";
            makers[0xB4] = "Square Enix";
            makers[0xB6] = "HAL Laboratory";
            makers[0xB7] = "SNK";
            makers[0xB9] = "Pony Canyon";
            makers[0xBA] = "Culture Brain";
            makers[0xBB] = "Sunsoft";
            makers[0xBD] = "Sony Imagesoft";
            makers[0xBF] = "Sammy Corporation";
            makers[0xC0] = "Taito";
            makers[0xC2] = "Kemco";
            makers[0xC3] = "Square";
            makers[0xC4] = "Tokuma Shoten";
            makers[0xC5] = "Data East";
            makers[0xC6] = "Tonkin House";
            makers[0xC8] = "Koei";
            makers[0xC9] = "UFL";
            makers[0xCA] = "Ultra Games";
            makers[0xCB] = "VAP";
            makers[0xCC] = "Use Corporation";
            makers[0xCD] = "Meldac";
            makers[0xCE] = "Pony Canyon";
            makers[0xCF] = "Angel";
            makers[0xD0] = "Taito";
            makers[0xD1] = "SOFEL";
            makers[0xD2] = "Quest";
            makers[0xD3] = "Sigma Enterprises";
            makers[0xD4] = "ASK Kodansha";
            makers[0xD6] = "Naxat Soft";
            makers[0xD7] = "Copya System";
            makers[0xD9] = "Banpresto";
            makers[0xDA] = "Tomy";
            makers[0xDB] = "LJN";
            makers[0xDD] = "Nippon Computer Systems";
            makers[0xDE] = "Human Entertainment";
            makers[0xDF] = "Altron";
            makers[0xE0] = "Jaleco";
            makers[0xE1] = "Towa Chiki";
            makers[0xE2] = "Yutaka";
            makers[0xE3] = "Varie";
            makers[0xE5] = "Epoch";
            makers[0xE7] = "Athena";
            makers[0xE8] = "Asmik Ace Entertainment";
            makers[0xE9] = "Natsume";
            makers[0xEA] = "King Records";
            makers[0xEB] = "Atlus";
            makers[0xEC] = "Epic/Sony Records";
            makers[0xEE] = "IGS";
            makers[0xF0] = "A Wave";
            makers[0xF3] = "Extreme Entertainment";
            makers[0xFF] = "LJN";

            return makers;
        }
    }
}
