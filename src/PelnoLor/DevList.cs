/*
 * Keeps an in-memory list of USBDevice objects, names each added device from a prefix and a
 * running counter, and finds entries again by name, handle, path or position. Removing one device
 * or all of them takes each entry out of the list, closes its device handle and unregisters its
 * device notification. A non-success unregister status is reported through Msg and removal carries
 * on. Lookups scan in list order and return the first match through an out parameter; it is null
 * and the result false when nothing matches. Most methods catch exceptions and show them through
 * Msg rather than passing them to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelnoLor
{
/******************************************************************************
*
* Class:	DevList
*	
* Content:	User managed list of USB devices
*
******************************************************************************/

public class DevList
{
    /// <summary>
    /// Suffix for the next generated name. Only AddDevice changes it, by increment, and nothing
    /// resets it, so it equals the number of AddDevice calls made on this list.
    /// </summary>
    private int m_DeviceNumber;
    private List<USBDevice> m_Devices;

    /// <summary>
    /// Public prefix for generated names. Changing it affects only devices added afterwards,
    /// because a name is fixed when AddDevice runs.
    /// </summary>
    public string m_DeviceName = "MELRORIAUsb";

    public DevList()
    {
        m_DeviceNumber = 0;

        try
        {
            m_Devices = new List<USBDevice>();
        }
        catch (Exception ex)
        {
            string Error;

            Error = "DevList::DevList: Exception: " + ex.Message
                + Environment.NewLine
                + "Method: " + ex.TargetSite.Name;

            Msg.DisplayException(Error);
        }
    }

    /// <summary>
    /// When the object is finalized, devices still in the list get their handles closed and
    /// notifications unregistered through DeleteAll.
    /// </summary>
    ~DevList()
    {
        DeleteAll();
    }

    public void AddDevice(USBDevice DeviceItem)
    {
        // Names are built from the prefix and a counter that is never reset or reused, so a
        // deleted name is not handed out again. With the default prefix, the first three devices
        // get "MELRORIAUsb0", "MELRORIAUsb1" and "MELRORIAUsb2".
        DeviceItem.m_DeviceName = (m_DeviceName + m_DeviceNumber);
        m_DeviceNumber++;

        try
        {
            m_Devices.Add(DeviceItem);
        }
        catch (Exception ex)
        {
            string Error;

            Error = "DevList::AddDevice: Exception: " + ex.Message
                + Environment.NewLine
                + "Method: " + ex.TargetSite.Name;
        
            Msg.DisplayException(Error);
        }
    }

    public bool DeleteDevice(USBDevice DeviceItem)
    {
        int     Status;
        USBDevice D;

        try
        {
            for (int ii=0; ii < m_Devices.Count; ii++)
            {
                D = m_Devices[ii];

                // Entries are matched by name, not by reference, so a different USBDevice object
                // with the same name also removes the listed entry.
                if (D.m_DeviceName == DeviceItem.m_DeviceName)
                {
                    m_Devices.RemoveAt(ii);
				    // The handle is closed and the notification unregistered on the passed
				    // DeviceItem rather than on the listed D; the two are the same object when the
				    // caller passes an item taken from this list.
				    DeviceItem.CloseDeviceHandle();


                    Status = DeviceNotify.UnregisterNotification(DeviceItem.m_hNotify);

                    if (Status != Constants.ERROR_SUCCESS)
                    {
                        string Error;

                        Error = "DevList::DeleteDevice: Failed to unregister device "
                            + "notification for device: " + DeviceItem.m_DeviceName
                            + ". Status: " + Status;

                        Msg.DisplayErrorMessage(Error);
                    }

                    // The device is already out of the list at this point, so the call returns
                    // true even when unregistering failed.
                    return true;
			    }
		    }
        }
        catch (Exception ex)
        {
            string Error;

            Error = "DevList::DeleteDevice: Exception: " + ex.Message
                + Environment.NewLine
                + "Method: " + ex.TargetSite.Name;

            Msg.DisplayException(Error);

            return false;
        }


        // Reached only when no entry matched, which includes an empty list.
        Msg.DisplayErrorMessage("DevList:DeleteDevice: Device not found: " + DeviceItem.m_DeviceName);

        return false;
    }

