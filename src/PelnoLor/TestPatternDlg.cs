using System;
using System.Windows.Forms;

namespace PelnoLor
{
/******************************************************************************
*
* Class:	TestPatternDlg
*	
* Content:	Asks for the test pattern code (hex)
*
******************************************************************************/

public class TestPatternDlg : Form
{
    public byte m_TestPattern;

    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Label testPatternLabel;
    private System.Windows.Forms.TextBox testPatternTextBox;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button cancelButton;


    public TestPatternDlg()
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
        this.testPatternLabel = new System.Windows.Forms.Label();
        this.testPatternTextBox = new System.Windows.Forms.TextBox();
        this.okButton = new System.Windows.Forms.Button();
        this.cancelButton = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // testPatternLabel
        // 
        this.testPatternLabel.AutoSize = true;
        this.testPatternLabel.Location = new System.Drawing.Point(12, 15);
        this.testPatternLabel.Name = "testPatternLabel";
        this.testPatternLabel.Size = new System.Drawing.Size(127, 13);
        this.testPatternLabel.TabIndex = 0;
        this.testPatternLabel.Text = "Test pattern code (hex):";
        // 
        // testPatternTextBox
        // 
        this.testPatternTextBox.Location = new System.Drawing.Point(160, 12);
        this.testPatternTextBox.MaxLength = 2;
        this.testPatternTextBox.Name = "testPatternTextBox";
        this.testPatternTextBox.Size = new System.Drawing.Size(60, 20);
        this.testPatternTextBox.TabIndex = 1;
        this.testPatternTextBox.Text = "0";
        // 
        // okButton
        // 
        this.okButton.Location = new System.Drawing.Point(64, 50);
        this.okButton.Name = "okButton";
        this.okButton.Size = new System.Drawing.Size(75, 23);
        this.okButton.TabIndex = 2;
        this.okButton.Text = "OK";
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += new System.EventHandler(this.okButton_Click);
        // 
        // cancelButton
        // 
        this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancelButton.Location = new System.Drawing.Point(145, 50);
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.Size = new System.Drawing.Size(75, 23);
        this.cancelButton.TabIndex = 3;
        this.cancelButton.Text = "Cancel";
        this.cancelButton.UseVisualStyleBackColor = true;
        // 
        // TestPatternDlg
        // 
        this.AcceptButton = this.okButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new System.Drawing.Size(234, 85);
        this.Controls.Add(this.testPatternLabel);
        this.Controls.Add(this.testPatternTextBox);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.cancelButton);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "TestPatternDlg";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Test Pattern";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #endregion


    private void okButton_Click(object sender, EventArgs e)
    {
        UInt16 TestPattern;

        if (testPatternTextBox.Text.Length == 0 || !Test.ASCIIToHex(testPatternTextBox.Text, out TestPattern) || TestPattern > 0xFF)
        {
            Msg.DisplayErrorMessageBox("The test pattern code must be 1 or 2 hex digits (0-9, A-F)");
            return;
        }

        m_TestPattern = (byte)TestPattern;

        this.DialogResult = DialogResult.OK;
    }
}
}
