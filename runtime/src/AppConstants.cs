/*
 * Holds the static strings the runtime combines into folder paths, C# compiler command lines,
 * third-party library names and console banner and error text. The compiler fragments are meant to
 * be concatenated in sequence. Each flag that ends in an open quote expects a path next, followed
 * by a fragment that closes the quote and ends with a space, so the following flag can be appended
 * directly. Static fields initialize in textual order, so derived values such as FoundationName
 * and SystemFolderPath depend on their sources being declared above them.
 */
namespace till.runtime
{
    public class AppConstants
    {
        public AppConstants() { }

        internal static string SystemName = "Till System";
        internal static string CompanyName = "Bluefield Labs";
        /// <summary>
        /// Reads CompanyName, which is already set because it is declared earlier; if it were moved
        /// below this line it would still be null here, and the concatenation would contribute
        /// nothing for it.
        /// </summary>
        internal static string FoundationName = CompanyName + " Foundation";
        internal static string SystemFolderPath = FoundationName + "\\" + SystemName;

        internal static string CompileFolder = "compile";
        internal static string BuildFolder = "build";
        internal static string StorageFolder = "storage";
        internal static string ModulesFolder = "modules";
        internal static string SamplesFolder = "samples";
        internal static string RuntimeFolder = "runtime";
        internal static string AnalyseFolder = "analyse";
        internal static string TillFolder = "till";
        internal static string BinFolder = "bin";
        /// <summary>
        /// Starts with a backslash so it can be appended straight to a folder path without adding a
        /// separator.
        /// </summary>
        internal static string CscPath = "\\csc"; // csc path
        internal static string DocFolder = "doc";
        internal static string LibFolder = "lib";
        internal static string DatabaseFolder = "database";
        internal static string MongoFolder = "mongodb";
        internal static string TemplateFolder = "tpl";
        internal static string ResFolder = "res"; // resources
        internal static string SourceFolder = "src";
        internal static string FormAssemblyName = "TillForm";
        internal static string RuntimeAssemblyName = "TillRuntime";
        internal static string AuxiliaryName = "_000406";

        // 3rd party libraries

        internal static string JsonLibraryName = "Newtonsoft.Json";
        internal static string MySqlLibraryName = "MySql.Data";
        internal static string DnsLibraryName = "DnsClient";
        internal static string BsonLibraryName = "MongoDB.Bson";
        internal static string MongoDriverName = "MongoDB.Driver";
        internal static string MongoCoreName = "MongoDB.Driver.Core";
        internal static string MongoCryptName = "MongoDB.Libmongocrypt";

        // csc = C sharp compiler
        internal static string CompilerFlags = "/nologo /warn:0 /t:winexe "; // executable for Windows forms
        /// <summary>
        /// Opens the quote around the icon path; a folder plus IconResourcePath closes it, so a
        /// folder C:\p gives /win32icon:"C:\p\res\tillicon.ico" followed by a space.
        /// </summary>
        internal static string IconFlag = "/win32icon:\"";
        internal static string IconFileName = "\\tillicon.ico";
        internal static string IconResourcePath = "\\res\\tillicon.ico\" ";
        internal static string OutFolder = "out";
        internal static string OutFlag = "/out:\"";
        internal static string ResFlag = "/res:\"";
        internal static string ResourceFileName = "till.resources";
        /// <summary>
        /// Combined as ResFlag + folder + ResourceArgument, a folder C:\p gives
        /// /res:"C:\p\res\till.resources" with a trailing space.
        /// </summary>
        internal static string ResourceArgument = "\\res\\" + ResourceFileName + "\" ";
        /// <summary>
        /// The entry class name is appended right after the dot, so the main class is taken from
        /// the till.runner namespace.
        /// </summary>
        internal static string MainClassFlag = "/m:till.runner.";
        internal static string ReferenceFlag = "/r:\"";
        internal static string RuntimeReference = "\\TillRuntime.dll\" ";
        internal static string JsonReference = "\\Newtonsoft.Json.dll\" ";
        internal static string FrameworkReferences = "/r:System.dll /r:System.Drawing.dll /r:System.Windows.Forms.dll ";
        internal static string MySqlReference = "/r:MySql.Data.dll ";
        internal static string MongoReferences = "/r:DnsClient.dll /r:MongoDB.Bson.dll /r:MongoDB.Driver.Core.dll /r:MongoDB.Driver.dll /r:MongoDB.Libmongocrypt.dll ";

        public static string Indent = "    ";
        public static string ProjectsFolderName = "TillProjects";
        /// <summary>
        /// Computed once, when the class is first used, from whatever AppTools.GetVersion(2)
        /// returns at that moment.
        /// </summary>
        public static string BannerHeader = "T I L L   S Y S T E M   " + AppTools.GetVersion(2) + "  \n\n";
        public static string CompileErrorMessage = "\n\nWhile compiling the program, an error\noccurred with the following details:\n\n";
        public static string RunErrorMessage = "\n\nWhile running the program, an error\noccurred with the following details:\n\n";
        public static string PoweredByText = "POWERED BY BLUEFIELD LABS FOUNDATION";
        public static string CopyrightText = "© BLUEFIELD LABS FOUNDATION";
        public static string SystemUrl = "https://bluefield.example/till-system";
        public static string LanguageUrl = "https://bluefield.example/till-programming-language";
        public static string DevelopedByText = "developed by";

        internal static string TitleTag = "@title";
        internal static string AuthorTag = "@author";
    }
}
