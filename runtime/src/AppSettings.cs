using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace till.runtime
{
    /// <summary>
    /// Settings shared by the runtime and the launcher: limits, folders under the application-data
    /// till folder, the colours and fonts of the window, and the state of the running program.
    /// </summary>
    public static class AppSettings
    {
        public const int MaxInt = int.MaxValue;
        /// <summary>Two ints within these bounds add or subtract without overflow.</summary>
        public const int HalfIntMax = int.MaxValue / 2;
        public const int HalfIntMin = int.MinValue / 2;
        public static Random RandomSource = new Random();

        /// <summary>The command-line arguments of a compiled program, as the map "in".</summary>
        internal static MapValue ActiveState;
        /// <summary>The current folder, with a trailing separator.</summary>
        public static string CurrentFile = StringHelper.GetCurrentFolder();

        public static char[] StartMarkers = { '⧗' };
        public static char[] EndMarkers = { '⧖' };
        /// <summary>The encoded template of a standalone program; it carries no text here.</summary>
        public static string EncodedData = "";

        static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppConstants.TillFolder);
        public static string ConfigFolder = Path.Combine(DataFolder, AppConstants.CompileFolder);
        public static string LogFolder = Path.Combine(DataFolder, AppConstants.StorageFolder);
        public static string CacheFolder = Path.Combine(DataFolder, AppConstants.ModulesFolder);
        public static string PartsFolder = Path.Combine(DataFolder, AppConstants.AnalyseFolder, "p");
        /// <summary>The folder of the runtime and the programs; the window's images are in ResourceFile under it.</summary>
        public static string ProgramFolder = Path.GetDirectoryName(typeof(AppSettings).Assembly.Location) + Path.DirectorySeparatorChar;
        public static string ResourceFile = Path.Combine(AppConstants.ResFolder, AppConstants.ResourceFileName);
        /// <summary>The caption before the program's file name in the launcher.</summary>
        public static string FileCaption = "FILE:";

        public static Color DarkSlate = Color.DarkSlateGray;
        public static Color SlateBlue = Color.SlateBlue;
        public static Color PureWhite = Color.White;
        public static Color OffWhiteBackground = Color.FromArgb(252, 252, 255);
        public static Color Brown = Color.Brown;
        public static Color DeepNavy = Color.MidnightBlue;
        public static Color SeaGreen = Color.SeaGreen;
        public static Color DeeperNavy = Color.FromArgb(0, 0, 80);
        public static Color DarkGreen = Color.DarkGreen;
        public static Color NavyBlue = Color.Navy;
        public static Color SteelBlue = Color.SteelBlue;
        public static Color RoyalBlue = Color.RoyalBlue;
        public static Color Gray = Color.Gray;
        public static Color Maroon = Color.Maroon;
        public static Color MaroonAlt = Color.DarkRed;
        public static Brush CrimsonBrush = new SolidBrush(Color.Crimson);

        const string PrimaryFamily = "Segoe UI", SymbolFamily = "Segoe UI Symbol";
        public static Font PrimaryFontXL = new Font(PrimaryFamily, 14);
        public static Font PrimaryFontL = new Font(PrimaryFamily, 12);
        public static Font PrimaryFontS = new Font(PrimaryFamily, 11);
        public static Font PrimaryFontXS = new Font(PrimaryFamily, 10);
        public static Font PrimaryFontXXS = new Font(PrimaryFamily, 9);
        public static Font PrimaryFontMicro = new Font(PrimaryFamily, 8);
        public static Font SymbolFontXLBold = new Font(SymbolFamily, 14, FontStyle.Bold);
        public static Font SymbolFontLBold = new Font(SymbolFamily, 12, FontStyle.Bold);
        public static Font SymbolFontSBold = new Font(SymbolFamily, 11, FontStyle.Bold);
        public static Font SymbolFontXSBold = new Font(SymbolFamily, 10, FontStyle.Bold);
        public static Font SymbolFontXXSBold = new Font(SymbolFamily, 9, FontStyle.Bold);
        public static Font SymbolFontMicroBold = new Font(SymbolFamily, 8, FontStyle.Bold);
        public static Font SymbolFont = new Font(SymbolFamily, 10);
        public static Font SymbolFontBold = new Font(SymbolFamily, 10, FontStyle.Bold);
        public static Font SymbolFontItalic = new Font(SymbolFamily, 10, FontStyle.Italic);
        public static Font SymbolFontSmallItalic = new Font(SymbolFamily, 9, FontStyle.Italic);
        public static Font MonoFont = new Font("Consolas", 9);

        static TextBox measureBox;
        /// <summary>A control out of sight that takes the focus off the read-only console.</summary>
        public static TextBox MeasureBox => measureBox ?? (measureBox = new TextBox { TabStop = false, Size = Size.Empty, Location = new Point(-100, -100) });
    }
}
