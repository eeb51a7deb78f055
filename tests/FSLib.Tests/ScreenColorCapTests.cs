using System.Drawing;
using System.Windows.Forms;
using FSLib.Windows.Dialogs;
using Xunit;

namespace FSLib.Tests
{
    public class ScreenColorCapTests
    {
        /// <summary>Presses a key the way the form receives one: through OnKeyDown, which raises KeyDown.</summary>
        class KeyedCap : ScreenColorCap
        {
            public Keys Key;

            protected override void OnShown(System.EventArgs e)
            {
                base.OnShown(e);
                var wait = new Timer { Interval = 50 };
                int ticks = 0;
                bool pressed = false;
                wait.Tick += (s, a) =>
                {
                    if (!pressed && Controls.Find("csrgb", false)[0].Text != "")
                    {
                        pressed = true;
                        OnKeyDown(new KeyEventArgs(Key));
                    }
                    else if (++ticks > 100)
                    {
                        // Not sampled, or not closed by the key, within 5 s.
                        wait.Stop();
                        DialogResult = DialogResult.Abort;
                    }
                };
                wait.Start();
            }
        }

        [Fact]
        public void Space_TakesTheColourUnderThePointer_EscapeCancels()
        {
            Color known = Color.FromArgb(200, 30, 60);
            using (var under = new Form { FormBorderStyle = FormBorderStyle.None, BackColor = known, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(100, 100, 200, 200) })
            {
                under.Show();
                Application.DoEvents();
                Cursor.Position = new Point(200, 200);

                using (var cap = new KeyedCap { Key = Keys.Space })
                {
                    Assert.Equal(DialogResult.OK, cap.ShowDialog());
                    Assert.Equal(known.ToArgb(), cap.SelectedColor.ToArgb());
                    Assert.Equal("#C81E3C", cap.Controls.Find("csrgb", false)[0].Text);
                }
                using (var cap = new KeyedCap { Key = Keys.Escape })
                    Assert.Equal(DialogResult.Cancel, cap.ShowDialog());
            }
        }
    }
}
