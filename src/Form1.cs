/*
 * Builds the dual-channel gain window's controls when the form is constructed.
 */
using System.Windows.Forms;

namespace AD8372_031510
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }
    }
}
