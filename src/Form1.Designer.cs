using System.Drawing;
using System.Windows.Forms;

namespace AD8372_031510
{
    partial class Form1
    {
        private void InitializeComponent()
        {
            // Channel 1 on the left, channel 2 on the right: bar (position = -gain), typed gain,
            // read-back, disable button; Write and Read below.
            vScrollBar1 = new VScrollBar { Location = new Point(50, 12), Size = new Size(20, 200), Minimum = -32, Maximum = 9, LargeChange = 1 };
            vScrollBar2 = new VScrollBar { Location = new Point(190, 12), Size = new Size(20, 200), Minimum = -32, Maximum = 9, LargeChange = 1 };
            textBox3 = new TextBox { Location = new Point(12, 220) };
            textBox4 = new TextBox { Location = new Point(150, 220) };
            textBox1 = new TextBox { Location = new Point(12, 248), ReadOnly = true };
            textBox2 = new TextBox { Location = new Point(150, 248), ReadOnly = true };
            button3 = new Button { Location = new Point(12, 276), Size = new Size(100, 36), Text = "Disable channel 1" };
            button4 = new Button { Location = new Point(150, 276), Size = new Size(100, 36), Text = "Disable channel 2" };
            button1 = new Button { Location = new Point(12, 320), Text = "Write" };
            button2 = new Button { Location = new Point(150, 320), Text = "Read" };
            ClientSize = new Size(262, 355);
            Controls.AddRange(new Control[] { vScrollBar1, vScrollBar2, textBox3, textBox4, textBox1, textBox2, button3, button4, button1, button2 });
            Text = "Dual amplifier gain";
        }

        public VScrollBar vScrollBar1, vScrollBar2;
        public TextBox textBox1, textBox2, textBox3, textBox4;
        public Button button1, button2, button3, button4;
    }
}
