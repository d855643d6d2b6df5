/*
 * Saves and restores three flags and two sizes for a numbered item as one short text file in
 * AppSettings.PartsFolder. The flags are packed into one integer with AppTools.ShiftLeft and read
 * back with ShiftRight in reverse order, so both sides must keep the same sequence. Load must run
 * before Save, since Load sets the file path.
 */
using System.IO;

namespace till.runtime {
    public class SavedState : StateFile {
        public bool IsEnabled;
        public bool IsVisible;
        public bool IsLocked;
        public int Width;
        public int Height;
        public override string ToString() {
            string text = "";
            int flags = 0;
            AppTools.ShiftLeft(ref flags, IsLocked);
            AppTools.ShiftLeft(ref flags, IsVisible);
            AppTools.ShiftLeft(ref flags, IsEnabled);
            return text + flags + "⧗" + Width + "⧗" + Height;
        }
        public void Load(int id, bool reset = false) {
            Id = id;
            FilePath = Path.Combine(AppSettings.PartsFolder, id.ToString());
            var file = new FileInfo(FilePath);
            // Unreadable content, or fewer than three parts, falls back to the defaults, which are
            // then saved. A part that is not an integer makes int.Parse throw out of Load.
            if(!reset && file.Exists) {
                if(!AppTools.TryReadFile(FilePath, out var content))
                    reset = true;
                else {
                    var parts = content.Split(AppSettings.StartMarkers);
                    if(parts.Length < 3) reset = true;
                    else {
                        byte index = 0;
                        var flags = int.Parse(parts[index++]);
                        AppTools.ShiftRight(ref flags, ref IsEnabled);
                        AppTools.ShiftRight(ref flags, ref IsVisible);
                        AppTools.ShiftRight(ref flags, ref IsLocked);
                        Width = int.Parse(parts[index++]);
                        Height = int.Parse(parts[index++]);
                    }
                }
            }
            if(reset || !file.Exists) {
                IsEnabled = true;
                IsVisible = false;
                IsLocked = false;
                Width = AppTools.GetCenteredLeft();
                Height = 6;
                Save();
            }
        }
    }
    public class StateFile {
        public void Save() { AppTools.WriteEncoded(FilePath, ToString()); }
        internal int Id;
        protected string FilePath;
    }
}
