using System;
using System.Configuration;
using System.IO;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// The USB label printer's connection. The printer is the device file named by its vendor and
    /// product id in hex (2501/1416 is 09c5_0588), in the folder of the setting UsbDevicePath.
    /// </summary>
    class USBCLASS
    {
        FileStream device;

        public int OpenUsbDevice(int vid, int pid)
        {
            string folder = ConfigurationManager.AppSettings["UsbDevicePath"] ?? "/dev/usb";
            string path = Path.Combine(folder, vid.ToString("x4") + "_" + pid.ToString("x4"));
            try
            {
                // A character device or a FIFO: no creating, truncating or seeking.
                device = new FileStream(path, FileMode.Open, FileAccess.Write);
                return 1;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return 0;
            }
        }

        public void Send_Byte(byte[] data, int len)
        {
            device.Write(data, 0, len);
            device.Flush();
        }

        public void CloseDevice()
        {
            device.Close();
        }
    }
}
