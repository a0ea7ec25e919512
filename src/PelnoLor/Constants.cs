using System;

namespace PelnoLor
{
/******************************************************************************
*
* Class:	Constants
*	
* Content:	Win32 status codes returned by the device calls
*
******************************************************************************/

public class Constants
{
    public const int ERROR_SUCCESS = 0;
    public const int ERROR_INSUFFICIENT_BUFFER = 122;
    public const int ERROR_NO_MORE_ITEMS = 259;
}
}
