/*
 * These tests start the program's Main once, with the adapter listed in the environment, and wait
 * for its window. They then drive the controls on the UI thread by setting text, raising the
 * protected key and scroll handlers, and clicking buttons. Each test compares a six-value snapshot
 * of both channels. All tests share one running window, so each test sets every channel it
 * asserts.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace AD8372_031510.Tests
{
    /// <summary>Runs the program's Main once, with the adapter plugged in, and keeps its window.</summary>
    public class RunningProgram
    {
        public readonly Form1 Form;
        public readonly string[] AtStart;

        public RunningProgram()
        {
            // The stub device list reads this variable when built, so it must be set before Main
            // runs.
            Environment.SetEnvironmentVariable("CYUSB_DEVICES", "0456:B403");
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // A background thread lets the fixture return while the message loop runs, and it
            // cannot keep the test process alive.
            var main = new Thread(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, null)) { IsBackground = true };
            // Windows Forms controls need a single-threaded apartment.
            main.SetApartmentState(ApartmentState.STA);
            main.Start();
            // Polls up to 300 times at 100 ms, about 30 seconds, for a Form1 whose handle exists,
            // since Invoke needs one; Form stays null on timeout.
            for (int i = 0; i < 300 && Form == null; i++)
            {
                Thread.Sleep(100);
                Form = Application.OpenForms.OfType<Form1>().FirstOrDefault(f => f.IsHandleCreated);
            }
            // Taken before any test changes the window, so the start check does not depend on test
            // order.
            AtStart = Screen();
        }

        /// <summary>What the window shows: typed box, read-back box and bar of channel 1, then of channel 2.</summary>
        public string[] Screen()
        {
            var f = Form;
            // Controls are read on the thread that owns them.
            return (string[])f.Invoke(new Func<string[]>(() => new[] {
                f.textBox3.Text, f.textBox1.Text, f.vScrollBar1.Value.ToString(),
                f.textBox4.Text, f.textBox2.Text, f.vScrollBar2.Value.ToString() }));
        }
    }

    public class GainPanelTests : IClassFixture<RunningProgram>
    {
        readonly RunningProgram program;
        readonly Form1 f;

        public GainPanelTests(RunningProgram program)
        {
            this.program = program;
            f = program.Form;
        }

        void OnUi(Action action) { f.Invoke(action); }

        void Type(TextBox box, string text)
        {
            OnUi(() =>
            {
                box.Text = text;
                // OnKeyDown is protected, so reflection raises an Enter press, as a user would,
                // after the text changes.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
            });
        }

        [Fact]
        public void StartDisablesBothChannels()
        {
            // Both channels start disabled: the read-back shows code 63 and the bar sits at its
            // maximum, 9.
            Assert.Equal(new[] { "disabled", "63", "9", "disabled", "63", "9" }, program.AtStart);

            // With another device alone plugged in, the program waits on its message instead of failing.
            var start = new ProcessStartInfo("mono", "AD8372_031510.exe") { UseShellExecute = false, RedirectStandardError = true };
            // Only a different vendor and product pair is listed, so the expected adapter is
            // absent.
            start.EnvironmentVariables["CYUSB_DEVICES"] = "04B4:8613";
            using (var other = Process.Start(start))
            {
                bool ended = other.WaitForExit(5000);
                if (!ended)
                    other.Kill();
                // A program still running after 5 s counts as waiting; if it ended, its error
                // output becomes the failure message.
                Assert.False(ended, other.StandardError.ReadToEnd());
            }
        }

        [Fact]
        public void ScrollingABarWritesAndReadsBackItsGain()
        {
            Type(f.textBox4, "5");
            OnUi(() =>
            {
                // Setting Value raises no Scroll event, so OnScroll is raised too; bar -12 stands
                // for gain 12.
                f.vScrollBar1.Value = -12;
                typeof(ScrollBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(f.vScrollBar1, new object[] { new ScrollEventArgs(ScrollEventType.EndScroll, -12) });
            });
            Assert.Equal(new[] { "12", "12", "-12", "5", "5", "-5" }, program.Screen());
        }

        [Fact]
        public void TypedGainMovesTheBarAndIsReadBack()
        {
            Type(f.textBox3, "7");
            Type(f.textBox4, "20");
            Assert.Equal(new[] { "7", "7", "-7", "20", "20", "-20" }, program.Screen());
            Type(f.textBox3, "40");
            Type(f.textBox4, "-20");
            // 40 is above the 32 top, so read-back and bar show 32 and -32; -20 is below -9,
            // giving -9 and bar 9, while the typed text stays.
            Assert.Equal(new[] { "40", "32", "-32", "-20", "-9", "9" }, program.Screen());
        }

        [Fact]
        public void WriteSendsTheBarsGainAndReadShowsIt()
        {
            Type(f.textBox4, "3");
            OnUi(() => { f.button3.PerformClick(); f.textBox3.Text = ""; f.button1.PerformClick(); });
            // After Write, channel 1's read-back still shows 63.
            Assert.Equal("63", program.Screen()[1]);
            OnUi(() => f.button2.PerformClick());
            // After disabling, the bar stayed at 9, so the gain sent was -9, which Read now shows.
            Assert.Equal(new[] { "", "-9", "9", "3", "3", "-3" }, program.Screen());
        }

        [Fact]
        public void DisablingOneChannelLeavesTheOther()
        {
            Type(f.textBox3, "10");
            Type(f.textBox4, "20");
            OnUi(() => f.button3.PerformClick());
            // Typing disabled leaves channel 1 disabled and channel 2 unchanged at 20.
            Type(f.textBox3, "disabled");
            Assert.Equal(new[] { "disabled", "63", "9", "20", "20", "-20" }, program.Screen());
            Type(f.textBox3, "10");
            OnUi(() => f.button4.PerformClick());
            Assert.Equal(new[] { "10", "10", "-10", "disabled", "63", "9" }, program.Screen());
        }
    }
}