    public void DeleteAll()
    {
        int Status;
        USBDevice D;

	    try
        {
            for (int ii=0; ii < m_Devices.Count; ii++)
            {
                D = m_Devices[ii];

                // Removing at ii and then stepping ii back keeps the loop at index 0, so each pass
                // takes the current first entry until Count is 0. With three devices the loop runs
                // three times.
                m_Devices.RemoveAt(ii);
                ii--;
                D.CloseDeviceHandle();

                // A failed unregister is reported and the loop goes on to the next device.
                Status = DeviceNotify.UnregisterNotification(D.m_hNotify);
                if (Status != Constants.ERROR_SUCCESS)
                {
                    string Error;

                    Error = "DevList::DeleteAll: Failed to unregister device "
                        + "notification for device: " + D.m_DeviceName
                        + ". Status: " + Status;

                    Msg.DisplayErrorMessage(Error);
                }
		    }
        }
        catch (Exception ex)
        {
            // An exception ends the loop, so devices not yet reached stay in the list.
            string Error;

            Error = "DevList::DeleteAll: Exception: " + ex.Message
                + Environment.NewLine
                + "Method: " + ex.TargetSite.Name;

            Msg.DisplayException(Error);
        }
    }

    /// <summary>
    /// The parameter m_DeviceName hides the field of the same name, so the comparison and the error
    /// message use the argument, not the prefix.
    /// </summary>
    public bool GetDeviceByName(string m_DeviceName, out USBDevice DeviceItem)
    {
        DeviceItem = null;
        USBDevice D;

        try
        {
            for (int ii=0; ii < m_Devices.Count; ii++)
            {
                D = m_Devices[ii];

                if (D.m_DeviceName == m_DeviceName)
                {
                    DeviceItem = D;
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            string Error;

            Error = "DevList::GetDeviceByName: Exception: " + ex.Message
                + Environment.NewLine
                + "Method: " + ex.TargetSite.Name;

            Msg.DisplayException(Error);

            return false;
        }

        Msg.DisplayErrorMessage("DeviceList:GetDeviceByName: Device not found: " + m_DeviceName);

        return false;
    }


     public bool GetDeviceByHandle(IntPtr m_hDevice, out USBDevice DeviceItem)
    {
        DeviceItem = null;
        USBDevice D;

        try
        {
            for (int ii=0; ii < m_Devices.Count; ii++)
            {
                D = m_Devices[ii];

                // Handles are compared by IntPtr value.
                if (D.m_hDevice == m_hDevice)
                {
                    DeviceItem = D;
                    return true;
                }
            }

            Msg.DisplayErrorMessage("DeviceList:GetDeviceByHandle: Device not found");

            return false;
        }
        catch (Exception ex)
        {
            string Error;

            Error = "DevList::GetDeviceByHandle: Exception: " + ex.Message
                + Environment.NewLine
                + "Method: " + ex.TargetSite.Name;

            Msg.DisplayException(Error);

            return false;
        }
    }


     public bool GetDeviceByPath(string DevicePath, out USBDevice DeviceItem)
    {
        DeviceItem = null;
        USBDevice D;

        try
        {
            for (int ii=0; ii < m_Devices.Count; ii++)
            {
                D = m_Devices[ii];

                if (D.m_DevicePath == DevicePath)
                {
                    DeviceItem = D;
                    return true;
                }
            }

            Msg.DisplayErrorMessage("DevList:GetDeviceByPath: Device not found. Device Path: " + DevicePath);
    
            return false;
        }
        catch (Exception ex)
        {
            string Error;

            Error = "DevList::GetDeviceByPath: Exception: " + ex.Message
                + Environment.NewLine
                + "Method: " + ex.TargetSite.Name;

            Msg.DisplayException(Error);

            return false;
        }
    }

    
    public bool GetDeviceByIndex(int Index,out USBDevice DeviceItem)
    {       
        DeviceItem = null;

        // The bounds are checked before the try block, so an index of -1 or of Count gives a
        // message and false instead of an exception.
        if ((Index < 0) || (Index >= m_Devices.Count))
        {
            Msg.DisplayErrorMessage("DevList:GetDeviceByIndex: Invalid index. Index: " + Index);
            return false;
        }

        try
        {
            DeviceItem = m_Devices[Index];
            return true;
        }
        catch (Exception ex)
        {
            string Error;

            Error = "DevList::GetDeviceByPath: Exception: " + ex.Message
                + Environment.NewLine
                + "Method: " + ex.TargetSite.Name;

            Msg.DisplayException(Error);
            
            return false;
        }
    }
        
    /// <summary>
    /// Unlike the other methods, this one has no exception handling and returns the list's Count
    /// directly.
    /// </summary>
    public int DeviceCount()
    {
        return(m_Devices.Count);
    }
}
}
