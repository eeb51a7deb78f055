/*
 * Draws an image as a square icon that grows while the pointer is over it and shrinks when the
 * pointer leaves, one step per timer tick. The mouse handlers only choose a direction in _state
 * and start the timer. Each Elapsed tick then calls EnlargeSize or MinusSize. These resize the
 * control and move it through setWindowPosition, and they switch to Stop once a bound is reached.
 * A click first runs a bounce toward AlterSize + HoverImageResize and back, tracked by
 * _animationsize and _animationed. IconClick is raised on the Stop tick that follows.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;

namespace FSLib.Windows.Controls
{
    /// <summary>
    /// 正规化图标控件
    /// </summary>
    [ToolboxBitmapAttribute(typeof(DockIcon), "Controls.DockIcon.bmp")]
    [ToolboxItem(true)]
    [DefaultEvent("SelectedPathChanged")]
    [DesignerCategory("示例控件库")]
    public class DockIcon:Control
    {
        #region 用到的全部变量

        /// <summary>
        /// Created in InitializeComponent and disposed together with the timer in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Backing delegate for IconClick; it is invoked only from the Stop case of the timer tick.
        /// </summary>
        private IconClickEventHandler _iconClick;
        /// <summary>
        /// Resting size of the icon, and also the baseline that setWindowPosition subtracts from
        /// the current height.
        /// </summary>
        private int _initlizesize;
        /// <summary>
        /// Drives every animation step; the mouse handlers enable it and a tick that finds
        /// State.Stop disables it.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Direction of the next tick; written by the mouse handlers and by EnlargeSize and
        /// MinusSize as bounds are reached.
        /// </summary>
        private State _state;
        /// <summary>
        /// Location captured on the first tick, before any resize, so each repositioning is
        /// computed from the resting position instead of accumulating offsets.
        /// </summary>
        private Point _orgLocation;
        private bool _init;
        /// <summary>
        /// Target height of the current click bounce; zero means no bounce is running and the hover
        /// bounds InitlizeSize and AlterSize apply.
        /// </summary>
        private int _animationsize;
        /// <summary>
        /// False on the first bounce leg (toward AlterSize + HoverImageResize), true on the return
        /// leg toward AlterSize.
        /// </summary>
        private bool _animationed;
        /// <summary>
        /// Set by a click and cleared when the Stop tick raises IconClick, so the event fires once
        /// per click after the animation ends.
        /// </summary>
        private bool _isclick;
        /// <summary>
        /// Whether the pointer is inside; decides which way the icon moves once a bounce finishes.
        /// </summary>
        private bool _ishover;
        private delegate void _voiddelgate();
        #endregion
        #region 释放非托管资源
        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // _timer is created by Init in the constructor, so it exists whenever Dispose
                // runs.
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region 初始化代码
        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public DockIcon()
        {
            // 该调用是设计器 Windows 窗体设计器所必需的。
            InitializeComponent();
            Init();
        }
        #endregion
        #region 点击事件
        /// <summary>
        /// 点击事件
        /// </summary>
        public event IconClickEventHandler IconClick
        {
            // Synchronized locks on the instance, so concurrent add and remove calls on IconClick
            // are serialized.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                _iconClick += value;
            }//add
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                _iconClick -= value;
            }//remove
        }
        #endregion
        #region 属性区
        /// <summary>
        /// 显示的图像
        /// </summary>
        [Description("要显示的图像"),
        DisplayName("显示的图像"),
        Bindable(true)]
        public Image Image
        {
            set;
            get;
        }

        /// <summary>
        /// 动画的最初大小
        /// </summary>
        [Description("动画的最初大小"),
        DisplayName("动画的最初大小"),
        Bindable(true)]
        public int InitlizeSize
        {
            set
            {
                _initlizesize = value;
                // Resizes the control to a square at once, so setting this value also sets the
                // size shown at rest.
                this.Size = new Size(value, value);
            }
            get { return _initlizesize; }
        }

        /// <summary>
        /// 动画的最终大小
        /// </summary>
        [Description("动画的最终大小"),
        DisplayName("动画的最终大小"),
        Bindable(true)]
        public int AlterSize
        {
            set;
            get;
        }

        /// <summary>
        /// 动画的重复周期
        /// </summary>
        [Description("动画的重复周期"),
        DisplayName("动画的重复周期"),
        Bindable(true)]
        public int TimerInterval
        {
            set
            {
                // The value is in milliseconds; System.Timers.Timer throws ArgumentException for
                // intervals of zero or less.
                _timer.Interval = value;
            }
            get
            {
                return (int)_timer.Interval;
            }
        }

        /// <summary>
        /// 大小的步进
        /// </summary>
        [Description("大小的步进"),
        DisplayName("大小的步进"),
        Bindable(true)]
        public int SizeStep
        {
            // Pixels added or removed per tick while growing on hover or shrinking after leaving;
            // with the defaults, 48 to 64 in steps of 2 takes 8 ticks.
            set;
            get;
        }

        /// <summary>
        /// 图标的绑定
        /// </summary>
        [Description("图标的绑定"),
        DisplayName("图标的绑定"),
        Bindable(true)]
        public AnchorStyles ImageAnchor
        {
            // The default AnchorStyles.None keeps the icon centred on its resting position as it
            // grows; Right or Bottom keep that edge fixed instead.
            set;
            get;
        }

        /// <summary>
        /// 鼠标点击的时候图形大小变化
        /// </summary>
        [Description("鼠标点击的时候图形大小变化"),
        DisplayName("鼠标点击的时候图形大小变化"),
        Bindable(true)]
        public int HoverImageResize
        {
            // Offset from AlterSize that a click bounces to: a negative value shrinks first, a
            // positive value grows first, and zero turns off both the click animation and
            // IconClick.
            set;
            get;
        }

        /// <summary>
        /// 鼠标点击的时候图形大小变化量
        /// </summary>
        [Description("鼠标点击的时候图形大小变化量"),
        DisplayName("鼠标点击的时候图形大小变化量"),
        Bindable(true)]
        public int HoverImageResizeStep
        {
            // Pixels per tick used only during the click bounce.
            set;
            get;
        }
        #endregion
        #region 内部初始化
        /// <summary>
        /// 内部初始化
        /// </summary>
        private void Init()
        {
            //开启透明的背景色
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            //打开双缓冲模式
            DoubleBuffered = true;
            BackColor = Color.Transparent;
            // Created before any property that reads _timer, such as TimerInterval, can be
            // touched.
            _timer = new System.Timers.Timer();
            _timer.AutoReset = true;
            _timer.Interval = 15;
            // Raises Elapsed on the control's UI thread once it has a handle, so the animation
            // state and IconClick's handlers run there.
            _timer.SynchronizingObject = this;
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);

            //动画的初始大小
            InitlizeSize = 48;
            //动画的最终大小
            AlterSize = 64;
            //动画的步进大小
            SizeStep = 2;
            //点击鼠标左键按下的时候图像大小变化
            HoverImageResize = -10;
            //点击鼠标左键按下的时候图像变化的幅度
            HoverImageResizeStep = 2;
            //鼠标进入事件
            MouseEnter += new EventHandler(DockIcon_MouseEnter);
            //鼠标离开事件
            MouseLeave += new EventHandler(DockIcon_MouseLeave);
            //按下事件
            Click += new EventHandler(DockIcon_Click);

            // No click is pending at start, so the first Stop tick raises nothing.
            _isclick = false;
           
        }
        #endregion

        #region DockIcon事件
        /// <summary>
        /// 鼠标按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DockIcon_Click(object sender, EventArgs e)
        {
            // With no offset there is no bounce target, so the click neither animates nor raises
            // IconClick.
            if (HoverImageResize == 0)
            {
                return;
            }
            _isclick = true;
            // Example with the defaults: 64 + (-10) = 54, so the icon bounces down to 54 and back
            // up to 64.
            _animationsize = AlterSize + HoverImageResize;
            if (HoverImageResize > 0)
            {
                _state = State.SizeAdd;
            }
            else
            {
                _state = State.SizeMinus;
            }

            // Restarts the bounce on its first leg, even if an earlier click's bounce was still
            // running.
            _animationed = false;
            _timer.Enabled = true;
        }

        /// <summary>
        /// 鼠标离开事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DockIcon_MouseLeave(object sender, EventArgs e)
        {
            _ishover = false;
            // Reverses the direction at once; the next tick continues from whatever size the
            // control has now.
            _state = State.SizeMinus;
            _timer.Enabled = true;
        }

         /// <summary>
        /// 鼠标进入事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DockIcon_MouseEnter(object sender, EventArgs e)
        {
            _ishover = true;
            // Growth starts from the current size, so entering during a shrink resumes smoothly.
            _state = State.SizeAdd;
            _timer.Enabled = true;
        }
        #endregion

        /// <summary>
        /// 动画控制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Deferred to the first tick so that _orgLocation reflects where the control was
            // placed, not its location during construction.
            if (!_init)
            {
                _orgLocation = Location;
                BackColor = Color.Transparent;
                _init = true;
               
            }
            switch (_state)
            {
                case State.Stop:
                    if (_isclick)
                    {
                        _isclick = false; 
                        if (_iconClick != null)
                        {
                            _iconClick(this, new EventArgs());
                        }
                    }
                    // The resize methods only set State.Stop; the timer is turned off on the
                    // following tick, which is also where a pending click is reported.
                    _timer.Enabled = false;
                    break;
                case State.SizeAdd:
                    EnlargeSize();
                    break;
                case State.SizeMinus:
                    MinusSize();
                    break;
            }
        }

        /// <summary>
        /// 图像缩小
        /// </summary>
        private void MinusSize()
        {
            // Ticks reach the UI thread through the timer's SynchronizingObject; a call from any
            // other thread is marshalled there too.
            if (InvokeRequired)
            {
                Invoke(new _voiddelgate(MinusSize));
            }
            else
            {
                // Height stands for the whole size because the control is always kept square.
                int _orgsize = Size.Height;
                if (_animationsize != 0)
                {
                    if (_orgsize > _animationsize)
                    {
                        // Trace after a click while hovered with the defaults: 64, 62, …, 54,
                        // after which the bounce turns back toward AlterSize.
                        _orgsize -= HoverImageResizeStep;
                    }
                    if (_orgsize <= _animationsize)
                    {
                        // The clamp lands exactly on the target when a step would overshoot it,
                        // for example 55 - 2 = 53 becomes 54.
                        _orgsize = _animationsize;
                        if (!_animationed)
                        {
                            _animationed = true;
                            _animationsize = AlterSize;
                            _state = State.SizeAdd;
                        }
                        else
                        {
                            // Zero hands control to the hover branch on the next tick, which
                            // grows back to AlterSize while the pointer is over the icon and
                            // shrinks toward InitlizeSize once it has left.
                            _animationsize = 0;
                            _state = _ishover ? State.SizeAdd : State.SizeMinus;
                        }
                    }
                }
                else
                {
                    // Hover branch: shrinks by SizeStep toward the resting size after the pointer
                    // has left.
                    if (_orgsize > InitlizeSize)
                    {
                        _orgsize -= SizeStep;
                    }
                    if (_orgsize <= InitlizeSize)
                    {
                        _orgsize = InitlizeSize;
                        _state = State.Stop;
                    }
                }

                // Applying the size and then the position on each step keeps the anchored edge or
                // the centre in place.
                Size = new Size(_orgsize, _orgsize);
                setWindowPosition();
                Invalidate();
            }
        }

        /// <summary>
        /// 图像放大
        /// </summary>
        private void EnlargeSize()
        {
            if (InvokeRequired)
            {
                Invoke(new _voiddelgate(EnlargeSize));
            }
            else
            {
                // Same scheme as MinusSize with the comparisons reversed; the bounce branch
                // handles a positive HoverImageResize first leg and the return leg of a negative
                // one.
                int orgsize = Size.Height;
                if (_animationsize != 0)
                {
                    if (orgsize < _animationsize)
                    {
                        orgsize += HoverImageResizeStep;
                    }
                    if (orgsize >= _animationsize)
                    {
                        orgsize = _animationsize;
                        if (!_animationed)
                        {
                            _animationed = true;
                            _animationsize = AlterSize;
                            _state = State.SizeMinus;
                        }
                        else
                        {
                            // Ends the bounce; the next tick follows the hover state, and while
                            // hovered at AlterSize it goes straight to Stop.
                            _animationsize = 0;
                            _state = _ishover ? State.SizeAdd : State.SizeMinus;
                        }
                    }
                }
                else
                {
                    if (orgsize < AlterSize)
                    {
                        orgsize += SizeStep;
                    }

                    // Clamps at AlterSize and stops, for example 62 + 2 = 64 or 63 + 2 = 65 both
                    // end at 64.
                    if (orgsize >= AlterSize)
                    {
                        orgsize = AlterSize;
                        _state = State.Stop;
                    }
                }

                Size = new Size(orgsize, orgsize);
                setWindowPosition();
                Invalidate();
            }
        }

        /// <summary>
        /// 均衡窗口位置
        /// </summary>
        private void setWindowPosition()
        {
            // Example: height 64 and InitlizeSize 48 give diff 16; anchored Right, the control
            // moves 16 left so its right edge stays; unanchored, it moves 8 left and 8 up so it
            // stays centred.
            int orgsize = Height;
            int x = _orgLocation.X;
            int y = _orgLocation.Y;
            int diff = orgsize - InitlizeSize;
            if ((ImageAnchor & AnchorStyles.Right) == AnchorStyles.Right)
            {
                x -= diff;
            }
            if ((ImageAnchor & AnchorStyles.Bottom) == AnchorStyles.Bottom)
            {
                y -= diff;
            }
            // Left or Top on their own fall through with no shift, which keeps that edge at
            // _orgLocation.
            if (ImageAnchor == AnchorStyles.None)
            {
                x -= diff / 2;
                y -= diff / 2;
            }
            Location = new Point(x, y);
        }

        /// <summary>
        /// 绘图
        /// </summary>
        /// <param name="pe"></param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            if (Image != null)
            {
                Graphics g = pe.Graphics;
                // Draws the image scaled to the current height, so it grows and shrinks along with
                // the control.
                g.DrawImage(Image, 0, 0, Size.Height, Size.Height);
            }
        }
        #region 枚举区
        /// <summary>
        /// 状态枚举
        /// </summary>
        private enum State
        {
            /// <summary>
            /// Nothing to resize; the tick that sees this raises a pending click and disables the
            /// timer.
            /// </summary>
            Stop,
            /// <summary>
            /// Growing toward _animationsize during a bounce, or toward AlterSize otherwise.
            /// </summary>
            SizeAdd,
            /// <summary>
            /// Shrinking toward _animationsize during a bounce, or toward InitlizeSize otherwise.
            /// </summary>
            SizeMinus
        }
        #endregion
        #region 用到的委托
        /// <summary>
        /// 鼠标点击事件委托
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void IconClickEventHandler(object sender, EventArgs e);
       
        #endregion
    }
}
