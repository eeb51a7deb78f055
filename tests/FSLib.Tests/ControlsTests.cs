/*
 * Tests for the FSLib Windows Forms controls, each run on a real form that is shown:
 * OrderEditListBox reordering, its move-state event and owner-drawn item heights, DockIcon hover
 * growth and click bounce, ListViewExtend's handling of a reflected double-click notification, and
 * ctlScrollAboutDesigner inside a design host. The DockIcon tests call the protected input
 * handlers through PointedDockIcon, then wait with PumpUntil, which processes this thread's
 * messages while polling the heights.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FSLib.Windows.Controls;
using FSLib.Windows.Controls.Common;
using Xunit;

namespace FSLib.Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// Adds the box to the form and shows the form, so tests query a created, visible control;
        /// the caller owns and disposes the form.
        /// </summary>
        static OrderEditListBox ListIn(Form form, params string[] items)
        {
            var box = new OrderEditListBox();
            box.Items.AddRange(items);
            form.Controls.Add(box);
            form.Show();
            return box;
        }

        [Fact]
        public void OrderEditListBox_MovesTheSelectedItemAndTheSelection()
        {
            using (var form = new Form())
            {
                var box = ListIn(form, "a", "b", "c", "d");
                // ItemHeight unset: the base height lays the items out.
                Assert.True(box.GetItemRectangle(0).Height > 0);
                // Starts from b at index 1; each move below carries the selection along with the
                // item.
                box.SelectedIndex = 1;
                box.MoveFirst();
                Assert.Equal("b a c d", string.Join(" ", box.Items.Cast<string>()));
                Assert.Equal(0, box.SelectedIndex);
                box.MoveLast();
                Assert.Equal("a c d b", string.Join(" ", box.Items.Cast<string>()));
                Assert.Equal(3, box.SelectedIndex);
                // At the last index MoveForward changes nothing, so only MoveBackward acts: a c d
                // b becomes a c b d, with the selection on 2.
                box.MoveForward();
                box.MoveBackward();
                Assert.Equal("a c b d", string.Join(" ", box.Items.Cast<string>()));
                Assert.Equal(2, box.SelectedIndex);
                box.MoveForward();
                Assert.Equal("a c d b", string.Join(" ", box.Items.Cast<string>()));
                Assert.Equal(3, box.SelectedIndex);
                // At index 0 both MoveFirst and MoveBackward are no-ops, so the order stays a c d
                // b.
                box.SelectedIndex = 0;
                box.MoveFirst();
                box.MoveBackward();
                Assert.Equal("a c d b", string.Join(" ", box.Items.Cast<string>()));
            }
        }

        [Fact]
        public void OrderEditListBox_ReportsWhichMovesAreValid()
        {
            using (var form = new Form())
            {
                var box = ListIn(form, "a", "b", "c");
                var states = new List<string>();
                // Each event is logged as CurrentIndex/MaxIndex plus the allowed directions;
                // MaxIndex is the last index, so it is 2 for three items.
                box.ActionValuableChanged += (s, e) => states.Add(e.State.CurrentIndex + "/" + e.State.MaxIndex + (e.State.CanMoveUp ? " up" : "") + (e.State.CanMoveDown ? " down" : ""));
                // Each selection change raises exactly one event, giving the first three entries:
                // the first item can only move down, the middle one both ways, and the last one
                // only up.
                box.SelectedIndex = 0;
                box.SelectedIndex = 1;
                box.SelectedIndex = 2;
                // Adding an item raises nothing by itself; CheckActionState re-reports, and index
                // 2 of four items (max 3) can now move both ways.
                box.Items.Add("d");
                box.CheckActionState();
                // With no selection, neither direction is allowed.
                box.SelectedIndex = -1;
                Assert.Equal(new[] { "0/2 down", "1/2 up down", "2/2 up", "2/3 up down", "-1/3" }, states);
            }
        }

        [Fact]
        public void OrderEditListBox_ItemHeightSetsEachItem_AndRefreshRemeasuresTheSelected()
        {
            using (var form = new Form())
            {
                // OwnerDrawVariable makes the list box ask for each item's height, and the asserts
                // show the control answers from ItemHeight.
                var box = new OrderEditListBox { DrawMode = DrawMode.OwnerDrawVariable, ItemHeight = 30 };
                box.Items.AddRange(new object[] { "a", "b", "c" });
                form.Controls.Add(box);
                form.Show();
                Assert.Equal(new[] { 30, 30, 30 }, Enumerable.Range(0, 3).Select(i => box.GetItemRectangle(i).Height));
                // Changing ItemHeight and then calling Refresh remeasures only the selected item:
                // index 1 becomes 40 while 0 and 2 keep 30.
                box.SelectedIndex = 1;
                box.ItemHeight = 40;
                box.Refresh();
                Assert.Equal(new[] { 30, 40, 30 }, Enumerable.Range(0, 3).Select(i => box.GetItemRectangle(i).Height));
                // Refresh with nothing selected has no assert; it only has to complete without
                // throwing.
                box.SelectedIndex = -1;
                box.Refresh();
            }
        }

        /// <summary>Raises the pointer and click events the way the form's input does.</summary>
        class PointedDockIcon : DockIcon
        {
            /// <summary>
            /// Calls the protected handlers directly, so the tests need no real pointer over the
            /// control.
            /// </summary>
            public void PointerIn() { OnMouseEnter(EventArgs.Empty); }
            public void PointerOut() { OnMouseLeave(EventArgs.Empty); }
            public void ClickIt() { OnClick(EventArgs.Empty); }
        }

        /// <summary>Runs the message loop until done() holds or 5 s pass.</summary>
        static void PumpUntil(Func<bool> done)
        {
            // Returns silently on timeout; the assertions that follow then report whatever state
            // was reached.
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!done() && DateTime.Now < end)
            {
                // DoEvents runs the messages pending on this thread, so work the controls queue
                // there can proceed; the sleep keeps the loop from busy-spinning.
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
        }

        [Fact]
        public void DockIcon_GrowsOnPointerInKeepingItsAnchor_AndShrinksBackOnPointerOut()
        {
            using (var form = new Form { ClientSize = new Size(400, 300) })
            {
                // corner keeps its bottom-right point fixed while growing; centred keeps the
                // default ImageAnchor and, as the asserts show, grows about its centre.
                var corner = new PointedDockIcon { Location = new Point(200, 200), ImageAnchor = AnchorStyles.Right | AnchorStyles.Bottom };
                var centred = new PointedDockIcon { Location = new Point(50, 50) };
                var sizes = new List<int>();
                corner.SizeChanged += (s, e) => sizes.Add(corner.Height);
                form.Controls.Add(corner);
                form.Controls.Add(centred);
                form.Show();
                corner.PointerIn();
                centred.PointerIn();
                PumpUntil(() => corner.Height == 64 && centred.Height == 64);

                // Growth runs from the resting 48 to 64 in steps of 2, with one SizeChanged per
                // step, giving 8 events.
                Assert.Equal(new[] { 50, 52, 54, 56, 58, 60, 62, 64 }, sizes);
                // Anchor check: 200 + 48 = 248 and 184 + 64 = 248, so the right and bottom edges
                // stay put.
                Assert.Equal(new Rectangle(184, 184, 64, 64), corner.Bounds);
                // Centre check: 50 + 48/2 = 74 and 42 + 64/2 = 74.
                Assert.Equal(new Rectangle(42, 42, 64, 64), centred.Bounds);

                corner.PointerOut();
                centred.PointerOut();
                PumpUntil(() => corner.Height == 48 && centred.Height == 48);
                // Shrinking back restores both icons' original bounds exactly.
                Assert.Equal(new Rectangle(200, 200, 48, 48), corner.Bounds);
                Assert.Equal(new Rectangle(50, 50, 48, 48), centred.Bounds);
                // Also checks that the toolbox bitmap declared on DockIcon resolves to an image.
                var art = (ToolboxBitmapAttribute)TypeDescriptor.GetAttributes(typeof(DockIcon))[typeof(ToolboxBitmapAttribute)];
                Assert.NotNull(art.GetImage(typeof(DockIcon)));
            }
        }

        [Fact]
        public void DockIcon_ClickBouncesThenRaisesIconClickOnce_NotWithZeroResize()
        {
            using (var form = new Form())
            {
                var icon = new PointedDockIcon { Location = new Point(20, 20) };
                // With HoverImageResize 0 the test expects no IconClick and no size change at all.
                var still = new PointedDockIcon { Location = new Point(120, 20), HoverImageResize = 0 };
                var outward = new PointedDockIcon { Location = new Point(200, 20), HoverImageResize = 10 };
                int clicks = 0, sizeAtClick = 0, stillClicks = 0, outwardAtClick = 0;
                bool onUiThread = false;
                var sizes = new List<int>();
                icon.IconClick += (s, e) => { sizeAtClick = icon.Height; clicks++; onUiThread = !icon.InvokeRequired; };
                outward.IconClick += (s, e) => outwardAtClick = outward.Height;
                still.IconClick += (s, e) => stillClicks++;
                icon.SizeChanged += (s, e) => sizes.Add(icon.Height);
                form.Controls.Add(icon);
                form.Controls.Add(still);
                form.Controls.Add(outward);
                form.Show();
                icon.PointerIn();
                outward.PointerIn();
                PumpUntil(() => icon.Height == 64 && outward.Height == 64);
                // Only the click animation is recorded, starting from the hovered 64.
                sizes.Clear();
                icon.ClickIt();
                still.ClickIt();
                outward.ClickIt();
                // Waits only for the two icons expected to report a click; still is expected never
                // to report one.
                PumpUntil(() => clicks > 0 && outwardAtClick > 0);
                // Keeps pumping for another 300 ms, so a second IconClick, or a late one from
                // still, would be counted before the asserts.
                DateTime after = DateTime.Now.AddMilliseconds(300);
                PumpUntil(() => DateTime.Now > after);

                // The bounce shrinks 64 to 54 in five steps of 2, then grows back in five;
                // IconClick comes after that, with the height already at 64.
                Assert.Equal(new[] { 62, 60, 58, 56, 54, 56, 58, 60, 62, 64 }, sizes);
                Assert.Equal(1, clicks);
                Assert.Equal(64, sizeAtClick);
                Assert.True(onUiThread);
                // With HoverImageResize 10 the icon still reaches 64 on hover and is 64 when its
                // IconClick fires.
                Assert.Equal(64, outwardAtClick);
                Assert.Equal(0, stillClicks);
                // The click on still left it at its resting 48.
                Assert.Equal(48, still.Height);
            }
        }

        [Fact]
        public void ListViewExtend_DoubleClickNotification_RaisesDoubleClickOrGoesToTheBase()
        {
            using (var form = new Form())
            {
                var list = new ListViewExtend { CheckBoxes = true, View = View.Details };
                list.Items.Add("a");
                form.Controls.Add(list);
                form.Show();
                int doubleClicks = 0;
                list.DoubleClick += (s, e) => doubleClicks++;
                // The native list view's NM_DBLCLK, reflected back to the control: WM_REFLECT + WM_NOTIFY with an NMHDR.
                IntPtr nmhdr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FSLib.Windows.API.NativeMethods.NMHDR)));
                try
                {
                    // hwndFrom is the list's own handle, so the notification appears to come from
                    // the native list view; idFrom stays zero.
                    Marshal.StructureToPtr(new FSLib.Windows.API.NativeMethods.NMHDR { hwndFrom = list.Handle, code = -3 }, nmhdr, false);
                    // The base's default handling sets Result; a message kept from it keeps the 7 put here.
                    Message m = Message.Create(list.Handle, 0x2000 + 0x4E, IntPtr.Zero, nmhdr);
                    // Disabled: the control handles the notification itself, raising DoubleClick
                    // and leaving Result as set.
                    list.EnableDblClickToCheckItem = false;
                    m.Result = (IntPtr)7;
                    // OnMessage runs the control's message handling directly and synchronously, so
                    // the effects can be checked at once.
                    list.WindowTarget.OnMessage(ref m);
                    Assert.Equal(1, doubleClicks);
                    Assert.Equal((IntPtr)7, m.Result);

                    // Enabled: the message goes to the base handling, which zeroes Result, and
                    // DoubleClick is not raised from this path.
                    list.EnableDblClickToCheckItem = true;
                    list.WindowTarget.OnMessage(ref m);
                    Assert.Equal(1, doubleClicks);
                    Assert.Equal(IntPtr.Zero, m.Result);
                }
                finally
                {
                    // Freed in finally so the unmanaged block is released even when an assertion
                    // throws.
                    Marshal.FreeHGlobal(nmhdr);
                }
            }
        }

        [Fact]
        public void ScrollAboutDesigner_RemovesPropertiesInADesignerHost()
        {
            // Attaches the designer by name to FlowLayoutPanel through TypeDescriptor, so a
            // FlowLayoutPanel created in a designer host gets it.
            var provider = TypeDescriptor.AddAttributes(typeof(FlowLayoutPanel), new DesignerAttribute("FSLib.Windows.Dialogs.ctlScrollAboutDesigner, FSLib"));
            try
            {
                using (var surface = new DesignSurface(typeof(Form)))
                {
                    var host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
                    // CreateComponent sites the panel in the host, which creates its designer; the
                    // designer then shapes what GetProperties returns.
                    var properties = TypeDescriptor.GetProperties(host.CreateComponent(typeof(FlowLayoutPanel)));
                    // Each listed property is filtered out, while BackColor and Text stay visible.
                    foreach (string removed in new[] { "AllowDrop", "AutoScroll", "AutoSize", "Font", "ForeColor", "Margin", "Padding", "TabIndex", "TabStop" })
                        Assert.Null(properties[removed]);
                    Assert.NotNull(properties["BackColor"]);
                    Assert.NotNull(properties["Text"]);
                }
            }
            finally
            {
                // Removing the provider in finally restores FlowLayoutPanel's metadata for the
                // rest of the process.
                TypeDescriptor.RemoveProvider(provider, typeof(FlowLayoutPanel));
            }
        }
    }
}
