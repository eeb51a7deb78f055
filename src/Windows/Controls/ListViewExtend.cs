/*
 * Handles the list view's reflected double-click notification: when EnableDblClickToCheckItem is
 * false, the control raises DoubleClick itself and keeps the base ListView from handling that
 * notification.
 */
using System.Windows.Forms;
using System.ComponentModel;
using FSLib.Windows.API;

namespace FSLib.Windows.Controls
{
    public class ListViewExtend:ListView
    {
        private const int WM_NOTIFY = 0x004E;
        private const int WM_REFLECT = 0x2000;
        private const int NM_DBLCLK = -3;

        public ListViewExtend():base()
        {
            this.EnableDblClickToCheckItem = true;
        }

        /// <summary>
        /// 是否允许通过双击来选中复选框
        /// </summary>
        [Description("是否允许通过双击来选中复选框")]
        public bool EnableDblClickToCheckItem { get; set; }

        protected override void WndProc(ref Message m)
        {
            // WM_REFLECT + WM_NOTIFY (0x204E) is a notification that has been sent back to this
            // control. Any other message, or one that WmReflectNotify declines, goes to the base.
            if (m.Msg == WM_REFLECT + WM_NOTIFY)
            {
                if (WmReflectNotify(ref m))
                {
                    return;
                }
            }
            base.WndProc(ref m);
        }

        private unsafe bool WmReflectNotify(ref Message m)
        {
            NativeMethods.NMHDR* pnmh;
            // LParam points at the notification's NMHDR header, and only its code is read.
            pnmh = (NativeMethods.NMHDR*)m.LParam;
            switch(pnmh->code)
            {
                case NM_DBLCLK:
                    if (!this.EnableDblClickToCheckItem)
                    {
                        this.OnDoubleClick(new System.EventArgs());
                        return true;
                    }
                    break;
            }
            return false;
        }
    }
}
