/*
 * Provides the runtime's static helpers for converting collections, looking up symbols, handling
 * files and logs, doing integer square roots, slicing strings and building a standalone
 * executable. SymbolTable holds the shared lookup tables, and its LastId counter numbers both
 * declared symbols and registered items. Logger keeps its text buffers and target paths in static
 * fields, so Init (or the two setters) must run before anything is saved. CompileProgram connects
 * several of these helpers: it decodes a source template, splices values in with StringSlicer,
 * writes the result through FileHelper, runs a compiler process and copies the output. Most
 * FileHelper methods also wait until the file system shows the change they made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace till.runtime {
    internal class CollectionUtil {
        /// <summary>
        /// Uses a linear Contains check with ordinal string equality, so repeated calls keep the
        /// list free of duplicates and keep first-insertion order.
        /// </summary>
        internal static void AddUnique(List<string> list, string value) {
            if (list.Contains(value)) return;
            list.Add(value);
        }
        /// <summary>
        /// Only the list is new, so adding or removing entries later leaves the source list
        /// unchanged. Both lists still point to the same Item objects.
        /// </summary>
        internal static List<Item> CloneList(List<Item> list) {
            List<Item> result = new List<Item>();
            foreach (Item item in list) result.Add(item);
            return result;
        }
        /// <summary>
        /// Copies entries one by one into a new dictionary. Later key changes on either dictionary
        /// do not affect the other.
        /// </summary>
        internal static Dictionary<string, Item> CloneDictionary(Dictionary<string, Item> members) {
            Dictionary<string, Item> result = new Dictionary<string, Item>();
            foreach (var entry in members) result.Add(entry.Key, entry.Value);
            return result;
        }
        /// <summary>
        /// Casts each character to a byte, which keeps only the low 8 bits. For example, "Hi"
        /// becomes 72, 105, while a character above 255 such as U+0100 becomes 0.
        /// </summary>
        internal static GroupItem ToValueList(string text) {
            char[] chars = text.ToCharArray();
            GroupItem group = new GroupItem();
            // The loop body is empty: the increment clause adds the scalar and moves the index
            // forward.
            for (int index = 0; index < chars.Length; group.Children.Add(ScalarFactory.IntScalar((byte)chars[index++]))) ;
            return group;
        }
        /// <summary>
        /// Validates every child in order and throws on the first bad one: a non-scalar child, a
        /// non-integer scalar, or a number outside 0..255. This means a partly converted array is
        /// never returned.
        /// </summary>
        internal static byte[] ToByteArray(GroupItem group) {
            List<byte> bytes = new List<byte>();
            group.Children.ForEach(w => {
                if (!(w is Scalar scalar)) throw ScriptException.CreateInvalidDataTypeError(group.Name);
                if (!ScalarFactory.IsIntScalar(scalar)) throw ScriptException.CreateInvalidDataError(ScalarFactory.ScalarToText(scalar), group.Name);
                int number = ScalarFactory.ScalarToInt(scalar);
                if (number < 0 || number > 255) throw ScriptException.CreateInvalidNumberError(number, group.Name);
                bytes.Add((byte)number);
            });
            return bytes.ToArray();
        }
        /// <summary>
        /// Reverses ToByteArray without checks, because every byte already fits the 0..255 range;
        /// bytes 72, 105 become a group of two integer scalars.
        /// </summary>
        internal static GroupItem FromByteArray(byte[] bytes) {
            GroupItem group = new GroupItem();
            for (int index = 0; index < bytes.Length; group.Children.Add(ScalarFactory.IntScalar(bytes[index++]))) ;
            return group;
        }
        /// <summary>
        /// Null or empty text gives an empty list instead of a list holding one empty string.
        /// </summary>
        internal static List<string> SplitList(string text) => !StringHelper.HasText(text) ? new List<string>() : text.Split(AppSettings.EndMarkers).ToList();
        /// <summary>
        /// Joins keys and values with the same separator character, so {a:1, b:2} becomes "a⧖1⧖b⧖2"
        /// and an empty dictionary gives "". The position counter stops a separator from following
        /// the last value.
        /// </summary>
        internal static string SerializeDictionary(Dictionary<string, string> dictionary) {
            string result = ""; int count = dictionary.Count, position = 0;
            foreach (KeyValuePair<string, string> entry in dictionary) { result += entry.Key + '⧖' + entry.Value; if (++position < count) result += '⧖'; }
            return result;
        }
        /// <summary>
        /// Reads the split parts in alternating order, with even positions as keys and odd
        /// positions as values. A trailing key that has no value is dropped, and a repeated key
        /// makes Dictionary.Add throw.
        /// </summary>
        internal static Dictionary<string, string> ParseDictionary(string text) {
            Dictionary<string, string> result = new Dictionary<string, string>();
            bool isKey = true;
            string name = "";
            text.Split(AppSettings.EndMarkers).ToList().ForEach(part => { if (isKey) name = part; else result.Add(name, part); isKey = !isKey; });
            return result;
        }
    }
    internal class EntryFactory {
        /// <summary>
        /// Each entry gets a new ordinal from SymbolTable.Declare before it is appended, so
        /// parameter order follows call order.
        /// </summary>
        internal static void AddEntry(Symbol symbol, string name) {
            Atom atom = SymbolTable.Declare(name);
            symbol.Parameters.Add(atom);
        }
    }
    internal class TextRules {
        internal static bool StartsWithQuote(string text) => text != null && text.StartsWith("'");
        internal static bool EndsWithQuote(string text) => text != null && text.EndsWith("'");
        /// <summary>
        /// Needs at least two characters and matches a final "s" without regard to case, so "items"
        /// and "Boss" count as plural but "s" does not.
        /// </summary>
        internal static bool IsPluralName(string text) => text != null && text.Length > 1 && text.EndsWith("s", true, System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// Removes one leading and one trailing apostrophe, then turns backticks into apostrophes
        /// and full-width question marks into "?"; "'it`s'" becomes "it's".
        /// </summary>
        internal static string StripQuotes(string text) => text.Substring(StartsWithQuote(text) ? 1 : 0, text.Length - (StartsWithQuote(text) ? 1 : 0) - (EndsWithQuote(text) ? 1 : 0)).Replace("`", "'").Replace("？", "?");
        /// <summary>
        /// Checks the flags in the order plus, minus, multiply, divide, so the first one set wins.
        /// A cell with none of them set maps to Group.None.
        /// </summary>
        internal static Group ToValueKind(Cell cell) => cell.IsPlus ? Group.Add : cell.IsMinus ? Group.Subtract : cell.IsMultiply ? Group.Multiply : cell.IsDivide ? Group.Divide : Group.None;
        /// <summary>
        /// Gives the owning sequence to an invocable node's slot or to an assignable expression,
        /// checked in that order. Any other expression is left unchanged.
        /// </summary>
        internal static void ExecuteStatement(Expression expression, Sequence owner) {
            switch (expression) {
            case InvocableNode node: node.Slot.SetOwner(owner); break;
            case Assignable assignable: assignable.SetOwner(owner); break;
            }
        }
        /// <summary>
        /// Sets ScriptHost.ScriptPrefix only when the call has a first argument that is a string
        /// scalar; otherwise the prefix keeps its old value. CompileProgram later splices it into
        /// the template.
        /// </summary>
        internal static void CaptureFirstArgument(FunctionCall call) { if (call.Arguments.Count > 0 && call.Arguments[0] is Scalar scalar && ScalarFactory.IsStringScalar(scalar)) ScriptHost.ScriptPrefix = scalar.StringValue; }
        /// <summary>
        /// Sets ScriptHost.ScriptSuffix from the call's first argument, using the same test as
        /// CaptureFirstArgument.
        /// </summary>
        internal static void CaptureSecondArgument(FunctionCall call) { if (call.Arguments.Count > 0 && call.Arguments[0] is Scalar scalar && ScalarFactory.IsStringScalar(scalar)) ScriptHost.ScriptSuffix = scalar.StringValue; }
    }
    /// <summary>
    /// Holds the global symbol and value registries as static state. Everything here lasts across
    /// runs until Reset is called.
    /// </summary>
    internal class SymbolTable {
        /// <summary>
        /// Shared by Declare and Register, so ids handed out by either one never repeat until Reset
        /// sets the counter back to zero.
        /// </summary>
        internal static int LastId = 0;
        internal static Dictionary<int, Item> ItemsById = new Dictionary<int, Item>();
        internal static Dictionary<int, Atom> SymbolsById = new Dictionary<int, Atom>();
        internal static Dictionary<int, Item> RuntimeValues = new Dictionary<int, Item>();
        internal static List<GroupItem> ListValues = new List<GroupItem>();
        internal static List<MapValue> DictValues = new List<MapValue>();
        internal static List<string> TypeNames = new List<string>();
        internal static List<string> ModuleNames = new List<string>();
        internal static List<string> FunctionNames = new List<string>();
        internal static List<string> LibraryNames = new List<string>();
        internal static List<BlockNode> Frames = new List<BlockNode>();
        internal static GuardedSequence Executor;
        /// <summary>
        /// Clears every table and the counter, but leaves Executor as it is.
        /// </summary>
        internal static void Reset() { LastId = 0; ItemsById.Clear(); SymbolsById.Clear(); RuntimeValues.Clear(); ListValues.Clear(); DictValues.Clear(); TypeNames.Clear(); ModuleNames.Clear(); FunctionNames.Clear(); LibraryNames.Clear(); Frames.Clear(); }
        /// <summary>
        /// Gives the symbol the next id and stores the symbol and its locked value under that same
        /// key. The value's Width also records the id, so the value can be traced back to the
        /// symbol.
        /// </summary>
        internal static Atom Declare(string name) {
            Atom atom = new Atom(name) { Ordinal = ++LastId };
            Item value;
            // Plural names get a hidden flag and a group value, whatever else is true of them; all
            // other names get a plain Item.
            if (TextRules.IsPluralName(name)) { atom.IsHidden = true; value = new GroupItem(name); } else value = new Item(name);
            value.Width = atom.Ordinal; value.IsLocked = true;
            SymbolsById.Add(LastId, atom); RuntimeValues.Add(LastId, value);
            return atom;
        }
        /// <summary>
        /// Uses the caller's ordinal and does not touch LastId. If the ordinal is already in
        /// SymbolsById, Dictionary.Add throws.
        /// </summary>
        internal static Atom DeclareTyped(string name, int ordinal, Bank access) {
            Atom atom = new Atom(name) { Ordinal = ordinal, Access = access };
            Item value = null;
            // A plural name overrides the access bank. Otherwise the bank picks the value kind:
            // Second gives a Scalar, Third a GroupItem, Fourth a MapValue and First an Item. Any
            // other bank leaves value null, so the Width assignment below throws.
            if (TextRules.IsPluralName(name)) { atom.IsHidden = true; value = new GroupItem(name); } else switch (access) {
            case Bank.Second: value = new Scalar(name); break;
            case Bank.Third: value = new GroupItem(name); break;
            case Bank.Fourth: value = new MapValue(name); break;
            case Bank.First: value = new Item(name); break;
            }
            value.Width = ordinal; value.IsLocked = true;
            SymbolsById.Add(ordinal, atom); RuntimeValues.Add(ordinal, value);
            return atom;
        }
        /// <summary>
        /// Takes the next id from the counter Declare also uses and stores it in the item's Height,
        /// then indexes the item by that id.
        /// </summary>
        internal static void Register(Item item) { item.Height = ++LastId; ItemsById.Add(LastId, item); }
    }
    public class FileHelper {
        public static string GetFileStem(string path) => Path.GetFileNameWithoutExtension(path);
        public static string GetFileStem(FileInfo file) => Path.GetFileNameWithoutExtension(file.Name);
        /// <summary>
        /// Accepts the path as given only when the file exists and its extension is exactly ".till"
        /// (case-sensitive). Otherwise it tries the path with ".till" appended, for example "main"
        /// becomes "main.till". It returns null when neither file exists.
        /// </summary>
        public static FileInfo FindSourceFile(string path) {
            FileInfo found = null; FileInfo file = new FileInfo(path); string extension = file.Extension;
            if (file.Exists && extension == ".till") found = file;
            if (found == null) { FileInfo withExtension = new FileInfo(path + ".till"); if (withExtension.Exists) found = withExtension; }
            return found;
        }
        /// <summary>
        /// Unlike FindSourceFile, this throws instead of returning null. It checks the exact path
        /// first, then a file with the same name in AppSettings.CacheFolder.
        /// </summary>
        public static FileInfo ResolveSourceFile(string path) {
            path = TextRules.StripQuotes(path);
            if (!path.EndsWith(".till")) path += ".till";
            FileInfo result = new FileInfo(path);
            if (result.Exists) return result;
            // Only the file name is used for the cache lookup, so "lib/util.till" is looked up as
            // CacheFolder/util.till.
            FileInfo cached = new FileInfo(Path.Combine(AppSettings.CacheFolder, result.Name));
            if (cached.Exists) return cached;
            throw ScriptException.CreateModuleNotFoundError(path);
        }
        /// <summary>
        /// Returns false if the recreate delete fails. Errors from CreateDirectory are swallowed,
        /// so success depends only on whether the directory appears within the polling window.
        /// </summary>
        internal static bool EnsureDirectory(string path, bool recreate = false) {
            bool success = true;
            if (recreate && !DeleteDirectory(path)) return false;
            if (!Directory.Exists(path)) {
                try {
                    Directory.CreateDirectory(path);
                } catch {
                } finally {
                    // Polls up to 30 times at 100 ms (about 3 s). If the directory appears at
                    // once, retries ends at 29 and the result is true; if it never appears,
                    // retries ends at -1 and the result is false.
                    int retries = 30;
                    while (--retries >= 0 && !Directory.Exists(path)) System.Threading.Thread.Sleep(100);
                    success = retries >= 0;
                }
            }
            return success;
        }
        /// <summary>
        /// Returns false when the directory does not exist. Exceptions from the recursive delete
        /// propagate to the caller, and after a delete the method waits up to about 3 s for the
        /// directory to disappear.
        /// </summary>
        internal static bool DeleteDirectory(string path) {
            bool success = false;
            if (Directory.Exists(path)) {
                try {
                    Directory.Delete(path, true);
                    success = true;
                } catch (Exception e) {
                    throw e;
                } finally {
                    if (success) {
                        int retries = 30;
                        while (--retries >= 0 && Directory.Exists(path)) System.Threading.Thread.Sleep(100);
                        success = retries >= 0;
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// Reads the whole file as UTF-8; any open or read error propagates to the caller.
        /// </summary>
        public static bool ReadAllText(string path, out string text) {
            text = ""; bool success = false;
            try {
                using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read), Encoding.UTF8)) {
                    text = reader.ReadToEnd();
                }
                success = true;
            } catch (Exception e) {
                throw e;
            }
            return success;
        }
        /// <summary>
        /// Creates a missing parent folder first. FileMode.Create overwrites any existing file, and
        /// a failure comes back as a new Exception whose message starts with the path.
        /// </summary>
        public static bool WriteAllText(string path, string text) {
            bool success = false;
            try {
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder)) Directory.CreateDirectory(folder);
                using (StreamWriter writer = new StreamWriter(new FileStream(path, FileMode.Create), Encoding.UTF8)) {
                    writer.Write(text);
                }
                success = true;
            } catch (Exception e) {
                throw new Exception("path '" + (path ?? "NULL") + "': " + e.Message);
            } finally {
                if (success) {
                    // Uses the same 30 x 100 ms polling as the directory helpers, waiting until
                    // the written file shows up.
                    int retries = 30;
                    while (--retries >= 0 && !File.Exists(path)) System.Threading.Thread.Sleep(100);
                    success = retries >= 0;
                }
            }
            return success;
        }
        /// <summary>
        /// Returns false if the file is missing or the delete throws (the exception is swallowed).
        /// After a delete, it returns true once the file is seen to be gone within about 3 s.
        /// </summary>
        internal static bool DeleteFile(string path) {
            bool success = false;
            if (File.Exists(path)) {
                try {
                    File.Delete(path);
                    success = true;
                } catch (Exception) {
                } finally {
                    if (success) {
                        int retries = 30;
                        while (--retries >= 0 && File.Exists(path)) System.Threading.Thread.Sleep(100);
                        success = retries >= 0;
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// Clears the target first and stops with false if that fails. The copy then stamps the
        /// target's write time with the current time, and any copy error is rethrown with both
        /// paths in the message.
        /// </summary>
        internal static bool CopyFile(string source, string target) {
            bool success = false;
            if (File.Exists(target) && !DeleteFile(target)) return false;
            try {
                File.Copy(source, target, true); File.SetLastWriteTime(target, DateTime.Now);
                success = true;
            } catch (IOException e) {
                throw new Exception("io.copy error\n‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾\nsource var: " + source + "\ntarget var: " + target + "\nerror: " + e.Message);
            } catch (Exception e) {
                throw new Exception("io.copy error\n‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾\nsource var: " + source + "\ntarget var: " + target + "\nerror: " + e.Message);
            } finally {
                if (success) {
                    int retries = 30;
                    while (--retries >= 0 && !File.Exists(target)) System.Threading.Thread.Sleep(100);
                    success = retries >= 0;
                }
            }
            return success;
        }
    }
    /// <summary>
    /// Collects debug and error text in memory and writes each buffer to a file whose name combines
    /// LogDirectory, LogName and a fixed extension.
    /// </summary>
    internal class Logger {
        internal static string LogDirectory;
        internal static string LogName;
        private static string debugPath;
        private const string DebugExtension = ".tilldebug";
        private static string errorPath;
        private const string ErrorExtension = ".tillerror";
        /// <summary>
        /// Also sets AppSettings.CurrentFile to the current folder with a trailing separator, which
        /// CompileProgram later uses as its output folder.
        /// </summary>
        internal static void Init() {
            LogDirectory = AppSettings.CurrentFile = StringHelper.GetCurrentFolder();
            LogName = ScriptHost.ScriptName;
            UpdatePaths();
        }
        internal static void ClearBuffers() => DebugText = ErrorText = "";
        internal static void UpdatePaths() { debugPath = Path.Combine(LogDirectory, LogName + DebugExtension); errorPath = Path.Combine(LogDirectory, LogName + ErrorExtension); }
        /// <summary>
        /// Ignores empty input. The directory must already exist, and the stored value is its full
        /// path, so relative input is resolved against the current directory.
        /// </summary>
        internal static void SetLogDirectory(string text) {
            if (!StringHelper.HasText(text)) return;
            DirectoryInfo directory = new DirectoryInfo(text);
            if (!directory.Exists) throw new Exception("@logdir error\n‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾\ndirectory " + directory.FullName + " not exists!");
            LogDirectory = directory.FullName; UpdatePaths();
        }
        /// <summary>
        /// The name may include subfolders, such as "logs/run", and the folder it points to under
        /// LogDirectory must already exist. Both paths are rebuilt before any field changes, so a
        /// failed check leaves the old settings in place.
        /// </summary>
        internal static void SetLogName(string text) {
            if (!StringHelper.HasText(text)) return;
            string newDebugPath = Path.Combine(LogDirectory, text + DebugExtension); string newErrorPath = Path.Combine(LogDirectory, text + ErrorExtension);
            FileInfo file = new FileInfo(newDebugPath);
            if (!file.Directory.Exists) throw new Exception("@logname error\n‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾‾\ndirectory " + file.DirectoryName + " not exists!");
            LogName = text; debugPath = newDebugPath; errorPath = newErrorPath;
        }
        /// <summary>
        /// Hands the message over through ProcessState slot 11 and flag 10. The method returns only
        /// when WaitWhileSet(10) returns.
        /// </summary>
        internal static void LogMessage(string message) {
            ProcessState.SetString(11, message);
            ProcessState.MarkSecondFlag(10);
            ProcessState.WaitWhileSet(10);
        }
        internal static void AppendDebug(object message) => DebugText += StringHelper.ToDisplayString(message) + Environment.NewLine;
        internal static void AppendException(Exception exception) {
            string text = StringHelper.ToDisplayString(exception.Message);
            ErrorText += text + Environment.NewLine;
        }
        internal static void AppendError(object message) {
            string text = StringHelper.ToDisplayString(message);
            ErrorText += text + Environment.NewLine;
        }
        /// <summary>
        /// Records the message in the error buffer before throwing, so it still reaches a later
        /// SaveErrorLog or FlushErrorLog. The Item return type lets callers use it as an
        /// expression, but it never returns normally.
        /// </summary>
        internal static Item ThrowError(string message) {
            string text = StringHelper.ToDisplayString(message);
            ErrorText += text + Environment.NewLine;
            throw new Exception(text);
        }
        /// <summary>
        /// Writes the whole buffer each time and overwrites the previous file.
        /// </summary>
        internal static void SaveDebugLog() => FileHelper.WriteAllText(debugPath, DebugText);
        internal static void SaveErrorLog() => FileHelper.WriteAllText(errorPath, ErrorText);
        internal static  string DebugText = "";
        internal static string ErrorText = "";
        /// <summary>
        /// Appends to the buffer and then rewrites the whole debug file, so the file on disk always
        /// matches DebugText after each call.
        /// </summary>
        internal static void LogDebug(object message) => FileHelper.WriteAllText(debugPath, DebugText += StringHelper.ToDisplayString(message) + Environment.NewLine);
        internal static void FlushErrorLog() => FileHelper.WriteAllText(errorPath, ErrorText);
        internal static string PendingText = "";
    }
    internal class BigIntMath {
        /// <summary>
        /// Starts from the double square root. Small results are floored and returned directly;
        /// results printed in exponent form are rebuilt digit by digit and then refined in
        /// BigInteger arithmetic.
        /// </summary>
        internal static System.Numerics.BigInteger IntegerSqrt(System.Numerics.BigInteger value) {
            double estimate = Math.Sqrt((double)value); string text; int exponentIndex; string digits; int exponent, dotIndex;
            System.Numerics.BigInteger root, distance, difference;
            // Without "E+" the double prints as plain digits; for example, 10 gives 3.162... and
            // returns 3.
            if (!(text = estimate.ToString(System.Globalization.CultureInfo.InvariantCulture)).Contains("E+")) return System.Numerics.BigInteger.Parse(Math.Floor(estimate).ToString());
            exponentIndex = text.IndexOf("E");
            digits = text.Remove(exponentIndex);
            exponent = int.Parse(text.Substring(exponentIndex + 2));
            dotIndex = digits.IndexOf(".");
            if (dotIndex >= 0) {
                // Drops the dot and pads with zeros to restore the magnitude. For
                // "1.2345678901234567E+20", the 17 digits get 20 - 17 + 1 = 4 zeros, giving a
                // 21-digit integer.
                digits = digits.Remove(dotIndex) + digits.Substring(dotIndex + 1);
                for (int padding = exponent - digits.Length + dotIndex, count = 0; count < padding; digits += "0", count++) ;
            }
            root = System.Numerics.BigInteger.Parse(digits);
            // Loops until the square is within 10 of the target. Since (r + d)² - r² is about 2rd,
            // step is about the order of magnitude of distance / (2·root), and root moves by that
            // power of ten toward the target.
            for (System.Numerics.BigInteger square = root * root; (distance = System.Numerics.BigInteger.Abs(difference = value - square)) >= 10; square = root * root) {
                int step = (int)Math.Floor(Math.Log10((double)System.Numerics.BigInteger.Divide(distance, root) / 2));
                // When the step would fall below one and the square is already under the target,
                // the loop stops. When the square is over the target, it steps down by 1 instead.
                if (step < 0) { if (difference > 0) break; else step = 0; }
                if (difference > 0) root += System.Numerics.BigInteger.Pow(10, step); else root -= System.Numerics.BigInteger.Pow(10, step);
            }
            return root;
        }
        /// <summary>
        /// Goes through double precision, so large integers lose exactness; use IntegerSqrt for
        /// those. A negative value or a non-numeric value each throw a variable error that names
        /// the scalar.
        /// </summary>
        internal static Scalar SquareRoot(Scalar t) { if (ScalarFactory.TryScalarToDouble(t, out double number)) { if (number >= 0) return ScalarFactory.DoubleScalar(Math.Sqrt(number)); else throw ScriptException.CreateVariableError("negative numeric value!", t); } else throw ScriptException.CreateVariableError("non-numeric value!", t); }
    }
    public class AppTools {
        /// <summary>
        /// Any read or decrypt failure is swallowed, and the method returns false with content left
        /// as "".
        /// </summary>
        internal static bool TryReadFile(string path, out string content) {
            content = ""; bool success = false;
            try {
                content = TextCipher.Decrypt(File.ReadAllText(path, Encoding.UTF8));
                success = true;
            } catch { }
            return success;
        }
        internal static void WriteEncoded(string path, string text) => FileHelper.WriteAllText(path, TextCipher.Encrypt(text));
        internal static string EncodeText(string text) => TextCipher.Encrypt(text);
        internal static string DecodeText(string text) => TextCipher.Decrypt(text);
        /// <summary>
        /// Deletes the given build folder, if one is given, and then every subfolder of
        /// AppSettings.ConfigFolder.
        /// </summary>
        public static void CleanBuildFolders(string buildFolder) {
            if (buildFolder != null) FileHelper.DeleteDirectory(buildFolder);
            new List<DirectoryInfo>(new DirectoryInfo(AppSettings.ConfigFolder).GetDirectories()).ForEach(d => FileHelper.DeleteDirectory(d.FullName));
        }
        /// <summary>
        /// Keys are the argument positions as strings, so { "x", "y" } becomes the members "0" and
        /// "1".
        /// </summary>
        internal static MapValue CreateArgs(string[] args) {
            MapValue map = new MapValue("in");
            for (int index = 0; index < args.Length; index++) map.Members.Add(index.ToString(), ScalarFactory.StringScalar(args[index]));
            return map;
        }
        /// <summary>
        /// A group becomes its scalar children, each in double quotes and separated by spaces, with
        /// non-scalars skipped; the children 1 and "a b" give "\"1\" \"a b\"". Any other item gives
        /// "".
        /// </summary>
        internal static string FormatArguments(Item item) {
            switch (item) {
            case Scalar scalar: return ScalarFactory.ScalarToText(scalar);
            case GroupItem group: string text = ""; group.Children.ForEach(w => { if (!(w is Scalar value)) return; text += "\"" + ScalarFactory.ScalarToText(value) + "\" "; }); return text.TrimEnd();
            default: return "";
            }
        }
        /// <summary>
        /// Walks up Parent links until it reaches a Form, so the control is expected to sit inside
        /// one.
        /// </summary>
        public static Form FindForm(Control control) => control is Form ? (Form)control : FindForm(control.Parent);
        /// <summary>
        /// A parts value of 2 gives "Major.Minor" and 3 adds Build; any other value gives all four
        /// parts.
        /// </summary>
        public static string GetVersion(byte parts = 2) { Version version = System.Reflection.Assembly.GetAssembly(typeof(SymbolTable)).GetName().Version; if (parts == 2) return version.Major + "." + version.Minor; else return parts == 3 ? version.Major + "." + version.Minor + "." + version.Build : version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision; }
        /// <summary>
        /// Compares the calling assembly's file name (without extension) with its assembly name.
        /// </summary>
        public static bool IsMainAssembly() { System.Reflection.Assembly assembly = System.Reflection.Assembly.GetCallingAssembly(); return Path.GetFileNameWithoutExtension(assembly.Location) == assembly.GetName().Name; }
        /// <summary>
        /// Builds a standalone executable for the current script in a folder under the user's
        /// application data named with a new GUID. The folder path is returned through buildFolder
        /// so the caller can delete it. The method returns true only if compiling succeeded and the
        /// executable was copied next to the script.
        /// </summary>
        internal static bool CompileProgram(bool firstFlag, bool secondFlag, ref string buildFolder) {
            string programFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), AppConstants.SystemFolderPath);
            string binFolder = Path.Combine(programFolder, AppConstants.BinFolder);
            string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppConstants.TillFolder);
            string compileFolder = Path.Combine(dataFolder, AppConstants.CompileFolder);
            Directory.CreateDirectory(dataFolder); Directory.CreateDirectory(compileFolder);
            string buildName = Guid.NewGuid().ToString(); buildFolder = Path.Combine(compileFolder, buildName);
            string sourcePath = Path.Combine(buildFolder, AppConstants.AuxiliaryName + ".cs");
            string exePath = Path.Combine(buildFolder, ScriptHost.ScriptName + ".exe");
            Directory.CreateDirectory(buildFolder);
            // Each Cut(ref template, "\"", 1) copies the template up to and including the next
            // quote, and a value is inserted there. Cut(ref template, 1) then copies the next
            // single character. The "= " cuts work the same way for the boolean slots, and
            // whatever remains of the template is appended at the end. The order of the slots must
            // match the template.
            string template = DecodeText(AppSettings.EncodedData), source = StringSlicer.Cut(ref template, "\"", 1) + GetVersion(3) + StringSlicer.Cut(ref template, 1) +
                StringSlicer.Cut(ref template, "\"", 1) + ScriptHost.SanitizedName + " • TILL APPLICATION" + StringSlicer.Cut(ref template, 1) +
                StringSlicer.Cut(ref template, "\"", 1) + ScriptHost.ScriptName + StringSlicer.Cut(ref template, 1) +
                StringSlicer.Cut(ref template, "\"", 1) + EncodeText(StateExporter.ExportToJson()) + StringSlicer.Cut(ref template, 1) +
                StringSlicer.Cut(ref template, "\"", 1) + ScriptHost.ScriptPrefix + StringSlicer.Cut(ref template, 1) +
                StringSlicer.Cut(ref template, "\"", 1) + ScriptHost.ScriptSuffix + StringSlicer.Cut(ref template, "= ", 1) +
                StringHelper.BoolText(firstFlag) + StringSlicer.Cut(ref template, "= ", 1) +
                StringHelper.BoolText(secondFlag) + StringSlicer.Cut(ref template, "= ", 1) +
                StringHelper.BoolText(ScriptHost.ConsoleReady) + StringSlicer.Cut(ref template, "= ", 1) +
                StringHelper.BoolText(ScriptHost.AttachOnStart) + StringSlicer.Cut(ref template, "= ", 1) +
                (ScriptHost.ScriptPrefix == "" ? "false" : "true") + StringSlicer.Cut(ref template, "= ", 1) +
                (ScriptHost.ScriptSuffix == "" ? "false" : "true") +
                template;
            FileHelper.WriteAllText(sourcePath, source);
            // The compiler runs hidden with both output streams redirected so that anything it
            // prints can be inspected afterwards.
            using var compiler = new System.Diagnostics.Process() {
                StartInfo = new System.Diagnostics.ProcessStartInfo() {
                    UseShellExecute = false, CreateNoWindow = true, WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden, RedirectStandardOutput = true, RedirectStandardError = true,
                    FileName = binFolder + AppConstants.CscPath + ".exe", Arguments = AppConstants.CompilerFlags + AppConstants.OutFlag
                    + exePath + "\" \"" + buildFolder + @"\" + AppConstants.AuxiliaryName + ".cs\" " + AppConstants.IconFlag + programFolder + AppConstants.IconResourcePath + AppConstants.ResFlag
                    + programFolder + AppConstants.ResourceArgument + AppConstants.MainClassFlag + AppConstants.FormAssemblyName + " " + AppConstants.ReferenceFlag + programFolder + AppConstants.RuntimeReference + AppConstants.ReferenceFlag + programFolder + AppConstants.JsonReference + AppConstants.FrameworkReferences
                }
            };
            bool success = true;
            try {
                if (compiler.Start()) {
                    string output = compiler.StandardOutput.ReadToEnd(),
                        errors = compiler.StandardError.ReadToEnd();
                    // Any text on either stream, warnings included, counts as a failed build.
                    if (StringHelper.HasText(output) || StringHelper.HasText(errors)) success = false;
                } else success = false;
            } catch (Exception) {
                success = false;
            } finally {
                // Waits up to about 3 s for the compiled executable to appear before treating the
                // build as successful.
                if (success) {
                    int retries = 30;
                    while (--retries >= 0 && !File.Exists(exePath)) System.Threading.Thread.Sleep(100);
                    success = retries >= 0;
                }
            }

            bool copied;
            // On success, the executable is copied to AppSettings.CurrentFile and the build folder
            // is removed. The folder is also removed on failure.
            if (copied = success) {
                string targetFolder = AppSettings.CurrentFile, targetExe = Path.Combine(targetFolder, ScriptHost.ScriptName + ".exe");
                FileHelper.DeleteFile(sourcePath);
                copied = FileHelper.CopyFile(exePath, targetExe);
                FileHelper.DeleteDirectory(buildFolder);
                // When the program does not run from the runtime assembly's own folder, the
                // runtime DLL and every file in the library folder are copied beside the
                // executable as well.
                if (Directory.GetCurrentDirectory() != Directory.GetParent(System.Reflection.Assembly.GetAssembly(typeof(ScriptHost)).Location).FullName) {
                    bool runtimeCopied = FileHelper.CopyFile(Path.Combine(programFolder, AppConstants.RuntimeAssemblyName + ".dll"), Path.Combine(targetFolder, AppConstants.RuntimeAssemblyName + ".dll"));
                    foreach (string library in Directory.GetFiles(Path.Combine(programFolder, AppConstants.LibFolder))) FileHelper.CopyFile(library, Path.Combine(targetFolder, Path.GetFileName(library)));
                }
            } else FileHelper.DeleteDirectory(buildFolder);
            return copied;
        }
        /// <summary>
        /// Moves the lowest bit out into bit; 5 gives bit = true and value = 2.
        /// </summary>
        public static void ShiftRight(ref int value, ref bool bit) { bit = (value & 1) == 1; value >>= 1; }
        /// <summary>
        /// Reverses ShiftRight: ShiftLeft(2, true) gives back 5.
        /// </summary>
        public static void ShiftLeft(ref int value, bool bit) { value <<= 1; if (!bit) return; value++; }
        /// <summary>
        /// Subtracts the window width for the active mode (932 when verbose, 688 in strict mode,
        /// otherwise 600) and halves what is left. A 1920-wide work area with no flags gives 660,
        /// and a non-positive result falls back to 150.
        /// </summary>
        public static int GetCenteredLeft() { int left = Screen.PrimaryScreen.WorkingArea.Width - (DebugFlags.VerboseEnabled ? 932 : DebugFlags.StrictMode ? 688 : 600); return left > 0 ? left / 2 : 150; }
    }
    internal class StringSlicer {
        /// <summary>
        /// A negative length means "to the end", following Substring's two forms.
        /// </summary>
        internal static string Slice(string text, int start, int length = -1) => length < 0 ? text.Substring(start) : text.Substring(start, length);
        internal static void Slice(ref string text, int start, int length = -1) => text = Slice(text, start, length);
        /// <summary>
        /// Returns the first start characters. The text keeps what follows, limited to length when
        /// length is not negative; for "abcdef" with start 2, the result is "ab" and the text
        /// becomes "cdef".
        /// </summary>
        internal static string Cut(ref string text, int start, int length = -1) {
            string result = Slice(text, 0, start);
            Slice(ref text, start, length);
            return result;
        }
        internal static void Cut(string text, string separator, byte mode = 1) {
            int start = text.IndexOf(separator);
            if (start >= 0) Slice(ref text, mode == 0 ? start : start + separator.Length);
        }
        /// <summary>
        /// Returns "" and leaves the text unchanged when the separator is missing. Mode 0 keeps the
        /// separator at the start of the remaining text; mode 1 returns it at the end of the
        /// result; any other mode drops it from both.
        /// </summary>
        internal static string Cut(ref string text, string separator, byte mode = 1) {
            int start = text.IndexOf(separator);
            if (start == -1) return "";
            // For "abc\"xyz" with mode 1: start is 3 and rest is 4, so the result is "abc\"" and
            // the text becomes "xyz".
            int rest = mode == 0 ? start : start + separator.Length; if (mode == 1) start = rest;
            string result = Slice(text, 0, start);
            Slice(ref text, rest);
            return result;
        }
    }
    public class StringHelper {
        /// <summary>
        /// Adds one tab for each level by recursion, so Indent("x", 2) gives "\t\tx"; a depth of
        /// zero or less returns the text unchanged.
        /// </summary>
        internal static string Indent(string text, int depth) => depth <= 0 ? text : Indent("\t" + text, --depth);
        internal static bool IsEmpty(string text) => string.IsNullOrEmpty(text);
        internal static bool HasText(string text) => !IsEmpty(text);
        /// <summary>
        /// Null becomes the literal "[NULL]", so log lines never throw on a missing value.
        /// </summary>
        internal static string ToDisplayString(object o) => (o ?? "[NULL]").ToString();
        public static string NormalizeNewlines(string text) => SyntaxPatterns.LineBreakPattern.Replace(text, Environment.NewLine);
        internal static bool SameType(object first, object second) => first.GetType().Equals(second.GetType());
        /// <summary>
        /// A missing owner or owner name leaves only " &gt; name".
        /// </summary>
        internal static string FormatLocation(Sequence owner, string name) => (owner != null && owner.Name != null ? owner.Name : "") + " > " + name;
        /// <summary>
        /// Cuts the text after the first ")" at index 1 or later, so "(a)(b)" gives "(a)". It
        /// returns null for text shorter than 2 or text with no closing parenthesis.
        /// </summary>
        internal static string ExtractCallSignature(string text) { if (text.Length < 2) return null; int closing = text.IndexOf(")", 1); return closing < 0 ? null : closing < text.Length - 1 ? text.Remove(closing + 1) : text; }
        /// <summary>
        /// Drops the first and last character, so "(a, b)" gives "a, b". The tests for short text
        /// and for a closing parenthesis match ExtractCallSignature.
        /// </summary>
        internal static string ExtractCallBody(string text) => text.Length < 2 ? null : text.IndexOf(")", 1) < 0 ? null : text.Substring(1, text.Length - 2);
        internal static bool EndsWithSeparator(string path) => path.EndsWith("/") || path.EndsWith("\\");
        internal static bool LacksTrailingSeparator(string path) => !EndsWithSeparator(path);
        /// <summary>
        /// The trailing separator lets callers join a file name directly.
        /// </summary>
        internal static string GetCurrentFolder() { string folder = Directory.GetCurrentDirectory(); return folder + Path.DirectorySeparatorChar; }
        /// <summary>
        /// Shows only minutes, seconds and milliseconds, so stamps repeat every hour.
        /// </summary>
        internal static string Timestamp() => DateTime.Now.ToString("[mm:ss:fff] ");
        internal static string BoolText(bool value) => value.ToString().ToLower();
        /// <summary>
        /// Replaces each platform newline with the four literal characters backslash, r, backslash,
        /// n; UnescapeNewlines below reverses this.
        /// </summary>
        internal static string EscapeNewlines(string text) => text.Replace(Environment.NewLine, "\\r\\n");
        internal static string UnescapeNewlines(string text) => text.Replace("\\r\\n", Environment.NewLine);
        internal static string FlattenLines(string text) => text.Replace(Environment.NewLine, " ").Replace("\t", " ");
    }
}
