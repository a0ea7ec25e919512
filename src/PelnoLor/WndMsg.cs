using System;

namespace PelnoLor
{
/******************************************************************************
*
* Class:	WndMsg
*	
* Content:	User window messages sent by Test and handled in Form1.WndProc
*
******************************************************************************/

public class WndMsg
{
    public const int WM_USER = 0x0400;

    // Numbered from WM_USER + 0x100, clear of the low WM_USER numbers that the window toolkit
    // itself sends to forms
    public const int WM_USER_MSG_APPEND_TEXT = WM_USER + 0x101;
    public const int WM_USER_MSG_INSERT_TEXT = WM_USER + 0x102;
    public const int WM_USER_MSG_UPDATE_TEXT = WM_USER + 0x103;
    public const int WM_USER_MSG_CLEAR_SCREEN = WM_USER + 0x104;
    public const int WM_USER_MSG_TEST_CANCELED = WM_USER + 0x105;
    public const int WM_USER_MSG_TEST_COMPLETE = WM_USER + 0x106;
}
}
