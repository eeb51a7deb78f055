/*
 * Drives the ScreenColorCap dialog modally through a subclass that polls on a 50 ms WinForms timer
 * until the csrgb control shows text, then runs a test-supplied action once. One test paints a
 * borderless form of a known colour at the screen origin, then checks that Space accepts that
 * colour while Escape and btnClose cancel. The other checks where the dialog opens and where it
 * moves once the pointer enters it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FSLib.Windows.Dialogs;
using Xunit;

namespace FSLib.Tests
{
    public class ScreenColorCapTests
    {
        /// <summary>Once the form has sampled the screen, does what a user would: Use presses a key (through OnKeyDown, which raises KeyDown) or clicks.</summary>
        class UsedCap : ScreenColorCap
        {
            /// <summary>
            /// Set before ShowDialog; it runs on the UI thread from the timer's Tick, at most once
            /// per dialog.
            /// </summary>
            public Action<UsedCap> Use;

            public void Press(Keys key) => OnKeyDown(new KeyEventArgs(key));

            protected override void OnShown(EventArgs e)
            {
                base.OnShown(e);
                // The timer keeps ticking after Use has run, so a dialog that Use fails to close
                // still reaches the else branch and ends ShowDialog with Abort, instead of hanging
                // the test run.
                var wait = new Timer { Interval = 50 };
                int ticks = 0;
                bool used = false;
                wait.Tick += (s, a) =>
                {
                    if (!used && Controls.Find("csrgb", false)[0].Text != "")
                    {
                        used = true;
                        Use(this);
                    }
                    else if (++ticks > 100)
                    {
                        // Not sampled, or not closed, within 5 s.
                        wait.Stop();
                        DialogResult = DialogResult.Abort;
                    }
                };
                wait.Start();
            }
        }

        [Fact]
        public void SpaceTakesTheColourAtTheScreensCorner_EscapeAndCloseCancel()
        {
            Color known = Color.FromArgb(200, 30, 60);
            // The pointer is also moved to (0,0) below, so the pixel the dialog samples should
            // belong to this form.
            using (var under = new Form { FormBorderStyle = FormBorderStyle.None, BackColor = known, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 200, 200) })
            {
                under.Show();
                Application.DoEvents();
                Cursor.Position = Point.Empty;

                using (var cap = new UsedCap { Use = c => c.Press(Keys.Space) })
                {
                    Assert.Equal(DialogResult.OK, cap.ShowDialog());
                    Assert.True(cap.Processed);
                    Assert.Equal(known.ToArgb(), cap.SelectedColor.ToArgb());
                    // 200, 30 and 60 are C8, 1E and 3C in hex, giving the expected text.
                    Assert.Equal("#C81E3C", cap.Controls.Find("csrgb", false)[0].Text);
                }
                // Both cancel paths must return Cancel and leave Processed false.
                foreach (Action<UsedCap> cancel in new Action<UsedCap>[] { c => c.Press(Keys.Escape), c => ((Button)c.Controls.Find("btnClose", false)[0]).PerformClick() })
                    using (var cap = new UsedCap { Use = cancel })
                    {
                        Assert.Equal(DialogResult.Cancel, cap.ShowDialog());
                        Assert.False(cap.Processed);
                    }
            }
        }

        [Fact]
        public void OpensAtTheBottomRight_MovesToTheBottomLeftWhenThePointerEnters()
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Point opened = Point.Empty;
            Cursor.Position = new Point(100, 100);
            using (var cap = new UsedCap())
            {
                cap.Use = c =>
                {
                    opened = c.Location;
                    // Subscribed only after the opening position is read, so the first move closes
                    // the dialog and Location keeps the moved position.
                    c.LocationChanged += (s, e) => c.Press(Keys.Escape);
                    // Client point (5,60) lies inside the dialog, so the pointer enters it.
                    Cursor.Position = c.PointToScreen(new Point(5, 60));
                };
                Assert.Equal(DialogResult.Cancel, cap.ShowDialog());
                Assert.Equal(new Point(area.Right - cap.Width, area.Bottom - cap.Height), opened);
                Assert.Equal(new Point(area.Left, area.Bottom - cap.Height), cap.Location);
            }
        }
    }
}
