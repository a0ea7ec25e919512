/*
 * These tests drive the parameter dialogs behind the Tests menu. Each one registers an answer for
 * a dialog title before choosing the test that opens it. Answers fill the fields in order, cancel,
 * or record what the dialog showed. The tests then check the lines the test printed, the message
 * boxes, and the state of the Stop button. Some of them look at the simulated radio afterwards
 * through its file or a separate USBDevice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PelnoLor.Tests
{
    public class DialogTests
    {
        [Fact]
        public void TransmitKeysTheRadioAndDekeyThenSucceeds()
        {
            using (Bench B = new Bench("r0"))
            {
                // The answer must be registered before the menu choice, because the dialog opens
                // during the choice.
                B.Answer("Transmit Parameters", Bench.Fill("1", "1234", "0"));
                B.Run("Transmit", "Test completed successfully");

                B.Choose("Tests", "Dekey");
                // Dekey succeeds here only because Transmit keyed the radio first. RadioTests
                // shows that Dekey on its own fails.
                Assert.True(B.Shows("Test completed successfully"));
                Assert.DoesNotContain(B.Lines, l => l.Contains("Command Failed"));
            }
        }

        [Fact]
        public void SetDACValueIsReadBackAsTheADValue()
        {
            using (Bench B = new Bench("r0"))
            {
                B.Answer("D/A Parameters", Bench.Fill("4", "80"));
                B.Run("Set DAC Value", "Test completed successfully");

                B.Choose("Tests", "Read A/D Value");
                // The value 80 given as D/A hex input comes back as A/D Value: 0x80.
                Assert.True(B.Shows("A/D Value: 0x80"));
                // Read A/D Value keeps sampling until stopped, so the test clicks Stop and waits
                // for the completion line.
                B.StopButton.PerformClick();
                Assert.True(B.Shows("Test complete"));
            }
        }

        [Fact]
        public void EnableAnalogReceivePathAndGenerateTestPatternSucceed()
        {
            using (Bench B = new Bench("r0"))
            {
                B.Answer("Analog Receive Parameters", Bench.Fill("2", "0A05"));
                B.Run("Enable Analog Receive Path", "Test completed successfully");

                B.Answer("Test Pattern", Bench.Fill("3"));
                B.Choose("Tests", "Generate Test Pattern");
                Assert.True(B.Shows("*** Generate Test Pattern ***"));
                Assert.True(B.Shows("Test completed successfully"));
            }
        }

        [Fact]
        public void CancelPrintsItsLineAndABadEntryKeepsTheDialogOpen()
        {
            using (Bench B = new Bench("r0"))
            {
                B.Answer("D/A Parameters", Bench.Cancel);
                // The two tests report a cancel differently: the D/A dialog prints "Operation
                // cancelled by user" and the Transmit dialog prints "Test canceled".
                B.Run("Set DAC Value", "Operation cancelled by user");

                B.Answer("Transmit Parameters", Bench.Cancel);
                B.Choose("Tests", "Transmit");
                Assert.True(B.Shows("Test canceled"));

                // A non-hex code, then too many blocks: each is refused with a box and the dialog stays
                List<string> Boxes = new List<string>();
                List<bool> StayedOpen = new List<bool>();
                // Refused enters the bad values and records whether the dialog is still visible
                // after the refusal. It then cancels, so that the test ends.
                Action<Form, string[]> Refused = (Dialog, Values) =>
                {
                    Bench.Fill(Values)(Dialog);
                    StayedOpen.Add(Dialog.Visible);
                    Bench.Cancel(Dialog);
                };
                // "zz" is not hex, so the refusal box mentions hex.
                B.Answer("Test Pattern", Dialog => Refused(Dialog, new[] { "zz" }));
                // One box answer is registered before each choice that is expected to raise a box.
                // Two are counted below.
                B.AnswerBox(Boxes);
                B.Choose("Tests", "Generate Test Pattern");
                Assert.True(B.Shows("Operation cancelled by user"));

                // A block count of 129 is above the 128 the box names.
                B.Answer("EEPROM Parameters", Dialog => Refused(Dialog, new[] { "0", "129", "1" }));
                B.AnswerBox(Boxes);
                B.Choose("Tests", "Upload Firmware");
                Assert.True(B.Shows("Test canceled"));

                Assert.Equal(new[] { true, true }, StayedOpen);
                Assert.Equal(2, Boxes.Count);
                Assert.Contains("hex", Boxes[0]);
                Assert.Contains("128", Boxes[1]);
                // Once both canceled tests have ended, the Stop button is disabled again.
                Assert.True(B.WaitFor(() => !B.StopButton.Enabled));
            }
        }

        [Fact]
        public void ClosingTheWindowDisposesAShownDialog()
        {
            using (Bench B = new Bench("r0"))
            {
                // The dialog is captured while shown and is already canceled by the time the
                // window closes.
                Form Shown = null;
                B.Answer("Transmit Parameters", Dialog =>
                {
                    Shown = Dialog;
                    Bench.Cancel(Dialog);
                });
                B.Run("Transmit", "Test canceled");

                B.Window.Close();

                Assert.True(B.WaitFor(() => B.Window.IsDisposed));
                // Closing the main window must also dispose the dialog that had been shown.
                Assert.True(Shown.IsDisposed);
            }
        }

        [Fact]
        public void UploadFirmwareReadsTheBlocksAndReportsBlocksOutsideTheEEPROM()
        {
            using (Bench B = new Bench("r0"))
            {
                B.Answer("EEPROM Parameters", Bench.Fill("0", "2", "2"));
                B.Run("Upload Firmware", "Test complete");
                // With inputs 0, 2, 2, the output reaches iteration 2 of 2 and block 2 of 2
                // without any failure line.
                Assert.Contains("Read iteration: 2 of 2", B.Lines);
                Assert.Contains("Reading block:  2 of 2", B.Lines);
                Assert.DoesNotContain(B.Lines, l => l.Contains("Failed"));

                // The first upload has to finish before the second is started.
                Assert.True(B.WaitFor(() => !B.StopButton.Enabled));

                B.Answer("EEPROM Parameters", Bench.Fill("7F00", "2", "1"));
                // Starting at 7F00 with two blocks, only the block at 0x8000 fails. No line
                // mentions 0x7F00, so the first block was read without a failure.
                B.Run("Upload Firmware", "Failed to enable block reads: 0x8000");
                Assert.True(B.Shows("Test complete"));
                Assert.Contains("1.  Failed to enable block reads: 0x8000. Status: 87", B.Lines);
                Assert.DoesNotContain(B.Lines, l => l.Contains("0x7F00"));
            }
        }

        [Fact]
        public void DownloadFirmwareRewritesTheBlocksAsTheyWere()
        {
            using (Bench B = new Bench("r0"))
            {
                // A fixed seed keeps the random image the same on every run. Plugging r0 again
                // with it replaces the radio's contents.
                byte[] Image = new byte[Test.EEPROMSize];
                new Random(7).NextBytes(Image);
                B.Plug("r0", Image);

                B.Answer("EEPROM Parameters", Bench.Fill("100", "4", "1"));
                B.Run("Download Firmware", "Test complete");

                Assert.Contains("Writing block:  4 of 4", B.Lines);
                Assert.DoesNotContain(B.Lines, l => l.Contains("Failed"));
                // Downloading writes back the blocks it read from 0x100, so the radio file must
                // still equal the image byte for byte.
                Assert.Equal(Image, File.ReadAllBytes(B.RadioPath("r0")));
            }
        }

        [Fact]
        public void ReceiveErrorRateModeCountsErrorsUntilStop()
        {
            using (Bench B = new Bench("r0"))
            {
                // 400 samples taken beforehand make the radio's next error count 401 / 3 = 133,
                // sent as the bytes 0x01, 0x05
                USBDevice Probe = new USBDevice(B.RadioPath("r0"));
                // The probe sends the same one-byte command 400 times and reads a two-byte reply
                // each time, which advances the radio's sample count before the app opens it.
                byte[] Squelch = { 253 }, Reply = new byte[2];
                int Count;
                Assert.Equal(Constants.ERROR_SUCCESS, Probe.OpenDeviceHandle());
                Probe.HookDevice();
                for (int i = 0; i < 400; i++)
                {
                    Probe.IOCTLOut(Squelch, out Count);
                    Assert.Equal(Constants.ERROR_SUCCESS, Probe.Read(Reply, out Count));
                }
                // The probe releases the radio before the test under the window opens it.
                Probe.UnhookDevice();
                Probe.CloseDeviceHandle();

                B.Answer("Analog Receive Parameters", Bench.Fill("1", "1234"));
                B.Run("Receive Error Rate Mode", "Error Count: 0x");
                Assert.Contains("*** Receive Error Rate Mode ***", B.Lines);
                // At least three samples are taken before Stop is clicked, so there are several
                // error counts to compare.
                Assert.True(B.WaitFor(() => B.SamplesTaken() >= 3));

                B.StopButton.PerformClick();

                Assert.True(B.Shows("Test complete"));
                Assert.True(B.WaitFor(() => !B.StopButton.Enabled));
                // The newest count is on top, the first one last
                Assert.Equal("Error Count: 0x85", B.Lines.Last(l => l.StartsWith("Error Count:")));
            }
        }

        [Fact]
        public void HelpOpensAndCloses()
        {
            using (Bench B = new Bench())
            {
                string Shown = null;
                // The Help dialog is answered by clicking its accept button after its control
                // texts are collected.
                B.Answer("About MIREVEL Wireless Diagnostics", Help =>
                {
                    Shown = string.Join(" ", Help.Controls.Cast<Control>().Select(c => c.Text));
                    ((Button) Help.AcceptButton).PerformClick();
                });

                B.Menu("Help").PerformClick();

                Assert.Contains("Version 1.0.0.0", Shown);
                // Once closed, no HelpDlg is left among the open forms.
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is HelpDlg);
            }
        }
    }
}
