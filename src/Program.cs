/*
 * Drives a USB adapter from a Windows Forms window. Main finds the device by vendor and product
 * ID, loads firmware into its RAM, sends an initial setting and reads the state back before
 * showing the form. Every handler reuses the one control endpoint, whose target, request type and
 * request code are set once in Main, and changes only direction, Value and Index before each
 * transfer. The two channels run in parallel: vScrollBar1, textBox3 and textBox1 pair with Value
 * and buf[0]; vScrollBar2, textBox4 and textBox2 pair with Index and buf[1]. Every handler except
 * write_Click ends with read_Click, which refreshes the displays and leaves Value and Index at 0.
 */
using System;
using System.Windows.Forms;
using CyUSB;

namespace AD8372_031510
{
    static class Program
    {
        private static Form1 mainform = new Form1();

        static bool xferdatasuccess;
        static int buf_len = 2;
        /// <summary>
        /// This two-byte buffer is shared by every transfer. Reads fill buf[0] and buf[1] for the
        /// two channels, and writes send its current contents along with Value and Index.
        /// </summary>
        static byte[] buf = new byte[2];

        static bool loaded;

        static USBDeviceList myusbdevicelist;
        static CyFX2Device mydevice;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();

            mainform.button1.Click += new System.EventHandler(write_Click);
            mainform.button2.Click += new System.EventHandler(read_Click);
            mainform.vScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(vScrollBar1_Scroll);
            mainform.vScrollBar2.Scroll += new System.Windows.Forms.ScrollEventHandler(vScrollBar2_Scroll);
            mainform.textBox3.KeyDown += new System.Windows.Forms.KeyEventHandler(textBox3_KeyDown);
            mainform.textBox4.KeyDown += new System.Windows.Forms.KeyEventHandler(textBox4_KeyDown); 
            mainform.button3.Click += new System.EventHandler(button3_Click); 
            mainform.button4.Click += new System.EventHandler(button4_Click); 

            myusbdevicelist = new USBDeviceList(CyConst.DEVICES_CYUSB);

            // Application.Exit runs before any message loop has started, so Main falls through to
            // its end and the program stops.
            if (myusbdevicelist.Count == 0 || myusbdevicelist[0x456, 0xb403] == null)
            {
                MessageBox.Show("Fabrikam USB adapter not found");
                Application.Exit();
            }

            else
            {
                mydevice = myusbdevicelist[0x456, 0xb403] as CyFX2Device; //Assuming AD8372 USB adapter

                // The device is held in reset while the hex file is written into its RAM and
                // released afterwards, so the loaded code starts only once it is complete.
                mydevice.Reset(1);
                loaded = mydevice.LoadExternalRam("AD8372.hex");
                mydevice.Reset(0);
                // On failure Main returns without calling Application.Run, so the program ends
                // after the message.
                if (!loaded)
                {
                    MessageBox.Show("AD8372.hex could not be loaded into the adapter");
                    return;
                }

                mydevice.ControlEndPt.Target = CyConst.TGT_DEVICE;
                mydevice.ControlEndPt.ReqType = CyConst.REQ_VENDOR;
                mydevice.ControlEndPt.ReqCode = 0xDD;
                mydevice.ControlEndPt.Value = 0;		//Param1
                mydevice.ControlEndPt.Index = 0;		//Param2

                // A bar value of 9 is shown as -9 and maps to the lowest code, 1, in write_Click.
                mainform.vScrollBar1.Value = 9;
                mainform.vScrollBar2.Value = 9;

                // This first write sends 253 in both Value and Index. The following read then
                // fills all four text boxes before the form appears.
                mydevice.ControlEndPt.Direction = CyConst.DIR_TO_DEVICE;
                mydevice.ControlEndPt.Value = 253;
                mydevice.ControlEndPt.Index = 253;
                xferdatasuccess = mydevice.ControlEndPt.XferData(ref buf, ref buf_len);

                read_Click(null, null);

                Application.Run(mainform);
            }
        }

        /// <summary>
        /// Resets channel 2's bar and sends 253 in Index only. Value keeps what the previous
        /// transfer left, which is 0 after a read.
        /// </summary>
        private static void button4_Click(object sender, EventArgs e)
        {
            mainform.vScrollBar2.Value = 9;

            mydevice.ControlEndPt.Direction = CyConst.DIR_TO_DEVICE;
            mydevice.ControlEndPt.Index = 253;
            xferdatasuccess = mydevice.ControlEndPt.XferData(ref buf, ref buf_len);

            read_Click(null, null);
        }

