/*
 * Tests StereoViewGrab's window geometry calls and stereoMouseCapt.MouseButtons on a live display.
 * A shown form's rectangle reads back as left, top, width and height. A child panel moved with
 * SetWindowPos reads back in screen coordinates, and mouse buttons held through xdotool come back
 * as a bit mask.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using Xunit;

using stereoToolset;

namespace stereoToolset.Tests
{
    // These run against the X server in DISPLAY (Xvfb), through stubs/user32.c.
    public class WindowAndMouseTests
    {
        [Fact]
        public void WindowGeometryIsReadAndSet()
        {
            using (Form form = new Form())
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = new Point(50, 60);
                form.Size = new Size(300, 200);
                Panel panel = new Panel();
                form.Controls.Add(panel);
                form.Show();
                // Processes pending messages so the form is shown and placed before its rectangle
                // is read.
                Application.DoEvents();
                StereoViewGrab grab = new StereoViewGrab();

                Assert.Equal(new[] { 50, 60, 300, 200 }, grab.getWindowRect(form.Handle));

                Assert.True(StereoViewGrab.SetWindowPos(panel.Handle, 0, 10, 20, 40, 30, 0));
                Point origin = form.PointToScreen(Point.Empty);
                // SetWindowPos placed the panel relative to the form's client area, so the
                // expected screen position adds the client origin.
                Assert.Equal(new[] { origin.X + 10, origin.Y + 20, 40, 30 }, grab.getWindowRect(panel.Handle));

                // A zero handle yields null rather than an array.
                Assert.Null(grab.getWindowRect(IntPtr.Zero));
            }
        }

        static void Xdotool(string arguments)
        {
            // Waiting for each run to finish ensures the press or release has happened before
            // MouseButtons is read.
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
                xdotool.WaitForExit();
        }

        [Fact]
        public void MouseButtonsGivesTheHeldButtons()
        {
            stereoMouseCapt mouse = new stereoMouseCapt();
            Assert.Equal(0, mouse.MouseButtons());
            try
            {
                Xdotool("mousedown 1");
                Xdotool("mousedown 3");
                // Buttons 1 and 3 give 1 + 4 = 5, and adding button 2 gives 7, so button n sets
                // bit n − 1.
                Assert.Equal(5, mouse.MouseButtons());
                Xdotool("mousedown 2");
                Assert.Equal(7, mouse.MouseButtons());
            }
            finally
            {
                // All three buttons are released even after a failure, so later tests start with
                // no buttons held.
                Xdotool("mouseup 1");
                Xdotool("mouseup 2");
                Xdotool("mouseup 3");
            }
        }
    }
}
