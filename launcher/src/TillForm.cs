/*
 * Loads a script file named on the command line and either runs it without a window or shows it in
 * a borderless editor-and-console window, depending on a numeric mode argument. Main finds the
 * file, reads it as UTF-8 into static fields shared with the window, decodes the mode bits and
 * hands work to ScriptHost, ending the process with an exit code for each kind of failure. The
 * window's constructor builds its controls first. A 100 ms pipeline timer then attaches them and
 * moves the script through load, parse, compile, display and run by counting a step number.
 * Buttons and F5 restart that pipeline, and other timers poll ScriptHost flags while the script
 * runs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Text;
using System.Windows.Forms;

using till.runtime;

namespace till.launcher
{

    /// <summary>
    /// The form is only built from Main when the mode value is 0. It reads the static script fields
    /// that Main filled in before Application.Run.
    /// </summary>
    public class TillForm : Form
    {
        /// <summary>
        /// Exit codes passed to Environment.Exit. 1 means a missing or bad argument, 2 means the
        /// file is missing or unreadable, 3 means the path exists but FindSourceFile rejected it, 4
        /// means a bind or direct run failed, 5 means a configurator run failed, and 255 means the
        /// environment check failed.
        /// </summary>
        private const byte 退出码_参数错误 = 1;
        private const byte 退出码_读取失败 = 2;
        private const byte 退出码_文件无效 = 3;
        private const byte 退出码_绑定失败 = 4;
        private const byte 退出码_配置失败 = 5;
        private const byte 退出码_环境错误 = 255;
        /// <summary>
        /// Inclusive upper bound for the mode value in the second argument. Values from 0 to 1024
        /// are accepted, and anything else exits with code 1.
        /// </summary>
        private const int 参数上限 = 1024;

        /// <summary>
        /// Set once by Main. Its path and name feed the window title, the file label and the
        /// saved-state key.
        /// </summary>
        private static FileInfo 脚本文件 = null;
        /// <summary>
        /// Source text that the pipeline parses. Main fills it from disk, and the Run, Reload,
        /// Paste and F5 handlers later replace it from the file, the editor or the clipboard.
        /// </summary>
        private static string 脚本源码 = "";
        /// <summary>
        /// Passed by ref to ScriptHost.TryParseOption, which may fill it. On form closing it is
        /// handed to AppTools.CleanBuildFolders.
        /// </summary>
        private static string 绑定配置 = null;
        private static string 脚本路径;
        private static string 脚本名称;
        /// <summary>
        /// Set by the Reload button so that the pipeline stops at the display step and does not run
        /// the script. The display step clears it again.
        /// </summary>
        private static bool 重载中;

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main( string[] 参数 )
        {
            // Exits with 255 before any argument is looked at when either environment check fails.
            bool 环境就绪 = AppTools.IsMainAssembly() && ScriptHost.HasValidArguments();
            if ( !环境就绪 )
            {
                Environment.Exit( 退出码_环境错误 );
            }
            else
            {
                byte 长度 = (byte) 参数.Length;
                int 模式标志 = 0;
                bool 成功 = 长度 > 0;
                if ( 成功 )
                {
                    // The raw argument is stored in 脚本路径 first, so it is still there for the
                    // existence check below when FindSourceFile returns null.
                    脚本文件 = FileHelper.FindSourceFile(脚本路径 = 参数[0]);
                    if ( 脚本文件 != null )
                    {
                        脚本路径 = 脚本文件.FullName;
                        脚本名称 = 脚本文件.Name;
                        ScriptHost.SetScript(脚本文件);

                        if ( 长度 > 1 )
                        {
                            // Example: "10" is 1010 in binary, which sets bit 1 and bit 3. "-1" or
                            // "2000" exits with code 1.
                            if ( 成功 && int.TryParse( 参数[1], out int 解析值) && 解析值 >= 0 && ( 解析值 <= 参数上限 ) )
                                模式标志 = 解析值;
                            else
                            {
                                成功 = false;
                                Environment.Exit( 退出码_参数错误 );
                            }
                        }
                        if ( 成功 )
                        {
                            // Any read exception is swallowed here. The finally block then turns a
                            // failed read into exit code 2.
                            try { 脚本源码 = File.ReadAllText(脚本路径, Encoding.UTF8); }
                            catch { 成功 = false; }
                            finally {
                                if ( 成功 )
                                {
                                    // Only mode 0 opens the window. Any nonzero mode takes one of
                                    // the windowless branches below.
                                    DebugFlags.VerboseEnabled = ( 模式标志 == 0 );
                                    // The bits, from bit 0 up, are separate window, standalone
                                    // configurator, no result monitoring, bind run and direct run.
                                    // Example: mode 20 (10100) sets no-monitoring and direct-run.
                                    bool 独立窗 = ( ( 模式标志 & 1 ) == 1 ) , 独立配置器 = ( ( 模式标志 >> 1 ) & 1 ) == 1 ,
                                        无结果监视 = ( ( 模式标志 >> 2 ) & 1 ) == 1 , 绑定执行 = ( ( 模式标志 >> 3 ) & 1 ) == 1 ,
                                        直接执行 = ( ( 模式标志 >> 4 ) & 1 ) == 1 ;

                                    // No-monitoring forces configurator mode. So mode 4 disables
                                    // both the console and the network flag on the next line.
                                    if ( 无结果监视 ) 独立配置器 = true;

                                    ScriptHost.ConsoleEnabled = !独立配置器; ScriptHost.NetworkEnabled = !无结果监视;
                                    // Only the window stays open after a run; a background run ends its process.
                                    DebugFlags.KeepRunning = DebugFlags.VerboseEnabled;
                                    ScriptHost.InitializeMainModule(); ScriptHost.InitializeConsoleSession();

                                    // Branches are checked in a fixed order: window, separate
                                    // window, bind, direct, configurator. A nonzero mode with none
                                    // of bits 0 to 4 set, such as 32, takes no branch, and Main
                                    // returns after initialization.
                                    if ( DebugFlags.VerboseEnabled )
                                    {
                                        ScriptHost.InitializeAll();
                                        ScriptHost.ScreenLocation = new SavedState();
                                        // Saved window state is keyed by the hash of the full
                                        // script path. Here the mode is 0, so 独立窗 is always false.
                                        ScriptHost.ScreenLocation.Load( 脚本路径.GetHashCode(), 独立窗);

                                        TillForm 主窗口 = new TillForm();

                                        Application.EnableVisualStyles();
                                        Application.Run(主窗口);
                                    }
                                    else if ( 独立窗 ) //独立窗
                                    {
                                        ScriptHost.StartConsole();
                                        ScriptHost.ScreenLocation = new SavedState();
                                        ScriptHost.ScreenLocation.Load(脚本路径.GetHashCode(), true);
                                    }
                                    else if ( 绑定执行 )
                                    {
                                        ScriptHost.InitializeAll();

                                        // Parsing must succeed before compiling is attempted. Any
                                        // false result in this chain, including from
                                        // TryParseOption, ends with exit code 4.
                                        bool 就绪 = ScriptHost.ParseSource(脚本源码) && ScriptHost.CompileProgram();
                                        bool 执行成功 = 就绪;
                                        if ( 就绪 )
                                        {
                                            ScriptHost.Initialize();
                                            执行成功 = ScriptHost.TryParseOption(独立配置器, ScriptHost.NetworkEnabled, ref 绑定配置);
                                        }
                                        if (!执行成功) Environment.Exit(退出码_绑定失败);
                                    }
                                    else if ( 直接执行 )
                                    {
                                        ScriptHost.InitializeAll();

                                        bool 就绪 = ScriptHost.ParseSource(脚本源码) && ScriptHost.CompileProgram();
                                        bool 执行成功 = 就绪;
                                        if ( 就绪 )
                                        {
                                            ScriptHost.Initialize();
                                            // Same parse-and-compile gate as the bind branch, but
                                            // the compiled program is saved instead of bound.
                                            // Failure also exits with 4.
                                            执行成功 = ScriptHost.SaveProgram();
                                        }
                                        if (!执行成功) Environment.Exit(退出码_绑定失败);
                                    }
                                    else if ( 独立配置器 ) //独立配置器
                                    {
                                        ScriptHost.InitializeAll();

                                        if ( 独立配置器 && ScriptHost.ParseSource(脚本源码) && ScriptHost.CompileProgram() )
                                        {
                                            ScriptHost.Initialize();
                                            ScriptHost.Run();
                                            // Application.Run with no form keeps a message loop
                                            // going for the started script. Without it, Main would
                                            // return as soon as Run returned.
                                            Application.Run();
                                        }
                                        else Environment.Exit(退出码_配置失败);
                                    }
                                }
                                else Environment.Exit(退出码_读取失败);
                            }
                        }
                        else Environment.Exit(退出码_参数错误);
                    }
                    else if ( new FileInfo( 脚本路径 ).Exists )
                        Environment.Exit(退出码_文件无效);
                    else Environment.Exit(退出码_读取失败);
                }
                else Environment.Exit(退出码_参数错误);
            }
        }


        /// <summary>
        /// The constructor only creates and wires controls. They are added to the form on the first
        /// pipeline ticks, after the message loop starts.
        /// </summary>
        public TillForm()
        {
            {
                AppTools.GetVersion(2);
                // The resource path is a plain string join of the program folder and the file
                // name, so any separator has to come from those settings.
                ScriptHost.Resources = new ResourceSet(AppSettings.ProgramFolder + AppSettings.ResourceFile);

                int 顶栏高度 = 46, UI间距 = 24, 文本区高度 = 660;
                // The total window width: 24 + 500 + 24 + 360 + 24 = 932.
                int 代码区宽度 = 500, 终端区宽度 = 360, 窗口宽度 = 24 + 代码区宽度 + 24 + 终端区宽度 + 24;

                // Declared as null up front because the lambdas below capture these variables and
                // need the values assigned later. A click reads whatever each variable holds at
                // that moment.
                HighlightingPanel 代码编辑区 = null;
                ConsolePanel 控制台区 = null;
                Panel 状态灯面板 = null, 运行灯面板 = null;
                StateButton 加载指示灯 = null;
                BlinkingButton 校验指示灯 = null;
                TwoToneBlinkingButton 运行指示灯 = null;
                ImageButton 复制按钮 = null, 粘贴按钮 = null, 保存按钮 = null;
                ImageToggle 重载按钮 = null, 运行按钮 = null, 绑定按钮 = null, 执行按钮 = null;
                ImageSwitch 编辑开关 = null, 保持开关 = null, 强制开关 = null;
                System.Windows.Forms.Timer 流程计时器 = null, 热键计时器 = null, 结果计时器 = null, 重载计时器 = null,
                    绑定复位计时器 = null, 执行复位计时器 = null, 重绘计时器 = null;
                // Remembers whether binding visibility was on before the Force switch overrides
                // it. The Force and Bind handlers update it.
                bool 初始绑定状态 = ScriptHost.ScreenLocation.IsLocked || ScriptHost.ScreenLocation.IsVisible;

                // Step numbers are spaced with gaps. Layout is 1, buttons 3, load 4, parse 5,
                // parse failure 7, check start 8, check 9, check failure 11, display 12, done 13.
                // Steps 2, 6 and 10 have no branch and act as idle 100 ms ticks.
                int 步骤_布局 = 1;
                int 步骤 = 步骤_布局;
                int 步骤_添加按钮 = 步骤 + 2;
                int 步骤_载入 = 步骤_添加按钮 + 1;
                int 步骤_解析 = 步骤_载入 + 1;
                int 步骤_解析失败 = 步骤_解析 + 2;
                int 步骤_校验开始 = 步骤_解析 + 3;
                int 步骤_校验 = 步骤_校验开始 + 1;
                int 步骤_校验失败 = 步骤_校验 + 2;
                int 步骤_显示 = 步骤_校验 + 3;
                int 步骤_完成 = 步骤_显示 + 1;

                // 顶栏组件-----开始----------------------------
                Point 右上角 = new Point(窗口宽度, 5);
                // With the top-right corner at (932,5), Close lands at (896,8) and Minimize, 27 px
                // further left, at (869,5).
                Point 关闭偏移 = new Point(-36, 3);
                Point 关闭位置 = 右上角;
                关闭位置.Offset(关闭偏移);
                Point 最小化偏移 = new Point(关闭偏移.X - 27, 0);
                Point 最小化位置 = 右上角;
                最小化位置.Offset(最小化偏移);

                Panel 顶栏面板 = new Panel();
                顶栏面板.Location = new Point(1, 1);
                顶栏面板.ClientSize = new Size(窗口宽度 - 2, 顶栏高度 - 1);
                顶栏面板.BackColor = Color.Transparent;

                PictureBox 图标 = new PictureBox();
                图标.Image = global::till.launcher.Properties.Resources._618075;
                图标.InitialImage = null;
                图标.Location = new Point(12, 5);
                图标.Size = new Size(41, 41);

                Label 标题 = new Label();
                标题.Location = new Point(58, 9);
                标题.Font = new Font("Segoe UI Semibold", 16f, GraphicsUnit.Point);
                标题.BackColor = Color.Transparent;
                标题.ForeColor = AppSettings.DarkSlate;
                标题.Text = "TILL LAUNCHER";
                标题.AutoSize = true;

                // The drag handle fills the gap between the title's right edge and Minimize,
                // leaving a 16 px margin at each end.
                int 标题右侧空间 = 最小化位置.X - 标题.Location.X - 标题.Width;
                int 拖动边距 = 16;
                int 拖动条左 = 标题.Location.X + 标题.Width + 拖动边距;
                int 拖动条宽 = 标题右侧空间 - 2 * 拖动边距;
                int 拖动条高 = 顶栏面板.Height - 4;
                // The window has no border, so this handle is the only way to move it. Its Moved
                // flag decides on close whether the position is saved.
                DragHandle 拖动条 = new DragHandle(this, 顶栏面板, 拖动条左, 拖动条宽, 拖动条高);

                Label 最小化按钮 = new Label();
                最小化按钮.BackColor = Color.Transparent;
                最小化按钮.Cursor = Cursors.Hand;
                最小化按钮.Font = new Font("Segoe Script", 16f, FontStyle.Bold, GraphicsUnit.Point);
                最小化按钮.ForeColor = Color.RoyalBlue;
                最小化按钮.Location = 最小化位置;
                最小化按钮.Size = new Size(24, 24);
                最小化按钮.Text = "-";
                最小化按钮.Click += (s, e) => WindowState = FormWindowState.Minimized;

                Label 关闭按钮 = new Label();
                关闭按钮.BackColor = Color.Transparent;
                关闭按钮.Cursor = Cursors.Hand;
                关闭按钮.Font = new Font("Segoe Script", 16f, FontStyle.Regular, GraphicsUnit.Point);
                关闭按钮.ForeColor = Color.RoyalBlue;
                关闭按钮.Location = 关闭位置;
                关闭按钮.Size = new Size(24, 24);
                关闭按钮.Text = "X";
                关闭按钮.Click += (s, e) => Close();
                // 顶栏组件-----结束----------------------------

                int 按钮行顶 = 顶栏高度 + 14;
                SizedLabel 文件名前缀 = new SizedLabel(32, 按钮行顶, AppSettings.FileCaption, Size2.Small, default(Color));
                文件名前缀.Width = 57;
                // The label holds only the file stem, offset to the right of the 57 px prefix and
                // one pixel higher.
                SizedLabel 文件名标签 = new SizedLabel(32 + 文件名前缀.Width, 按钮行顶 - 1, FileHelper.GetFileStem(脚本名称), Size2.ExtraSmall, default(Color));
                文件名前缀.AutoSize = false;
                文件名标签.AutoSize = false;
                文件名标签.Width = 255;

                int 按钮数 = 6;
                // Six 24 px buttons are right-aligned to the editor's right edge. 24 + 500 − 24 ×
                // 7 = 356, and each button adds 24 before it is placed, giving 380 to 500 and
                // ending at 524, the editor's right edge. If the prefix's right edge comes within
                // 12 px of the start, the row moves right.
                int 按钮左 = UI间距 + 代码区宽度 - 24 * ( 按钮数 + 1 );
                int 前缀右 = 文件名前缀.Right;
                if ( 前缀右 > 按钮左 - 12 ) 按钮左 = 前缀右 + 12;

                按钮左 += 24;
                编辑开关 = new ImageSwitch(按钮左, 按钮行顶, "_400315", (s, e) => {
                    // Edit mode keeps the editor's lock flag and the saved IsEnabled flag equal,
                    // then saves that state at once.
                    代码编辑区.IsLocked = ScriptHost.ScreenLocation.IsEnabled = 编辑开关.IsOn;
                    ScriptHost.ScreenLocation.Save();
                }, ScriptHost.ScreenLocation.IsEnabled);

                按钮左 += 24;
                复制按钮 = new ImageButton(按钮左, 按钮行顶, "_986196", (s, e) => {
                    // Clipboard.SetText refuses empty text, so an empty editor copies nothing.
                    string 文本 = StringHelper.NormalizeNewlines(代码编辑区.Content);
                    if ( 文本.Length > 0 ) Clipboard.SetText(文本);
                });

                按钮左 += 24;
                粘贴按钮 = new ImageButton(按钮左, 按钮行顶, "_502219", (s, e) => {
                    // Pasting turns edit mode on and saves it first. Tabs are then replaced with
                    // the configured indent before the text is shown.
                    代码编辑区.IsLocked = ScriptHost.ScreenLocation.IsEnabled = true;
                    ScriptHost.ScreenLocation.Save();
                    脚本源码 = Clipboard.GetText();
                    代码编辑区.Content = 脚本源码.Replace("\t", AppConstants.Indent);
                });

                按钮左 += 24;
                保存按钮 = new ImageButton(按钮左, 按钮行顶, "_878780", (s, e) =>
                    FileHelper.WriteAllText(脚本路径, 代码编辑区.Content));

                按钮左 += 24;
                重载按钮 = new ImageToggle(按钮左, 按钮行顶, "_045090", (s, e) => {
                    // Reload resets the lights, asks the running script to exit and restarts the
                    // pipeline at the load step from the editor text. Because 重载中 is set, the
                    // pipeline stops after display, and 1.2 s later the reload timer turns Reload
                    // and Run back on.
                    重载按钮.TurnOff();
                    加载指示灯.Normalize();
                    校验指示灯.Normalize();
                    运行指示灯.Normalize();
                    ScriptHost.RequestExit();
                    控制台区.ResetState();
                    重载中 = true;
                    脚本源码 = 代码编辑区.Content;
                    ScriptHost.ScreenLocation.Load(脚本路径.GetHashCode(), false);
                    步骤 = 步骤_载入;
                    重载计时器.Start();
                    流程计时器.Start();
                }, true);

                按钮左 += 24;
                运行按钮 = new ImageToggle(按钮左, 按钮行顶, "_153006", (s, e) => {
                    运行按钮.TurnOff();
                    运行按钮.DisableButton();
                    加载指示灯.Normalize();
                    校验指示灯.Normalize();
                    运行指示灯.Normalize();
                    ScriptHost.StopAll();
                    步骤 = 步骤_载入;
                    重载中 = false;
                    // In edit mode the editor text runs. Otherwise the file is read again. If that
                    // read fails, the editor text runs instead and edit mode is switched on and
                    // saved, so later runs also use the editor.
                    if ( ScriptHost.ScreenLocation.IsEnabled )
                    {
                        脚本源码 = 代码编辑区.Content;
                    }
                    else
                    {
                        bool 读取成功 = true;
                        try { 脚本源码 = File.ReadAllText(脚本路径, Encoding.UTF8); }
                        catch { 读取成功 = false; }
                        finally {
                            if ( !读取成功 )
                            {
                                脚本源码 = 代码编辑区.Content;
                                编辑开关.IsOn = true;
                                编辑开关.UpdateImage();
                                代码编辑区.IsLocked = ScriptHost.ScreenLocation.IsEnabled = true;
                                ScriptHost.ScreenLocation.Save();
                            }
                        }
                    }
                    流程计时器.Start();
                }, false);

                int 编辑区顶 = 按钮行顶 + ( 文件名前缀.Height + 1 );
                代码编辑区 = new HighlightingPanel(UI间距, 编辑区顶, 代码区宽度, 文本区高度);
                代码编辑区.Font = AppSettings.SymbolFont;
                代码编辑区.Editor.TextChanged += (s, e) => {
                    // The lock flag works as a one-shot trigger. The first change while it is set
                    // clears it, stops the scripts and the run light, and schedules the plain
                    // recolour. Later changes return here early.
                    if ( !代码编辑区.IsLocked ) return;
                    代码编辑区.IsLocked = false;
                    运行指示灯.StopBlink();
                    ScriptHost.StopAll();
                    重绘计时器.Start();
                };
                // F5 以编辑区的源代码重新运行
                代码编辑区.Editor.PreviewKeyDown += (s, e) => {
                    // F5 always runs the editor text, whether or not edit mode is on. Focus moves
                    // to the console first, so the key is not left acting on the editor.
                    if ( e.KeyCode == Keys.F5 )
                    {
                        代码编辑区.Editor.DeselectAll();
                        控制台区.Focus();
                        加载指示灯.Normalize();
                        校验指示灯.Normalize();
                        运行指示灯.Normalize();
                        ScriptHost.StopAll();
                        步骤 = 步骤_载入;
                        重载中 = false;
                        脚本源码 = 代码编辑区.Content;
                        流程计时器.Start();
                    }
                    else
                    {
                        // Any other key switches edit mode on the first time and sets the lock
                        // flag. The next text change then goes through the TextChanged handler
                        // above.
                        if ( 编辑开关.IsOn ) return;
                        编辑开关.IsOn = true;
                        编辑开关.UpdateImage();
                        ScriptHost.ScreenLocation.IsEnabled = true;
                        ScriptHost.ScreenLocation.Save();
                        代码编辑区.IsLocked = true;
                    }
                };

                控制台区 = new ConsolePanel(UI间距 + 代码区宽度 + 24, 编辑区顶, 终端区宽度, 文本区高度);
                控制台区.SetForegroundColor(Color.DarkGreen);

                // The indicator row sits 2 px below the editor.
                int 指示灯顶 = 编辑区顶 + ( 代码编辑区.Height + 2 );
                状态灯面板 = new Panel() { Top = 指示灯顶, AutoSize = false, BackColor = Color.Transparent };
                int 灯左 = 0;
                加载指示灯 = new StateButton(灯左, 0, Color.Yellow, true);
                int 灯宽 = 加载指示灯.Width, 灯高 = 加载指示灯.Height, 灯间隔 = 7;
                int 灯步长 = 灯宽 + 灯间隔;
                // Width is one light plus two further steps of light width plus 7 px.
                状态灯面板.ClientSize = new Size(灯宽 + 2 * 灯步长, 灯高);
                校验指示灯 = new BlinkingButton(灯左 + 灯步长, 0, Color.DeepSkyBlue, Color.CornflowerBlue, false);

                运行灯面板 = new Panel() { Top = 指示灯顶, AutoSize = false, BackColor = Color.Transparent };
                运行灯面板.ClientSize = new Size(灯宽, 灯高);
                运行指示灯 = new TwoToneBlinkingButton(0, 0, Color.LimeGreen, Color.Lime, Color.Orange, false);

                // The console's left edge is 24 + 500 + 24 = 548, so the bottom bar starts at 418
                // and the Bind button at 424.
                int 底栏左 = 控制台区.Left - 130;
                int 绑定按钮左 = 底栏左 + 6, 底栏顶 = 指示灯顶 + ( 状态灯面板.Height + 16 );
                绑定按钮 = new ImageToggle(绑定按钮左, 底栏顶, "_970287", (s, e) => {
                    // The button disables itself until the bind reset timer restores it 2 s later.
                    // Its arguments are configurator mode when visible or forced, and network use
                    // unless forced.
                    ImageToggle 按钮 = s as ImageToggle;
                    按钮.DisableButton();
                    按钮.TurnOff();
                    初始绑定状态 = ScriptHost.ScreenLocation.IsVisible;
                    ScriptHost.TryParseOption(ScriptHost.ScreenLocation.IsVisible || ScriptHost.ScreenLocation.IsLocked, !ScriptHost.ScreenLocation.IsLocked, ref 绑定配置);
                    绑定复位计时器.Start();
                }, true);

                int 保持开关左 = 绑定按钮左 + ( 绑定按钮.Width + 12 );
                保持开关 = new ImageSwitch(保持开关左, 底栏顶, "_380611", (s, e) => {
                    // Turning Keep on or off always clears Force and the saved lock. Visibility is
                    // the inverse of Keep.
                    强制开关.SetState(false);
                    ScriptHost.ScreenLocation.IsVisible = !保持开关.IsOn;
                    ScriptHost.ScreenLocation.IsLocked = false;
                    ScriptHost.ScreenLocation.Save();
                }, !初始绑定状态);

                强制开关 = new ImageSwitch(保持开关左 + ( 保持开关.Width + 12 ), 底栏顶, "_739020", (s, e) => {
                    bool 强制 = 强制开关.IsOn;
                    ScriptHost.ScreenLocation.IsLocked = 强制;
                    // Turning Force on records the current visibility, clears Keep and forces
                    // visibility on. Turning it off restores both from the value recorded here.
                    if ( 强制 )
                    {
                        初始绑定状态 = ScriptHost.ScreenLocation.IsVisible;
                        保持开关.SetState(false);
                        ScriptHost.ScreenLocation.IsVisible = true;
                    }
                    else
                    {
                        保持开关.SetState(!初始绑定状态);
                        ScriptHost.ScreenLocation.IsVisible = 初始绑定状态;
                    }
                    ScriptHost.ScreenLocation.Save();
                }, ScriptHost.ScreenLocation.IsLocked);

                // With the console spanning 548 to 908, this button is placed at 751.
                执行按钮 = new ImageToggle(控制台区.Right - 157, 底栏顶, "_832984", (s, e) => {
                    ImageToggle 按钮 = s as ImageToggle;
                    按钮.DisableButton();
                    按钮.TurnOff();
                    ScriptHost.SaveProgram();
                    执行复位计时器.Start();
                }, true);

                Size 窗口大小 = new Size(窗口宽度, 808);

                int 信息面板宽 = 256, 信息面板高 = 21;
                bool 悬停中 = false;
                Panel 信息面板 = new Panel() { AutoSize = false, BackColor = Color.Transparent, Size = new Size(信息面板宽, 信息面板高) };
                Label 信息标签 = new Label()
                {
                    AutoSize = false, Size = new Size( 信息面板宽 - 8, 13),
                    Font = new Font("Segoe UI", 8f, FontStyle.Bold, GraphicsUnit.Point),
                    BackColor = Color.Transparent, ForeColor = AppSettings.DarkSlate,
                    Text = AppConstants.PoweredByText, Cursor = Cursors.Hand
                };
                信息面板.Controls.Add(信息标签);
                // 808 − 21 − 10 puts the panel at y = 777, near the bottom-left corner.
                信息面板.Top = 窗口大小.Height - 信息面板高 - 10;
                信息面板.Left = 16;
                信息标签.Location = new Point( 3, 3 );

                // Hovering the panel shows the URL. Because the panel is a child control, the
                // form's MouseEnter below fires when the pointer comes back onto bare form area,
                // and the text is restored there.
                信息面板.MouseEnter += (s, e) => {
                    if ( !悬停中 )
                    {
                        悬停中 = true;
                        信息标签.Text = AppConstants.SystemUrl;
                    }
                };
                this.MouseEnter += (s, e) => {
                    if ( 悬停中 )
                    {
                        悬停中 = false;
                        信息标签.Text = AppConstants.PoweredByText;
                    }
                };

                // Only the 32-bit program files folder is searched, and only these four install
                // paths.
                string 程序目录 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                // 依次寻找已安装的浏览器
                string SlimBrowser目录 = Path.Combine( 程序目录, @"SlimBrowser" ), SlimBrowser程序 = @"slimbrowser.exe";
                bool 有SlimBrowser = File.Exists( Path.Combine( SlimBrowser目录, SlimBrowser程序 ));

                string Edge目录 = Path.Combine( 程序目录, @"Microsoft\Edge\Application" ), Edge程序 = @"msedge.exe";
                bool 有Edge = File.Exists( Path.Combine( Edge目录, Edge程序 ) );

                string Firefox目录 = Path.Combine(程序目录, @"Mozilla Firefox" ), Firefox程序 = @"firefox.exe";
                bool 有Firefox = File.Exists( Path.Combine( Firefox目录, Firefox程序 ) );

                string Chrome目录 = Path.Combine(程序目录, @"Google\Chrome"), Chrome程序 = @"chrome.exe";
                bool 有Chrome = File.Exists( Path.Combine( Chrome目录, Chrome程序 ) );

                string 浏览器目录 = "", 浏览器程序 = "";
                // The first browser found in this order wins. If none is found, the click handler
                // below only changes the label text.
                if ( 有SlimBrowser )
                {
                    浏览器目录 = SlimBrowser目录; 浏览器程序 = SlimBrowser程序;
                }
                else if ( 有Edge )
                {
                    浏览器目录 = Edge目录; 浏览器程序 = Edge程序;
                }
                else if ( 有Firefox )
                {
                    浏览器目录 = Firefox目录; 浏览器程序 = Firefox程序;
                }
                else if ( 有Chrome )
                {
                    浏览器目录 = Chrome目录; 浏览器程序 = Chrome程序;
                }
                信息标签.Click += (s, e) => {
                    悬停中 = false;
                    信息标签.Text = AppConstants.CopyrightText;

                    if ( string.IsNullOrEmpty( 浏览器程序 ) ) return;

                    Process 浏览器进程 = new Process();
                    浏览器进程.StartInfo.UseShellExecute = true;
                    浏览器进程.StartInfo.CreateNoWindow = false;
                    浏览器进程.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    // With shell execute on, the working directory is where the executable is
                    // looked for. That is why FileName can be the bare executable name.
                    浏览器进程.StartInfo.WorkingDirectory = 浏览器目录;
                    浏览器进程.StartInfo.FileName = 浏览器程序;
                    浏览器进程.StartInfo.Arguments = AppConstants.SystemUrl;
                    浏览器进程.Start();
                    // Dispose only releases the Process object's handle. The started browser keeps
                    // running.
                    浏览器进程.Dispose();
                };

                this.AutoSize = false;
                this.AutoScaleMode = AutoScaleMode.None;

                AllowTransparency = false;
                // No border means no system caption. Closing, minimizing and moving depend on the
                // top-bar labels and the drag handle.
                this.FormBorderStyle = FormBorderStyle.None; //以顶栏标签按钮控制 关闭 程序窗口
                this.Icon = global::till.launcher.Properties.Resources.tillicon; //图标资源
                this.BackColor = AppSettings.OffWhiteBackground;
                this.BackgroundImage = global::till.launcher.Properties.Resources._007450;
                this.BackgroundImageLayout = ImageLayout.None;
                this.ClientSize = 窗口大小;

                // Manual start position so that the saved screen position is honoured.
                this.Location = new Point( ScriptHost.ScreenPosition.X, ScriptHost.ScreenPosition.Y );
                this.StartPosition = FormStartPosition.Manual;
                this.Text = 脚本名称;

                FormClosing += (s, e) => {
                    if ( 拖动条.Moved )
                        ScriptHost.SetScreenPosition(this.Location);

                    // Runs on every close, whether or not the window was moved.
                    AppTools.CleanBuildFolders(绑定配置);
                };

                // 程序功能代码-----开始-------------------

                bool 解析失败 = false, 校验失败 = false;

                // The pipeline timer advances one step per 100 ms tick. A full run from the load
                // step to done takes nine ticks, about 0.9 s.
                流程计时器 = new System.Windows.Forms.Timer() { Interval = 100 };
                热键计时器 = new System.Windows.Forms.Timer() { Interval = 100 };
                结果计时器 = new System.Windows.Forms.Timer() { Interval = 300 };
                重载计时器 = new System.Windows.Forms.Timer() { Interval = 1200 };
                绑定复位计时器 = new System.Windows.Forms.Timer() { Interval = 2000 };
                执行复位计时器 = new System.Windows.Forms.Timer() { Interval = 2000 };
                重绘计时器 = new System.Windows.Forms.Timer() { Interval = 100 };

                //窗口加载后的业务动作：
                流程计时器.Tick += (s, e) => {
                    // On the first tick, everything except the six top buttons is attached. Those
                    // buttons follow on tick 3.
                    if ( 步骤 == 步骤_布局 )
                    {
                        顶栏面板.Controls.Add(图标); 顶栏面板.Controls.Add(标题);
                        顶栏面板.Controls.Add(拖动条); 顶栏面板.Controls.Add(最小化按钮); 顶栏面板.Controls.Add(关闭按钮);
                        this.Controls.Add(顶栏面板);
                        this.Controls.Add( AppSettings.MeasureBox );
                        this.Controls.Add( 文件名前缀 ); this.Controls.Add( 文件名标签 );
                        文件名前缀.MaximumSize = new Size( 文件名前缀.Width, 19 );
                        文件名标签.MaximumSize = new Size( 文件名标签.Width, 19 );
                        // A short file name gets 16 px of padding. A long one is clamped to the
                        // 255 px label width.
                        if ( 文件名标签.TextLabel.Width < 文件名标签.Width )
                            文件名标签.TextLabel.MinimumSize = new Size( 文件名标签.TextLabel.Width + 16, 19 );
                        else 文件名标签.TextLabel.MinimumSize = 文件名标签.TextLabel.MaximumSize = new Size( 文件名标签.Width, 19 );

                        this.Controls.Add(代码编辑区);
                        this.Controls.Add(控制台区);
                        状态灯面板.Controls.Add(加载指示灯);
                        状态灯面板.Controls.Add(校验指示灯);
                        运行灯面板.Controls.Add(运行指示灯);
                        this.Controls.Add(状态灯面板);
                        this.Controls.Add(运行灯面板);
                        状态灯面板.Left = 代码编辑区.Left + 8;
                        运行灯面板.Left = 控制台区.Left + 8;

                        this.Controls.Add( 绑定按钮 );
                        this.Controls.Add( 保持开关 ); this.Controls.Add( 强制开关 );
                        this.Controls.Add( 执行按钮 );
                        this.Controls.Add( 信息面板 );
                    }
                    else if ( 步骤 == 步骤_添加按钮 )
                    {
                        this.Controls.Add(编辑开关); this.Controls.Add(复制按钮);
                        this.Controls.Add(粘贴按钮); this.Controls.Add(保存按钮);
                        this.Controls.Add(重载按钮); this.Controls.Add(运行按钮);
                    }
                    else if ( 步骤 == 步骤_载入 )
                    {
                        // A blank or whitespace-only source stops the pipeline here and re-enables
                        // Run, so nothing is parsed.
                        if ( string.IsNullOrEmpty( 脚本源码.Trim() ) )
                        {
                            流程计时器.Stop();

                            运行按钮.TurnOn();
                            运行按钮.EnableButton();
                            控制台区.ClearText();
                        }
                        else
                        {
                            // Bind and Execute stay disabled until the display step enables them
                            // after a successful compile.
                            绑定按钮.DisableButton();
                            执行按钮.DisableButton();

                            运行按钮.TurnOff();
                            运行按钮.DisableButton();
                            加载指示灯.Hover();
                            校验指示灯.Normalize();
                            运行指示灯.Normalize();
                        }
                    }
                    else if ( 步骤 == 步骤_解析 )
                    {
                        控制台区.ClearText();
                        // State from the previous run is reset before parsing. A failed parse puts
                        // the raw source back into the editor as plain text.
                        ScriptHost.Reset();
                        解析失败 = !ScriptHost.ParseSource(脚本源码);
                        if ( 解析失败 )
                            代码编辑区.Content = 脚本源码.Replace("\t", AppConstants.Indent);
                    }
                    else if ( 解析失败 && 步骤 == 步骤_解析失败 )
                    {
                        流程计时器.Stop();

                        运行按钮.TurnOn();
                        运行按钮.EnableButton();
                        加载指示灯.Press();

                        ScriptHost.InitializeProcessState();
                        ScriptHost.InitializeNetworkState();
                        控制台区.EndSession();
                    }
                    else if ( 步骤 == 步骤_校验开始 )
                        校验指示灯.StartBlink();
                    else if ( 步骤 == 步骤_校验 )
                    {
                        // A failed compile shows the raw source again. Step 11 then stops the
                        // pipeline the same way a parse failure does.
                        校验失败 = !ScriptHost.CompileProgram();
                        if ( 校验失败 )
                            代码编辑区.Content = 脚本源码.Replace("\t", AppConstants.Indent);
                    }
                    else if ( 校验失败 && 步骤 == 步骤_校验失败 )
                    {
                        流程计时器.Stop();

                        运行按钮.TurnOn();
                        运行按钮.EnableButton();
                        校验指示灯.Press();

                        ScriptHost.InitializeProcessState();
                        ScriptHost.InitializeNetworkState();
                        控制台区.EndSession();
                    }
                    else if ( 步骤 == 步骤_显示 )
                    {
                        校验指示灯.StopBlink();
                        ScriptHost.CollectNames();
                        string 显示源码 = ScriptHost.BuildSourceText();
                        // The lock flag is cleared while the highlighted text is written, so the
                        // TextChanged handler does not treat it as a user edit. It is then set
                        // again from the saved edit mode.
                        代码编辑区.IsLocked = false;
                        代码编辑区.SetHighlightedText( 显示源码.Replace("\t", AppConstants.Indent) );
                        代码编辑区.IsLocked = ScriptHost.ScreenLocation.IsEnabled;
                        绑定按钮.EnableButton();
                        执行按钮.EnableButton();

                        // A reload stops here with the source shown but not run. A normal run
                        // blinks the run light and starts on the next tick.
                        if ( 重载中 )
                        {
                            流程计时器.Stop();
                            重载中 = false;
                            运行指示灯.Normalize();
                        }
                        else 运行指示灯.StartBlink();
                    }
                    else if ( 步骤 == 步骤_完成 )
                    {
                        流程计时器.Stop();

                        热键计时器.Start();
                        // Result polling only starts when the network flag is on. Mode 4, for
                        // example, turns it off.
                        if ( ScriptHost.NetworkEnabled ) 结果计时器.Start();

                        运行按钮.TurnOff();
                        控制台区.StartSession();
                        ScriptHost.Initialize();
                        ScriptHost.Run();
                    }
                    步骤++;
                };

                热键计时器.Tick += (s, e) => {
                    // LogEnabled is used as a one-shot signal. It is cleared on each tick that
                    // sees it, so each signal is handled once.
                    if ( !DebugFlags.LogEnabled ) return;
                    DebugFlags.LogEnabled = false;
                    if ( ScriptHost.IsFlagSet(20) )
                        运行指示灯.UseSecondBrush();
                    else if ( ScriptHost.IsFlagSet(22) ) 运行指示灯.ToggleBrush();
                };

                结果计时器.Tick += (s, e) => {
                    // TraceEnabled is the same kind of one-shot signal. Polling stops only once
                    // network flag 0 is set. Then the run light stops blinking or, if
                    // ScriptHost.Title is non-empty, is pressed, and Run is re-enabled.
                    if ( !DebugFlags.TraceEnabled ) return;
                    DebugFlags.TraceEnabled = false;

                    if ( ScriptHost.IsNetFlagSet(0x00) )
                    {
                        // The hot-key timer is only stopped when the console is enabled. Otherwise
                        // it keeps polling.
                        if ( ScriptHost.ConsoleEnabled ) 热键计时器.Stop();

                        结果计时器.Stop();

                        if ( string.IsNullOrEmpty( ScriptHost.Title ) )
                            运行指示灯.StopBlink();
                        else 运行指示灯.Press();

                        运行按钮.TurnOn();
                        运行按钮.EnableButton();
                    }
                };

                重载计时器.Tick += (s, e) => {
                    // One-shot, 1.2 s after Reload. It turns Reload and Run back on.
                    重载计时器.Stop();

                    重载按钮.TurnOn();
                    运行按钮.TurnOn();
                    运行按钮.EnableButton();
                };

                绑定复位计时器.Tick += (s, e) => {
                    绑定复位计时器.Stop();

                    // Both reset timers fire once, 2 s after their button is pressed. Each
                    // restores the button image and re-enables the button.
                    绑定按钮.BackgroundImage = ValueFormatter.LoadImage( "_970287" );
                    绑定按钮.EnableButton();
                };
                执行复位计时器.Tick += (s, e) => {
                    执行复位计时器.Stop();

                    执行按钮.BackgroundImage = ValueFormatter.LoadImage( "_832984" );
                    执行按钮.EnableButton();
                };

                重绘计时器.Tick += (s, e) => {
                    重绘计时器.Stop();

                    // Recolours the whole text as plain brown in the symbol font and restores the
                    // caret, removing the highlighting once the user starts editing. It runs 100
                    // ms after the first edit.
                    int 光标位置 = 代码编辑区.Editor.SelectionStart;
                    代码编辑区.Editor.SelectAll();
                    代码编辑区.Editor.SelectionFont = AppSettings.SymbolFont;
                    代码编辑区.Editor.SelectionColor = AppSettings.Brown;
                    代码编辑区.Editor.DeselectAll();
                    代码编辑区.Editor.SelectionStart = 光标位置;
                    代码编辑区.Editor.Font = AppSettings.SymbolFont;
                    代码编辑区.Editor.BackColor = Color.White;
                    代码编辑区.BackgroundColor = Color.White;
                    代码编辑区.Invalidate();
                    代码编辑区.Focus();
                };

                // The first tick comes only after Application.Run starts the message loop. So the
                // layout step runs once the form is showing.
                流程计时器.Start();

            } // 程序功能代码-----结束-------------------

        }

    }
}
