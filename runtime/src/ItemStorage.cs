/*
 * Persists named values across runs in a JSON file in AppSettings.LogFolder, one file per script
 * path, loaded into a static StorageData. Initialize must run first, since it sets the file path
 * that Load and Save use, and every later change rewrites the whole file at once. Scalars are
 * stored by value with their type, and groups as a JSON array of their scalar children. ToVariable
 * and ToValueList turn entries back into runtime items.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace till.runtime {
    internal class ItemStorage {
        internal static void Initialize() {
            ScriptHost.ConsoleStarted = true;
            string name = ScriptHost.ScriptFile.FullName.GetHashCode().ToString();
            filePath = Path.Combine(AppSettings.LogFolder, name);
            // A missing file, or one that fails to load, is replaced by an empty store that is
            // written out at once.
            if(!File.Exists(filePath)) {
                Reset();
            } else
                try {
                Load();
            } catch {
                Reset();
            }
        }
        internal static bool HasItem(string key) {
            return data.Items.Exists(delegate(StorageItem item) { return item.Key == key; });
        }
        /// <summary>
        /// Returns null when no item has the key. Keys compare by exact string equality.
        /// </summary>
        internal static StorageItem FindItem(string key) {
            return data.Items.Find(delegate(StorageItem item) { return item.Key == key; });
        }
        internal static Scalar ToVariable(StorageItem storageItem) {
            return ScalarFactory.NamedScalarFromValue(storageItem.Key, storageItem.Value, storageItem.DataType);
        }
        internal static GroupItem ToValueList(StorageItem storageItem) {
            var list = new GroupItem(storageItem.Key);
            // Only array values become children. Any other value gives an empty group named after
            // the key.
            if(storageItem.Value is Newtonsoft.Json.Linq.JArray array) {
                if(array.Count == 0) return list;
                foreach(var token in array) {
                    Scalar scalar = null;
                    object raw = null;
                    switch(token.Type) {
                        case Newtonsoft.Json.Linq.JTokenType.String:
                            scalar = ScalarFactory.StringScalar(token.Value<string>());
                            break;
                        case Newtonsoft.Json.Linq.JTokenType.Integer:
                            raw = token.Value<object>();
                            // An integer is kept as int when its text fits int and is otherwise
                            // parsed as a BigInteger, so 5000000000 becomes a BigInteger.
                            if(int.TryParse(raw.ToString(), out _))
                                scalar = ScalarFactory.IntScalar(token.Value<int>());
                            else scalar = ScalarFactory.BigIntScalar(System.Numerics.BigInteger.Parse(raw.ToString()));
                            break;
                        case Newtonsoft.Json.Linq.JTokenType.Float:
                            scalar = ScalarFactory.DoubleScalar(token.Value<double>());
                            break;
                        case Newtonsoft.Json.Linq.JTokenType.Boolean:
                            scalar = ScalarFactory.BoolScalar(token.Value<bool>());
                            break;
                    }
                    // JSON types not handled above, such as null, objects or nested arrays, are
                    // skipped.
                    if(scalar != null)
                        list.Children.Add(scalar);
                }
            }
            return list;
        }
        internal static void Reset() { data.Items.Clear(); Save(); }
        internal static void Load() {
            // If the file cannot be read, the current data stays. A JSON null result becomes an
            // empty store.
            if(AppTools.TryReadFile(filePath, out var content))
                data = JsonConvert.DeserializeObject<StorageData>(content) ?? new StorageData();
        }
        internal static void Save() { AppTools.WriteEncoded(filePath, JsonConvert.SerializeObject(data)); }
        /// <summary>
        /// A null key throws. With overwrite false, an existing item is left as it is, yet the file
        /// is still saved.
        /// </summary>
        internal static void SetItem(string key, object value, Bank scope = Bank.First, Phase dataType = Phase.None, bool overwrite = true) {
            if(key == null) throw new System.Exception("storage item key is missing!");
            if(!HasItem(key)) data.Items.Add(new StorageItem() { Key = key, Scope = scope, DataType = dataType, Value = value });
            else if(overwrite) {
                var item = FindItem(key);
                item.Scope = scope;
                item.DataType = dataType;
                item.Value = value;
            }
            Save();
        }
        internal static void SetFromVariable(string key, Scalar variable, bool overwrite = true) {
            SetItem(key, variable.Value, Bank.Second, variable.ScalarType, overwrite);
        }
        internal static void SetItem(string key, GroupItem group, bool overwrite = true) {
            var values = new List<object>();
            // Non-scalar children are dropped, so nested groups are not stored.
            group.Children.ForEach(child => {
                if(child is Scalar scalar)
                    values.Add(scalar.Value);
            });
            SetItem(key, new Newtonsoft.Json.Linq.JArray(values.ToArray()), Bank.Third, Phase.None, overwrite);
        }
        /// <summary>
        /// A key with no item finds null, so nothing is removed, but the file is still rewritten.
        /// </summary>
        internal static void Remove(string key) { data.Items.Remove(FindItem(key)); Save(); }
        private static StorageData data = new StorageData();
        private static string filePath = "";
    }
    internal class StorageData {
        public List<StorageItem> Items = new List<StorageItem>();
    }
    internal class StorageItem {
        public string Key;
        public object Value;
        public Bank Scope = Bank.First;
        public Phase DataType = Phase.None;
    }
}