        /// <summary>
        /// Resets channel 1's bar and sends 253 in Value. Index keeps what the previous transfer
        /// left, which is 0 after a read.
        /// </summary>
        private static void button3_Click(object sender, EventArgs e)
        {
            mainform.vScrollBar1.Value = 9;

            mydevice.ControlEndPt.Direction = CyConst.DIR_TO_DEVICE;
            mydevice.ControlEndPt.Value = 253;
            xferdatasuccess = mydevice.ControlEndPt.XferData(ref buf, ref buf_len);

            read_Click(null, null);
        }
        private static void textBox4_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && int.TryParse(mainform.textBox4.Text, out _)) // if 'Enter' pressed on a number
            {
                // The clamps decide before the bar is set: values above 32 end at bar -32, values
                // below -9 end at bar 9. Text that is not a number, such as "disabled", is left alone.
                if (int.Parse(mainform.textBox4.Text) > 32)
                    mainform.vScrollBar2.Value = -32;
                else if (int.Parse(mainform.textBox4.Text) < -9)
                    mainform.vScrollBar2.Value = 9;
                else
                    mainform.vScrollBar2.Value = -int.Parse(mainform.textBox4.Text);

                write_Click(null, null);
                read_Click(null, null);
            }
        }

        /// <summary>
        /// Uses the same parsing and clamps as textBox4_KeyDown, applied to vScrollBar1 and
        /// textBox3.
        /// </summary>
        private static void textBox3_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && int.TryParse(mainform.textBox3.Text, out _)) // if 'Enter' pressed on a number
            {
                if (int.Parse(mainform.textBox3.Text) > 32)
                    mainform.vScrollBar1.Value = -32;
                else if (int.Parse(mainform.textBox3.Text) < -9)
                    mainform.vScrollBar1.Value = 9;
                else
                    mainform.vScrollBar1.Value = -int.Parse(mainform.textBox3.Text);

                write_Click(null, null);
                read_Click(null, null);
            }
        }

        /// <summary>
        /// The text box shows the negated new value, so a bar moved to -5 shows 5. A write and a
        /// read-back follow at once.
        /// </summary>
        private static void vScrollBar2_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            mainform.textBox4.Text = string.Format("{0}", -e.NewValue);

            write_Click(null, null);
            read_Click(null, null);
        }

        private static void vScrollBar1_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            mainform.textBox3.Text = string.Format("{0}", -e.NewValue);

            write_Click(null, null);
            read_Click(null, null);
        }

        /// <summary>
        /// Each enabled channel's code is 1 + 4 × (9 − bar value): bar 9 gives 1, bar -5 (text 5)
        /// gives 57, and bar -32 gives 165. A channel whose text box reads "disabled" keeps the
        /// Value or Index left by the previous transfer.
        /// </summary>
        private static void write_Click(object sender, EventArgs e)
        {
            mydevice.ControlEndPt.Direction = CyConst.DIR_TO_DEVICE;
            if (mainform.textBox3.Text.CompareTo("disabled") != 0)
                mydevice.ControlEndPt.Value = (ushort)(1 + 4 * (-mainform.vScrollBar1.Value + 9));
            if (mainform.textBox4.Text.CompareTo("disabled") != 0)
                mydevice.ControlEndPt.Index = (ushort)(1 + 4 * (-mainform.vScrollBar2.Value + 9));

            xferdatasuccess = mydevice.ControlEndPt.XferData(ref buf, ref buf_len);
        }
        /// <summary>
        /// Reads two bytes and shows each minus 9, so a byte of 14 shows as 5. A byte of 63 is
        /// shown as is and marks that channel's set-point box "disabled", which makes write_Click
        /// stop updating that channel's field.
        /// </summary>
        private static void read_Click(object sender, EventArgs e)
        {
            mydevice.ControlEndPt.Direction = CyConst.DIR_FROM_DEVICE;
            mydevice.ControlEndPt.Value = 0;
            mydevice.ControlEndPt.Index = 0;

            xferdatasuccess = mydevice.ControlEndPt.XferData(ref buf, ref buf_len);

            mainform.textBox1.Text = string.Format("{0}", buf[0] - 9);
            mainform.textBox2.Text = string.Format("{0}", buf[1] - 9);
            if (buf[0] == 63)
            {
                mainform.textBox1.Text = "63";
                mainform.textBox3.Text = "disabled";
            }
            if (buf[1] == 63)
            {
                mainform.textBox2.Text = "63";
                mainform.textBox4.Text = "disabled";
            }
        }
    }
}
