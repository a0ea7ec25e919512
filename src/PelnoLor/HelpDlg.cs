using System;
using System.Reflection;
using System.Windows.Forms;

namespace PelnoLor
{
/******************************************************************************
*
* Class:	HelpDlg
*	
* Content:	Program title, version and short usage notes
*
******************************************************************************/

public class HelpDlg : Form
{
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Label titleLabel;
    private System.Windows.Forms.Label versionLabel;
    private System.Windows.Forms.Label usageLabel;
    private System.Windows.Forms.Button okButton;


    public HelpDlg()
    {
        InitializeComponent();

        versionLabel.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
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
        this.titleLabel = new System.Windows.Forms.Label();
        this.versionLabel = new System.Windows.Forms.Label();
        this.usageLabel = new System.Windows.Forms.Label();
        this.okButton = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // titleLabel
        // 
        this.titleLabel.AutoSize = true;
        this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.titleLabel.Location = new System.Drawing.Point(12, 12);
        this.titleLabel.Name = "titleLabel";
        this.titleLabel.Size = new System.Drawing.Size(231, 16);
        this.titleLabel.TabIndex = 0;
        this.titleLabel.Text = "MIREVEL Wireless Diagnostics";
        // 
        // versionLabel
        // 
        this.versionLabel.AutoSize = true;
        this.versionLabel.Location = new System.Drawing.Point(12, 36);
        this.versionLabel.Name = "versionLabel";
        this.versionLabel.Size = new System.Drawing.Size(42, 13);
        this.versionLabel.TabIndex = 1;
        this.versionLabel.Text = "Version";
        // 
        // usageLabel
        // 
        this.usageLabel.Location = new System.Drawing.Point(12, 62);
        this.usageLabel.Name = "usageLabel";
        this.usageLabel.Size = new System.Drawing.Size(316, 110);
        this.usageLabel.TabIndex = 2;
        this.usageLabel.Text = "1. Choose a radio under Devices.\r\n" +
            "2. Choose a test under Tests. Tests that need parameters ask for them first.\r\n" +
            "3. Stop ends a running sampling test.\r\n" +
            "4. Utilities has Reset Device (resets the selected radio) and Preinstall Driver.";
        // 
        // okButton
        // 
        this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.okButton.Location = new System.Drawing.Point(253, 180);
        this.okButton.Name = "okButton";
        this.okButton.Size = new System.Drawing.Size(75, 23);
        this.okButton.TabIndex = 3;
        this.okButton.Text = "OK";
        this.okButton.UseVisualStyleBackColor = true;
        // 
        // HelpDlg
        // 
        this.AcceptButton = this.okButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.okButton;
        this.ClientSize = new System.Drawing.Size(340, 215);
        this.Controls.Add(this.titleLabel);
        this.Controls.Add(this.versionLabel);
        this.Controls.Add(this.usageLabel);
        this.Controls.Add(this.okButton);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "HelpDlg";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "About MIREVEL Wireless Diagnostics";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #endregion
}
}
