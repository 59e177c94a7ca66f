// Stand-in for the Poderosa platform: preference folders, typed items, loose nodes and the options.conf store (Poderosa.Preferences).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Poderosa.Preferences {
    // a validator may report a problem with a value that is about to be set; the value is then not taken
    public delegate void PreferenceItemValidator<T>(T value, IPreferenceValidationResult result);

    public interface IPreferenceValidationResult {
        bool Validated { get; }
        string ErrorMessage { get; set; }   // setting it marks the result as failed
    }

    public interface IPreferenceSupplier : IAdaptable {
        string PreferenceID { get; }
        void InitializePreference(IPreferenceBuilder builder, IPreferenceFolder folder);
        object QueryAdapter(IPreferenceFolder folder, Type type);
        void ValidateFolder(IPreferenceFolder folder, IPreferenceValidationResult output);
    }

    public interface IPreferenceBuilder {
        IStringPreferenceItem DefineStringValue(IPreferenceFolder parent, string id, string initialValue, PreferenceItemValidator<string> validator);
        IIntPreferenceItem DefineIntValue(IPreferenceFolder parent, string id, int initialValue, PreferenceItemValidator<int> validator);
        IBoolPreferenceItem DefineBoolValue(IPreferenceFolder parent, string id, bool initialValue, PreferenceItemValidator<bool> validator);
        void DefineLooseNode(IPreferenceFolder parent, IPreferenceLooseNodeContent content, string id);
        IPreferenceFolder DefineFolder(IPreferenceFolder parent, string id);
    }

    // anything a folder holds: an item, a child folder or a loose node
    public interface IPreferenceItemBase {
        string Id { get; }
        int Index { get; }                  // the position in the parent folder, in definition order
        IPreferenceItem AsItem();           // null unless an item
        IPreferenceFolder AsFolder();       // null unless a folder
    }

    public interface IPreferenceFolder : IPreferenceItemBase {
        IPreferenceItemBase ChildAt(int index);
        int ChildCount { get; }
        IPreferenceFolder FindChildFolder(string id);   // null when none
        IPreferenceItem FindItem(string id);            // null when none
        void AddChangeListener(IPreferenceChangeListener listener);  // told after the option dialog commits this folder
    }

    public interface IPreferenceItem : IPreferenceItemBase {
        IStringPreferenceItem AsString();
        IIntPreferenceItem AsInt();
        IBoolPreferenceItem AsBool();
    }

    public interface IStringPreferenceItem : IPreferenceItem {
        string Value { get; set; }
        string InitialValue { get; }
    }

    public interface IIntPreferenceItem : IPreferenceItem {
        int Value { get; set; }
    }

    public interface IBoolPreferenceItem : IPreferenceItem {
        bool Value { get; set; }
    }

    public interface IPreferenceLooseNodeContent {
        IPreferenceLooseNodeContent Clone();
        void Reset();
        void LoadFrom(StructuredText node);
        void SaveTo(StructuredText node);
    }

    public interface IPreferenceChangeListener {
        void OnPreferenceImport(IPreferenceFolder oldValues, IPreferenceFolder newValues);
    }

    public interface IPreferences {
        void Flush();                                       // writes options.conf now
        IPreferenceFolder FindPreferenceFolder(string id);  // a supplier ID, or supplierID.child.child...
    }

    // an enum kept in a string item by member name; the default when the stored name does not parse
    public class EnumPreferenceItem<T> where T : struct {
        private readonly IStringPreferenceItem _item;
        private readonly T _default;

        public EnumPreferenceItem(IStringPreferenceItem item, T defaultValue) {
            _item = item;
            _default = defaultValue;
        }

        public T Value {
            get { return ParseUtil.ParseEnum<T>(_item.Value, _default); }
            set { _item.Value = value.ToString(); }
        }
        public IStringPreferenceItem PreferenceItem {
            get { return _item; }
        }
    }

    public class PreferenceSupplierImpl : IPreferenceSupplier {
        private readonly string _id;

        public PreferenceSupplierImpl(string preferenceID) {
            _id = preferenceID;
        }

        public string PreferenceID {
            get { return _id; }
        }
        public virtual void InitializePreference(IPreferenceBuilder builder, IPreferenceFolder folder) {
        }
        public virtual object QueryAdapter(IPreferenceFolder folder, Type type) {
            return null;
        }
        public virtual void ValidateFolder(IPreferenceFolder folder, IPreferenceValidationResult output) {
        }
        public virtual IAdaptable GetAdapter(Type adapter) {
            return adapter.IsInstanceOfType(this) ? this : null;
        }
    }

    // ---- the host's implementation ----
    internal class ValidationResult : IPreferenceValidationResult {
        private string _error;
        public bool Validated {
            get { return _error == null; }
        }
        public string ErrorMessage {
            get { return _error; }
            set { _error = value; }
        }
    }

    internal abstract class PreferenceNode : IPreferenceItemBase {
        public string Id { get; set; }
        public int Index { get; set; }
        public virtual IPreferenceItem AsItem() {
            return null;
        }
        public virtual IPreferenceFolder AsFolder() {
            return null;
        }
    }

    internal abstract class PreferenceItem<T> : PreferenceNode, IPreferenceItem {
        private T _value;
        private readonly T _initial;
        private readonly PreferenceItemValidator<T> _validator;

        protected PreferenceItem(T initial, PreferenceItemValidator<T> validator) {
            _value = _initial = initial;
            _validator = validator;
        }

        public T Value {
            get { return _value; }
            set {
                if (_validator != null) {
                    ValidationResult r = new ValidationResult();
                    _validator(value, r);
                    if (!r.Validated)
                        return;
                }
                _value = value;
            }
        }
        public T InitialValue {
            get { return _initial; }
        }
        public bool IsDefault {
            get { return EqualityComparer<T>.Default.Equals(_value, _initial); }
        }

        public abstract string Format();
        public abstract void Parse(string text);

        public override IPreferenceItem AsItem() {
            return this;
        }
        public IStringPreferenceItem AsString() {
            return this as IStringPreferenceItem;
        }
        public IIntPreferenceItem AsInt() {
            return this as IIntPreferenceItem;
        }
        public IBoolPreferenceItem AsBool() {
            return this as IBoolPreferenceItem;
        }
    }

    internal class StringItem : PreferenceItem<string>, IStringPreferenceItem {
        public StringItem(string initial, PreferenceItemValidator<string> v) : base(initial, v) { }
        public override string Format() { return Value; }
        public override void Parse(string text) { Value = text; }
    }

    internal class IntItem : PreferenceItem<int>, IIntPreferenceItem {
        public IntItem(int initial, PreferenceItemValidator<int> v) : base(initial, v) { }
        public override string Format() { return Value.ToString(); }
        public override void Parse(string text) { Value = ParseUtil.ParseInt(text, InitialValue); }
    }

    internal class BoolItem : PreferenceItem<bool>, IBoolPreferenceItem {
        public BoolItem(bool initial, PreferenceItemValidator<bool> v) : base(initial, v) { }
        public override string Format() { return Value ? "true" : "false"; }
        public override void Parse(string text) {
            bool b;
            Value = Boolean.TryParse(text, out b) ? b : InitialValue;
        }
    }

    internal class LooseNode : PreferenceNode {
        public IPreferenceLooseNodeContent Content;
    }

    internal class PreferenceFolder : PreferenceNode, IPreferenceFolder {
        private readonly List<PreferenceNode> _children = new List<PreferenceNode>();
        internal readonly List<IPreferenceChangeListener> Listeners = new List<IPreferenceChangeListener>();
        public StructuredText Stored;       // what options.conf held for this folder (kept for entries no item reads)

        public T Add<T>(T node, string id) where T : PreferenceNode {
            node.Id = id;
            node.Index = _children.Count;
            _children.Add(node);
            return node;
        }

        public override IPreferenceFolder AsFolder() {
            return this;
        }
        public IPreferenceItemBase ChildAt(int index) {
            return _children[index];
        }
        public int ChildCount {
            get { return _children.Count; }
        }
        public void AddChangeListener(IPreferenceChangeListener listener) {
            Listeners.Add(listener);
        }
        public IPreferenceFolder FindChildFolder(string id) {
            return Find(id) as PreferenceFolder;
        }
        public IPreferenceItem FindItem(string id) {
            PreferenceNode n = Find(id);
            return n == null ? null : n.AsItem();
        }
        internal PreferenceNode Find(string id) {
            return _children.Find(c => c.Id == id);
        }

        // stored values into the items; loose nodes always get a node (an empty one when nothing was stored)
        public void Load(StructuredText stored) {
            Stored = stored;
            foreach (PreferenceNode n in _children) {
                LooseNode loose = n as LooseNode;
                if (loose != null) {
                    StructuredText t = stored == null ? null : stored.FindChild(n.Id);
                    try {
                        loose.Content.LoadFrom(t ?? new StructuredText(n.Id));
                    }
                    catch (Exception ex) {
                        RuntimeUtil.ReportException(ex);
                    }
                }
                else if (n is PreferenceFolder)
                    ((PreferenceFolder)n).Load(stored == null ? null : stored.FindChild(n.Id));
                else if (stored != null) {
                    string v = stored.Get(n.Id);
                    if (v != null)
                        Parse(n, v);
                }
            }
        }

        private static void Parse(PreferenceNode n, string v) {
            if (n is StringItem) ((StringItem)n).Parse(v);
            else if (n is IntItem) ((IntItem)n).Parse(v);
            else if (n is BoolItem) ((BoolItem)n).Parse(v);
        }

        // values that differ from their defaults, then whatever the stored node had that this folder does not define
        public StructuredText Save() {
            StructuredText t = new StructuredText(Id);
            foreach (PreferenceNode n in _children) {
                if (n is LooseNode) {
                    StructuredText c = new StructuredText(n.Id);
                    try {
                        ((LooseNode)n).Content.SaveTo(c);
                    }
                    catch (Exception ex) {
                        RuntimeUtil.ReportException(ex);
                    }
                    t.AddChild(c);
                }
                else if (n is PreferenceFolder)
                    t.AddChild(((PreferenceFolder)n).Save());
                else if (n is StringItem && !((StringItem)n).IsDefault)
                    t.Set(n.Id, ((StringItem)n).Format());
                else if (n is IntItem && !((IntItem)n).IsDefault)
                    t.Set(n.Id, ((IntItem)n).Format());
                else if (n is BoolItem && !((BoolItem)n).IsDefault)
                    t.Set(n.Id, ((BoolItem)n).Format());
            }
            if (Stored != null) {
                foreach (object o in Stored.Children) {
                    StructuredText.Entry e = o as StructuredText.Entry;
                    StructuredText c = o as StructuredText;
                    if (e != null && Find(e.name) == null)
                        t.Set(e.name, e.value);
                    else if (c != null && Find(c.Name) == null)
                        t.AddChild(c);
                }
            }
            return t;
        }
    }

    internal class PreferenceService : IPreferences, IPreferenceBuilder {
        public const string FILE_NAME = "options.conf";
        private readonly string _path;
        private readonly StructuredText _stored;
        private readonly List<PreferenceFolder> _roots = new List<PreferenceFolder>();

        public PreferenceService(string profileDirectory) {
            _path = Path.Combine(profileDirectory, FILE_NAME);
            try {
                if (File.Exists(_path)) {
                    using (StreamReader r = new StreamReader(_path, Encoding.UTF8))
                        _stored = StructuredText.Read(r);
                }
            }
            catch (Exception ex) {
                RuntimeUtil.SilentReportException(ex);
            }
            if (_stored == null)
                _stored = new StructuredText("Poderosa");
        }

        // a supplier registered at the preference point: its items are defined and the stored values read at once
        public void AddSupplier(object extension) {
            IPreferenceSupplier s = (IPreferenceSupplier)extension;
            PreferenceFolder f = new PreferenceFolder { Id = s.PreferenceID, Index = _roots.Count };
            _roots.Add(f);
            s.InitializePreference(this, f);
            f.Load(_stored.FindChild(s.PreferenceID));
        }

        public IPreferenceFolder FindPreferenceFolder(string id) {
            PreferenceFolder f = _roots.Find(r => r.Id == id);
            if (f != null)
                return f;
            // the longest supplier ID that prefixes the path, then child folders named by the rest
            foreach (PreferenceFolder r in _roots) {
                if (id.StartsWith(r.Id + ".") && (f == null || r.Id.Length > f.Id.Length))
                    f = r;
            }
            if (f == null)
                return null;
            IPreferenceFolder cur = f;
            foreach (string part in id.Substring(f.Id.Length + 1).Split('.')) {
                cur = cur.FindChildFolder(part);
                if (cur == null)
                    return null;
            }
            return cur;
        }

        public void Flush() {
            StructuredText root = new StructuredText("Poderosa");
            foreach (PreferenceFolder f in _roots)
                root.AddChild(f.Save());
            foreach (object o in _stored.Children) {
                StructuredText c = o as StructuredText;
                if (c != null && !_roots.Exists(r => r.Id == c.Name))
                    root.AddChild(c);       // suppliers not loaded this time keep their values
            }
            try {
                string tmp = _path + ".tmp";
                using (StreamWriter w = new StreamWriter(tmp, false, new UTF8Encoding(false)))
                    root.WriteTo(w, 0);
                if (File.Exists(_path))
                    File.Delete(_path);
                File.Move(tmp, _path);
            }
            catch (Exception ex) {
                RuntimeUtil.ReportException(ex);
            }
        }

        // ---- IPreferenceBuilder ----
        private static PreferenceFolder F(IPreferenceFolder parent) {
            return (PreferenceFolder)parent;
        }
        public IStringPreferenceItem DefineStringValue(IPreferenceFolder parent, string id, string initialValue, PreferenceItemValidator<string> validator) {
            return F(parent).Add(new StringItem(initialValue, validator), id);
        }
        public IIntPreferenceItem DefineIntValue(IPreferenceFolder parent, string id, int initialValue, PreferenceItemValidator<int> validator) {
            return F(parent).Add(new IntItem(initialValue, validator), id);
        }
        public IBoolPreferenceItem DefineBoolValue(IPreferenceFolder parent, string id, bool initialValue, PreferenceItemValidator<bool> validator) {
            return F(parent).Add(new BoolItem(initialValue, validator), id);
        }
        public void DefineLooseNode(IPreferenceFolder parent, IPreferenceLooseNodeContent content, string id) {
            F(parent).Add(new LooseNode { Content = content }, id);
        }
        public IPreferenceFolder DefineFolder(IPreferenceFolder parent, string id) {
            return F(parent).Add(new PreferenceFolder(), id);
        }
    }
}
