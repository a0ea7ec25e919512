using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace PelnoLor
{
/******************************************************************************
*
* Class:	Msg
*	
* Content:	Error reporting: trace lines, error boxes and exception boxes
*
******************************************************************************/

public class Msg
{
    /// <summary>
    /// Called on ordinary paths (a cancel, a lookup miss), so it only writes a trace line and
    /// never blocks.
    /// </summary>
    public static void DisplayErrorMessage(string ErrorMsg)
    {
        Trace.WriteLine(ErrorMsg);
    }

    public static void DisplayErrorMessageBox(string ErrorMsg)
    {
        MessageBox.Show(ErrorMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    public static void DisplayException(string ErrorMsg)
    {
        MessageBox.Show(ErrorMsg, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
}
}
