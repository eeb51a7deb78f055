using System.Runtime.InteropServices;
using System;

namespace FSLib.Windows.Dialogs
{
    /// <summary>
    /// 这个类用于调用系统某些功能
    /// </summary>
    public class SystemFun
    {
        #region 调用Win32API
        /// <summary>
        /// 这个结构用于描述一个外部程序（如查看文件属性、文件打开）。
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHELLEXECUTEINFO
        {
            /// <summary>
            /// 该结构的字节大小
            /// </summary>
            public uint cbSize;

            /// <summary>
            /// 标志，指定外部程序的操作方式,有以下几项
            ///SEE_MASK_CLASSKEY 使用 hkeyClass 成员。 
            ///SEE_MASK_CLASSNAME 使用 lpClass 成员。 
            ///SEE_MASK_CONNECTNETDRV 如果 lpFile 成员指定了映射到一个网络共享资源的驱动器号 （比如, "G:")，系统将尝试连接到共享资源。 
            ///SEE_MASK_DOENVSUBST 导致 ShellExecuteEx 函数扩展 lpDirectory 和 lpFile 成员中的环境变量字符串。 
            ///SEE_MASK_FLAG_NO_UI 如果发生错误将不显示错误消息框。 Windows NT 4.0 与 Windows 95: 无该标志。 
            ///SEE_MASK_FLAG_DDEWAIT 等待 DDE（动态数据交换）传送一个对话回应在服务器线程中的 ShellExecuteEx （）函数退出之前。 
            ///SEE_MASK_HOTKEY 使用 dwHotKey 成员。 
            ///SEE_MASK_ICON 使用 hIcon 成员。 
            ///SEE_MASK_IDLIST 使用 lpIDList 成员。 
            ///SEE_MASK_INVOKEIDLIST 调用指定 IContextMenu 接口的 IContextMenu::InvokeCommand 成员函数将使用 lpVerb 指定动词。 
            ///SEE_MASK_NOCLOSEPROCESS 用以指示生成的任何进程都没有关联的结果。 调用者通常用于 WaitForSingleObject 来决定进程何时退出。 如果没有生成一个进程，无论是否该标志被指定，hProcess 成员将为 NULL。 
            ///SEE_MASK_NO_CONSOLE 使用新的与其父相同的控制台创建了新进程。 如果子进程是控制台进程，其相当于 SEE_MASK_NO_CONSOLE，当 ShellExecuteEx 创建了一个新孤立的控制台。 用于图形用户界面应用程序不应使用该标志。 
            ///SEE_MASK_NOZONECHECKS 该标志确定是否是一个不忠实的程序应当被执行，即如果是一个不安全的文件类型则显示对话框。 
            ///SEE_MASK_USE_HBITMAP 该列表中的某个对象有 Bitmap 的句柄，而不是 Icon，它们共享 hIcon 成员句柄。 登记机构提供了打开系统函数必须显示的 Bitmap。 当控制权返回调用进程之后，拥有 Bitmap 的进程必须销毁它。 在 Windows 2000 及更高版本中，该标志是被推荐的。 在 Windows NT 及更低版本，只有在 Windows Explorer 的任务栏上有效。 
            ///SEE_MASK_UNICODE | SEE_MASK_NOASYNC 导致函数使用 IsntanceHandle 成员返回一个进程句柄，而不是 hProcess 成员。 该标志仅伴随 SEE_MASK_NOASYNC 和超级按钮逻辑 SEE_MASK_FLAG_DDEWAIT。 当创建进程时，SEE_MASK_FLAG_DDEWAIT 自动使用进程句柄。 
            /// </summary>
            public uint fMask;
            /// <summary>
            /// 消息发送的源句柄
            /// </summary>
            public IntPtr hwnd;
            /// <summary>
            /// 字符串，表示执行的方式，这些动作包括以下几种
            ///edit 用文本编辑器编辑文件
            ///explore 打开一个path变量中指定的文件夹.
            ///find 寻找path目录中包含的文件
            ///open 打开文件，由QuickView主窗口的开关动作有:Linked打开一个QuickView链接，CurrentPage打开当前页, PrevPage 打开前一页，Selection打开一塔匹配的文本，NextPage打开下一页
            ///print 使用核心打印机事件1打印流
            ///properties 显示文件相关的属性
            ///Close 关闭QuickView 
            /// Comment=
            ///Copy= 拷贝一个链接（由Get copy function重载)
            /// Cut=
            /// Delete 删除文本（由Get delete function重载）
            /// </summary>
            public string lpVerb;
            /// <summary>
            /// 表示该加载外部程序所需要的文件名
            /// </summary>
            public string lpFile;
            /// <summary>
            /// 该程序加载时的串参数，如果不指定，则为null
            /// </summary>
            public string lpParameters;
            /// <summary>
            /// 程序加载时默认的目录
            /// </summary>
            public string lpDirectory;
            /// <summary>
            /// 该程序如何启动后显示的状态,这些取值包括:
            ///SW_FORCEMINIMIZE
            ///SW_HIDE 隐藏窗口，并激活其它窗口
            ///SW_MAXIMIZE 大化窗口
            ///SW_MINIMIZE 小化窗口，并激活Z序中的下一层次的窗口
            ///SW_RESTORE 激活并显示窗口。如果窗口大化或最小化，Windows将其恢复到初始形状和尺寸
            ///SW_SHOW 用当前的尺寸，在当前位置激活窗口
            ///SW_SHOWDEFAULT 根据程序启动时传递到 WinMain的STARTUPINFO 结构中的标志，设置显示状态
            ///SW_SHOWMAXIMIZED 激活窗口并将之最大化
            ///SW_SHOWMINIMIZED 激活窗口并将之最小化
            ///SW_SHOWMINNOACTIVE 用最近的大小和位置显示窗口。当前激活的窗口仍然保持激活状态
            ///SW_SHOWNA  不改变活动窗口以当前状态显示窗口
            ///SW_SHOWNOACTIVATE 用最近的大小和位置显示窗口。当前激活的窗口仍然保持激活状态。
            ///SW_SHOWNORMAL 激活并显示窗口。如果窗口大化或最小化，Windows将其恢复到初始形状和尺寸。应用程序在第一次显示窗口为WinMain指定STARTUPINFO结构时，应指定该标
            /// </summary>
            public int nShow;
            /// <summary>
            /// 如果函数成功，将被设置为一个大于32的值。若果一个错误发生，该值被设置为一个小于32以下的说明错误的值。此成员由ShellEcecute (Ex) 和FindExecutable（）设置
            /// </summary>
            public IntPtr hInstApp;

            /// <summary>
            /// 指向一个item的标识页。该成员被忽略除非掩码，lpIDList标志被置位。
            /// </summary>
            public IntPtr lpIDList;

            /// <summary>
            /// 通过lpFile指定文件类型名失去了焦点
            /// </summary>
            public string lpClass;

            /// <summary>
            /// 与文件类型相关联的注册机构关键点
            /// </summary>
            public IntPtr hekyClass;

            /// <summary>
            /// 指定一个快捷键传送到程序中 ，这个成员是按顺序的0-15：virtual-key code低位字节为8到15,状态标志包含如下:
            ///
            /// HOTKEYF_ALT Either ALT key must be held down.
            /// HOTKEYF_CONTROL Either CTRL key must be held down.
            /// HOTKEYF_EXT The key is an extended key, such as a function key or a keypad key.
            /// HOTKEYF_SHIFT Either SHIFT key must be held down.
            /// 
            /// </summary>
            public uint dwHostkey;

            /// <summary>
            /// 启动程序时的图标
            /// </summary>
            public IntPtr hIcon;

            /// <summary>
            /// 被创建的新进程的句柄
            /// </summary>
            public IntPtr hProcess;
        }

