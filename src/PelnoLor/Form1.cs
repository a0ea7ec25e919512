using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PelnoLor
{
    /// <summary>
    /// Main window. It owns the device list, the current selection and the running test. Test
    /// output arrives as window messages handled in WndProc, so list box changes happen on the
    /// window's thread.
    /// </summary>
    public class Form1 : Form
    {
        // Windows messages
        public const int WM_DESTROY = 0x0002;
        public const int WM_DEVICECHANGE = 0x0219;

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.Button stopButton;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ListBox ListBox;

        private DevList m_DeviceList;
        private USBDevice m_SelectedDevice;
        private Guid m_MELRORIAUsbGuid;
        private IntPtr m_hInterfaceNotify;
        /// <summary>
        /// True from a successful ExecuteTest until Stop, shutdown, or a canceled or complete
        /// message. While true, the Tests, Reset and Preinstall menus refuse to act.
        /// </summary>
        private bool m_TestInProgress;
        private Test m_Test;
        private string m_SelectedTest;

        private ToolStripDropDownButton m_DeviceDropDownButton;
        private ToolStripDropDownButton m_TestsDropDownButton;
        private ToolStripDropDownButton m_UtilitiesDropDownButton;
        private ToolStripDropDownButton m_HelpDropDownButton;


        public Form1()
        {
            InitializeComponent();

            // Reading Handle forces the window handle to be created here, after
            // InitializeComponent, so Test is given a real window handle.
            m_Test = new Test(this.Handle);
            m_TestInProgress = false; 

            m_DeviceList = new DevList();
            // The interface GUID is shared by notification registration and the initial scan in
            // Form1_Load. Both must use the same value, or plug events and the startup list would
            // cover different devices.
            m_MELRORIAUsbGuid = new Guid(0x87C4297C, 0x0396, 0x4918, 0x88, 0xEF, 0x1D, 0xD1, 0x68, 0x85, 0xEC, 0xE2);
            m_SelectedDevice = null;

            this.m_DeviceDropDownButton = new ToolStripDropDownButton();
            this.m_TestsDropDownButton = new ToolStripDropDownButton();
            this.m_HelpDropDownButton = new ToolStripDropDownButton();
            this.m_UtilitiesDropDownButton = new ToolStripDropDownButton();
        }


        protected override void Dispose( bool disposing )
		{
            if( disposing && (components != null) )
			{
				components.Dispose();
			}
            if (disposing)
            {
                m_Test.Dispose();
            }

			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.stopButton = new System.Windows.Forms.Button();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.ListBox = new System.Windows.Forms.ListBox();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(419, 24);
            this.menuStrip.TabIndex = 0;
            this.menuStrip.Text = "menuStrip1";
            // 
            // stopButton
            // 
            this.stopButton.Enabled = false;
            this.stopButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.stopButton.Location = new System.Drawing.Point(183, 292);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(53, 23);
            this.stopButton.TabIndex = 2;
            this.stopButton.Text = "Stop";
            this.stopButton.UseVisualStyleBackColor = true;
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip.Location = new System.Drawing.Point(0, 330);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(419, 22);
            this.statusStrip.TabIndex = 3;
            this.statusStrip.Text = "Device Status: ";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(80, 17);
            this.toolStripStatusLabel1.Text = "Device Status: ";
            // 
            // ListBox
            // 
            this.ListBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ListBox.FormattingEnabled = true;
            this.ListBox.ItemHeight = 14;
            this.ListBox.Location = new System.Drawing.Point(12, 33);
            this.ListBox.Name = "ListBox";
            this.ListBox.ScrollAlwaysVisible = true;
            this.ListBox.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.ListBox.Size = new System.Drawing.Size(395, 242);
            this.ListBox.TabIndex = 4;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(419, 352);
            this.Controls.Add(this.ListBox);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.stopButton);
            this.Controls.Add(this.menuStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MainMenuStrip = this.menuStrip;
            this.Name = "Form1";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "MIREVEL Wireless Diagnostics";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        // Window callback
        // See http://msdn.microsoft.com/en-us/library/aa363480(VS.85).aspx for list of messages
        // and http://msdn.microsoft.com/en-us/library/aa363215.aspx for WM_DEVICECHANGE
        protected override void WndProc(ref Message m)
        {
            int iRslt = 0;
            int DeviceCount;            // Temp variable
            bool bRslt;
            string DeviceName;
            string ErrMsg;

            // WM_DEVICECHANGE
            if (m.Msg == WM_DEVICECHANGE)
            {
                // The count is taken before OnDeviceChange updates the list, so the before and
                // after counts below can detect the first arrival (0 to 1) and the last removal (1
                // to 0).
                DeviceCount = m_DeviceList.DeviceCount();
                DeviceNotify.OnDeviceChange(m.HWnd, m.LParam, m.WParam, ref m_DeviceList);

                // If a device was removed check to see if the selected device was removed
                if (m_SelectedDevice != null)
                {
                    // Because the device changed the previous state of the m_bPresent flag has been
                    // lost so we can't determine which device has been removed without checking all of the
                    // devices. Since we have the USB interface path to the currently selected device a
                    // lookup is done to check if the device still exists. If it doesn't then the device
                    // has been removed.
                    DeviceName = m_SelectedDevice.m_DeviceName;
                    // The out argument overwrites m_SelectedDevice with the lookup result, which
                    // is why the name is copied first. It is still needed for the messages below
                    // when the lookup fails.
                    bRslt = m_DeviceList.GetDeviceByName(DeviceName, out m_SelectedDevice);

                    if (bRslt == false)
                    {
                        // The selected device has been removed
                        ErrMsg = "Form1::WndProc: Selected device (" + DeviceName + ") removed from system";
                        Msg.DisplayErrorMessage(ErrMsg);

                        // Indicate the the device has been removed
                        updateDeviceStatus(DeviceName + " has been removed from the system.");
                    }
                }

                // If the first device is plugged in update the status bar
                if ((DeviceCount == 0) && (m_DeviceList.DeviceCount() > 0))
                    updateDeviceStatus("No device selected");

                // If last device removed update the status bar
                if ((DeviceCount > 0) && (m_DeviceList.DeviceCount() == 0))
                    updateDeviceStatus("No devices found");
            } 

            // WM_DESTROY message sent when application is exiting
            if (m.Msg == WM_DESTROY)
            {
                // Close any active handles.
                if (m_TestInProgress)
                {
                    // A running test is canceled before the notification handle is released.
                    m_Test.CancelTest();
                    m_TestInProgress = false;
                }

                // Close the HDEVNOTIFY handle
                if (m_hInterfaceNotify.ToInt64() != -1)
                {
                    // Only a handle other than -1 is unregistered. A nonzero return is reported,
                    // but shutdown continues.
                    iRslt = DeviceNotify.UnregisterNotification(m_hInterfaceNotify);
                    if (iRslt != Constants.ERROR_SUCCESS)
                    {
                        ErrMsg = "Form1::WndProc: Failed to unregister for device notification. Status: " + iRslt;
                        Msg.DisplayErrorMessage(ErrMsg);
                    }
                }
            }

            // WM_USER_MSG_APPEND_TEXT
            if (m.Msg == WndMsg.WM_USER_MSG_APPEND_TEXT)
            {
                string item;
                
                // LParam must point to a null-terminated string that stays valid until this
                // message is handled. The custom messages return without calling base.WndProc, so
                // they are consumed here.
                item = Marshal.PtrToStringAuto(m.LParam);
                ListBox.Items.Add(item);
                return;
            }

            // WM_USER_MSG_INSERT_TEXT
            if (m.Msg == WndMsg.WM_USER_MSG_INSERT_TEXT)
            {
                string item;
                Int32 index;

                item = Marshal.PtrToStringAuto(m.LParam);
                index = m.WParam.ToInt32();
                // WParam is the position. It must be from 0 to Items.Count, otherwise Insert
                // throws.
                ListBox.Items.Insert(index, item);
                return;
            }

            // WM_USER_MSG_UPDATE_TEXT
            if (m.Msg == WndMsg.WM_USER_MSG_UPDATE_TEXT)
            {
                string item;
                int index;

                item = Marshal.PtrToStringAuto(m.LParam);
                index = m.WParam.ToInt32();

                // Replace the current selected item with a new one
                ListBox.Items.RemoveAt(index);
                // Removing and then inserting at the same index keeps the line in place. The index
                // must name an existing item, otherwise RemoveAt throws.
                ListBox.Items.Insert(index, item);
                return;
            }

            // WM_USER_MSG_CLEAR_SCREEN
            if (m.Msg == WndMsg.WM_USER_MSG_CLEAR_SCREEN)
            {
                ListBox.Items.Clear();
                return;
            }

            // WM_USER_MSG_TEST_CANCELED
            if (m.Msg == WndMsg.WM_USER_MSG_TEST_CANCELED)
            {
                m_TestInProgress = false;
                stopButton.Enabled = false;
                return;
            }

            // WM_USER_MSG_TEST_COMPLETE
            if (m.Msg == WndMsg.WM_USER_MSG_TEST_COMPLETE)
            {
                m_TestInProgress = false;
                stopButton.Enabled = false;
                return;
            }

            // WM_DEVICECHANGE and WM_DESTROY also reach this call. WM_DESTROY must still go to the
            // base handler for the form to finish closing.
            base.WndProc(ref m);    // Pass along to other handlers
        }


        // Load event
        private void Form1_Load(Object sender, EventArgs e)
        {
            // Registration comes before the scan, so a device arriving during the scan still
            // produces a WM_DEVICECHANGE. Any exception below skips the rest of the setup and the
            // catch only reports it. The drop-down buttons join menuStrip only at the end, so the
            // menu bar is then left empty.
            try
            {
                // Register for device event notifications
                DeviceNotify.RegisterInterfaceNotification(this.Handle, ref m_MELRORIAUsbGuid, ref m_hInterfaceNotify);

                // Scan for current devices connected to the system
                DeviceNotify.FindExistingDevices(this.Handle, ref m_MELRORIAUsbGuid, ref m_DeviceList);

                if (m_DeviceList.DeviceCount() == 0)
                    updateDeviceStatus("No devices found");
                else
                    updateDeviceStatus("No device selected");

                //
                // Configure the Devices drop down menu (File)
                //

                // This drop down menu display's all the USB devices currently plugged into the system

                // Add dropdown to menubar
                m_DeviceDropDownButton.Text = "&Devices";
                m_DeviceDropDownButton.ShowDropDownArrow = false;
                m_DeviceDropDownButton.DropDownDirection = ToolStripDropDownDirection.BelowRight;
                m_DeviceDropDownButton.DropDown = new ToolStripDropDown();
                m_DeviceDropDownButton.DropDown.Items.Clear();
                // The list is rebuilt on every opening so it follows plug and unplug events. The
                // items added below are replaced the first time the menu opens.
                m_DeviceDropDownButton.DropDownOpening += new EventHandler(deviceButton_Opening);

                // Create a menu of the current devices
                for (int iDevice = m_DeviceList.DeviceCount(), i = 0; i < iDevice; i++)
                {
                    bool bRslt;
                    bRslt = m_DeviceList.GetDeviceByIndex(i, out USBDevice Device);

                    if (bRslt == true)
                    {
                        ToolStripButton DeviceButton;
                        DeviceButton = new ToolStripButton();
                        DeviceButton.Text = Device.m_DeviceName;
                        DeviceButton.Click += new EventHandler(deviceClick);
                        DeviceButton.CheckOnClick = true;
                        m_DeviceDropDownButton.DropDown.Items.Add(DeviceButton);
                    }
                    else
                    {
                        string ErrMsg;
                        ErrMsg = "Form1_Loading: Failed to find device by index. Index: " + i;
                        Msg.DisplayErrorMessage(ErrMsg);
                        // Throwing hands the failure to the catch below and skips building every
                        // later menu.
                        throw new ArgumentException("Form1_Loading: Failed to find device by index. Index: " + i);
                    }
                }

                //
                // Configure the Tests drop down menu
                //

                // Add dropdown to menubar
                m_TestsDropDownButton.Text = "&Tests";
                m_TestsDropDownButton.ShowDropDownArrow = false;
                m_TestsDropDownButton.DropDownDirection = ToolStripDropDownDirection.BelowRight;
                m_TestsDropDownButton.DropDown = new ToolStripDropDown();
                m_TestsDropDownButton.DropDown.Items.Clear();

                // Create the Tests menu
                for (int iTotalTests = m_Test.m_TestList.Count, i = 0; i < iTotalTests; i++)
                {
                    Test.TestItem Item = m_Test.m_TestList[i];
                    ToolStripButton TestButton;
                    TestButton = new ToolStripButton();
                    // The button text is the test name. testClick passes it back to ExecuteTest,
                    // so it must match the name in m_TestList.
                    TestButton.Text = Item.TestName;
                    TestButton.Click += new EventHandler(testClick);
                    m_TestsDropDownButton.DropDown.Items.Add(TestButton); 
                }

                //
                // Configure the Utilities drop down menu
                //

                m_UtilitiesDropDownButton.Text = "&Utilities";
                m_UtilitiesDropDownButton.ShowDropDownArrow = false;
                m_UtilitiesDropDownButton.DropDownDirection = ToolStripDropDownDirection.BelowRight;
                m_UtilitiesDropDownButton.DropDown = new ToolStripDropDown();
                m_UtilitiesDropDownButton.DropDown.Items.Clear();             

                // "Reset" submenu
                // resetDeviceClick
                ToolStripButton ResetDeviceButton;
                ResetDeviceButton = new ToolStripButton();
                ResetDeviceButton.Text = "Reset Device";
                ResetDeviceButton.Click += new EventHandler(resetDeviceClick);
                m_UtilitiesDropDownButton.DropDown.Items.Add(ResetDeviceButton);

                // "Preinstall driver" submenu
                ToolStripButton PreInstallDriverButton;
                PreInstallDriverButton = new ToolStripButton();
                PreInstallDriverButton.Text = "Preinstall Driver";
                PreInstallDriverButton.Click += new EventHandler(preInstallDriverClick);
                m_UtilitiesDropDownButton.DropDown.Items.Add(PreInstallDriverButton);

                //
                // Configure the Help drop down menu
                //

                m_HelpDropDownButton.Text = "&Help";
                m_HelpDropDownButton.ShowDropDownArrow = false;
                // Help has no drop-down. Clicking it opens the dialog directly.
                m_HelpDropDownButton.Click += new EventHandler(helpClick);

                //
                // Define the structure of the windows main MenuStrip
                //
                menuStrip.Items.AddRange(new ToolStripDropDownButton[] {
                    m_DeviceDropDownButton,
                    m_TestsDropDownButton,
                    m_UtilitiesDropDownButton,
                    m_HelpDropDownButton
                    });

                // Clear the listbox
                ListBox.Items.Clear();
                
            }
            catch (Exception Ex)
            {
                string ErrMsg;
                ErrMsg = "Form1_Load: Exception: " + Ex.Message + Environment.NewLine;
                ErrMsg += "Method: " + Ex.TargetSite.Name;
               
                Msg.DisplayException(ErrMsg);
            }
        }


        // Callback function for the args specifed in deviceButton_Opening
        private void deviceButton_Opening(Object sender, EventArgs e)
        {
            try
            {
                ToolStripDropDown currentDropDown = ((ToolStripDropDownItem) sender).DropDown;
                // Clearing first drops the previous buttons along with their check marks, so a
                // check mark never survives to the next opening.
                currentDropDown.Items.Clear();

                // Create a menu of the current devices
                for (int iDevice = m_DeviceList.DeviceCount(), i = 0; i < iDevice; i++)
                {
                    bool bRslt;
                    bRslt = m_DeviceList.GetDeviceByIndex(i, out USBDevice Device);

                    if (bRslt == true)
                    {
                        ToolStripButton DeviceButton;
                        DeviceButton = new ToolStripButton();
                        DeviceButton.Text = Device.m_DeviceName;
                        DeviceButton.Click += new EventHandler(deviceClick);
                        DeviceButton.CheckOnClick = true;
                        currentDropDown.Items.Add(DeviceButton);
                    }
                    else
                    {
                        string ErrMsg;
                        ErrMsg = "deviceButton_Opening: Failed to find device by index. Index: " + i;
                        Msg.DisplayErrorMessage(ErrMsg);
                        throw new ArgumentException("deviceButton_Opening: Failed to find device by index. Index: " + i);
                    }
                }
            }
            catch (Exception Ex)
            {
                string ErrMsg;
                ErrMsg = "Form1::deviceButton_Opening: Exception: " + Ex.Message + Environment.NewLine;
                ErrMsg += "Method: " + Ex.TargetSite.Name;

                Msg.DisplayException(ErrMsg);
            }
        }


        // Callback function for the dynamic created drop down menu items
        private void deviceClick(Object sender, EventArgs e)
        {
            try
            {
                ToolStripButton senderObject = (ToolStripButton)sender;
                // ToString on a ToolStripItem returns its Text, which is the device name set when
                // the menu was built.
                string DeviceName = senderObject.ToString();
                // On failure m_SelectedDevice has already been overwritten by the out argument,
                // and the status bar keeps its old text.
                bool bRslt = m_DeviceList.GetDeviceByName(DeviceName, out m_SelectedDevice);
     
                if (bRslt == false)
                {
                    string ErrMsg = "Failed to get the selected device: " + DeviceName;
                    Msg.DisplayErrorMessageBox(ErrMsg);
                    return;
                }

                // Update status bar to show what device is currently selected
                updateDeviceStatus(DeviceName + " selected");
            }
            catch (Exception Ex)
            {
                string ErrMsg;
                ErrMsg = "Form1::deviceClick: Exception: " + Ex.Message + Environment.NewLine;
                ErrMsg += "Method: " + Ex.TargetSite.Name;

                Msg.DisplayException(ErrMsg);
            }
        }


        // Call back for the tests menu dropdown
        private void testClick(Object sender, EventArgs e)
        {
            int iRslt;

            try
            {
                // If a test is currently running we don't want to allow the menu to respond
                if (m_TestInProgress == true)
                    return;

                // Make sure that there is a selected device before running the test
                if (m_SelectedDevice == null)
                {
                    string ErrMsg;
                    ErrMsg = "Tests can not be executed until a device has been selected";
                    Msg.DisplayErrorMessageBox(ErrMsg);
                    return;
                }

                // Get the currently selected menu item (the button that was clicked on) and execute that test
                ToolStripButton senderObject = (ToolStripButton)sender;
                m_SelectedTest = senderObject.ToString();
                iRslt = m_Test.ExecuteTest(m_SelectedTest, ref m_SelectedDevice);

                // Indicate that a test is in progress and enable the "Stop" button
                if (iRslt == Test.TestStarted)
                {
                    // Only TestStarted counts as started. Any other value leaves the menus
                    // usable and Stop disabled.
                    m_TestInProgress = true;
                    stopButton.Enabled = true;
                }
            }
            catch (Exception Ex)
            {
                string ErrMsg;
                ErrMsg = "Form1::testClick: Exception: " + Ex.Message + Environment.NewLine;
                ErrMsg += "Method: " + Ex.TargetSite.Name;

                Msg.DisplayException(ErrMsg);
            }
        }


        // Callback function for Utilities "Reset" dropdown
        private void resetDeviceClick(object sender, EventArgs e)
        {
            try
            {
                // Don't do anything if a test is in progress
                if (m_TestInProgress == true)
                {
                    string ErrMsg;
                    ErrMsg = "Can not reset device when a test is in progress";
                    Msg.DisplayErrorMessageBox(ErrMsg);
                    return;
                }

                // Can't reset unless a device is selected
                if (m_SelectedDevice == null)
                {
                    string ErrMsg;
                    ErrMsg = "Reset can not be executed until a device has been selected";
                    Msg.DisplayErrorMessageBox(ErrMsg);
                    return;
                }

                // Don't check the return code, assume it worked.  If
                // it doesn't the device just ignores and waits for the next one
                m_Test.ResetDevice(ref m_SelectedDevice);
            }
            catch (Exception Ex)
            {
                string ErrMsg;
                ErrMsg = "Form1::resetDeviceClick: Exception: " + Ex.Message + Environment.NewLine;
                ErrMsg += "Method: " + Ex.TargetSite.Name;

                Msg.DisplayException(ErrMsg);
            }
        }


        // Callback function for Utility "Preinstall Driver" dropdown
        private void preInstallDriverClick(Object sender, EventArgs e)
        {
            try
            {
                // Don't do anything if a test is in progress
                if (m_TestInProgress == true)
                {
                    string ErrMsg;
                    ErrMsg = "Can not pre-install a driver when a test is in progress";
                    Msg.DisplayErrorMessageBox(ErrMsg);
                    return;
                }

                // Unlike reset, no selected device is needed here. Only a running test blocks it.
                m_Test.PreInstallDriver();
            }
            catch (Exception Ex)
            {
                string ErrMsg;
                ErrMsg = "Form1::preInstallDriverClick: Exception: " + Ex.Message + Environment.NewLine;
                ErrMsg += "Method: " + Ex.TargetSite.Name;

                Msg.DisplayException(ErrMsg);
            }
        }


        // Callback function for Help menu item
        private void helpClick(object sender, EventArgs e)
        {
            HelpDlg myHelpDlg = new HelpDlg();
            myHelpDlg.ShowDialog();
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            myHelpDlg.Dispose();
        }


        // "stop" button on the main user interface
        private void stopButton_Click(object sender, EventArgs e)
        {
            // Stop stays enabled here. It is disabled only when a canceled or complete message
            // reaches WndProc.
            m_Test.CancelTest();
            m_TestInProgress = false;
        }


        // Updates the status strip
        private void updateDeviceStatus(string StatusString)
        {
            // Remove anything previously put in the status strip
            if (statusStrip.Items.Count != 0)
                statusStrip.Items.Clear();

            // Clearing also removes the designer's toolStripStatusLabel1, so the strip always
            // holds exactly one item carrying the "Device Status: " prefix.
            statusStrip.Items.Add("Device Status: " + StatusString);
        }
    }
}
