/*
 * Shows a borderless, topmost window that samples screen colours under the mouse pointer. On Load,
 * BeginCap sizes the window, puts it at the bottom right of the primary screen's working area and
 * starts a 50 ms timer. On each tick after the pointer has moved, the primary screen is captured
 * and handed to SetData. SetData paints an 11x11 enlarged grid of the pixels around the pointer, a
 * crosshair and a preview box, and records the colour under the pointer. Space ends capture with
 * OK and sets Processed. Escape ends it with Cancel, and the Close button returns OK only if
 * Processed is already set.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FSLib.Windows.Utils;

namespace FSLib.Windows.Dialogs
{
    public class ScreenColorCap : System.Windows.Forms.Form
    {
        #region 定义变量
        readonly int baseX = 12;                        //左上角X坐标
        readonly int baseY = 46;                        //左上角Y坐标
        readonly int _totalWidth = 11;                 //总列数           
        readonly int _totalHeight = 11;                 //总行数          
        readonly int _boxSize = 10;                     //单个框的尺寸
        Size workingArea;                               //工作区大小
        Point formLoc;                                  //窗体位置
        Point ptLeftBottom;                             //窗体出现的底部左边位置
        Point ptRightBottom;                            //窗体出现的底部右边位置
        Color _lineColor;                               //框线的颜色
        Color _boxColor;                                //中心框的颜色
        bool _Processed;                                //标志窗口中的内容是否有效
        int _PreviewBoxSize;                            //预览框的大小
        /// <summary>
        /// _lp draws the grid and the preview outline, and _bp draws the crosshair. LineColor and
        /// BoxColor read and write these pens in place, so _lineColor and _boxColor only seed them
        /// in the constructor.
        /// </summary>
        Pen _lp;
        Pen _bp;
        /// <summary>
        /// tx and ty are the grid's pixel extent: 11 cells of 10 px, each with a 1 px line, plus
        /// the closing line, 11*11+1 = 122.
        /// </summary>
        int tx;
        int ty;
        /// <summary>
        /// yz and xz are the crosshair lines through the grid's middle: 46+61 = 107 and 12+61 = 73,
        /// both inside cell 5 of 0–10.
        /// </summary>
        int yz;
        int xz;
        /// <summary>
        /// inCap gates hok_KeyDown. Once it is cleared, Space and Escape are ignored.
        /// </summary>
        bool inCap;
        Color _SelectColor;  //鼠标停留点颜色
        /// <summary>
        /// _mlx and _mly hold the pointer position last sampled by SetData, and PointerMoved
        /// compares against them.
        /// </summary>
        int _mlx;
        int _mly;
        #endregion

        #region API函数声明
        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(
            IntPtr hdcDest, // handle to destination device context
            int nXDest,     // x-coord of destination upper-left corner
            int nYDest,     // y-coord of destination upper-left corner
            int nWidth,     // width of destination rectangle
            int nHeight,    // height of destination rectangle
            IntPtr ddcSrc, // handle to source device context
            int nXSrc,      // x-coordinate of source upper-left corner
            int nYSrc,      // y-coordinate of source upper-left corner
            int dwRop       // raster operation code
        );

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateDC(
        string lpszDriver,  // driver name
        string lpszDevice,  // device name
        string lpszOutput,  // not used; should be NULL
        IntPtr lpInitData   // optional printer data
    );

        #endregion

        #region Windows 窗体设计器生成的代码
        
        internal System.Windows.Forms.Label Label2;
        internal System.Windows.Forms.Label Label1;
        internal System.Windows.Forms.Timer tmr;
        /// <summary>
        /// ml shows the sampled position and csrgb the colour text, and SetData fills both on each
        /// sample.
        /// </summary>
        internal System.Windows.Forms.Label ml;
        internal System.Windows.Forms.Label Label7;
        internal System.Windows.Forms.Label csrgb;
        internal System.Windows.Forms.Button btnClose;
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion

        #region 构造函数
        public ScreenColorCap()
        {
            //该调用是 Windows 窗体设计器所必需的。
            InitializeComponent();

            //在 InitializeComponent() 调用之后添加任何初始化
            _lineColor = System.Drawing.Color.Black;
            _boxColor = System.Drawing.Color.RoyalBlue;
            _lp = new Pen(_lineColor);
            _bp = new Pen(_boxColor);
        }
        #endregion

        #region 事件
        private void tmr_Tick(object sender, EventArgs e)
        {
            // SetData would draw nothing, so the screen is captured only after the pointer has moved
            if (!PointerMoved())
            {
                return;
            }
            // 从屏幕原点截取整个主屏幕, SetData按屏幕坐标取点
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            // A new bitmap the size of the primary screen is created and disposed on every tick
            // that follows a pointer move.
            using (Bitmap img = new Bitmap(bounds.Width, bounds.Height))
            {
                using (Graphics g = Graphics.FromImage(img))
                {
                    g.CopyFromScreen(0, 0, 0, 0, img.Size);
                }
                SetData(Control.MousePosition.X, Control.MousePosition.Y, img);
            }
        }
        /// <summary>
        /// Capture starts on Load, after InitializeComponent has created the timer and labels that
        /// BeginCap and SetData use.
        /// </summary>
        private void ScreenColorCap_Load(object sender, EventArgs e)
        {
            BeginCap();
        }
        private void btnClose_Click(object sender, EventArgs e)
        {
            // Processed is true only once Space has taken a colour, so closing here cancels.
            if (this.Processed == true)
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                this.DialogResult = DialogResult.Cancel;
            }
            this.Close();
        }
        #endregion

        #region 属性
        /// <summary>
        /// 操作是否有效，如果成功选取到颜色，处理成功为true，取消操作则为false
        /// </summary>
        public bool Processed
        {
            // Processed becomes true only on Space, and BeginCap resets it to false.
            get { return _Processed; }
        }
        /// <summary>
        /// 设置或获取预览框的大小
        /// </summary>
        public int PreviewBoxSize
        {
            get
            {
                return this._PreviewBoxSize;
            }

            set
            {
                // BeginCap computes the window size from this value once, so setting it after Load
                // changes the preview box but not the window.
                this._PreviewBoxSize = value;
            }
        }
        /// <summary>
        /// 获取选中的颜色
        /// </summary>
        public Color SelectedColor
        {
            get
            {
                // SetData overwrites this on every sample, so after Escape or Close it still holds
                // the last colour seen; check Processed first.
                return _SelectColor;
            }
        }
        #endregion

        #region 函数
        /// <summary>
        /// 初始话界面并开始取色
        /// </summary>
        void BeginCap()
        {
            // Focus and activation let the form take Space and Escape, which reach hok_KeyDown
            // through KeyPreview.
            this.Focus();
            Activate();
            inCap = true;
            _Processed = false;
            _mlx = int.MinValue;    // no pointer stands there, so the first tick samples
           // The width is 11*11+1+300 = 422 plus the preview size as it stands at this point, and
           // the height is 11*11+100 = 221.
           this.Size = new Size(_totalWidth * (_boxSize + 1) + 1 + _PreviewBoxSize + 300, _totalWidth * (_boxSize + 1) + 100);
           
            workingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Size;      //获取工作区大小

            // Both corner points put the form's bottom edge on the working area's bottom edge.
            // MouseEnter toggles between them only while Location equals one of them exactly.
            ptLeftBottom = new Point(0,workingArea.Height -this.Height);           //设置窗体出现位置
            ptRightBottom = new Point(workingArea.Width - this.Width, workingArea.Height -this.Height);
           formLoc = this.Location;
            this.Location = ptRightBottom;
            TopMost = true;
            // A WinForms timer ticks through the message loop, so no tick runs before BeginCap
            // returns, and tx to xz below are set by then.
            tmr.Enabled = true;
            tx = _totalHeight * (_boxSize + 1) + 1;
            ty = _totalWidth * (_boxSize + 1) + 1;
            yz = baseY + tx / 2; //准线Y坐标
            xz = baseX + ty / 2; //准线X坐标
            // A preview size of 0 becomes 100 here, after the window size above has already used
            // it.
            if (_PreviewBoxSize == 0)
            {
                _PreviewBoxSize = 100;
            }
           
        }
        //快捷键事件处理
        private void hok_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Space and Escape are handled, and every other key is left alone.
            if (inCap)
            {
                Boolean bNeedStopCap = false;
                if (e.KeyCode == Keys.Space)
                {
                    e.Handled = true;
                    // Setting DialogResult closes a form shown with ShowDialog, and the Close call
                    // below also covers a form shown modelessly.
                    this.DialogResult = DialogResult.OK;
                    _Processed = true;
                    bNeedStopCap = true;
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    e.Handled = true;
                    this.DialogResult = DialogResult.Cancel;
                    bNeedStopCap = true;
                }
                if (bNeedStopCap)
                {
                    // The timer is stopped before closing so that no further tick draws on the
                    // closing form.
                    StopCap();
                    inCap = false;
                    Close();
                }
            }
        }
        void StopCap()
        {
            inCap = false;
            tmr.Stop();
            tmr.Enabled = false;
        }
        /// <summary>
        /// 中心框颜色
        /// </summary>
        public Color BoxColor
        {
            get
            {
                return this._bp.Color;
            }
            set
            {
                this._bp.Color = value;
            }
        }
        /// <summary>
        /// 框线颜色
        /// </summary>
        public Color LineColor
        {
            get
            {
                return this._lp.Color;
            }
            set
            {
                this._lp.Color = value;
            }
        }

        private void ScreenColorCap_MouseEnter(object sender, EventArgs e)
        {
            // Entering the window moves it to the opposite bottom corner, away from the pointer.
            // After any other move of the form, neither branch matches and it stays put.
            if (Location == ptLeftBottom)
                Location = ptRightBottom;
            else if(Location==ptRightBottom)
                Location = ptLeftBottom;
        }

        private void ScreenColorCap_Paint(object sender, PaintEventArgs e)
        {
            // Paint draws only the fixed parts. Cell colours come from SetData, so after a repaint
            // the cells stay blank until the pointer next moves.
            Graphics mGp = this.CreateGraphics();
            mGp.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            for (int i = 0; i <= _totalWidth; i++)
            {
                // The loop runs 0..11 inclusive, giving 12 lines for 11 columns. Column line i
                // lies at x = 12 + 11i and spans y 46 to 46+121-1 = 166.
                mGp.DrawLine(_lp, i * (_boxSize + 1) + baseX, baseY, i * (_boxSize + 1) + baseX, (_boxSize + 1) * _totalHeight - 1 + baseY);     //列
            }
            for (int i = 0; i <= _totalHeight; i++)
            {
                mGp.DrawLine(_lp, baseX, baseY + i * (_boxSize + 1), (_boxSize + 1) * _totalWidth - 1 + baseX, baseY + i * (_boxSize + 1));    //行
            }
            //绘制样本显示框
            mGp.DrawRectangle(_lp, new Rectangle(baseX + tx + 10, baseY, _PreviewBoxSize + 1, _PreviewBoxSize + 1));
            mGp.Dispose();
        }
        /// <summary>
        /// 鼠标是否已离开上次取色的位置
        /// </summary>
        bool PointerMoved()
        {
            return !(_mlx == Control.MousePosition.X&&_mly==Control.MousePosition.Y);
        }
        /// <summary>
        /// 主工作函数,获取鼠标位置与颜色
        /// </summary>
        /// <param name="x">坐标x</param>
        /// <param name="y">坐标y</param>
        /// <param name="img">屏幕截图</param>
        public void SetData(int x,int y,Bitmap img)
        {
            // A direct call while the pointer has not moved draws nothing.
            if(PointerMoved())
            {
                // The sampled point is read from Control.MousePosition at this moment.
                this._mlx = Control.MousePosition.X;
                this._mly = Control.MousePosition.Y;
                ml.Text = "(" + _mlx.ToString() + ", " + _mly.ToString() + ")";
                Graphics mGp = this.CreateGraphics();
                mGp.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
                // Top-left of an 11x11 sample centred on the cursor. A pointer at (200, 300)
                // samples x 195–205 and y 295–305. img is indexed with screen coordinates, so it
                // must be a capture starting at the screen origin; a cell whose pixel lies outside
                // it, near the screen's edge, is painted in BackColor.
                int screenX = this._mlx - (_totalWidth - 1) / 2;
                int screenY = this._mly - (_totalHeight - 1) / 2;
                for (int i = 0; i <= _totalWidth - 1; i++)
                {
                    for (int v = 0; v <= _totalHeight - 1; v++)
                    {
                        Point p = new Point(screenX + i, screenY + v);
                        // The Contains check keeps GetPixel inside the bitmap, since GetPixel
                        // throws for coordinates outside it.
                        using (SolidBrush oBrush = new SolidBrush(new Rectangle(Point.Empty, img.Size).Contains(p) ? img.GetPixel(p.X, p.Y) : this.BackColor))
                        {
                            // Cell (i, v) starts 1 px past its grid line, at baseX + 11i + 1, and
                            // is 10 px wide, so i = 5 covers x 68–77.
                            mGp.FillRectangle(oBrush, new Rectangle(baseX + i * (_boxSize + 1) + 1, baseY + v * (_boxSize + 1) + 1, _boxSize, _boxSize));
                        }
                    }
                }
                // The crosshair lines overhang the grid by 5 px on each side and cross at (73,
                // 107), inside cell (5, 5), which shows the pointer's own pixel.
                mGp.DrawLine(_bp, baseX - 5, yz, baseX + tx + 5, yz);                                 //横准线
                mGp.DrawLine(_bp, xz, baseY - 5, xz, baseY + ty + 5);                                 //纵准线
                // The pointer's own pixel is read without a bounds check, so the pointer is
                // expected to lie on the primary screen that was captured.
                _SelectColor=img.GetPixel(_mlx, _mly);
                using (SolidBrush oBrush = new SolidBrush(_SelectColor))
                {
                    // The fill sits 1 px inside the outline that Paint draws at x 12+122+10 = 144,
                    // y 46, with size preview+1.
                    mGp.FillRectangle(oBrush, new Rectangle(baseX + tx + 11, baseY + 1, _PreviewBoxSize , _PreviewBoxSize));
                }
                csrgb.Text = ColorHelper.TransFormColor2String(_SelectColor, true);        //显示右下角的颜色信息
                mGp.Dispose();
            }
        }
        #endregion

        #region 代码生成
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // components owns the timer, which InitializeComponent created with it, so
                // disposing components also disposes the timer.
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// KeyPreview routes keys to hok_KeyDown before child controls see them, and a Manual
        /// StartPosition lets the Location set in BeginCap stand.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.Label2 = new System.Windows.Forms.Label();
            this.Label1 = new System.Windows.Forms.Label();
            this.tmr = new System.Windows.Forms.Timer(this.components);
            this.ml = new System.Windows.Forms.Label();
            this.Label7 = new System.Windows.Forms.Label();
            this.csrgb = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // Label2
            // 
            this.Label2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.Label2.AutoSize = true;
            this.Label2.Location = new System.Drawing.Point(18, 141);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(65, 12);
            this.Label2.TabIndex = 5;
            this.Label2.Text = "鼠标位置：";
            // 
            // Label1
            // 
            this.Label1.AutoSize = true;
            this.Label1.Location = new System.Drawing.Point(10, 12);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(257, 12);
            this.Label1.TabIndex = 4;
            this.Label1.Text = "开始取色，[空格键]确定捕捉，[ESC] 放弃捕捉";
            // 
            // tmr
            // 
            this.tmr.Interval = 50;
            this.tmr.Tick += new System.EventHandler(this.tmr_Tick);
            // 
            // ml
            // 
            this.ml.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.ml.AutoSize = true;
            this.ml.Location = new System.Drawing.Point(83, 170);
            this.ml.Name = "ml";
            this.ml.Size = new System.Drawing.Size(0, 12);
            this.ml.TabIndex = 6;
            // 
            // Label7
            // 
            this.Label7.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.Label7.AutoSize = true;
            this.Label7.Location = new System.Drawing.Point(274, 150);
            this.Label7.Name = "Label7";
            this.Label7.Size = new System.Drawing.Size(29, 12);
            this.Label7.TabIndex = 11;
            this.Label7.Text = "#RGB";
            // 
            // csrgb
            // 
            this.csrgb.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.csrgb.AutoSize = true;
            this.csrgb.Location = new System.Drawing.Point(333, 150);
            this.csrgb.Name = "csrgb";
            this.csrgb.Size = new System.Drawing.Size(0, 12);
            this.csrgb.TabIndex = 16;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnClose.Location = new System.Drawing.Point(336, 7);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(60, 23);
            this.btnClose.TabIndex = 17;
            this.btnClose.Text = "关闭";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // ScreenColorCap
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(405, 191);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.csrgb);
            this.Controls.Add(this.Label7);
            this.Controls.Add(this.ml);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.Label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "ScreenColorCap";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "屏幕颜色捕捉工具 by 示例作者";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.ScreenColorCap_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ScreenColorCap_Paint);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.hok_KeyDown);
            this.MouseEnter += new System.EventHandler(this.ScreenColorCap_MouseEnter);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
