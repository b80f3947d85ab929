/*
 * Drives Form1 through its buttons as a user would, with a fresh reader process per test serving a
 * cartridge image built by Reader. Private controls are fetched by field name through reflection.
 * Click answers the file dialogs and message boxes each button opens, using a timer whose ticks
 * run inside those dialogs' message loops. Each test starts the reader, opens the form and selects
 * the port, connects, then clicks. Saved files are compared byte for byte with the data handed to
 * the reader. Parallel runs are off, since every test selects the same port name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GBCartridgeDumper.Tests
{
    /// <summary>
    /// Each job of Form1, clicked as a person would, against the reader stand-in on /dev/ttyACM0.
    /// </summary>
    public class Form1Tests
    {
        /// <summary>
        /// 0x1B falls in GetMBCType's MBC5 range and has a battery, 0x06 is MBC2 with a battery,
        /// and 0x00 maps to NotSupported.
        /// </summary>
        private const int MBC5RamBattery = 0x1B;
        private const int MBC2Battery = 0x06;
        private const int RomOnly = 0x00;

        [Fact]
        public void Start_BuildsTheWindowWithItsResources()
        {
            using (Form1 form = new Form1())
            {
                Assert.Equal("GB Cartridge Dumper v.1.12", form.Text);
                Assert.Equal(new System.Drawing.Size(92, 93), Get<PictureBox>(form, "pictureBox1").Image.Size);
                Assert.NotNull(form.Icon);
                // Before any connection the info box already holds text; only its beginning is
                // checked.
                Assert.StartsWith("Timer di sistema ad alta risoluzione", Get<TextBox>(form, "tBInfo").Text);
            }
        }

        [Fact]
        public void Connetti_ReadsFirmwareAndDisconnettiTurnsBack()
        {
            using (new Reader(Reader.Cartridge(MBC5RamBattery, 1, 3)))
            using (Form1 form = Open())
            {
                Connect(form);
                // After connecting, the info box begins with the reader's firmware reply, the read
                // and write buttons are enabled, and Connetti is disabled.
                Assert.StartsWith("Firmware version stand-in 1.0", Get<TextBox>(form, "tBInfo").Text);
                Assert.True(Get<Button>(form, "bInfo").Enabled && Get<Button>(form, "bRAMWrite").Enabled);
                Assert.False(Get<Button>(form, "bConnetti").Enabled);

                Get<Button>(form, "bDisconnetti").PerformClick();
                Assert.Equal("Dispositivo non connesso", Status(form));
                Assert.False(Get<Button>(form, "bInfo").Enabled);
                Assert.True(Get<Button>(form, "bConnetti").Enabled);
            }
        }

        [Fact]
        public void Connetti_WhereNothingAnswersStaysDisconnected()
        {
            using (Reader reader = new Reader(Reader.Cartridge(MBC5RamBattery, 1, 3)))
            using (Form1 form = Open())
            {
                // Pause freezes the reader after it has opened the port, so the port exists but no
                // reply ever comes. The form must then report no connection and keep the reading
                // buttons disabled.
                reader.Pause();
                Get<Button>(form, "bConnetti").PerformClick();
                Assert.Equal("Dispositivo non connesso", Status(form));
                Assert.False(Get<Button>(form, "bInfo").Enabled);
            }
        }

        /// <summary>
        /// With old maker 0x33 the form prints the two-character code written at 0x144, here A4.
        /// With 0x01 it prints the hex code and its OldMakers name.
        /// </summary>
        [Theory]
        [InlineData(0x33, "Maker Code: [A4] Konami (Yu-Gi-Oh!)")]
        [InlineData(0x01, "Maker Code: [0x01] Nintendo")]
        public void LeggiInfo_PrintsTheHeader(int oldMaker, string makerLine)
        {
            using (new Reader(Reader.Cartridge(MBC5RamBattery, 1, 3, oldMaker)))
            using (Form1 form = Open())
            {
                Connect(form);
                // No file name is needed here; an empty result means no message box opened.
                Assert.Empty(Click(form, "bInfo", null));
                // The values trace back to Cartridge. romSize 1 gives 0x8000 << 1 = 65536 bytes,
                // shown as 64 KByte. The destination reads 0x00 because Cartridge clears 0x134 to
                // 0x14F before writing the fields.
                string[] expected =
                {
                    "Game Title: TESTCART", "Game Code: TEST", "Cassette Type: [0x1B] MBC5+RAM+BATTERY",
                    "CGB Support: [0xC0] CGB Exclusive", makerLine, "SGB Support: [0x03] SGB Supported",
                    "ROM Size: [0x01] 64 KByte", "RAM Size: [0x03] 32 KBytes", "Destination: [0x00] Japan", "ROM Version: 02"
                };
                string text = Get<TextBox>(form, "tBInfo").Text;
                // The lines must appear consecutively and in this order, joined with CRLF.
                Assert.Contains(string.Join("\r\n", expected), text);
            }
        }

        [Fact]
        public void LeggiInfo_WarnsOnAnEmptySlot()
        {
            // With no image the reader script gets no cartridge argument. The form shows one
            // message box and an empty title line.
            using (new Reader(null))
            using (Form1 form = Open())
            {
                Connect(form);
                Assert.Equal(new[] { "Attenzione!" }, Click(form, "bInfo", null));
                Assert.Contains("Game Title: \r\n", Get<TextBox>(form, "tBInfo").Text);
            }
        }

        [Fact]
        public void SalvaROM_SavesEveryBank()
        {
            // At 64 KiB the image holds four 16 KiB banks whose patterns differ, so a dump that
            // repeated or skipped a bank would not equal the image.
            byte[] image = Reader.Cartridge(MBC5RamBattery, 1, 3);
            using (new Reader(image))
            using (Form1 form = Open())
            {
                Connect(form);
                string path = NewPath(".gb");
                Click(form, "bDump", path);
                Assert.Equal(image, File.ReadAllBytes(path));
            }
        }

        /// <summary>
        /// MBC5 with RAM size code 3 is checked against 4 x 8192 = 32768 bytes. MBC2 is checked
        /// against 512 bytes even with size code 0, and its expected bytes keep only the low four
        /// bits, so 0xA7 becomes 0x07.
        /// </summary>
        [Theory]
        [InlineData(MBC5RamBattery, 3, 4 * 8192, 0xFF)]
        [InlineData(MBC2Battery, 0, 512, 0x0F)]
        public void SalvaRAM_SavesTheCartridgeRAM(int cassetteType, int ramSize, int length, int cellMask)
        {
            byte[] ram = Reader.Pattern(length, 1).Select(value => (byte)(value & cellMask)).ToArray();
            using (new Reader(Reader.Cartridge(cassetteType, 1, ramSize), ram))
            using (Form1 form = Open())
            {
                Connect(form);
                string path = NewPath(".sav");
                Click(form, "bRAMDump", path);
                Assert.Equal(ram, File.ReadAllBytes(path));
            }
        }

        [Fact]
        public void SalvaRAM_RefusesAnUnsupportedController()
        {
            // Cassette type 0x00 gives NotSupported, so the RAM save ends with a message in the
            // info box, with no dialog and no file.
            using (new Reader(Reader.Cartridge(RomOnly, 0, 0)))
            using (Form1 form = Open())
            {
                Connect(form);
                Assert.Empty(Click(form, "bRAMDump", null));
                Assert.Contains("MBC (Memory Bank Controller) non supportato", Get<TextBox>(form, "tBInfo").Text);
            }
        }

        [Theory]
        [InlineData("bDump", MBC5RamBattery, 3, "Salvataggio ROM terminato")]
        [InlineData("bRAMDump", MBC5RamBattery, 3, "Salvataggio RAM terminato")]
        [InlineData("bRAMDump", MBC2Battery, 0, "Salvataggio RAM terminato")]
        public void SalvaROMAndRAM_SaveNothingWhenTheReaderStopsAnswering(string button, int cassetteType, int ramSize, string finished)
        {
            using (Reader reader = new Reader(Reader.Cartridge(cassetteType, 1, ramSize)))
            using (Form1 form = Open())
            {
                Connect(form);
                string path = NewPath(".bin");
                // Pause runs while the save dialog is open, so the reader goes silent during the
                // transfer itself. Neither a file nor the completion text may appear afterwards.
                Click(form, button, path, reader.Pause);
                Assert.False(File.Exists(path));
                Assert.DoesNotContain(finished, Get<TextBox>(form, "tBInfo").Text);
            }
        }

        [Fact]
        public void ScriviRAM_WritesWhatSalvaRAMReadsBack()
        {
            // 32768 bytes match the RAM of size code 3. The same reader keeps what was written, so
            // the dump that follows must return it unchanged.
            byte[] sav = Reader.Pattern(4 * 8192, 3);
            using (new Reader(Reader.Cartridge(MBC5RamBattery, 1, 3)))
            using (Form1 form = Open())
            {
                Connect(form);
                Click(form, "bRAMWrite", Reader.TempFile(sav));
                Assert.Contains("Scrittura RAM terminata", Get<TextBox>(form, "tBInfo").Text);

                string path = NewPath(".sav");
                Click(form, "bRAMDump", path);
                Assert.Equal(sav, File.ReadAllBytes(path));
            }
        }

        [Fact]
        public void ScriviRAM_RefusesAShortFile()
        {
            using (new Reader(Reader.Cartridge(MBC5RamBattery, 1, 3)))
            using (Form1 form = Open())
            {
                Connect(form);
                // One byte short of the 32768 the RAM needs, which the form must reject by size.
                Click(form, "bRAMWrite", Reader.TempFile(new byte[4 * 8192 - 1]));
                Assert.Contains("Dimensione file non corretta", Get<TextBox>(form, "tBInfo").Text);
            }
        }

        private static Form1 Open()
        {
            Form1 form = new Form1();
            // Show is required because PerformClick raises Click only on a control that can be
            // selected, which needs a visible form.
            form.Show();
            Get<ComboBox>(form, "cBSerialPorts").SelectedItem = "/dev/ttyACM0";
            return form;
        }

        private static void Connect(Form1 form)
        {
            Get<Button>(form, "bConnetti").PerformClick();
            // If this fails, the test stops before any button that needs a connection is clicked.
            Assert.Equal("Dispositivo connesso", Status(form));
        }

        /// <summary>
        /// Clicks the button and answers what it opens: a file dialog gets the file name and is accepted,
        /// a message box is closed. Returns the captions of the message boxes.
        /// beforeAccept, where given, runs while the file dialog is open, after what the click reads before it.
        /// </summary>
        private static List<string> Click(Form1 form, string button, string fileName, Action beforeAccept = null)
        {
            List<string> messageBoxes = new List<string>();
            // A Windows Forms timer ticks on the UI thread, and its ticks are dispatched by any
            // message loop, including a modal dialog's nested loop. That is why the handler runs
            // while PerformClick is still blocked.
            using (Timer timer = new Timer())
            {
                timer.Interval = 200;
                timer.Tick += (sender, e) =>
                {
                    // ToList takes a snapshot, because closing a dialog changes
                    // Application.OpenForms during enumeration.
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(open => open != form).ToList())
                    {
                        // A plain ComboBox in DropDown style, matched by exact type, is taken as a
                        // file dialog's name box. Any other open form counts as a message box.
                        ComboBox name = dialog.Controls.OfType<ComboBox>().FirstOrDefault(box => box.GetType() == typeof(ComboBox) && box.DropDownStyle == ComboBoxStyle.DropDown);
                        if (name != null)
                        {
                            beforeAccept?.Invoke();
                            name.Text = fileName;
                            // Accepting closes the file dialog and lets the button's handler
                            // continue with this name.
                            dialog.AcceptButton.PerformClick();
                        }
                        else
                        {
                            messageBoxes.Add(dialog.Text);
                            dialog.Close();
                        }
                    }
                };
                timer.Start();
                // Blocks until the handler returns. The timer is disposed only after that, so it
                // answers dialogs opened one after another.
                Get<Button>(form, button).PerformClick();
            }
            return messageBoxes;
        }

        private static string NewPath(string extension)
        {
            // A new GUID name means the file does not exist yet, which the File.Exists checks rely
            // on.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
        }

        private static string Status(Form1 form)
        {
            return Get<ToolStripStatusLabel>(form, "toolStripStatusLabel1").Text;
        }

        private static T Get<T>(Form1 form, string name)
        {
            // Reads a private instance field of Form1 by name. A misspelt name gives a null
            // FieldInfo, and the call then throws.
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }
    }
}
