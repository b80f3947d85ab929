/*
 * Drives a cartridge-reading device over a serial link from a WinForms window: it opens the
 * selected port, checks that the device answers, then reads the cartridge header, dumps the ROM,
 * and dumps or writes the save RAM. Every exchange is a text command ending in "\r" sent on the
 * single shared _serialPort, and each handler waits for its answer before the next command goes
 * out. The answer is either a line shaped like "+NAME=value", a stream of raw bytes, or one
 * decimal byte per line ending with a "+++" line. Header fields come from GBHeaderHelper, which is
 * given the same port. Buttons stay disabled until Connetti succeeds and the firmware query
 * returns text, so the transfer handlers run only on an open port.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.IO.Ports;
using System.Diagnostics;
using GBCartridgeDumper.Helpers;

namespace GBCartridgeDumper
{
    public partial class Form1 : Form
    {
        #region Attributi

        /// <summary>
        /// The one link to the device, shared by every handler. Its settings are fixed in the
        /// constructor, and its PortName is changed only while it is closed, because the port list
        /// is disabled once a connection is made.
        /// </summary>
        private SerialPort _serialPort;

        #endregion

        /// <summary>
        /// Sets the serial parameters, fills the port list, and reports whether Stopwatch has a
        /// high-resolution timer. Connetti stays disabled when no serial port exists.
        /// </summary>
        public Form1()
        {
            this.InitializeComponent();

            this._serialPort = new SerialPort();

            // Baud rate, framing and DTR must match the device's firmware. The port is configured
            // here but is not opened until Connetti runs.
            this._serialPort.BaudRate = 500000;
            this._serialPort.DataBits = 8;
            this._serialPort.Parity = Parity.None;
            this._serialPort.StopBits = StopBits.One;
            // Only a default. It is replaced as soon as an item in the list is selected, including
            // the automatic selection of the first port below.
            this._serialPort.PortName = "COM5";
            this._serialPort.DtrEnable = false;
            // Applies to ReadLine and Read. A ReadLine in DumpRAMBank or DumpRAMMBC2 that gets no
            // line within 5000 ms throws TimeoutException, which the calling handler's catch
            // absorbs.
            this._serialPort.ReadTimeout = 5000;

            // Ports are listed once, at startup. A device plugged in later does not appear until
            // the form is created again.
            string[] ports = SerialPort.GetPortNames();

            foreach (string port in ports)
            {
                this.cBSerialPorts.Items.Add(port);
            }

            if (this.cBSerialPorts.Items.Count > 0)
            {
                // Setting SelectedIndex raises SelectedIndexChanged, so
                // cBSerialPorts_SelectedIndexChanged copies the first port name into _serialPort
                // before any connection is made.
                this.cBSerialPorts.SelectedIndex = 0;
                this.bConnetti.Enabled = true;
            }

            if (Stopwatch.IsHighResolution)
            {
                this.tBInfo.AppendText("Timer di sistema ad alta risoluzione disponibile.\r\n");
            }
            else
            {
                this.tBInfo.AppendText("Timer di sistema ad alta risoluzione non disponibile.\r\n");
            }
        }

        /// <summary>
        /// Keeps _serialPort.PortName in step with the list. A SerialPort's name cannot be changed
        /// while it is open, and that case cannot come up here because the list is disabled for as
        /// long as the link is connected.
        /// </summary>
        private void cBSerialPorts_SelectedIndexChanged(object sender, EventArgs e)
        {
            this._serialPort.PortName = this.cBSerialPorts.SelectedItem.ToString();
            this.bConnetti.Enabled = true;
        }

        /// <summary>
        /// Connecting happens in two stages: the port must open, and then the device must answer
        /// the version query with non-empty text. Only then are the transfer buttons enabled and
        /// the port list locked.
        /// </summary>
        private void bConnetti_Click(object sender, EventArgs e)
        {
            if (this.Connetti())
            {
                // Blocks the UI thread for 5 seconds after opening and before the first command,
                // so the version query is sent only after this pause.
                Thread.Sleep(5000);

                string firmware = this.LeggiFirmware();

                // An empty string means no "+VERSION" line arrived within LeggiFirmware's 5-second
                // window, or the exchange threw an exception.
                if (firmware != "")
                {
                    this.tBInfo.Text = "";
                    this.tBInfo.AppendText("Firmware version " + firmware + "\r\n");
                    this.tBInfo.AppendText("---------------------------------------------\r\n");
                    this.tBInfo.AppendText("\r\n");

                    this.bDisconnetti.Enabled = true;
                    this.bConnetti.Enabled = false;
                    this.cBSerialPorts.Enabled = false;
                    this.bInfo.Enabled = true;
                    this.bDump.Enabled = true;
                    this.bRAMDump.Enabled = true;
                    this.bRAMWrite.Enabled = true;

                    this.toolStripStatusLabel1.Text = "Dispositivo connesso";
                }
                else
                {
                    // The port is open but the device did not answer, so it is closed again and
                    // the buttons are left as they were, with Connetti still enabled.
                    this.Disconnetti();
                }
            }
        }

        /// <summary>
        /// Puts the controls back in the disconnected state, but only when Close actually left the
        /// port closed.
        /// </summary>
        private void bDisconnetti_Click(object sender, EventArgs e)
        {
            if (this.Disconnetti())
            {
                this.bDisconnetti.Enabled = false;
                this.bConnetti.Enabled = true;
                this.cBSerialPorts.Enabled = true;
                this.bInfo.Enabled = false;
                this.bDump.Enabled = false;
                this.bRAMDump.Enabled = false;
                this.bRAMWrite.Enabled = false;

                this.toolStripStatusLabel1.Text = "Dispositivo non connesso";
            }
        }

        /// <summary>
        /// Reads each header field through GBHeaderHelper and appends one text line per field to
        /// tBInfo. Every field is fetched separately over the port. GameCode is reused as the
        /// holder for each field's description text after the game code itself has been printed.
        /// </summary>
        private void bInfo_Click(object sender, EventArgs e)
        {
            string GameTitle = GBHeaderHelper.GetGameTitle(this._serialPort).Trim();
            // A blank title is taken as a sign of a badly seated cartridge. The warning does not
            // stop the remaining fields from being read and printed.
            if (GameTitle == "")
            {
                MessageBox.Show("Verificare che la cartuccia sia inserita correttamente.", "Attenzione!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            this.tBInfo.AppendText("Game Title: " + GameTitle + "\r\n");

            string GameCode = GBHeaderHelper.GetGameCode(this._serialPort).Trim();
            this.tBInfo.AppendText("Game Code: " + GameCode + "\r\n");

            // Maps the cartridge type byte to its controller and features. Any value not listed
            // prints as its two hex digits followed by "Unknown", for example 0x21 becomes "[0x21]
            // Unknown".
            int CassetteType = GBHeaderHelper.GetCassetteType(this._serialPort);
            switch (CassetteType)
            {
                case 0x00: GameCode = "[0x00] ROM ONLY"; break;
                case 0x01: GameCode = "[0x01] MBC1"; break;
                case 0x02: GameCode = "[0x02] MBC1+RAM"; break;
                case 0x03: GameCode = "[0x03] MBC1+RAM+BATTERY"; break;
                case 0x05: GameCode = "[0x05] MBC2"; break;
                case 0x06: GameCode = "[0x06] MBC2+BATTERY"; break;
                case 0x08: GameCode = "[0x08] ROM+RAM"; break;
                case 0x09: GameCode = "[0x09] ROM+RAM+BATTERY"; break;
                case 0x0B: GameCode = "[0x0B] MMM01"; break;
                case 0x0C: GameCode = "[0x0C] MMM01+RAM"; break;
                case 0x0D: GameCode = "[0x0D] MMM01+RAM+BATTERY"; break;
                case 0x0F: GameCode = "[0x0F] MBC3+TIMER+BATTERY"; break;
                case 0x10: GameCode = "[0x10] MBC3+TIMER+RAM+BATTERY"; break;
                case 0x11: GameCode = "[0x11] MBC3"; break;
                case 0x12: GameCode = "[0x12] MBC3+RAM"; break;
                case 0x13: GameCode = "[0x13] MBC3+RAM+BATTERY"; break;
                case 0x19: GameCode = "[0x19] MBC5"; break;
                case 0x1A: GameCode = "[0x1A] MBC5+RAM"; break;
                case 0x1B: GameCode = "[0x1B] MBC5+RAM+BATTERY"; break;
                case 0x1C: GameCode = "[0x1C] MBC5+RUMBLE"; break;
                case 0x1D: GameCode = "[0x1D] MBC5+RUMBLE+RAM"; break;
                case 0x1E: GameCode = "[0x1E] MBC5+RUMBLE+RAM+BATTERY"; break;
                case 0x20: GameCode = "[0x20] MBC6"; break;
                case 0x22: GameCode = "[0x22] MBC7+SENSOR+RUMBLE+RAM+BATTERY"; break;
                case 0xFC: GameCode = "[0xFC] POCKET CAMERA"; break;
                case 0xFD: GameCode = "[0xFD] BANDAI TAMA5"; break;
                case 0xFE: GameCode = "[0xFE] HuC3"; break;
                case 0xFF: GameCode = "[0xFF] HuC1+RAM+BATTERY"; break;
                default: GameCode = "[0x" + CassetteType.ToString("X2") + "] Unknown"; break;
            }
            this.tBInfo.AppendText("Cassette Type: " + GameCode + "\r\n");

            // Only 0x00, 0x80 and 0xC0 are named. Any other byte prints as "[0xNN] Sconosciuto".
            int CGBSupport = GBHeaderHelper.GetCGBSupport(this._serialPort);
            switch (CGBSupport)
            {
                case 0x00: GameCode = "[0x00] CGB Incompatible"; break;
                case 0x80: GameCode = "[0x80] CGB Compatible"; break;
                case 0xC0: GameCode = "[0xC0] CGB Exclusive"; break;
                default: GameCode = "[0x" + CGBSupport.ToString("X2") + "] Sconosciuto"; break;
            }
            this.tBInfo.AppendText("CGB Support: " + GameCode + "\r\n");

            // 0x33 in the old maker byte means the maker is held in the two-character new maker
            // code instead. Any other value is used directly as the key into OldMakers.
            int MakerCode = GBHeaderHelper.GetOldMakerCode(this._serialPort);
            if (MakerCode != 0x33)
            {
                string MakerCodeDescription = GBHeaderHelper.OldMakers[MakerCode];
                this.tBInfo.AppendText("Maker Code: [0x" + MakerCode.ToString("X2") + "] " + MakerCodeDescription + "\r\n");
            }
            else
            {
                // The new code is looked up only when it is exactly two characters after trimming.
                // Otherwise no Maker Code line is printed at all.
                string MakerCodeString = GBHeaderHelper.GetMakerCode(this._serialPort).Trim();
                string MakerCodeDescription = "";
                try
                {
                    if (MakerCodeString != "" && MakerCodeString.Length == 2)
                    {
                        // Builds the NewMakers key from the first character read as hex times ten
                        // plus the second character read as decimal. For example, "A4" gives
                        // 10*10+4 = 104 and "01" gives 0*10+1 = 1. A non-decimal second character,
                        // a non-hex first character or a failing lookup lands in the catch below,
                        // which prints "?".
                        int hexCode = int.Parse(MakerCodeString[0].ToString(), System.Globalization.NumberStyles.HexNumber) * 10;
                        hexCode += int.Parse(MakerCodeString[1].ToString());
                        MakerCodeDescription = GBHeaderHelper.NewMakers[hexCode];
                        this.tBInfo.AppendText("Maker Code: [" + MakerCodeString + "] " + MakerCodeDescription + "\r\n");
                    }
                }
                catch
                {
                    this.tBInfo.AppendText("Maker Code: [" + MakerCodeString + "] ?\r\n");
                }
            }

            // Only 0x00 and 0x03 are named, and anything else is printed with its hex value.
            int SGBSupport = GBHeaderHelper.GetSGBSupport(this._serialPort);
            switch (SGBSupport)
            {
                case 0x00: GameCode = "[0x00] SGB not Supported"; break;
                case 0x03: GameCode = "[0x03] SGB Supported"; break;
                default: GameCode = "[0x" + SGBSupport.ToString("X2") + "] Sconosciuto"; break;
            }
            this.tBInfo.AppendText("SGB Support: " + GameCode + "\r\n");

            // Codes 0x00 to 0x08 double from 32 KByte upward, so 0x03 is 32 KByte shifted left by
            // 3, which is 256 KByte. The three 0x5x codes are listed one by one.
            int ROMSize = GBHeaderHelper.GetROMSize(this._serialPort);
            switch (ROMSize)
            {
                case 0x00: GameCode = "[0x00] 32 KByte"; break;
                case 0x01: GameCode = "[0x01] 64 KByte"; break;
                case 0x02: GameCode = "[0x02] 128 KByte"; break;
                case 0x03: GameCode = "[0x03] 256 KByte"; break;
                case 0x04: GameCode = "[0x04] 512 KByte"; break;
                case 0x05: GameCode = "[0x05] 1 MByte"; break;
                case 0x06: GameCode = "[0x06] 2 MByte"; break;
                case 0x07: GameCode = "[0x07] 4 MByte"; break;
                case 0x08: GameCode = "[0x08] 8 MByte"; break;
                case 0x52: GameCode = "[0x52] 1.1 MByte"; break;
                case 0x53: GameCode = "[0x53] 1.2 MByte"; break;
                case 0x54: GameCode = "[0x54] 1.5 MByte"; break;
                default: GameCode = "[0x" + ROMSize.ToString("X2") + "] Sconosciuta"; break;
            }
            this.tBInfo.AppendText("ROM Size: " + GameCode + "\r\n");

            // The sizes are listed case by case and are not in ascending order: 0x05 (64 KBytes)
            // is smaller than 0x04 (128 KBytes).
            int RAMSize = GBHeaderHelper.GetRAMSize(this._serialPort);
            switch (RAMSize)
            {
                case 0x00: GameCode = "[0x00] None"; break;
                case 0x01: GameCode = "[0x01] 2 KBytes"; break;
                case 0x02: GameCode = "[0x02] 8 Kbytes"; break;
                case 0x03: GameCode = "[0x03] 32 KBytes"; break;
                case 0x04: GameCode = "[0x04] 128 KBytes"; break;
                case 0x05: GameCode = "[0x05] 64 KBytes"; break;
                default: GameCode = "[0x" + RAMSize.ToString("X2") + "] Sconosciuta"; break;
            }
            this.tBInfo.AppendText("RAM Size: " + GameCode + "\r\n");

            int DestCode = GBHeaderHelper.GetDestinationCode(this._serialPort);
            switch (DestCode)
            {
                case 0x00: GameCode = "[0x00] Japan"; break;
                case 0x01: GameCode = "[0x01] All Others"; break;
                default: GameCode = "[0x" + DestCode.ToString("X2") + "] Unknown"; break;
            }
            this.tBInfo.AppendText("Destination: " + GameCode + "\r\n");

            // Printed as two hex digits with no "0x" prefix, unlike the other fields.
            int ROMVersion = GBHeaderHelper.GetROMVersion(this._serialPort);
            this.tBInfo.AppendText("ROM Version: " + ROMVersion.ToString("X2") + "\r\n");

            this.tBInfo.AppendText("\r\n");
        }

        /// <summary>
        /// Dumps the ROM bank by bank into memory and writes the file only once every bank has
        /// arrived. Any exception, including the TimeoutException from DumpBank, skips the file
        /// write entirely, so no partial .gb file is created.
        /// </summary>
        private void bDump_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            string gameTitle = GBHeaderHelper.GetGameTitle(this._serialPort).Trim();

            List<Byte> ROMContent = new List<Byte>();

            // The bank count comes from the device, not from the header's ROM size byte. If the
            // query fails it returns 0, the loop runs zero times and an empty file is written.
            short romBanks = this.LeggiROMBanks();

            this.progressBar1.Maximum = romBanks;
            this.progressBar1.Value = 0;

            try
            {
                this.saveFileDialog1.FileName = gameTitle + ".gb";
                if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    this.tBInfo.AppendText("Inizio salvataggio ROM \r\n");
                    this.tBInfo.AppendText(DateTime.Now.ToString("HH:mm:ss") + "\r\n");
                    // Clears stale input before the first DUMPROMBANK. DumpBank counts every byte
                    // that arrives as bank data, so leftover bytes would shift the whole image.
                    this._serialPort.DiscardInBuffer();
                    this._serialPort.DiscardOutBuffer();
                    // Banks are requested in order from 0, so the file is their plain
                    // concatenation. For example, 32 banks give 32*16384 = 524288 bytes.
                    for (int i = 0; i < romBanks; i++)
                    {
                        this.progressBar1.Value = i + 1;
                        this.DumpBank(i, ROMContent);
                    }

                    // FileMode.Create truncates any existing file of the same name before writing.
                    using (var writer = new BinaryWriter(File.Open(this.saveFileDialog1.FileName, FileMode.Create)))
                    {
                        var arrayToWrite = ROMContent.ToArray();
                        writer.Write(arrayToWrite, 0, arrayToWrite.Length);
                    }

                    this.tBInfo.AppendText("Salvataggio ROM terminato\r\n");
                    this.tBInfo.AppendText(DateTime.Now.ToString("HH:mm:ss") + "\r\n");
                    this.tBInfo.AppendText("\n");
                }
            }
            catch
            {

            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Dumps save RAM for MBC1, MBC2, MBC3 and MBC5 cartridges. The path depends on the
        /// controller: MBC2 with a battery uses the single DUMPRAMMBC2 command, and every other
        /// supported case reads RAM banks one at a time.
        /// </summary>
        private void bRAMDump_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            int CassetteType = GBHeaderHelper.GetCassetteType(this._serialPort);
            GBHeaderHelper.MBCType MBCType = GBHeaderHelper.GetMBCType(CassetteType);

            // Any other controller type only prints a message. No command is sent and no file
            // dialog is shown.
            if (MBCType != GBHeaderHelper.MBCType.MBC2 &&
                MBCType != GBHeaderHelper.MBCType.MBC3 &&
                MBCType != GBHeaderHelper.MBCType.MBC5 &&
                MBCType != GBHeaderHelper.MBCType.MBC1)
            {
                this.tBInfo.AppendText("MBC (Memory Bank Controller) non supportato \r\n");
                this.tBInfo.AppendText("\n");
            }
            else
            {
                try
                {
                    string gameTitle = GBHeaderHelper.GetGameTitle(this._serialPort).Trim();

                    List<Byte> RAMContent = new List<Byte>();

                    // An MBC2 cartridge without a battery does not take this branch; it falls
                    // through to the bank-by-bank path and its device-reported RAM bank count.
                    if (MBCType == GBHeaderHelper.MBCType.MBC2 && GBHeaderHelper.GetBatteryPresent(CassetteType))
                    {
                        this.saveFileDialog2.FileName = gameTitle + ".sav";
                        if (this.saveFileDialog2.ShowDialog() == DialogResult.OK)
                        {
                            this.tBInfo.AppendText("Inizio salvataggio RAM\r\n");
                            this._serialPort.DiscardInBuffer();
                            this._serialPort.DiscardOutBuffer();
                            this.DumpRAMMBC2(RAMContent);

                            using (var writer = new BinaryWriter(File.Open(this.saveFileDialog2.FileName, FileMode.Create)))
                            {
                                var arrayToWrite = RAMContent.ToArray();
                                writer.Write(arrayToWrite, 0, arrayToWrite.Length);
                            }

                            this.tBInfo.AppendText("Salvataggio RAM terminato\r\n");
                            this.tBInfo.AppendText("\r\n");
                        }
                    }
                    else
                    {
                        // The count is queried before the dialog, so the progress bar is sized
                        // even if the user cancels. A count of 0 produces an empty .sav file.
                        short ramBanks = this.LeggiRAMBanks();

                        this.progressBar1.Maximum = ramBanks;
                        this.progressBar1.Value = 0;

                        this.saveFileDialog2.FileName = gameTitle + ".sav";
                        if (this.saveFileDialog2.ShowDialog() == DialogResult.OK)
                        {
                            this.tBInfo.AppendText("Inizio salvataggio RAM\r\n");
                            this._serialPort.DiscardInBuffer();
                            this._serialPort.DiscardOutBuffer();
                            // Each bank's bytes are appended in order, so bank n begins at offset
                            // equal to the total size of banks 0 to n-1 in the file.
                            for (int i = 0; i < ramBanks; i++)
                            {
                                this.DumpRAMBank(i, RAMContent);
                                this.progressBar1.Value = i + 1;
                            }

                            using (var writer = new BinaryWriter(File.Open(this.saveFileDialog2.FileName, FileMode.Create)))
                            {
                                var arrayToWrite = RAMContent.ToArray();
                                writer.Write(arrayToWrite, 0, arrayToWrite.Length);
                            }

                            this.tBInfo.AppendText("Salvataggio RAM terminato\r\n");
                            this.tBInfo.AppendText("\r\n");
                        }
                    }
                }
                catch
                {

                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Sends a save file back to the cartridge RAM, one 8192-byte block per bank reported by
        /// the device. It accepts the same four controller types as the RAM dump, but unlike the
        /// dump it has no separate MBC2 path.
        /// </summary>
        private void bRAMWrite_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            int CassetteType = GBHeaderHelper.GetCassetteType(this._serialPort);
            GBHeaderHelper.MBCType MBCType = GBHeaderHelper.GetMBCType(CassetteType);

            if (MBCType != GBHeaderHelper.MBCType.MBC2 &&
                MBCType != GBHeaderHelper.MBCType.MBC3 &&
                MBCType != GBHeaderHelper.MBCType.MBC5 &&
                MBCType != GBHeaderHelper.MBCType.MBC1)
            {
                this.tBInfo.AppendText("MBC (Memory Bank Controller) non supportato \r\n");
                this.tBInfo.AppendText("\r\n");
            }
            else
            {
                string gameTitle = GBHeaderHelper.GetGameTitle(this._serialPort).Trim();

                // The size check and the write loop both depend on this device-reported count.
                // With 0 banks, any file passes the check and nothing is written.
                short ramBanks = this.LeggiRAMBanks();

                this.progressBar1.Maximum = ramBanks;
                this.progressBar1.Value = 0;

                try
                {
                    this.openFileDialog1.FileName = gameTitle + ".sav";
                    if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        // Each RAM bank is taken as 8192 bytes here. For example, 4 banks need a
                        // file of at least 32768 bytes.
                        Int32 savSize = ramBanks * 8192;
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(this.openFileDialog1.FileName);
                        // Files larger than required are accepted, and only the first
                        // ramBanks*8192 bytes are sent.
                        if (fileInfo.Length >= savSize)
                        {
                            this.tBInfo.AppendText("Inizio scrittura RAM \r\n");

                            this._serialPort.DiscardInBuffer();
                            this._serialPort.DiscardOutBuffer();
                            using (var reader = new BinaryReader(File.Open(this.openFileDialog1.FileName, FileMode.Open)))
                            {
                                // The file is read sequentially, so block i of 8192 bytes goes to
                                // bank i.
                                for(int i = 0; i < ramBanks; i++)
                                {
                                    byte[] data = new byte[8192];
                                    // The size check above guarantees there are enough bytes for
                                    // every bank, so each block here is filled from the file.
                                    reader.Read(data, 0, 8192);
                                    this.WriteRAMBank(i, data);
                                    this.progressBar1.Increment(1);
                                }
                            }
                        }
                        else
                        {
                            this.tBInfo.AppendText("Dimensione file non corretta \r\n");
                        }

                        // The completion message follows both the write path and the wrong-size
                        // message.
                        this.tBInfo.AppendText("Scrittura RAM terminata\r\n");
                        this.tBInfo.AppendText("\r\n");
                    }
                }
                catch
                {

                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Returns false instead of throwing when Open fails, for example when the port is missing
        /// or already in use, so bConnetti_Click simply leaves the UI unchanged.
        /// </summary>
        private bool Connetti()
        {
            try
            {
                this._serialPort.Open();

                return this._serialPort.IsOpen;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when the port ends up closed.
        /// </summary>
        private bool Disconnetti()
        {
            this._serialPort.Close();

            return !this._serialPort.IsOpen;
        }

        /// <summary>
        /// Sends the version query and waits up to 5 seconds for a "+VERSION=value" line, returning
        /// value. Lines with a different prefix are skipped while the wait continues, and a
        /// ReadLine timeout or any other exception returns whatever text was last read.
        /// </summary>
        private string LeggiFirmware()
        {
            string response = "";
            try
            {
                this._serialPort.Write("VERSION=?\r");
                // Environment.TickCount is in milliseconds, so the polling loop gives up 5000 ms
                // after the command is sent.
                int endWaitTime = Environment.TickCount + 5000;
                while (Environment.TickCount < endWaitTime)
                {
                    if (this._serialPort.BytesToRead > 0)
                    {
                        response = this._serialPort.ReadLine();
                        // ReadLine stops at the newline, so a trailing '\r' is trimmed before
                        // splitting. For example, "+VERSION=x\r" splits into "+VERSION" and "x".
                        string[] parts = response.Trim('\r').Split('=');
                        if (parts[0] == "+VERSION")
                        {
                            response = parts[1];
                            break;
                        }
                    }
                }
                return response;
            }
            catch
            {
                return response;
            }
        }

        /// <summary>
        /// Same exchange as LeggiFirmware, but for "+GETROMBANKS=n". It returns n parsed as a
        /// short, and 0 on timeout, a parse failure or an exception, so callers treat 0 as no
        /// banks.
        /// </summary>
        private short LeggiROMBanks()
        {
            string response = "";
            try
            {
                this._serialPort.Write("GETROMBANKS=?\r");
                int endWaitTime = Environment.TickCount + 5000;
                while (Environment.TickCount < endWaitTime)
                {
                    if (this._serialPort.BytesToRead > 0)
                    {
                        response = this._serialPort.ReadLine();
                        string[] parts = response.Trim('\r').Split('=');
                        if (parts[0] == "+GETROMBANKS")
                        {
                            short ret = 0;
                            // A reply with the right prefix but a non-numeric value is ignored,
                            // and waiting continues until the deadline.
                            if(Int16.TryParse(parts[1], out ret))
                            {
                                return ret;
                            }
                        }
                    }
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Requests one ROM bank and collects exactly 16384 raw bytes, appending them to datas only
        /// when the bank is complete.
        /// </summary>
        public void DumpBank(Int32 bank, List<byte> datas)
        {
            this._serialPort.Write("DUMPROMBANK=" + bank + "\r");

            // One buffer per bank. readLength is the write offset into it, so successive reads
            // land one after another.
            byte[] bankBuffer = new byte[16384];
            Int32 readLength = 0;
            int endWaitTime = Environment.TickCount + 5000;
            while (Environment.TickCount < endWaitTime)
            {
                Int32 bytesRead = this._serialPort.BytesToRead;
                if (bytesRead > 0)
                {
                    // Reads whatever is waiting and then restarts the 5-second window. The timeout
                    // therefore measures silence between chunks, not the length of the whole bank.
                    this._serialPort.Read(bankBuffer, readLength, bytesRead);
                    readLength += bytesRead;
                    endWaitTime = Environment.TickCount + 5000;
                }

                // Only an exact total of 16384 completes the bank. Otherwise the loop keeps
                // polling until 5 seconds pass with no new bytes.
                if(readLength == 16384)
                {
                    datas.AddRange(bankBuffer);
                    return;
                }
            }
            // Reached only after 5 seconds with no data. Nothing has been added to datas, and the
            // exception goes up to the calling handler.
            throw new TimeoutException();
        }

        /// <summary>
        /// Same pattern as LeggiROMBanks, for "+GETRAMBANKS=n". It returns 0 whenever no valid
        /// count arrives.
        /// </summary>
        private short LeggiRAMBanks()
        {
            string response = "";
            try
            {
                this._serialPort.Write("GETRAMBANKS=?\r");
                int endWaitTime = Environment.TickCount + 5000;
                while (Environment.TickCount < endWaitTime)
                {
                    if (this._serialPort.BytesToRead > 0)
                    {
                        response = this._serialPort.ReadLine();
                        string[] parts = response.Trim('\r').Split('=');
                        if (parts[0] == "+GETRAMBANKS")
                        {
                            short ret = 0;
                            if (Int16.TryParse(parts[1], out ret))
                            {
                                return ret;
                            }
                        }
                    }
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Requests one RAM bank, sent back as one decimal byte value per line. For example, the
        /// line "255\r" adds byte 255, and a line "+++" ends the bank.
        /// </summary>
        public void DumpRAMBank(Int32 bank, List<byte> datas)
        {
            string response = "";
            this._serialPort.Write("DUMPRAMBANK=" + bank + "\r");
            // There is no deadline of its own. The loop ends on "+++", or when ReadLine throws
            // TimeoutException after the port's 5000 ms ReadTimeout.
            for (; ;)
            {
                response = this._serialPort.ReadLine();

                // Empty lines are skipped.
                if (response != "")
                {
                    if (response.Trim('\r') == "+++")
                    {
                        break;
                    }
                    else
                    {
                        byte ret = 0;
                        // Lines that are not a decimal number from 0 to 255 are dropped, so the
                        // bank's length is the number of valid lines received.
                        if (byte.TryParse(response.Trim('\r'), out ret))
                        {
                            datas.Add(ret);
                        }
                    }
                    response = "";
                }
            }
        }

        /// <summary>
        /// Same line protocol as DumpRAMBank, but one command returns the whole MBC2 RAM with no
        /// bank number and no progress updates.
        /// </summary>
        public void DumpRAMMBC2(List<byte> datas)
        {
            string response = "";
            this._serialPort.Write("DUMPRAMMBC2=1\r");
            for (; ; )
            {
                response = this._serialPort.ReadLine();

                if (response != "")
                {
                    if (response.Trim('\r') == "+++")
                    {
                        break;
                    }
                    else
                    {
                        byte ret = 0;
                        if (byte.TryParse(response.Trim('\r'), out ret))
                        {
                            datas.Add(ret);
                        }
                    }
                    response = "";
                }
            }
        }

        /// <summary>
        /// Sends the WRITERAMBANK command and then the bank's bytes one at a time as raw binary. No
        /// acknowledgement is read back. A failing write ends this bank's transfer without reaching
        /// the caller, so bRAMWrite_Click goes on to the next bank.
        /// </summary>
        public void WriteRAMBank(Int32 bank, byte[] datas)
        {
            try
            {
                this._serialPort.Write("WRITERAMBANK=" + bank + "\r");

                for (int i = 0; i < datas.Length; i++)
                {
                    // Sends a single byte at offset i, so the device receives the block in order,
                    // one byte per write.
                    this._serialPort.Write(datas, i, 1);

                    Int32 x = 1;

                    // A counting loop of about 150000 steps that delays before the next byte is
                    // sent. Its length in time depends on the speed of the machine.
                    while (x < 150000)
                    {
                        x++;
                    }
                }
            }
            catch
            {
            }
        }
    }
}
