using System;
using System.Windows.Forms;

namespace PelnoLor
{
/******************************************************************************
*
* Class:	TransmitDlg
*	
* Content:	Asks for the bandwidth, frequency and power level codes (hex)
*
******************************************************************************/

public class TransmitDlg : Form
{
    public byte m_BandWidth;
    public UInt16 m_Frequency;
    public byte m_PowerLevel;

    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Label bandWidthLabel;
    private System.Windows.Forms.TextBox bandWidthTextBox;
    private System.Windows.Forms.Label frequencyLabel;
    private System.Windows.Forms.TextBox frequencyTextBox;
    private System.Windows.Forms.Label powerLevelLabel;
    private System.Windows.Forms.TextBox powerLevelTextBox;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button cancelButton;


    public TransmitDlg()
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
        this.bandWidthLabel = new System.Windows.Forms.Label();
        this.bandWidthTextBox = new System.Windows.Forms.TextBox();
        this.frequencyLabel = new System.Windows.Forms.Label();
        this.frequencyTextBox = new System.Windows.Forms.TextBox();
        this.powerLevelLabel = new System.Windows.Forms.Label();
        this.powerLevelTextBox = new System.Windows.Forms.TextBox();
        this.okButton = new System.Windows.Forms.Button();
        this.cancelButton = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // bandWidthLabel
        // 
        this.bandWidthLabel.AutoSize = true;
        this.bandWidthLabel.Location = new System.Drawing.Point(12, 15);
        this.bandWidthLabel.Name = "bandWidthLabel";
        this.bandWidthLabel.Size = new System.Drawing.Size(117, 13);
        this.bandWidthLabel.TabIndex = 0;
        this.bandWidthLabel.Text = "Bandwidth code (hex):";
        // 
        // bandWidthTextBox
        // 
        this.bandWidthTextBox.Location = new System.Drawing.Point(160, 12);
        this.bandWidthTextBox.MaxLength = 2;
        this.bandWidthTextBox.Name = "bandWidthTextBox";
        this.bandWidthTextBox.Size = new System.Drawing.Size(60, 20);
        this.bandWidthTextBox.TabIndex = 1;
        this.bandWidthTextBox.Text = "0";
        // 
        // frequencyLabel
        // 
        this.frequencyLabel.AutoSize = true;
        this.frequencyLabel.Location = new System.Drawing.Point(12, 45);
        this.frequencyLabel.Name = "frequencyLabel";
        this.frequencyLabel.Size = new System.Drawing.Size(118, 13);
        this.frequencyLabel.TabIndex = 2;
        this.frequencyLabel.Text = "Frequency code (hex):";
        // 
        // frequencyTextBox
        // 
        this.frequencyTextBox.Location = new System.Drawing.Point(160, 42);
        this.frequencyTextBox.MaxLength = 4;
        this.frequencyTextBox.Name = "frequencyTextBox";
        this.frequencyTextBox.Size = new System.Drawing.Size(60, 20);
        this.frequencyTextBox.TabIndex = 3;
        this.frequencyTextBox.Text = "0";
        // 
        // powerLevelLabel
        // 
        this.powerLevelLabel.AutoSize = true;
        this.powerLevelLabel.Location = new System.Drawing.Point(12, 75);
        this.powerLevelLabel.Name = "powerLevelLabel";
        this.powerLevelLabel.Size = new System.Drawing.Size(125, 13);
        this.powerLevelLabel.TabIndex = 4;
        this.powerLevelLabel.Text = "Power level code (hex):";
        // 
        // powerLevelTextBox
        // 
        this.powerLevelTextBox.Location = new System.Drawing.Point(160, 72);
        this.powerLevelTextBox.MaxLength = 2;
        this.powerLevelTextBox.Name = "powerLevelTextBox";
        this.powerLevelTextBox.Size = new System.Drawing.Size(60, 20);
        this.powerLevelTextBox.TabIndex = 5;
        this.powerLevelTextBox.Text = "0";
        // 
        // okButton
        // 
        this.okButton.Location = new System.Drawing.Point(64, 110);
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
        this.cancelButton.Location = new System.Drawing.Point(145, 110);
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.Size = new System.Drawing.Size(75, 23);
        this.cancelButton.TabIndex = 7;
        this.cancelButton.Text = "Cancel";
        this.cancelButton.UseVisualStyleBackColor = true;
        // 
        // TransmitDlg
        // 
        this.AcceptButton = this.okButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new System.Drawing.Size(234, 145);
        this.Controls.Add(this.bandWidthLabel);
        this.Controls.Add(this.bandWidthTextBox);
        this.Controls.Add(this.frequencyLabel);
        this.Controls.Add(this.frequencyTextBox);
        this.Controls.Add(this.powerLevelLabel);
        this.Controls.Add(this.powerLevelTextBox);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.cancelButton);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "TransmitDlg";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Transmit Parameters";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #endregion


    private void okButton_Click(object sender, EventArgs e)
    {
        UInt16 BandWidth;
        UInt16 Frequency;
        UInt16 PowerLevel;

        if (bandWidthTextBox.Text.Length == 0 || !Test.ASCIIToHex(bandWidthTextBox.Text, out BandWidth) || BandWidth > 0xFF)
        {
            Msg.DisplayErrorMessageBox("The bandwidth code must be 1 or 2 hex digits (0-9, A-F)");
            return;
        }

        if (frequencyTextBox.Text.Length == 0 || !Test.ASCIIToHex(frequencyTextBox.Text, out Frequency))
        {
            Msg.DisplayErrorMessageBox("The frequency code must be 1 to 4 hex digits (0-9, A-F)");
            return;
        }

        if (powerLevelTextBox.Text.Length == 0 || !Test.ASCIIToHex(powerLevelTextBox.Text, out PowerLevel) || PowerLevel > 0xFF)
        {
            Msg.DisplayErrorMessageBox("The power level code must be 1 or 2 hex digits (0-9, A-F)");
            return;
        }

        m_BandWidth = (byte)BandWidth;
        m_Frequency = Frequency;
        m_PowerLevel = (byte)PowerLevel;

        this.DialogResult = DialogResult.OK;
    }
}
}
