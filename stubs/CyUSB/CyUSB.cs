// Stand-in for Cypress's CyUSB library and the FX2 adapter with its AD8372 firmware: no registry
// serves CyUSB, and it drives a Windows driver and a device that this machine lacks. The adapters
// plugged in come from the environment variable CYUSB_DEVICES ("0456:B403", comma-separated).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace CyUSB
{
    public static class CyConst
    {
        public const byte DEVICES_CYUSB = 1;
        public const byte TGT_DEVICE = 0;
        public const byte REQ_VENDOR = 0x40;
        public const byte DIR_TO_DEVICE = 0;
        public const byte DIR_FROM_DEVICE = 0x80;
    }

    public class USBDeviceList
    {
        List<CyFX2Device> devices = new List<CyFX2Device>();

        public USBDeviceList(byte deviceMask)
        {
            string plugged = Environment.GetEnvironmentVariable("CYUSB_DEVICES") ?? "";
            foreach (string ids in plugged.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = ids.Trim().Split(':');
                devices.Add(new CyFX2Device(int.Parse(parts[0], NumberStyles.HexNumber), int.Parse(parts[1], NumberStyles.HexNumber)));
            }
        }

        public int Count { get { return devices.Count; } }

        public CyFX2Device this[int vid, int pid]
        {
            get { return devices.Find(d => d.VendorID == vid && d.ProductID == pid); }
        }
    }

    public class CyFX2Device
    {
        internal readonly int VendorID, ProductID;
        readonly byte[] ram = new byte[0x10000];
        bool held, firmware;

        internal CyFX2Device(int vid, int pid)
        {
            VendorID = vid;
            ProductID = pid;
            ControlEndPt = new CyControlEndPoint(this);
        }

        public CyControlEndPoint ControlEndPt { get; private set; }

        internal bool Running { get { return !held && firmware; } }

        /// <summary>1 holds the CPU in reset, 0 releases it; the firmware runs once released.</summary>
        public void Reset(int hold)
        {
            held = hold != 0;
        }

        /// <summary>Loads the Intel HEX file's data records into RAM while the CPU is held.</summary>
        public bool LoadExternalRam(string fileName)
        {
            if (!held)
                return false;
            try
            {
                foreach (string line in File.ReadAllLines(fileName))
                {
                    if (line.Length < 11 || line[0] != ':')
                        continue;
                    int count = Convert.ToInt32(line.Substring(1, 2), 16);
                    int address = Convert.ToInt32(line.Substring(3, 4), 16);
                    if (line.Substring(7, 2) == "00")
                        for (int i = 0; i < count; i++)
                            ram[address + i] = Convert.ToByte(line.Substring(9 + 2 * i, 2), 16);
                }
            }
            catch (Exception)
            {
                return false;
            }
            firmware = true;
            return true;
        }
    }

    public class CyControlEndPoint
    {
        readonly CyFX2Device device;
        /// <summary>The gain code of each channel: 0..41 for -9..32 dB, 63 when disabled.</summary>
        readonly byte[] channels = new byte[2];

        internal CyControlEndPoint(CyFX2Device device)
        {
            this.device = device;
        }

        public byte Target { get; set; }
        public byte ReqType { get; set; }
        public byte ReqCode { get; set; }
        public byte Direction { get; set; }
        public ushort Value { get; set; }
        public ushort Index { get; set; }

        /// <summary>Vendor request 0xDD: to the device, Value and Index load channels 1 and 2 where
        /// their bit 0 is set; from the device, buf gets both channels' codes.</summary>
        public bool XferData(ref byte[] buf, ref int len)
        {
            if (!device.Running || Target != CyConst.TGT_DEVICE || ReqType != CyConst.REQ_VENDOR || ReqCode != 0xDD)
                return false;
            if (Direction == CyConst.DIR_FROM_DEVICE)
            {
                len = Math.Min(len, channels.Length);
                Array.Copy(channels, buf, len);
                return true;
            }
            ushort[] fields = { Value, Index };
            for (int i = 0; i < 2; i++)
                if ((fields[i] & 1) != 0)
                    channels[i] = (byte)((fields[i] >> 2) & 0x3F);
            return true;
        }
    }
}