        /// <summary>
        /// 使用Win32 API ShellExecuteEx执行一个外部文件
        /// </summary>
        /// <param name="lpExecInfo">调用API时传递的参数</param>
        /// <returns>成功则为真，否则为假</returns>
        [DllImport("Shell32.dll", EntryPoint = "ShellExecuteExW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        /// <summary>
        /// 调用 Shell 来显示文件的属性对话框
        /// </summary>
        /// <param name="fileName">文件名及全路径</param>
        public static void ShowFilePropertys(string fileName)
        {
            // A new struct starts with every field zeroed, so unused members such as lpParameters,
            // lpDirectory and the handles reach the shell as null or zero.
            SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();
            // Expected to be a full path, because lpDirectory stays null.
            info.lpFile = fileName;
            // This verb opens the file's property sheet rather than running the file.
            info.lpVerb = "properties";
            // Shell flag that carries out the verb through the item's shortcut menu. The
            // properties verb depends on it, so the sheet is shown instead of the file being
            // launched.
            info.fMask = SEE_MASK_INVOKEIDLIST;
            // The shell reads cbSize to know which structure layout it was given, so it must hold
            // the marshalled size before the call. Marshal.SizeOf measures the layout, not the
            // field contents, so it can be set after the other fields.
            info.cbSize = Convert.ToUInt32(Marshal.SizeOf(info));
            // The return value and hInstApp are not read, so a missing file or a refused verb
            // produces no exception or result here.
            ShellExecuteEx(ref info);
        }

        /// <summary>
        /// Value for fMask, equal to the shell's SEE_MASK_INVOKEIDLIST (0x0000000C).
        /// </summary>
        public const int SEE_MASK_INVOKEIDLIST = 12;

        #endregion

    }
}
