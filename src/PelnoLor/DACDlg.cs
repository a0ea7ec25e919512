using System;
using System.Windows.Forms;

namespace PelnoLor
{
/******************************************************************************
*
* Class:	DACDlg
*	
* Content:	Asks for the D/A selector code and the D/A code (hex)
*
******************************************************************************/

public class DACDlg : Form
{
    public byte m_DASelectorCode;
    public byte m_DACode;

    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Label daSelectorLabel;
    private System.Windows.Forms.TextBox daSelectorTextBox;
    private System.Windows.Forms.Label daCodeLabel;
    private System.Windows.Forms.TextBox daCodeTextBox;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button cancelButton;


    public DACDlg()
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
        this.daSelectorLabel = new System.Windows.Forms.Label();
        this.daSelectorTextBox = new System.Windows.Forms.TextBox();
        this.daCodeLabel = new System.Windows.Forms.Label();
        this.daCodeTextBox = new System.Windows.Forms.TextBox();
        this.okButton = new System.Windows.Forms.Button();
        this.cancelButton = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // daSelectorLabel
        // 
        this.daSelectorLabel.AutoSize = true;
        this.daSelectorLabel.Location = new System.Drawing.Point(12, 15);
        this.daSelectorLabel.Name = "daSelectorLabel";
        this.daSelectorLabel.Size = new System.Drawing.Size(127, 13);
        this.daSelectorLabel.TabIndex = 0;
        this.daSelectorLabel.Text = "D/A selector code (hex):";
        // 
        // daSelectorTextBox
        // 
        this.daSelectorTextBox.Location = new System.Drawing.Point(160, 12);
        this.daSelectorTextBox.MaxLength = 2;
        this.daSelectorTextBox.Name = "daSelectorTextBox";
        this.daSelectorTextBox.Size = new System.Drawing.Size(60, 20);
        this.daSelectorTextBox.TabIndex = 1;
        this.daSelectorTextBox.Text = "0";
        // 
        // daCodeLabel
        // 
        this.daCodeLabel.AutoSize = true;
        this.daCodeLabel.Location = new System.Drawing.Point(12, 45);
        this.daCodeLabel.Name = "daCodeLabel";
        this.daCodeLabel.Size = new System.Drawing.Size(87, 13);
        this.daCodeLabel.TabIndex = 2;
        this.daCodeLabel.Text = "D/A code (hex):";
        // 
        // daCodeTextBox
        // 
        this.daCodeTextBox.Location = new System.Drawing.Point(160, 42);
        this.daCodeTextBox.MaxLength = 2;
        this.daCodeTextBox.Name = "daCodeTextBox";
        this.daCodeTextBox.Size = new System.Drawing.Size(60, 20);
        this.daCodeTextBox.TabIndex = 3;
        this.daCodeTextBox.Text = "0";
        // 
        // okButton
        // 
        this.okButton.Location = new System.Drawing.Point(64, 80);
        this.okButton.Name = "okButton";
        this.okButton.Size = new System.Drawing.Size(75, 23);
        this.okButton.TabIndex = 4;
        this.okButton.Text = "OK";
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += new System.EventHandler(this.okButton_Click);
        // 
        // cancelButton
        // 
        this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancelButton.Location = new System.Drawing.Point(145, 80);
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.Size = new System.Drawing.Size(75, 23);
        this.cancelButton.TabIndex = 5;
        this.cancelButton.Text = "Cancel";
        this.cancelButton.UseVisualStyleBackColor = true;
        // 
        // DACDlg
        // 
        this.AcceptButton = this.okButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new System.Drawing.Size(234, 115);
        this.Controls.Add(this.daSelectorLabel);
        this.Controls.Add(this.daSelectorTextBox);
        this.Controls.Add(this.daCodeLabel);
        this.Controls.Add(this.daCodeTextBox);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.cancelButton);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "DACDlg";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "D/A Parameters";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #endregion


    private void okButton_Click(object sender, EventArgs e)
    {
        UInt16 DASelectorCode;
        UInt16 DACode;

        if (daSelectorTextBox.Text.Length == 0 || !Test.ASCIIToHex(daSelectorTextBox.Text, out DASelectorCode) || DASelectorCode > 0xFF)
        {
            Msg.DisplayErrorMessageBox("The D/A selector code must be 1 or 2 hex digits (0-9, A-F)");
            return;
        }

        if (daCodeTextBox.Text.Length == 0 || !Test.ASCIIToHex(daCodeTextBox.Text, out DACode) || DACode > 0xFF)
        {
            Msg.DisplayErrorMessageBox("The D/A code must be 1 or 2 hex digits (0-9, A-F)");
            return;
        }

        m_DASelectorCode = (byte)DASelectorCode;
        m_DACode = (byte)DACode;

        this.DialogResult = DialogResult.OK;
    }
}
}
