using System;
using System.Windows.Forms;

namespace PelnoLor
{
/******************************************************************************
*
* Class:	EEPROMDlg
*	
* Content:	Asks for the EEPROM start block address, block count and
*		iteration count
*
******************************************************************************/

public class EEPROMDlg : Form
{
    public ushort m_StartBlockAddress;
    public int m_NoBlocks;
    public int m_NoIterations;

    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Label startBlockAddressLabel;
    private System.Windows.Forms.TextBox startBlockAddressTextBox;
    private System.Windows.Forms.Label noBlocksLabel;
    private System.Windows.Forms.TextBox noBlocksTextBox;
    private System.Windows.Forms.Label noIterationsLabel;
    private System.Windows.Forms.TextBox noIterationsTextBox;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button cancelButton;


    public EEPROMDlg()
    {
        InitializeComponent();
    }


    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }


    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.startBlockAddressLabel = new System.Windows.Forms.Label();
        this.startBlockAddressTextBox = new System.Windows.Forms.TextBox();
        this.noBlocksLabel = new System.Windows.Forms.Label();
        this.noBlocksTextBox = new System.Windows.Forms.TextBox();
        this.noIterationsLabel = new System.Windows.Forms.Label();
        this.noIterationsTextBox = new System.Windows.Forms.TextBox();
        this.okButton = new System.Windows.Forms.Button();
        this.cancelButton = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // startBlockAddressLabel
        // 
        this.startBlockAddressLabel.AutoSize = true;
        this.startBlockAddressLabel.Location = new System.Drawing.Point(12, 15);
        this.startBlockAddressLabel.Name = "startBlockAddressLabel";
        this.startBlockAddressLabel.Size = new System.Drawing.Size(128, 13);
        this.startBlockAddressLabel.TabIndex = 0;
        this.startBlockAddressLabel.Text = "Start block address (hex):";
        // 
        // startBlockAddressTextBox
        // 
        this.startBlockAddressTextBox.Location = new System.Drawing.Point(180, 12);
        this.startBlockAddressTextBox.MaxLength = 4;
        this.startBlockAddressTextBox.Name = "startBlockAddressTextBox";
        this.startBlockAddressTextBox.Size = new System.Drawing.Size(60, 20);
        this.startBlockAddressTextBox.TabIndex = 1;
        this.startBlockAddressTextBox.Text = "0";
        // 
        // noBlocksLabel
        // 
        this.noBlocksLabel.AutoSize = true;
        this.noBlocksLabel.Location = new System.Drawing.Point(12, 45);
        this.noBlocksLabel.Name = "noBlocksLabel";
        this.noBlocksLabel.Size = new System.Drawing.Size(141, 13);
        this.noBlocksLabel.TabIndex = 2;
        this.noBlocksLabel.Text = "Number of blocks (decimal):";
        // 
        // noBlocksTextBox
        // 
        this.noBlocksTextBox.Location = new System.Drawing.Point(180, 42);
        this.noBlocksTextBox.MaxLength = 3;
        this.noBlocksTextBox.Name = "noBlocksTextBox";
        this.noBlocksTextBox.Size = new System.Drawing.Size(60, 20);
        this.noBlocksTextBox.TabIndex = 3;
        this.noBlocksTextBox.Text = "1";
        // 
        // noIterationsLabel
        // 
        this.noIterationsLabel.AutoSize = true;
        this.noIterationsLabel.Location = new System.Drawing.Point(12, 75);
        this.noIterationsLabel.Name = "noIterationsLabel";
        this.noIterationsLabel.Size = new System.Drawing.Size(154, 13);
        this.noIterationsLabel.TabIndex = 4;
        this.noIterationsLabel.Text = "Number of iterations (decimal):";
        // 
        // noIterationsTextBox
        // 
        this.noIterationsTextBox.Location = new System.Drawing.Point(180, 72);
        this.noIterationsTextBox.MaxLength = 5;
        this.noIterationsTextBox.Name = "noIterationsTextBox";
        this.noIterationsTextBox.Size = new System.Drawing.Size(60, 20);
        this.noIterationsTextBox.TabIndex = 5;
        this.noIterationsTextBox.Text = "1";
        // 
        // okButton
        // 
        this.okButton.Location = new System.Drawing.Point(84, 110);
        this.okButton.Name = "okButton";
        this.okButton.Size = new System.Drawing.Size(75, 23);
        this.okButton.TabIndex = 6;
        this.okButton.Text = "OK";
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += new System.EventHandler(this.okButton_Click);
        // 
        // cancelButton
        // 
        this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancelButton.Location = new System.Drawing.Point(165, 110);
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.Size = new System.Drawing.Size(75, 23);
        this.cancelButton.TabIndex = 7;
        this.cancelButton.Text = "Cancel";
        this.cancelButton.UseVisualStyleBackColor = true;
        // 
        // EEPROMDlg
        // 
        this.AcceptButton = this.okButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new System.Drawing.Size(254, 145);
        this.Controls.Add(this.startBlockAddressLabel);
        this.Controls.Add(this.startBlockAddressTextBox);
        this.Controls.Add(this.noBlocksLabel);
        this.Controls.Add(this.noBlocksTextBox);
        this.Controls.Add(this.noIterationsLabel);
        this.Controls.Add(this.noIterationsTextBox);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.cancelButton);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "EEPROMDlg";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "EEPROM Parameters";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #endregion


    private void okButton_Click(object sender, EventArgs e)
    {
        UInt16 StartBlockAddress;
        int NoBlocks;
        int NoIterations;

        if (startBlockAddressTextBox.Text.Length == 0 || !Test.ASCIIToHex(startBlockAddressTextBox.Text, out StartBlockAddress))
        {
            Msg.DisplayErrorMessageBox("The start block address must be 1 to 4 hex digits (0-9, A-F)");
            return;
        }

        if (!int.TryParse(noBlocksTextBox.Text, out NoBlocks) || NoBlocks < 1 || NoBlocks > Test.TotalEEPROMBlocks)
        {
            Msg.DisplayErrorMessageBox("The number of blocks must be a decimal number from 1 to " + Test.TotalEEPROMBlocks);
            return;
        }

        if (!int.TryParse(noIterationsTextBox.Text, out NoIterations) || NoIterations < 1)
        {
            Msg.DisplayErrorMessageBox("The number of iterations must be a decimal number of at least 1");
            return;
        }

        m_StartBlockAddress = StartBlockAddress;
        m_NoBlocks = NoBlocks;
        m_NoIterations = NoIterations;

        this.DialogResult = DialogResult.OK;
    }
}
}
