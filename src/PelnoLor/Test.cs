/*
 * Runs radio diagnostics over a USB device and reports progress by sending text messages to a
 * window. A caller picks a test by its display name through ExecuteTest, which looks it up in
 * m_TestList. It then either runs the test on the calling thread, or starts a worker thread that
 * polls the shared m_CancelEvent and, when done, sends a completion or cancel message to the same
 * window. Most tests follow one pattern: clear the screen, optionally take parameters from a
 * dialog, hook the device, write a command buffer with IOCTLOut, read the reply with Read, print
 * decoded fields and unhook. The two EEPROM tests instead read or rewrite 256-byte blocks in
 * repeated passes, and PreInstallDriver copies an INF file into the system through SetupAPI.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace PelnoLor
{
    /// <summary>
    /// One instance serves one output window: every status line and completion message goes to the
    /// handle given to the constructor. The dialogs it creates are reused for every run of a test.
    /// </summary>
    public class Test : IDisposable
    {
        /// <summary>
        /// Bundle passed as the single object argument to the worker thread. Being a struct, it is
        /// boxed when handed to Thread.Start and unboxed as a copy in TestThread. The fields the
        /// worker passes by ref are therefore those of that copy, not of the local built in
        /// ExecuteTest.
        /// </summary>
        public struct ThreadContext
        {
            public TestItem CurrentTest;
            /// <summary>
            /// Same AutoResetEvent instance as m_CancelEvent, which is how CancelTest reaches the
            /// running worker.
            /// </summary>
            public AutoResetEvent CancelEvent;
            public USBDevice USBDDevice;
        }

        /// <summary>
        /// One catalogue entry. TestName is the key callers pass to ExecuteTest, TestIndex selects
        /// the switch case that runs the test, and TestType chooses between a worker thread and
        /// inline execution.
        /// </summary>
        public struct TestItem
        {
            public int TestIndex;
            public int TestType;
            public string TestName;
        };

        // SetupCopyOemInf
        public const int SPOST_PATH = 0x00000001;      // used to specify the source is a path
        public const int MAX_PATH = 260;

        /// <summary>
        /// TestType values. AsyncTest entries are started on a new worker thread and ExecuteTest
        /// returns TestStarted at once; SyncTest entries run to their end inside ExecuteTest. Any
        /// other value makes ExecuteTest return -1.
        /// </summary>
        private const int AsyncTest = 0x00000001;
        private const int SyncTest = 0x00000002;

        /// <summary>
        /// TestIndex values matched by the switches in ExecuteSyncTest and TestThread, so each must
        /// be distinct. An index with no case in the switch that handles it leaves the status at 0.
        /// </summary>
        private const int DownloadFirmwareIndex = 1;
        private const int UploadFirmwareIndex = 2;
        private const int ResetDeviceIndex = 3;
        private const int ReadRadioParmsIndex = 4;
        private const int ReadCoreSWDateIndex = 5;
        private const int ReadDSPSWDateIndex = 6;
        private const int ReadFIPSCOMDateIndex = 7;
        private const int TuneIFIndex = 8;
        private const int ReadRcvSigStrengthIndex = 9;
        private const int ReadSquelchAveIndex = 10;
        private const int TransmitIndex = 11;
        private const int DekeyIndex = 12;
        private const int SetDACIndex = 13;
        private const int ReadADIndex = 14;
        private const int EnableAnalogIndex = 15;
        private const int SetRcvErrorRateModeIndex = 16;
        private const int GenerateTestPatternIndex = 17;

        // Return Values
        public const int TestStarted = 0x00000001;
        /// <summary>
        /// Codes returned by ExecuteTest and the test methods. TestCompleted means the test ran to
        /// its end or stopped on a device error, and the failure is reported on screen rather than
        /// in the code. TestCanceled comes from a dismissed dialog or a signalled cancel event.
        /// </summary>
        public const int TestFailedToStart = 0x00000002;
        public const int TestCompleted = 0x00000003;
        public const int TestNotFound = 0x00000004;
        public const int TestCanceled = 0x00000005;

        // total blocks size in the eeprom
        public const int EEPROMSize = 32768;                        // 32KB
        /// <summary>
        /// Size of each EEPROM read and write buffer and the address step between consecutive
        /// blocks; 32768 / 256 gives TotalEEPROMBlocks = 128.
        /// </summary>
        public const int EEPROMBlockSize = 256;
        public const int TotalEEPROMBlocks = EEPROMSize / EEPROMBlockSize;

        /// <summary>
        /// Filled by the constructor in a fixed order. GetTestByName searches it by exact name and
        /// stops at the first match, so a second entry with the same name could never be reached.
        /// </summary>
        public List<Test.TestItem> m_TestList;

        /// <summary>
        /// Latest worker started by ExecuteTest; each async start replaces this reference without
        /// waiting for an earlier thread.
        /// </summary>
        private Thread m_TestThread;
        /// <summary>
        /// Window that receives every message from AppendText, InsertText, UpdateText, ClearScreen
        /// and TestThread.
        /// </summary>
        private IntPtr m_hWnd;
        /// <summary>
        /// Shared with every worker through ThreadContext. Being an AutoResetEvent, it returns to
        /// unsignalled as soon as one poll sees the Set, so one CancelTest call releases one
        /// polling check.
        /// </summary>
        private AutoResetEvent m_CancelEvent;

        /// <summary>
        /// Parameter dialogs created once in the constructor and shown modally by the tests, which
        /// read their public fields after ShowDialog returns. m_AnalogRcvDlg is shared by
        /// EnableAnalogRcvPath and SetRcvErrorRateMode, and m_ParmDlg by both EEPROM tests.
        /// </summary>
        private TransmitDlg m_TransmitDlg;
        private DACDlg m_DACDlg;
        private AnalogRcvDlg m_AnalogRcvDlg;
        private TestPatternDlg m_TestPatternDlg;
        private EEPROMDlg m_ParmDlg;

        /// <summary>
        /// SetupAPI import used by PreInstallDriver to copy the driver INF into the system.
        /// SetLastError = true is what lets Marshal.GetLastWin32Error return the failure code
        /// afterwards. The destination name arguments are passed as null with zero sizes, so no
        /// copied name is returned.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Boolean SetupCopyOEMInf(String SourceInfFileName, 
                                                    String OEMSourceMediaLocation,
                                                    int OEMSourceMediaType, 
                                                    int CopyStyle,
                                                    String DestinationInfFileName, 
                                                    int DestinationInfFileNameSize,
                                                    int Requiredsize, 
                                                    String DestinationInfFileNameComponent);

        /// <summary>
        /// Overload for messages with no payload, such as clear screen and test complete.
        /// SendMessage returns only after the window procedure has handled the message, so a worker
        /// thread calling it waits for the window's thread to process it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, IntPtr Param);

        /// <summary>
        /// Overload that marshals a string into lParam for the text messages. Because SendMessage
        /// is synchronous, the window has finished with the marshalled text before the call returns
        /// and the marshaller releases it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, string Param);

        /// <summary>
        /// Prints a banner, calls Device.Reset and prints whether it returned ERROR_SUCCESS. Unlike
        /// the other device tests it does not hook or unhook the device, and it returns
        /// TestCompleted whatever the outcome.
        /// </summary>
        public int ResetDevice(ref USBDevice Device)
        {
            ClearScreen();
            AppendText("");
            AppendText("");
            AppendText("             *** Begin Reset Test ***");
            AppendText("");
            AppendText("");

            AppendText("             Resetting device: " + Device.m_DeviceName);

            AppendText("");
            AppendText("");

            int Status = Device.Reset();
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("        Reset Failed with status: " + Status);
                AppendText("");
                AppendText("");
            }
            else
            {
                AppendText("            Reset completed successfully");
                AppendText("");
                AppendText("");
            }

            return Test.TestCompleted;
        }

        /// <summary>
        /// Copies Driver\RLMUSB.inf from under the current working directory into the system with
        /// SetupCopyOEMInf. Returns 0 on success, -1 when the directory is missing, or the Win32
        /// error code from the failed call. It does not use the TestStarted/TestCompleted codes.
        /// </summary>
        public int PreInstallDriver()
        {
            ClearScreen();
            AppendText("");
            AppendText("");
            AppendText("             *** Preinstall the driver ***");
            AppendText("");
            AppendText("");

            int Status;
            Boolean Success;

            // get the current directory and append the driver directory to the end
            string sCurrDirectory = System.IO.Directory.GetCurrentDirectory();
            // GetCurrentDirectory gives the process working directory, which can differ from the
            // folder holding the executable if the program was started from elsewhere or the
            // directory was changed.
            string sDriverDirectory = sCurrDirectory + "\\Driver";

            if (!System.IO.Directory.Exists(sDriverDirectory))
            {
                AppendText("               Directory does not exist");
                AppendText("");
                AppendText(" " + sDriverDirectory);
                AppendText("");
                AppendText("                  Preinstall failed");
                return -1;
            }
    
            string sInfFile = sDriverDirectory + "\\RLMUSB.inf";

            // SPOST_PATH with a null media location and CopyStyle 0 asks for a plain copy of the
            // INF. On failure the error is fetched right away, before any other call can overwrite
            // the thread's last-error value.
            Success = SetupCopyOEMInf(sInfFile, null, SPOST_PATH, 0, null, 0, 0, null);
            if (!Success)
            {
                Status = Marshal.GetLastWin32Error();

                AppendText("             Preinstall failed. Status: " + Status);
                AppendText("");
                return Status;
            }

            AppendText("                  Preinstall complete");
            return 0;
        }

        // hook the device and get the radio parameters
        public int ReadRadioParms(ref USBDevice Device)
        {
            // The command byte is written with IOCTLOut and the 16-byte reply is collected with
            // Read. After a successful hook the device is unhooked on every exit, but not when
            // HookDevice itself fails. Fields are decoded after unhooking, from the local buffer
            // only.
            ClearScreen();
            AppendText("");
            AppendText("");
            AppendText("             *** Read Radio Parameters ***");
            AppendText("");
            AppendText("");

            int Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("         Failed to hook the device. Status: " + Status);
                AppendText("                   Test failed");
                return Test.TestCompleted;
            }

            // WriteBuff carries only the command byte; the reply arrives through a separate Read,
            // so the write must come before the read.
            byte[] WriteBuff = new byte[1];
            WriteBuff[0] = 40;

            int NoBytesWritten;
            Status = Device.IOCTLOut(WriteBuff, out NoBytesWritten);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("        Failed to issue the commnd. Status: " + Status);
                AppendText("                  Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            // Bytes 0 to 7 form the model string and bytes 8 to 11 the codes printed below. Any
            // byte the read does not fill keeps the 0 the array was created with.
            byte[] ReadBuff = new byte[16];
            int NoBytesRead;
            Status = Device.Read(ReadBuff, out NoBytesRead);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("        Failed to read the data. Status: " + Status);
                AppendText("                Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            Device.UnhookDevice();

            // Print the values read from the radio
            string sModelInfo;
            // The first 8 reply bytes are copied out and decoded as UTF-8. Zero bytes stay in the
            // string as NUL characters rather than ending it.
            byte[] ModelInfo = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                ModelInfo[i] = ReadBuff[i];
            }
            sModelInfo = System.Text.Encoding.UTF8.GetString(ModelInfo);

            AppendText("            Model Info:             " + sModelInfo);

            string Str;

            int Code;

            // Byte 8 packs two 4-bit codes: the high nibble is shifted down and the low nibble is
            // masked. For example 0x35 prints 3 as the band code and 5 as the mobile/portable
            // code.
            Code = ReadBuff[8] >> 4;
            Str = Code.ToString();
            AppendText("            RF Frequency Band:      " + Str);

            Code = ReadBuff[8] & 0X0F;
            Str = Code.ToString();
            AppendText("            Mobile/Portable:        " + Str);

            // Bytes 9 to 11 are each printed as plain decimal numbers with no further decoding.
            Code = ReadBuff[9];
            Str = Code.ToString();
            AppendText("            EEPROM Map Comp. Code:  " + Str);

            Code = ReadBuff[10];
            Str = Code.ToString();
            AppendText("            Alignment Method:       " + Str);

            Code = ReadBuff[11];
            Str = Code.ToString();
            AppendText("            Progamming command set: " + Str);

            return Test.TestCompleted;
        }

        /// <summary>
        /// Same hook, command, read and unhook sequence as ReadRadioParms, with a different command
        /// byte and a 4-byte reply. Device.ConvertToDate turns the reply into the six date and time
        /// values shown.
        /// </summary>
        public int ReadCoreSWDate(ref USBDevice Device)
        {
            ClearScreen();
            AppendText("");
            AppendText("");
            AppendText("             *** Read Core SW Date ***");
            AppendText("");
            AppendText("");

            int Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("         Failed to hook the device. Status: " + Status);
                AppendText("                   Test failed");
                return Test.TestCompleted;
            }

            byte[] WriteBuff = new byte[1];
            WriteBuff[0] = 43;

            int NoBytesWritten;
            Status = Device.IOCTLOut(WriteBuff, out NoBytesWritten);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("        Failed to issue the commnd. Status: " + Status );
                AppendText("                  Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            byte[] ReadBuff = new byte[4];
            int NoBytesRead;
            Status = Device.Read(ReadBuff, out NoBytesRead);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("        Failed to read the data. Status: " + Status);
                AppendText("                Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            Device.UnhookDevice();

            Int32 Year;
            Int32 Month;
            Int32 Day;
            Int32 Hours;
            Int32 Minutes;
            Int32 Seconds;

            // The conversion works only on the local buffer, which is why it can run after the
            // device is unhooked.
            Device.ConvertToDate(ReadBuff, out Year, out Month, out Day, out Hours, out Minutes, out Seconds);

            AppendText("                   Year:    " + Year);
            AppendText("                   Month:   " + Month);
            AppendText("                   Day:     " + Day);
            AppendText("                   Hour:    " + Hours);
            AppendText("                   Minutes: " + Minutes);
            AppendText("                   Seconds: " + Seconds);

            return Test.TestCompleted;
        }

        /// <summary>
        /// Same flow as ReadCoreSWDate; only the command byte in WriteBuff[0] and the banner
        /// differ. A change to the reply layout has to be made in each of the three date readers.
        /// </summary>
        public int ReadDSPSWDate(ref USBDevice Device)
        {
            ClearScreen();
            AppendText("");
            AppendText("");
            AppendText("             *** Read DSP SW Date ***");
            AppendText("");
            AppendText("");

            int Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("         Failed to hook the device. Status: " + Status);
                AppendText("                   Test failed");
                return Test.TestCompleted;
            }

            byte[] WriteBuff = new byte[1];
            WriteBuff[0] = 44;

            int NoBytesWritten;
            Status = Device.IOCTLOut(WriteBuff, out NoBytesWritten);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("        Failed to issue the commnd. Status: " + Status);
                AppendText("                   Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            byte[] ReadBuff = new byte[4];
            int NoBytesRead;
            Status = Device.Read(ReadBuff, out NoBytesRead);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("        Failed to read the data. Status: " + Status);
                AppendText("                  Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            Device.UnhookDevice();

            Int32 Year;
            Int32 Month;
            Int32 Day;
            Int32 Hours;
            Int32 Minutes;
            Int32 Seconds;

            Device.ConvertToDate(ReadBuff, out Year, out Month, out Day, out Hours, out Minutes, out Seconds);

            AppendText("                   Year:    " + Year);
            AppendText("                   Month:   " + Month);
            AppendText("                   Day:     " + Day);
            AppendText("                   Hour:    " + Hours);
            AppendText("                   Minutes: " + Minutes);
            AppendText("                   Seconds: " + Seconds);

            return Test.TestCompleted;
        }

        /// <summary>
        /// Third copy of the date reader, differing only in its command byte and banner.
        /// ExecuteSyncTest reaches it through ReadFIPSCOMDateIndex.
        /// </summary>
        public int ReadFIPSCOMSWDate(ref USBDevice Device)
        {
            ClearScreen();
            AppendText("");
            AppendText("");
            AppendText("             *** Read FIPSCOM SW Date ***");
            AppendText("");
            AppendText("");

            int Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("         Failed to hook the device. Status: " + Status);
                AppendText("                    Test failed");
                return Test.TestCompleted;
            }

            byte[] WriteBuff = new byte[1];
            WriteBuff[0] = 45;

            int NoBytesWritten;
            Status = Device.IOCTLOut(WriteBuff, out NoBytesWritten);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("        Failed to issue the commnd. Status: " + Status);
                AppendText("                  Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            byte[] ReadBuff = new byte[4];
            int NoBytesRead;
            Status = Device.Read(ReadBuff, out NoBytesRead);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("        Failed to read the data. Status: " + Status);
                AppendText("                Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            Device.UnhookDevice();

            Int32 Year;
            Int32 Month;
            Int32 Day;
            Int32 Hours;
            Int32 Minutes;
            Int32 Seconds;

            Device.ConvertToDate(ReadBuff, out Year, out Month, out Day, out Hours, out Minutes, out Seconds);

            AppendText("                   Year:    " + Year);
            AppendText("                   Month:   " + Month);
            AppendText("                   Day:     " + Day);
            AppendText("                   Hour:    " + Hours);
            AppendText("                   Minutes: " + Minutes);
            AppendText("                   Seconds: " + Seconds);

            return Test.TestCompleted;
        }

        /// <summary>
        /// Sends a single command byte and reads a 4-byte reply whose first byte holds status flags
        /// as well as the TUNE value.
        /// </summary>
        public int TuneIF(ref USBDevice Device)
        {
            ClearScreen();
            AppendText("");
            AppendText("");
            AppendText("             *** Tune IF ***");
            AppendText("");
            AppendText("");

            int Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("   Failed to hook the device. Status: " + Status);
                AppendText("              Test failed");
                return Test.TestCompleted;
            }

            byte[] WriteBuff = new byte[1];
            WriteBuff[0] = 240;

            int NoBytesWritten;
            Status = Device.IOCTLOut(WriteBuff, out NoBytesWritten);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("    Failed to issue the commnd. Status: " + Status);
                AppendText("               Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            byte[] ReadBuff = new byte[4];
            int NoBytesRead;
            Status = Device.Read(ReadBuff, out NoBytesRead);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("   Failed to read the data. Status: " + Status);
                AppendText("            Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            // The test fails if either of the two low bits of byte 0 is set: 0x01 or 0x03 fails,
            // while 0x04 passes and all four bytes are printed in hex.
            if ((ReadBuff[0] & 0x01) != 0 || (ReadBuff[0] & 0x02) != 0)
            {
                AppendText("Failed to execute the command. Status: " + Status);
                AppendText("           Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            Device.UnhookDevice();

            // ToString("X") drops leading zeros, so a byte of 0x05 prints as 0x5.
            AppendText("                TUNE:   0x" + ReadBuff[0].ToString("X"));
            AppendText("                CAPL1:  0x" + ReadBuff[1].ToString("X"));
            AppendText("                CAPL0:  0x" + ReadBuff[2].ToString("X"));
            AppendText("                CAPR:   0x" + ReadBuff[3].ToString("X"));

            return Test.TestCompleted;
        }

        /// <summary>
        /// Takes bandwidth, frequency and power codes from m_TransmitDlg and sends them in a 5-byte
        /// command. A reply byte of 0 counts as command failure.
        /// </summary>
        public int Transmit(ref USBDevice Device)
        {
            ClearScreen();
            AppendText("");
            AppendText("");
            AppendText("             *** Set Transmit Parameters ***");
            AppendText("");
            AppendText("");

            int Status;

            byte BandWidthCode;
            UInt16 FrequencyCode;
            byte PowerLevelCode;

            // show the CW dialog
            DialogResult dlgRes = m_TransmitDlg.ShowDialog();
            // Only OK goes ahead; closing the dialog any other way returns TestCanceled before the
            // device is hooked or anything is sent.
            if (dlgRes == DialogResult.OK)
            {
                BandWidthCode = m_TransmitDlg.m_BandWidth;
                FrequencyCode = m_TransmitDlg.m_Frequency;
                PowerLevelCode = m_TransmitDlg.m_PowerLevel;
            }
            else
            {
                AppendText("                      Test canceled");
                return Test.TestCanceled;
            }

            Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("         Failed to hook the device. Status: " + Status);
                AppendText("                   Test failed");
                return Test.TestCompleted;
            }

            byte[] WriteBuff = new byte[5];
            WriteBuff[0] = 243;
            WriteBuff[1] = BandWidthCode;
            // The 16-bit frequency code goes out high byte first: 0x1234 puts 0x12 in WriteBuff[2]
            // and 0x34 in WriteBuff[3].
            WriteBuff[2] = (byte) (FrequencyCode >> 8);
            WriteBuff[3] = (byte) (FrequencyCode & 0x00FF);
            WriteBuff[4] = PowerLevelCode;

            int NoBytesWritten;
            Status = Device.IOCTLOut(WriteBuff, out NoBytesWritten);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("         Failed to issue the commnd. Status: " + Status);
                AppendText("                   Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            // The reply is one byte: 0 means the command was rejected, and any other value is
            // taken as success.
            byte[] ReadBuff = new byte[1];
            int NoBytesRead;
            Status = Device.Read(ReadBuff, out NoBytesRead);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("       Failed to read the response data. Status: " + Status);
                AppendText("                     Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }
            else
            {
                if (ReadBuff[0] == 0)
                {
                    AppendText("                Command Failed. Status: " + Status);
                    AppendText("              Test failed");
                    Device.UnhookDevice();
                    return Test.TestCompleted;
                }
            }

            Device.UnhookDevice();
            AppendText("               Test completed successfully");
            return Test.TestCompleted;
        }

        /// <summary>
        /// Sends a single command byte with no parameters and checks the one-byte reply the same
        /// way as Transmit: 0 fails and anything else succeeds.
        /// </summary>
        public int DekeyTransmitter(ref USBDevice Device)
        {
            ClearScreen();
            AppendText("");
            AppendText("");
            AppendText("          *** Turn off Transmitter ***");
            AppendText("");
            AppendText("");

            int Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("  Failed to hook the device. Status: " + Status);
                AppendText("             Test failed");
                return Test.TestCompleted;
            }

            byte[] WriteBuff = new byte[1];
            WriteBuff[0] = 244;

            int NoBytesWritten;
            Status = Device.IOCTLOut(WriteBuff, out NoBytesWritten);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText(" Failed to issue the commnd. Status: " + Status);
                AppendText("            Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            byte[] ReadBuff = new byte[1];
            int NoBytesRead;
            Status = Device.Read(ReadBuff, out NoBytesRead);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("   Failed to read the response data. Status: " + Status);
                AppendText("                Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }
            else
            {
                if (ReadBuff[0] == 0)
                {
                    AppendText("           Command Failed. Status: " + Status);
                    AppendText("              Test failed");
                    Device.UnhookDevice();
                    return Test.TestCompleted;
                }
            }

            Device.UnhookDevice();
            AppendText("           Test completed successfully");
            return Test.TestCompleted;
        }

        /// <summary>
        /// Takes a selector and a D/A code from m_DACDlg, sends them in a 3-byte command and checks
        /// the one-byte reply for 0.
        /// </summary>
        public int SetDACValue(ref USBDevice Device)
        {
            ClearScreen();
            AppendText("");
            AppendText("");
            AppendText("               *** Set D/A Value ***");
            AppendText("");
            AppendText("");

            int Status;

            byte Selector;
            byte DAValue;

            // show the test parameters dialog
            DialogResult dlgRes = m_DACDlg.ShowDialog();
            // Only DialogResult.Cancel stops the test here; any other result goes on with whatever
            // the dialog's fields hold.
            if (dlgRes == DialogResult.Cancel)
            {
                AppendText("            Operation cancelled by user");
                return Test.TestCanceled;
            }

            DAValue = m_DACDlg.m_DACode;
            Selector = m_DACDlg.m_DASelectorCode;

            Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("         Failed to hook the device. Status: " + Status);
                AppendText("                  Test failed");
                return Test.TestCompleted;
            }

            // The selector goes before the value in the command, the reverse of the order they are
            // read from the dialog.
            byte[] WriteBuff = new byte[3];
            WriteBuff[0] = 251;
            WriteBuff[1] = Selector;
            WriteBuff[2] = DAValue;

            int NoBytesWritten;
            Status = Device.IOCTLOut(WriteBuff, out NoBytesWritten);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("        Failed to issue the commnd. Status: " + Status);
                AppendText("                  Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            byte[] ReadBuff = new byte[1];
            int NoBytesRead;
            Status = Device.Read(ReadBuff, out NoBytesRead);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("      Failed to read the response data. Status: " + Status);
                AppendText("                   Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }
            else
            {
                if (ReadBuff[0] == 0)
                {
                    AppendText("           Command Failed. Status: " + Status);
                    AppendText("              Test failed");
                    Device.UnhookDevice();
                    return Test.TestCompleted;
                }
            }

            Device.UnhookDevice();
            AppendText("            Test completed successfully");
            return Test.TestCompleted;
        }

        /// <summary>
        /// Same dialog-then-command pattern as Transmit, using m_AnalogRcvDlg for the frequency and
        /// bandwidth codes. It builds a 4-byte command whose frequency bytes go high byte first.
        /// </summary>
        public int EnableAnalogRcvPath(ref USBDevice Device)
        {
            ClearScreen();
            AppendText("");
            AppendText("");
            AppendText("         *** Enable Analog Rcv Path ***");
            AppendText("");
            AppendText("");

            int Status;

            UInt16 FrequencyCode;
            byte BandWidthCode;

            // show the parameters dialog
            DialogResult dlgRes = m_AnalogRcvDlg.ShowDialog();
            if (dlgRes == DialogResult.Cancel)
            {
                AppendText("          Operation cancelled by user");
                return Test.TestCanceled;
            }

            FrequencyCode = m_AnalogRcvDlg.m_Frequency;
            BandWidthCode = m_AnalogRcvDlg.m_BandWidth;

            Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText(" Failed to hook the device. Status: " + Status);
                AppendText("           Test failed");
                return Test.TestCompleted;
            }

            byte[] WriteBuff = new byte[4];
            WriteBuff[0] = 50;
            WriteBuff[1] = BandWidthCode;
            WriteBuff[2] = (byte) (FrequencyCode >> 8);
            WriteBuff[3] = (byte) (FrequencyCode & 0x00FF);

            int NoBytesWritten;
            Status = Device.IOCTLOut(WriteBuff, out NoBytesWritten);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("Failed to issue the commnd. Status: " + Status);
                AppendText("           Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            byte[] ReadBuff = new byte[1];
            int NoBytesRead;
            Status = Device.Read(ReadBuff, out NoBytesRead);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("Failed to read the response data. Status: " + Status);
                AppendText("              Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }
            else
            {
                if (ReadBuff[0] == 0)
                {
                    AppendText("           Command Failed. Status: " + Status);
                    AppendText("                 Test failed");
                    Device.UnhookDevice();
                    return Test.TestCompleted;
                }
            }

            Device.UnhookDevice();
            AppendText("           Test completed successfully");
            return Test.TestCompleted;
        }

        /// <summary>
        /// Sends the pattern code chosen in m_TestPatternDlg as the second byte of a 2-byte command
        /// and checks the one-byte reply for 0.
        /// </summary>
        public int GenerateTestPattern(ref USBDevice Device)
        {
            ClearScreen();
            AppendText("");
            AppendText("");
            AppendText("             *** Generate Test Pattern ***");
            AppendText("");
            AppendText("");

            int Status;

            byte TestPattern;

            // show the parameters dialog
            DialogResult dlgRes = m_TestPatternDlg.ShowDialog();
            if (dlgRes == DialogResult.Cancel)
            {
                AppendText("             Operation cancelled by user");
                return Test.TestCanceled;
            }

            TestPattern = m_TestPatternDlg.m_TestPattern;

            Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("         Failed to hook the device. Status: " + Status);
                AppendText("                    Test failed");
                return Test.TestCompleted;
            }

            byte[] WriteBuff = new byte[2];
            WriteBuff[0] = 249;
            WriteBuff[1] = TestPattern;

            int NoBytesWritten;
            Status = Device.IOCTLOut(WriteBuff, out NoBytesWritten);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("      Failed to issue the commnd. Status: " + Status);
                AppendText("                 Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            byte[] ReadBuff = new byte[1];
            int NoBytesRead;
            Status = Device.Read(ReadBuff, out NoBytesRead);
            if (Status != Constants.ERROR_SUCCESS)
            {
                AppendText("Failed to read the response data. Status: " + Status);
                AppendText("              Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }
            else
            {
                if (ReadBuff[0] == 0)
                {
                    AppendText("               Command Failed. Status: " + Status);
                    AppendText("                     Test failed");
                    Device.UnhookDevice();
                    return Test.TestCompleted;
                }
            }

            Device.UnhookDevice();
            AppendText("              Test completed successfully");
            return Test.TestCompleted;
        }

        /// <summary>
        /// Runs on the worker thread and polls the device until the cancel event is signalled. Each
        /// pass writes the one-byte request, reads a 2-byte sample, increments the sample counter
        /// and shows both bytes. The loop has no other exit, so CancelTest is the only way to end
        /// it.
        /// </summary>
        public int ReadRcvSigStrength(ref USBDevice Device, ref AutoResetEvent CancelEvent)
        {
            ClearScreen();

            int Status;
            int LineCount = 0;
            int SampleLine = 0;
            int FailedLine = 0;
            int CurrentLine = 0;
            int SamplesTaken = 0;

            InsertText(LineCount++, "");
            InsertText(LineCount++, "");
            InsertText(LineCount++, "          *** Read Receive Signal Stregth ***");
            InsertText(LineCount++, "");
            InsertText(LineCount++, "");
            SampleLine = LineCount;
            InsertText(SampleLine, "                   Samples Taken: ");
            FailedLine = SampleLine + 1;
            InsertText(FailedLine, "");
            CurrentLine = FailedLine + 1;
            InsertText(CurrentLine, "");
            LineCount = CurrentLine;
            InsertText(LineCount++, "");
            InsertText(LineCount, "");

            Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                UpdateText(FailedLine, "        Failed to hook the device. Status: " + Status);
                UpdateText(CurrentLine, "                    Test failed");
                return Test.TestCompleted;
            }

            int NoBytesWritten;

            int NoBytesRead;

            byte[] WriteBuff = new byte[1];
            WriteBuff[0] = 241;

            byte[] ReadBuff = new byte[2];

            bool Stop;

            while (true)
            {
                // A zero timeout makes WaitOne a non-blocking poll. When it returns true the
                // AutoResetEvent has already reset itself, so the next async test starts with it
                // cleared.
                Stop = CancelEvent.WaitOne(new TimeSpan(0, 0, 0), false);
                if (Stop == true)
                    break;

                // A failed write or read is logged on a new line by advancing LineCount, and the
                // loop retries at once, without the 10 ms pause and without changing the sample
                // count.
                Status = Device.IOCTLOut(WriteBuff, out NoBytesWritten);
                if (Status != Constants.ERROR_SUCCESS)
                {
                    InsertText(LineCount++, "        Failed to issue the command. Status: " + Status );
                    continue;
                }

                Status = Device.Read(ReadBuff, out NoBytesRead);
                if (Status != Constants.ERROR_SUCCESS)
                {
                    InsertText(LineCount++, "     Failed to read the sample data. Status: " + Status);
                    continue;
                }

                SamplesTaken++;

                UpdateText(SampleLine, "                   Samples Taken: " + SamplesTaken);
                // Successful samples are inserted at LineCount without advancing it, so each
                // sample goes to the same line index; only error lines move that index down.
                InsertText(LineCount, "                 Signal Strength: " + ReadBuff[0] + " E " + ReadBuff[1]);

                // The 10 ms sleep spaces out requests, but only after a successful sample.
                System.Threading.Thread.Sleep(10);
            }

            // Reached only through cancellation, yet the status line reads complete and the method
            // returns TestCompleted, so TestThread sends the completion message rather than the
            // cancel one.
            UpdateText(CurrentLine, "                      Test complete");
            Device.UnhookDevice();
            return Test.TestCompleted;
        }

        /// <summary>
        /// Same polling loop and screen layout as ReadRcvSigStrength, differing in the request byte
        /// and in how the 2-byte reply is shown.
        /// </summary>
        public int ReadSquelchAverage(ref USBDevice Device, ref AutoResetEvent CancelEvent)
        {
            ClearScreen();

            int Status;
            int LineCount = 0;
            int SampleLine = 0;
            int FailedLine = 0;
            int CurrentLine = 0;
            int SamplesTaken = 0;

            InsertText(LineCount++, "");
            InsertText(LineCount++, "");
            InsertText(LineCount++, "              *** Read Squelch Average ***");
            InsertText(LineCount++, "");
            InsertText(LineCount++, "");
            SampleLine = LineCount;
            InsertText(SampleLine, "                   Samples Taken: ");
            FailedLine = SampleLine + 1;
            InsertText(FailedLine, "");
            CurrentLine = FailedLine + 1;
            InsertText(CurrentLine, "");
            LineCount = CurrentLine;
            InsertText(LineCount++, "");
            InsertText(LineCount, "");

            Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                UpdateText(FailedLine, "        Failed to hook the device. Status: " + Status);
                UpdateText(CurrentLine, "                    Test failed");
                return Test.TestCompleted;
            }

            int NoBytesWritten;

            int NoBytesRead;

            byte[] WriteBuff = new byte[1];
            WriteBuff[0] = 253;

            byte[] ReadBuff = new byte[2];

            bool Stop;

            while (true)
            {
                Stop = CancelEvent.WaitOne(new TimeSpan(0, 0, 0), false);
                if (Stop == true)
                    break;

                Status = Device.IOCTLOut(WriteBuff, out NoBytesWritten);
                if (Status != Constants.ERROR_SUCCESS)
                {
                    InsertText(LineCount++, "        Failed to issue the command. Status: " + Status);
                    continue;
                }

                Status = Device.Read(ReadBuff, out NoBytesRead);
                if (Status != Constants.ERROR_SUCCESS)
                {
                    InsertText(LineCount++, "     Failed to read the sample data. Status: " + Status);
                    continue;
                }

                SamplesTaken++;

                UpdateText(SampleLine, "                   Samples Taken: " + SamplesTaken);
                // The two bytes are shown as one hex number, the first unpadded and the second
                // padded to two digits: 0x01 and 0x0A print as 0x10A, while 0x00 and 0x05 print as
                // 0x005.
                InsertText(LineCount, "                 Avg Squelch Value: 0x" + ReadBuff[0].ToString("X") + ReadBuff[1].ToString("X2"));

                System.Threading.Thread.Sleep(10);
            }

            UpdateText(CurrentLine, "                      Test complete");
            Device.UnhookDevice();
            return Test.TestCompleted;
        }

        /// <summary>
        /// Same polling loop and layout as ReadRcvSigStrength, with a 2-byte request and a 1-byte
        /// reply shown in hex.
        /// </summary>
        public int ReadADValues(ref USBDevice Device, ref AutoResetEvent CancelEvent)
        {
            ClearScreen();

            int Status;
            int LineCount = 0;
            int SampleLine = 0;
            int FailedLine = 0;
            int CurrentLine = 0;
            int SamplesTaken = 0;

            InsertText(LineCount++, "");
            InsertText(LineCount++, "");
            InsertText(LineCount++, "                *** Read A/D Values ***");
            InsertText(LineCount++, "");
            InsertText(LineCount++, "");
            SampleLine = LineCount;
            InsertText(SampleLine, "                    Samples Taken: ");
            FailedLine = SampleLine + 1;
            InsertText(FailedLine, "");
            CurrentLine = FailedLine + 1;
            InsertText(CurrentLine, "");
            LineCount = CurrentLine;
            InsertText(LineCount++, "");
            InsertText(LineCount, "");

            Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                UpdateText(FailedLine, "        Failed to hook the device. Status: " + Status);
                UpdateText(CurrentLine, "                    Test failed");
                return Test.TestCompleted;
            }

            int NoBytesWritten;

            int NoBytesRead;

            byte[] WriteBuff = new byte[2];
            WriteBuff[0] = 250;
            WriteBuff[1] = 4;

            byte[] ReadBuff = new byte[1];

            bool Stop;

            while (true)
            {
                Stop = CancelEvent.WaitOne(new TimeSpan(0, 0, 0), false);
                if (Stop == true)
                    break;

                Status = Device.IOCTLOut(WriteBuff, out NoBytesWritten);
                if (Status != Constants.ERROR_SUCCESS)
                {
                    InsertText(LineCount++, "        Failed to issue the command. Status: " + Status);
                    continue;
                }

                Status = Device.Read(ReadBuff, out NoBytesRead);
                if (Status != Constants.ERROR_SUCCESS)
                {
                    InsertText(LineCount++, "     Failed to read the sample data. Status: " + Status);
                    continue;
                }

                SamplesTaken++;

                UpdateText(SampleLine, "                    Samples Taken: " + SamplesTaken);
                InsertText(LineCount, "                      A/D Value: 0x" + ReadBuff[0].ToString("X"));

                System.Threading.Thread.Sleep(10);
            }

            UpdateText(CurrentLine, "                      Test complete");
            Device.UnhookDevice();
            return Test.TestCompleted;
        }

        /// <summary>
        /// Unlike the other polling tests, it sends its command only once, after showing
        /// m_AnalogRcvDlg, and then keeps reading 2-byte replies until cancelled. Each reply is
        /// shown as an error count.
        /// </summary>
        public int SetRcvErrorRateMode(ref USBDevice Device, ref AutoResetEvent CancelEvent)
        {
            ClearScreen();

            int Status;
            int LineCount = 0;
            int SampleLine = 0;
            int FailedLine = 0;
            int CurrentLine = 0;
            int SamplesTaken = 0;

            InsertText(LineCount++, "");
            InsertText(LineCount++, "");
            InsertText(LineCount++, "            *** Receive Error Rate Mode ***");
            InsertText(LineCount++, "");
            InsertText(LineCount++, "");
            SampleLine = LineCount;
            InsertText(SampleLine, "                Samples Taken: ");
            FailedLine = SampleLine + 1;
            InsertText(FailedLine, "");
            CurrentLine = FailedLine + 1;
            InsertText(CurrentLine, "");
            LineCount = CurrentLine;
            InsertText(LineCount++, "");
            InsertText(LineCount, "");

            UInt16 FrequencyCode;
            byte BandWidthCode;

            // show the parameters dialog
            DialogResult dlgRes = m_AnalogRcvDlg.ShowDialog();
            if (dlgRes == DialogResult.Cancel)
            {
                // The layout is already drawn at this point, so a cancel rewrites the status line
                // instead of appending text.
                UpdateText(CurrentLine, "              Operation cancelled by user");
                return Test.TestCanceled;
            }

            FrequencyCode = m_AnalogRcvDlg.m_Frequency;
            BandWidthCode = m_AnalogRcvDlg.m_BandWidth;

            Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                UpdateText(FailedLine, "        Failed to hook the device. Status: " + Status);
                UpdateText(CurrentLine, "                    Test failed");
                return Test.TestCompleted;
            }

            int NoBytesRead;

            byte[] ReadBuff = new byte[2];

            int NoBytesWritten;

            byte[] WriteBuff = new byte[4];
            WriteBuff[0] = 254;
            WriteBuff[1] = BandWidthCode;
            WriteBuff[2] = (byte) (FrequencyCode >> 8);
            WriteBuff[3] = (byte) (FrequencyCode & 0x00FF);
            // A failed command ends the test before any read is attempted, with the device
            // unhooked.
            Status = Device.IOCTLOut(WriteBuff, out NoBytesWritten);
            if (Status != Constants.ERROR_SUCCESS)
            {
                UpdateText(FailedLine, "      Failed to issue the command. Status: " + Status);
                UpdateText(CurrentLine, "              Test failed");
                Device.UnhookDevice();
                return Test.TestCompleted;
            }

            bool Stop;

            int ErrorCountValue;

            while (true)
            {
                Stop = CancelEvent.WaitOne(new TimeSpan(0, 0, 0), false);
                if (Stop == true)
                    break;

                // Read failures do not stop the loop; the failure is logged on a new line and the
                // next pass reads again.
                Status = Device.Read(ReadBuff, out NoBytesRead);
                if (Status != Constants.ERROR_SUCCESS)
                {
                    InsertText(LineCount++, "     Failed to read the sample data. Status: " + Status);
                    continue;
                }

                SamplesTaken++;

                UpdateText(SampleLine, "                Samples Taken: " + SamplesTaken);

                // The count takes the low 4 bits of byte 0 shifted left by 7 and adds byte 1: 0x12
                // and 0x05 give (0x2 << 7) + 5 = 261, shown as 0x105. Byte 1 is added rather than
                // OR-ed, so a value above 0x7F carries into the bits taken from byte 0.
                ErrorCountValue = ((ReadBuff[0] & 0x0F) << 7);
                ErrorCountValue += ReadBuff[1];

                InsertText(LineCount, "                Error Count: 0x" + ErrorCountValue.ToString("X"));

                System.Threading.Thread.Sleep(10);
            }

            UpdateText(CurrentLine, "                      Test complete");
            Device.UnhookDevice();
            return Test.TestCompleted;
        }

        /// <summary>
        /// Builds the catalogue, stores the window handle, and creates the unsignalled cancel event
        /// and the five dialogs. Any exception is shown through Msg.DisplayException and not
        /// rethrown, so the object can be returned with the fields after the failing step still
        /// null.
        /// </summary>
        public Test(IntPtr hWnd)
        {
            try
            {
                // create the test list
                m_TestList = new List<TestItem>();

                // Only the sixteen entries added below can be run by name. ResetDeviceIndex has a
                // case in ExecuteSyncTest but no entry here.
                TestItem dfItem = new TestItem();
                dfItem.TestIndex = Test.DownloadFirmwareIndex;
                // Callers must pass these names exactly as written, because GetTestByName compares
                // them with a case-sensitive equality test.
                dfItem.TestName = "Download Firmware";
                dfItem.TestType = Test.AsyncTest;
                m_TestList.Add(dfItem);

                TestItem ufItem = new TestItem();
                ufItem.TestIndex = Test.UploadFirmwareIndex;
                ufItem.TestName = "Upload Firmware";
                ufItem.TestType = Test.AsyncTest;
                m_TestList.Add(ufItem);

                TestItem rrpItem = new TestItem();
                rrpItem.TestIndex = Test.ReadRadioParmsIndex;
                rrpItem.TestName = "Read Radio Parameters";
                rrpItem.TestType = Test.SyncTest;
                m_TestList.Add(rrpItem);

                TestItem rcsItem = new TestItem();
                rcsItem.TestIndex = Test.ReadCoreSWDateIndex;
                rcsItem.TestName = "Read Core SW Data";
                rcsItem.TestType = Test.SyncTest;
                m_TestList.Add(rcsItem);

                TestItem rdsItem = new TestItem();
                rdsItem.TestIndex = Test.ReadDSPSWDateIndex;
                rdsItem.TestName = "Read DSP SW Date";
                rdsItem.TestType = Test.SyncTest;
                m_TestList.Add(rdsItem);

                TestItem rfcItem = new TestItem();
                rfcItem.TestIndex = Test.ReadFIPSCOMDateIndex;
                rfcItem.TestName = "Read FIPSCOM Date";
                rfcItem.TestType = Test.SyncTest;
                m_TestList.Add(rfcItem);

                TestItem tuneItem = new TestItem();
                tuneItem.TestIndex = Test.TuneIFIndex;
                tuneItem.TestName = "Tune IF";
                tuneItem.TestType = Test.SyncTest;
                m_TestList.Add(tuneItem);

                TestItem rssItem = new TestItem();
                rssItem.TestIndex = Test.ReadRcvSigStrengthIndex;
                rssItem.TestName = "Read Rcv Signal Strength";
                rssItem.TestType = Test.AsyncTest;
                m_TestList.Add(rssItem);

                TestItem rsaItem = new TestItem();
                rsaItem.TestIndex = Test.ReadSquelchAveIndex;
                rsaItem.TestName = "Read Squelch Average";
                rsaItem.TestType = Test.AsyncTest;
                m_TestList.Add(rsaItem);

                TestItem xmitItem = new TestItem();
                xmitItem.TestIndex = Test.TransmitIndex;
                xmitItem.TestName = "Transmit";
                xmitItem.TestType = Test.SyncTest;
                m_TestList.Add(xmitItem);

                TestItem dekeyItem = new TestItem();
                dekeyItem.TestIndex = Test.DekeyIndex;
                dekeyItem.TestName = "Dekey";
                dekeyItem.TestType = Test.SyncTest;
                m_TestList.Add(dekeyItem);

                TestItem dacItem = new TestItem();
                dacItem.TestIndex = Test.SetDACIndex;
                dacItem.TestName = "Set DAC Value";
                dacItem.TestType = Test.SyncTest;
                m_TestList.Add(dacItem);

                TestItem radItem = new TestItem();
                radItem.TestIndex = Test.ReadADIndex;
                radItem.TestName = "Read A/D Value";
                radItem.TestType = Test.AsyncTest;
                m_TestList.Add(radItem);

                TestItem enaItem = new TestItem();
                enaItem.TestIndex = Test.EnableAnalogIndex;
                enaItem.TestName = "Enable Analog Receive Path";
                enaItem.TestType = Test.SyncTest;
                m_TestList.Add(enaItem);

                TestItem rerItem = new TestItem();
                rerItem.TestIndex = Test.SetRcvErrorRateModeIndex;
                rerItem.TestName = "Receive Error Rate Mode";
                rerItem.TestType = Test.AsyncTest;
                m_TestList.Add(rerItem);

                TestItem gtpItem = new TestItem();
                gtpItem.TestIndex = Test.GenerateTestPatternIndex;
                gtpItem.TestName = "Generate Test Pattern";
                gtpItem.TestType = Test.SyncTest;
                m_TestList.Add(gtpItem);

                m_hWnd = hWnd;
                // Created unsignalled, so the first async test does not see a cancel before
                // CancelTest is called.
                m_CancelEvent = new AutoResetEvent(false);

                m_ParmDlg = new EEPROMDlg();
                m_TransmitDlg = new TransmitDlg();
                m_DACDlg = new DACDlg();
                m_AnalogRcvDlg = new AnalogRcvDlg();
                m_TestPatternDlg = new TestPatternDlg();

            }
            catch (Exception except)
            {
                string ErrorStr = "Test::Test: Exception: " + except.Message + Environment.NewLine +
                                    "Method: " + except.TargetSite.Name;
                Msg.DisplayException(ErrorStr);
            }
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization. It
        /// disposes the dialogs on the finalizer thread, and any exception, including one from a
        /// dialog left null by a failed constructor, is caught and shown.
        /// </summary>
        ~Test()
        {
            try
            {
                m_TestList.Clear();

                m_ParmDlg.Dispose();
                m_TransmitDlg.Dispose();
                m_DACDlg.Dispose();
                m_AnalogRcvDlg.Dispose();
                m_TestPatternDlg.Dispose();
            }
            catch (Exception except)
            {
                string ErrorStr = "Test::~Test: Exception: " + except.Message + Environment.NewLine +
                                    "Method: " + except.TargetSite.Name;
                Msg.DisplayException(ErrorStr);
            }
        }

        /// <summary>
        /// Form1 calls this on the window's thread when it is disposed, so the dialogs are not
        /// left for the finalizer, which runs after the window toolkit has shut down.
        /// </summary>
        public void Dispose()
        {
            // Unlike the finalizer, this does not clear m_TestList, and neither one touches
            // m_CancelEvent.
            m_ParmDlg.Dispose();
            m_TransmitDlg.Dispose();
            m_DACDlg.Dispose();
            m_AnalogRcvDlg.Dispose();
            m_TestPatternDlg.Dispose();
            // Suppressing finalization after the dialogs are disposed keeps ~Test from disposing
            // them a second time on the finalizer thread.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Looks the name up, then either runs the test inline and returns its code, or starts a
        /// worker and returns TestStarted. In the worker case the real outcome arrives later as the
        /// window message sent by TestThread. Returns TestNotFound for an unknown name and -1 for
        /// an entry with any other TestType.
        /// </summary>
        public int ExecuteTest(string TestName, ref USBDevice Device)
        {           
            // find the test
            Boolean Res;
            TestItem TestCase;
            int Status;

            Res = GetTestByName(TestName, out TestCase);
            if (Res != true)
            {
                return Test.TestNotFound;
            }

            // Sync tests may show modal dialogs, so this call does not return until the user
            // closes them and the device exchange finishes.
            if (TestCase.TestType == Test.SyncTest)
            {
                Status = ExecuteSyncTest(ref TestCase, ref Device);
                return Status;
            }
            else if (TestCase.TestType == Test.AsyncTest)
            {             
                // execute thread
                ThreadContext Context = new ThreadContext();

                Context.USBDDevice = Device;
                Context.CurrentTest = TestCase;
                Context.CancelEvent = m_CancelEvent;
             
                // Nothing here waits for an earlier worker or checks that one is running;
                // m_TestThread is simply replaced.
                m_TestThread = new Thread(TestThread);
                m_TestThread.Start(Context);
                return Test.TestStarted;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Signals the shared event so the running worker stops at its next poll. The method
        /// returns at once without joining the thread, and the worker reports the end through its
        /// own window message.
        /// </summary>
        public void CancelTest()
        {
            // set the cancel event
            m_CancelEvent.Set();

            string ErrorStr = "Test::CancelTest: wait for thread to terminate"; 
            Msg.DisplayErrorMessage(ErrorStr);
        }

        // this method executes an synchronous test
        private int ExecuteSyncTest(ref TestItem TestItem, ref USBDevice Device)
        {
            // Stays 0 when TestIndex has no case below, and ExecuteTest passes that 0 straight
            // back to its caller.
            int TestStatus = 0; 

            switch (TestItem.TestIndex)
            {
                // This case also shows Device.m_DeviceName through Msg.DisplayErrorMessage before
                // resetting.
                case Test.ResetDeviceIndex:
                    {
                        string ErrorStr = "Test::ExecuteSyncTest (ResetDevice): Resetting device: " + Device.m_DeviceName; 
                        Msg.DisplayErrorMessage(ErrorStr);
                        TestStatus = ResetDevice(ref Device);
                    }
                    break;
                case Test.ReadRadioParmsIndex:
                    TestStatus = ReadRadioParms(ref Device);
                    break;
                case Test.ReadCoreSWDateIndex:
                    TestStatus = ReadCoreSWDate(ref Device);
                    break;
                case Test.ReadDSPSWDateIndex:
                    TestStatus = ReadDSPSWDate(ref Device);
                    break;
                case Test.ReadFIPSCOMDateIndex:
                    TestStatus = ReadFIPSCOMSWDate(ref Device);
                    break;
                case Test.TuneIFIndex:
                    TestStatus = TuneIF(ref Device);
                    break;
                case Test.TransmitIndex:
                    TestStatus = Transmit(ref Device);
                    break;
                case Test.DekeyIndex:
                    TestStatus = DekeyTransmitter(ref Device);
                    break;
                case Test.SetDACIndex:
                    TestStatus = SetDACValue(ref Device);
                    break;
                case Test.EnableAnalogIndex:
                    TestStatus = EnableAnalogRcvPath(ref Device);
                    break;
                case Test.GenerateTestPatternIndex:
                    TestStatus = GenerateTestPattern(ref Device);
                    break;
            }

            return TestStatus;
        }

        // execute the test
        private void TestThread(Object ThreadData)
        {          
            // Worker entry point. Status stays 0 for an index with no case, which falls through to
            // the invalid-state branch below.
            int Status = 0; 
            string ErrorStr;

            try
            {
                // Unboxes a copy of the context; the ref arguments below refer to this copy's
                // fields, which the test method then uses for its device and cancel polling.
                ThreadContext Context = (ThreadContext) ThreadData;

                switch (Context.CurrentTest.TestIndex)
                {
                    case Test.UploadFirmwareIndex:
                        Status = UploadEEProm(ref Context.USBDDevice, ref Context.CancelEvent);
                        break;
                    case Test.DownloadFirmwareIndex:
                        Status = DownloadEEProm(ref Context.USBDDevice, ref Context.CancelEvent);
                        break;
                    case Test.ReadRcvSigStrengthIndex:
                        Status = ReadRcvSigStrength(ref Context.USBDDevice, ref Context.CancelEvent);
                        break;
                    case Test.ReadSquelchAveIndex:
                        Status = ReadSquelchAverage(ref Context.USBDDevice, ref Context.CancelEvent);
                        break;
                    case Test.ReadADIndex:
                        Status = ReadADValues(ref Context.USBDDevice, ref Context.CancelEvent);
                        break;
                    case Test.SetRcvErrorRateModeIndex:
                        Status = SetRcvErrorRateMode(ref Context.USBDDevice, ref Context.CancelEvent);
                        break;
                }

                // The outcome goes back to the window as a message: TestCompleted and TestCanceled
                // each have one. Any other status is shown as an error and no message is sent, so
                // in that case the window is not told the test ended.
                if (Status == Test.TestCompleted)
                {
                    // SendMessage blocks this worker until the window handles the message, so the
                    // thread ends only after the window has processed it.
                    SendMessage(m_hWnd, WndMsg.WM_USER_MSG_TEST_COMPLETE, 0, IntPtr.Zero );
                }
                else if (Status == Test.TestCanceled)
                {
                    SendMessage(m_hWnd, WndMsg.WM_USER_MSG_TEST_CANCELED, 0, IntPtr.Zero);
                }
                else
                {
                    ErrorStr = "Test::TestThread: Invalid test state. State: " + Status;
                    Msg.DisplayErrorMessage(ErrorStr);
                }
            }
            catch (Exception except)
            {
                // An exception from any test ends the worker here; it is shown, but no completion
                // or cancel message is sent to the window.
                ErrorStr = "Test: TestThread: Exception: " + except.Message + Environment.NewLine + 
                    "Method: " + except.TargetSite.Name;
                Msg.DisplayException(ErrorStr);
            }
        }

        // convert the ASCII string to Binary
        public static bool ASCIIToHex(string strText, out UInt16 HexValue)
        {
            // Parses hex digits left to right, multiplying the total by 16 before OR-ing in each
            // new digit: "1A" gives 1, then 1 × 16 | 10 = 26 (0x1A). An empty string returns true
            // with 0. Any non-hex character, including the x of a "0x" prefix, returns false at
            // once with the partial value left in HexValue.
            HexValue = 0;

            char ch;
            UInt16 wVal;

            for (int i = 0; i < strText.Length; i++ )
            {
                ch = strText[i];   // Current hex char
                wVal = ch;   // Value to add
                         
                if (0x30 <= wVal && wVal <= 0x39)
                {
                    // 0 - 9
                    wVal -= 0x30;
                }
                else if (0x61 <= wVal && wVal <= 0x66)
                {
                    // a - f
                    wVal = (ushort) ((wVal - 0x61) + 10); 
                }
                else if (0x41 <= wVal && wVal <= 0x46)
                {
                    // A - F
                    wVal = (ushort) ((wVal - 0x41) + 10);
                }
                else
                {
                    return false;
                }

                // Skipping the multiply on the first digit does not change the result, since
                // HexValue is still 0. OR acts as addition because the multiplied total always has
                // its low 4 bits clear.
                if (i > 0)
                {
                    // In an unchecked context the ushort cast keeps only the low 16 bits, so
                    // digits beyond the fourth push earlier ones out: "12345" yields 0x2345.
                    HexValue = (ushort) (HexValue * 16);
                }

                HexValue = (ushort) (HexValue | wVal);
            }

            return true;
        } 
             
        /// <summary>
        /// Linear search of m_TestList by exact name; the first match wins. On no match, or on an
        /// exception, it shows a message and returns false with the zeroed item set at the top.
        /// </summary>
        private Boolean GetTestByName(string TestName, out TestItem SelectedTestItem)
        {
            // Every field of the out struct is assigned before the try, which meets definite
            // assignment on every return path, including the catch.
            SelectedTestItem.TestIndex = 0;
            SelectedTestItem.TestName = string.Empty;
            SelectedTestItem.TestType = 0;

            try
            {
                int Count = m_TestList.Count;
                TestItem CurrentTestCase;

                // find the test by name and return the test index
                for (int i = 0; i < Count; i++)
                {
                    CurrentTestCase = m_TestList[i];
                    if (CurrentTestCase.TestName == TestName)
                    {
                        SelectedTestItem = CurrentTestCase;
                        return true;
                    }
                }

                string ErrorStr = "Test::GetTestByName: Test not found: " + TestName; 
                Msg.DisplayErrorMessage(ErrorStr);
                return false;

            }
            catch (Exception except)
            {
                string ErrorStr = "Test::GetTestByName: Exception: " + except.Message + Environment.NewLine +
                                    "Method: " + except.TargetSite.Name;
                Msg.DisplayException(ErrorStr);
                return false;
            }
        }

        /// <summary>
        /// Formats a byte as "0x" plus two hex digits, adding the missing leading zero by hand: 5
        /// gives "0x05" and 171 gives "0xAB".
        /// </summary>
        private void ConvertHexTo2CharAscii(byte HexValue, ref string HexToAsciiString)
        {
            if (HexValue < 16)
            {
                HexToAsciiString = "0x0" + HexValue.ToString("X");
            }
            else 
            {
                HexToAsciiString = "0x" + HexValue.ToString("X");
            }
        }

        /// <summary>
        /// Pads to four hex digits with no prefix: 10 gives "000A", 171 gives "00AB" and 4095 gives
        /// "0FFF". Values of 4096 and up are printed unpadded, so 65536 gives "10000". A negative
        /// value passes the first test and gets "000" before its eight-digit two's-complement form.
        /// </summary>
        private void ConvertHexTo4CharAscii(int HexValue, ref string HexToAsciiString)
        {

            if (HexValue < 16)
            {
                HexToAsciiString = "000" + HexValue.ToString("X");
                return;
            }
           
            if (HexValue < 256)
            {
                HexToAsciiString = "00" + HexValue.ToString("X");
                return;
            }
            
            if (HexValue < 4096)
            {
                HexToAsciiString = "0" + HexValue.ToString("X");
                return;
            }

            HexToAsciiString = HexValue.ToString("X");
        }
        /// <summary>
        /// Sends the string to the window to be appended. A nonzero return from the window
        /// procedure is reported as failure, so the handler must return 0 on success. Failures and
        /// exceptions are shown and then swallowed, so the calling test carries on, and the same
        /// holds for the three helpers below.
        /// </summary>
        private void AppendText(string OutMsg)
        {
            int Status;
            string ErrorStr;

            try
            {
                Status = SendMessage(m_hWnd, WndMsg.WM_USER_MSG_APPEND_TEXT, 0, OutMsg);
                if (Status != 0)
                {
                    ErrorStr = "Test::AppendText: Failed to send message. Status: " + Status;
                    Msg.DisplayErrorMessage(ErrorStr);
                }
            }
            catch (Exception except)
            {
                ErrorStr = "Test::AppendText: Exception: " + except.Message +
                            Environment.NewLine + "Method: " + except.TargetSite.Name;
                Msg.DisplayException(ErrorStr);
            }
        }

        /// <summary>
        /// Passes the line index in wParam and the text in lParam. What an insert at an occupied
        /// index does to the lines after it is up to the window's handler.
        /// </summary>
        private void InsertText(int LineNumber, string OutMsg)
        {
            int Status;
            string ErrorStr;

            try
            {
                Status = SendMessage(m_hWnd, WndMsg.WM_USER_MSG_INSERT_TEXT, LineNumber, OutMsg);
                if (Status != 0)
                {
                    ErrorStr = "Test::InsertText: Failed to send message. Status: " + Status;
                    Msg.DisplayErrorMessage(ErrorStr);
                }
            }
            catch (Exception except)
            {
                ErrorStr = "Test::InsertText: Exception: " + except.Message +
                            Environment.NewLine + "Method: " + except.TargetSite.Name;
                Msg.DisplayException(ErrorStr);
            }
        }

        /// <summary>
        /// Same as InsertText but with the update message. The tests use it to rewrite a line
        /// already placed, such as the sample counters and status lines.
        /// </summary>
        private void UpdateText(int LineNumber, string OutMsg)
        {
            int Status;
            string ErrorStr;

            try
            {
                Status = SendMessage(m_hWnd, WndMsg.WM_USER_MSG_UPDATE_TEXT, LineNumber, OutMsg);
                if (Status != 0)
                {
                    ErrorStr = "Test::UpdateText: Failed to send message. Status: " + Status;
                    Msg.DisplayErrorMessage(ErrorStr);
                }
            }
            catch (Exception except)
            {
                ErrorStr = "Test::UpdateText: Exception: " + except.Message +
                            Environment.NewLine + "Method: " + except.TargetSite.Name;
                Msg.DisplayException(ErrorStr);
            }
        }

        /// <summary>
        /// Sends the clear message with a zero lParam. Tests call it before drawing so that their
        /// line indexes count from 0.
        /// </summary>
        private void ClearScreen()
        {
            try
            {
                int Status = SendMessage(m_hWnd, WndMsg.WM_USER_MSG_CLEAR_SCREEN, 0, System.IntPtr.Zero);
                if (Status != 0)
                {
                    string ErrorStr = "Test::ClearScreen: Failed to send message. Status: " + Status;
                    Msg.DisplayErrorMessage(ErrorStr);
                }
            }
            catch (Exception except)
            {
                string ErrorStr = "Test::ClearScreen: Exception: " + except.Message +
                            Environment.NewLine + "Method: " + except.TargetSite.Name;
                Msg.DisplayException(ErrorStr);
            }
        }

        /// <summary>
        /// Reads NoBlocks consecutive 256-byte blocks from the dialog's start address, NoIterations
        /// times over. Each block is enabled with EnableReadBlock, then read into one shared buffer
        /// that the next read overwrites, so only failures are kept. Failures appear as numbered
        /// screen lines and through Msg.DisplayErrorMessage; a failed block is skipped but the
        /// address still advances.
        /// </summary>
        private int UploadEEProm(ref USBDevice Device, ref AutoResetEvent CancelEvent)
        {
            ClearScreen();
            int Status;

            // Pre-increment places the five header lines at indexes 0 to 4 and leaves LineCount at
            // 4 for the block counter below.
            int LineCount = 0;
            InsertText(LineCount, "");
            InsertText(++LineCount, "");
            InsertText(++LineCount, "             *** Begin Reading EEProm ***");
            InsertText(++LineCount, ""); 
            InsertText(++LineCount, ""); 

            int NoIterations;
            ushort StartBlockAdd;
            int NoBlocks;

            // Shown from the worker thread after the header is drawn. Any result other than OK
            // ends the test as canceled before the device is hooked.
            DialogResult dlgRes = m_ParmDlg.ShowDialog();
            if (dlgRes == DialogResult.OK)
            {
                NoIterations = m_ParmDlg.m_NoIterations;
                StartBlockAdd = m_ParmDlg.m_StartBlockAddress;
                NoBlocks = m_ParmDlg.m_NoBlocks;
            }
            else
            {
                InsertText(++LineCount, "                    Test canceled");
                return Test.TestCanceled;
            }

            byte[] EEPromBlockBuff = new byte[Test.EEPROMBlockSize];

            // read the EEPROM from the unit
            int BytesRead;

            bool Canceled;

            // Running number that prefixes each failure line, counted across all iterations.
            int ErrorNo = 1;

            int IterationLineNumber = LineCount;
            int BlockLineNumber = LineCount;
            InsertText(BlockLineNumber,     "              Reading block: " + 0 + " of " + NoBlocks);
            InsertText(++IterationLineNumber, "              Read iteration: " + 0 + " of " + NoIterations);
            int ErrorCountLineNumber = IterationLineNumber + 1; 
            InsertText(ErrorCountLineNumber, "");
            int EErrorHeadLineNumber = ErrorCountLineNumber + 1;
            InsertText(++EErrorHeadLineNumber, "");
            InsertText(++EErrorHeadLineNumber, "");

            Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                InsertText(++EErrorHeadLineNumber, "         Failed to hook the device. Status: " + Status);                
                UpdateText(ErrorCountLineNumber, "                   Test failed");
                return Test.TestCompleted;
            }

            int IterationIndex;
            int BlockIndex;
            for (IterationIndex = 0; IterationIndex < NoIterations; IterationIndex++)
            {
                UpdateText(IterationLineNumber, "              Read iteration: " + (IterationIndex + 1) + " of " + NoIterations);
                // Each pass restarts at the dialog's address and steps by 256 per block, whether
                // or not the block succeeded: with start 0x0200 and 3 blocks it reads 0x0200,
                // 0x0300 and 0x0400.
                ushort BlockAdd = StartBlockAdd;

                for (BlockIndex = 0; BlockIndex < NoBlocks; BlockIndex++)
                {
                    UpdateText(BlockLineNumber, "              Reading block:  " + (BlockIndex + 1) + " of " + NoBlocks);

                    // Cancel is polled once per block, before any device call, so a cancel takes
                    // effect between blocks; the device is unhooked before TestCanceled is
                    // returned.
                    Canceled = CancelEvent.WaitOne(new TimeSpan(0, 0, 0), false);
                    if (Canceled == true)
                    {
                        string ErrorStr = "Test::UploadEEProm: Cancel event has been signaled";
                        Msg.DisplayErrorMessage(ErrorStr);                       
                        InsertText(ErrorCountLineNumber, "              The test has been canceled");
                        Device.UnhookDevice();
                        return Test.TestCanceled;
                    }

                    // EnableReadBlock has to come before each Read; if it fails, the Read for that
                    // block is skipped.
                    Status = Device.EnableReadBlock(BlockAdd, 0);
                    if (Status != Constants.ERROR_SUCCESS)
                    {
                        string HexStr = BlockAdd.ToString("X");

                        string ErrorStr = ErrorNo++ + ".  Failed to enable block reads: 0x" + HexStr + ". Status: " + Status;
                        InsertText(EErrorHeadLineNumber++, ErrorStr);
                        Msg.DisplayErrorMessage(ErrorStr);

                        BlockAdd += Test.EEPROMBlockSize;
                        continue;
                    }

                    Status = Device.Read(EEPromBlockBuff, out BytesRead);
                    if (Status != Constants.ERROR_SUCCESS)
                    {
                        string HexStr = BlockAdd.ToString("X");

                        string ErrorStr = ErrorNo++ + ".  Failed to read block at add: 0x" + HexStr + ". Status: " + Status;
                        InsertText(EErrorHeadLineNumber++, ErrorStr);
                        Msg.DisplayErrorMessage(ErrorStr);
                        BlockAdd += Test.EEPROMBlockSize;
                        continue;
                    }

                    BlockAdd += Test.EEPROMBlockSize;
                }
            }

            UpdateText(ErrorCountLineNumber, "                    Test complete");
            // An unhook failure after the loops is only logged, and the test still returns
            // TestCompleted.
            Status = Device.UnhookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                InsertText(EErrorHeadLineNumber++, "  Failed to unhook the device. Status: " + Status);
            }

            return Test.TestCompleted;

        }

        /// <summary>
        /// Rewrites a range of EEPROM blocks with their own current contents, NoIterations times.
        /// The whole range is first read into ExsitingEEProm, and any read error ends the test
        /// before a single write. Each pass then enables and writes every block from that copy,
        /// logging write-phase failures and skipping the block.
        /// </summary>
        private int DownloadEEProm(ref USBDevice Device, ref AutoResetEvent CancelEvent)
        {
            int Status;
            int NoIterations;
            ushort StartBlockAdd;
            int NoBlocks;

            // Unlike UploadEEProm, the dialog is shown before the screen is cleared, and a cancel
            // returns TestCanceled without drawing anything.
            DialogResult dlgRes = m_ParmDlg.ShowDialog();
            if (dlgRes == DialogResult.OK)
            {
                NoIterations = m_ParmDlg.m_NoIterations;
                StartBlockAdd = m_ParmDlg.m_StartBlockAddress;
                NoBlocks = m_ParmDlg.m_NoBlocks;
            }
            else
            {
                return Test.TestCanceled;
            }

            ClearScreen();

            int LineCount = 0;
            InsertText(LineCount, "");
            InsertText(++LineCount, "");
            InsertText(++LineCount, "             *** Begin Writing EEProm ***");
            InsertText(++LineCount, "");
            InsertText(++LineCount, "");

            byte[] EEPromBlockBuff = new byte[Test.EEPROMBlockSize];

            int BytesWritten;

            bool Canceled;

            int BlockLineNumber = LineCount;
            int IterationLineNumber = LineCount;
            InsertText(BlockLineNumber,     "              Writing block: " + 0 + " of " + NoBlocks);
            InsertText(++IterationLineNumber, "              Write iteration: " + 0 + " of " + NoIterations);
            int FailureLineNum = IterationLineNumber + 1; 
            InsertText(FailureLineNum, "");
            int EErrorHeadLineNumber = FailureLineNum + 1;
            InsertText(++EErrorHeadLineNumber, "");
            InsertText(++EErrorHeadLineNumber, "");

            Status = Device.HookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                InsertText(++EErrorHeadLineNumber, "         Failed to hook the device. Status: " + Status);  
                UpdateText(FailureLineNum, "         Test failed");
                return Test.TestCompleted;
            }

            // read the existing eeporm and gradually overwrite it 
            byte[] ExsitingEEProm = new byte[NoBlocks * Test.EEPROMBlockSize];
            byte[] TmpBlockForRead = new byte[Test.EEPROMBlockSize];
            ushort BlockAdd = StartBlockAdd;

            int BlockIndex;
            int MemPos;
            for (BlockIndex = 0; BlockIndex < NoBlocks; BlockIndex++)
            {
                // Any failure while reading the existing contents unhooks the device and returns
                // TestCompleted, with "Test failed" on the status line, before anything is
                // written.
                Status = Device.EnableReadBlock(BlockAdd, 0);
                if (Status != Constants.ERROR_SUCCESS)
                {
                    string BlockAddStr = BlockAdd.ToString("X");
                    InsertText(EErrorHeadLineNumber++, "  Failed to enable block reads: 0x" + BlockAddStr + ". Status: " + Status);
                    UpdateText(FailureLineNum, "                    Test failed");
                    Device.UnhookDevice();
                    return Test.TestCompleted;
                }

                Status = Device.Read(TmpBlockForRead, out BytesWritten);
                if (Status != Constants.ERROR_SUCCESS)
                {
                    string  BlockAddStr = BlockAdd.ToString("X");
                    InsertText(EErrorHeadLineNumber++, "  Failed to read block at address: 0x" + BlockAddStr + ". Status: " + Status);
                    UpdateText(FailureLineNum, "                    Test failed");
                    Device.UnhookDevice();
                    return Test.TestCompleted;
                }

                // established where the block of data will go in the final memory result
                TmpBlockForRead.CopyTo(ExsitingEEProm, BlockIndex * Test.EEPROMBlockSize);

                BlockAdd += Test.EEPROMBlockSize;
            }

            int IterationIndex;
            for (IterationIndex = 0; IterationIndex < NoIterations; IterationIndex++)
            {
                UpdateText(IterationLineNumber, "              Write iteration: " + (IterationIndex + 1) + " of " + NoIterations);
                // Each write pass restarts from the dialog's address, matching the offsets used
                // when the copy was filled, so block i is written back to the address it was read
                // from.
                BlockAdd = StartBlockAdd;

                for (BlockIndex = 0; BlockIndex < NoBlocks; BlockIndex++)
                {
                    UpdateText(BlockLineNumber, "              Writing block:  " + (BlockIndex + 1) + " of " + NoBlocks);

                    Canceled = CancelEvent.WaitOne(new TimeSpan(0, 0, 0), false);
                    if (Canceled == true)
                    {
                        string ErrorStr = "Test::DownloadEEProm: Cancel event has been signaled";
                        Msg.DisplayErrorMessage(ErrorStr);
                        InsertText(FailureLineNum, "              The test has been canceled");
                        Device.UnhookDevice();
                        return Test.TestCanceled;
                    }

                    // EnableWriteBlock has to come before each Write. If it fails, the block is
                    // skipped but the address still advances, so later blocks stay matched to
                    // their offsets in the copy.
                    Status = Device.EnableWriteBlock(BlockAdd, 0);
                    if (Status != Constants.ERROR_SUCCESS)
                    {
                        string BlockAddStr = BlockAdd.ToString("X");
                        InsertText(EErrorHeadLineNumber++, "  Failed to enable block writes: 0x" + BlockAddStr + ". Status: " + Status);
                        BlockAdd += Test.EEPROMBlockSize;
                        continue;
                    }
                    
                    // insert the block of data into the new ee prom output buffer
                    MemPos = BlockIndex * Test.EEPROMBlockSize;
                    int TempInc = 0;
                    while (TempInc < Test.EEPROMBlockSize)
                    {
                        EEPromBlockBuff[TempInc] = ExsitingEEProm[MemPos];
                        MemPos++;
                        TempInc++;
                    }

                    // A failed write is logged and that block is skipped; the remaining blocks and
                    // passes continue.
                    Status = Device.Write(EEPromBlockBuff, out BytesWritten);
                    if (Status != Constants.ERROR_SUCCESS)
                    {
                        string BlockAddStr = BlockAdd.ToString("X");
                        InsertText(EErrorHeadLineNumber++, "  Failed to write block at address: 0x" + BlockAddStr + ". Status: " + Status);
                        BlockAdd += Test.EEPROMBlockSize;
                        continue;
                    }

                    BlockAdd += Test.EEPROMBlockSize;
                }
            }

            UpdateText(FailureLineNum, "                    Test complete");
            // As in UploadEEProm, an unhook failure is only logged and the result is still
            // TestCompleted.
            Status = Device.UnhookDevice();
            if (Status != Constants.ERROR_SUCCESS)
            {
                InsertText(EErrorHeadLineNumber++, "  Failed to unhook the device. Status: " + Status);
            }

            return Test.TestCompleted;
        }
    }
}
