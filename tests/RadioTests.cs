/*
 * These tests run the read-only and sampling radio tests against the simulated radio r0 and check
 * the exact lines they print. They also cover the failure paths: a failure bit set in the radio
 * image, Dekey without Transmit, no radio selected, and the window closed mid-test. Sampling tests
 * are stopped with the Stop button, and the tests then check that sampling really ceased.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace PelnoLor.Tests
{
    public class RadioTests
    {
        [Fact]
        public void ReadRadioParametersPrintsTheRadiosBytes()
        {
            using (Bench B = new Bench("r0"))
            {
                // "Progamming" is matched as the app prints it.
                B.Run("Read Radio Parameters", "Progamming command set: 3");

                Assert.Contains("Model Info:             MLR-4500", B.Lines);
                Assert.Contains("RF Frequency Band:      3", B.Lines);
                Assert.Contains("Mobile/Portable:        5", B.Lines);
                Assert.Contains("EEPROM Map Comp. Code:  2", B.Lines);
                Assert.Contains("Alignment Method:       1", B.Lines);
            }
        }

        [Theory]
        [InlineData("Read Core SW Data", "2024 3 15 10 30 20")]
        [InlineData("Read DSP SW Date", "2023 11 2 8 5 0")]
        [InlineData("Read FIPSCOM Date", "2022 6 30 17 45 58")]
        public void DateTestsPrintThePackedDate(string Test, string Date)
        {
            using (Bench B = new Bench("r0"))
            {
                B.Run(Test, "Seconds:");

                string[] Fields = { "Year:", "Month:", "Day:", "Hour:", "Minutes:", "Seconds:" };
                // Each field's value is taken from its single line and trimmed, then the six are
                // joined in order and compared with the expected date.
                Assert.Equal(Date, string.Join(" ", Fields.Select(f => B.Lines.Single(l => l.StartsWith(f)).Substring(f.Length).Trim())));
            }
        }

        [Fact]
        public void TuneIFPrintsTheTuningBytesUnlessTheRadioFlagsAFailure()
        {
            using (Bench B = new Bench("r0"))
            {
                B.Run("Tune IF", "CAPR:   0x33");
                Assert.Contains("TUNE:   0x54", B.Lines);
                Assert.Contains("CAPL1:  0x12", B.Lines);
                Assert.Contains("CAPL0:  0xA", B.Lines);

                // Sample is cloned so that other tests keep the unmodified bytes. Setting bit 0 of
                // byte 28 makes the radio report a failure for Tune IF.
                byte[] Failing = (byte[]) Bench.Sample.Clone();
                Failing[28] |= 0x01;
                B.Plug("r0", Failing);
                B.Choose("Tests", "Tune IF");
                Assert.True(B.Shows("Failed to execute the command"));
            }
        }

        [Fact]
        public void DekeyWithTheTransmitterOffFails()
        {
            using (Bench B = new Bench("r0"))
            {
                // Dekey is refused because no Transmit has keyed the radio.
                B.Run("Dekey", "Command Failed");
            }
        }

        /// <summary>
        /// The radio is tuned first, so its squelch average is 0x0100 + n % 16 and its signal
        /// strength mantissa 5 + n % 8 with exponent 2.
        /// </summary>
        [Theory]
        [InlineData("Read Rcv Signal Strength", "Signal Strength:", "^Signal Strength: (5|6|7|8|9|10|11|12) E 2$")]
        [InlineData("Read Squelch Average", "Avg Squelch Value:", "^Avg Squelch Value: 0x10[0-9A-F]$")]
        [InlineData("Read A/D Value", "A/D Value:", "^A/D Value: 0x0$")]
        public void SamplingTestsCountSamplesUntilStop(string Test, string Sample, string Format)
        {
            using (Bench B = new Bench("r0"))
            {
                B.Answer("Analog Receive Parameters", Bench.Fill("2", "0A05"));
                B.Run("Enable Analog Receive Path", "Test completed successfully");
                B.Choose("Tests", Test);
                Assert.True(B.Shows(Sample));
                Assert.True(B.StopButton.Enabled);
                Assert.True(B.WaitFor(() => B.SamplesTaken() >= 3));

                B.StopButton.PerformClick();

                Assert.True(B.Shows("Test complete"));
                Assert.True(B.WaitFor(() => !B.StopButton.Enabled));
                // After a further 200 ms wait the sample count must not have moved, which shows
                // that the worker stopped.
                int Taken = B.SamplesTaken();
                B.WaitFor(() => false, 200);
                Assert.Equal(Taken, B.SamplesTaken());
                Assert.All(B.Lines.Where(l => l.StartsWith(Sample)), l => Assert.Matches(Format, l));
            }
        }

        [Fact]
        public void ResetDeviceResetsTheSelectedRadio()
        {
            using (Bench B = new Bench("r0"))
            {
                B.Choose("Devices", "MELRORIAUsb0");
                B.Choose("Utilities", "Reset Device");

                Assert.True(B.Shows("Reset completed successfully"));
            }
        }

        [Fact]
        public void TestsAndResetAreRefusedWithNoRadioSelected()
        {
            using (Bench B = new Bench("r0"))
            {
                List<string> Boxes = new List<string>();
                // A box answer is registered before each of the two refused choices.
                B.AnswerBox(Boxes);
                B.Choose("Tests", "Read Radio Parameters");
                B.AnswerBox(Boxes);
                B.Choose("Utilities", "Reset Device");

                Assert.Equal(2, Boxes.Count);
                Assert.Contains("Tests can not be executed until a device has been selected", Boxes[0]);
                Assert.Contains("Reset can not be executed until a device has been selected", Boxes[1]);
                // Both refusals happen before any test output is written.
                Assert.Empty(B.Lines);
            }
        }

        [Fact]
        public void ClosingTheWindowCancelsARunningTest()
        {
            // No using block here, because the radio is probed after the window closes and the
            // Bench is disposed only at the end.
            Bench B = new Bench("r0");
            USBDevice Probe = new USBDevice(B.RadioPath("r0"));
            byte[] Command = { 40 };
            int Written;

            B.Run("Read A/D Value", "A/D Value:");
            B.Window.Close();

            // The probe opens its own handle to the same radio file.
            Assert.Equal(Constants.ERROR_SUCCESS, Probe.OpenDeviceHandle());
            // The worker unhooks the radio as its last step, after which commands are refused
            Assert.True(B.WaitFor(() => Probe.IOCTLOut(Command, out Written) == 21));
            Probe.CloseDeviceHandle();
            B.Dispose();
        }
    }
}
