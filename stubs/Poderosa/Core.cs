// Stand-in for the Poderosa platform: the root namespace (IAdaptable, RuntimeUtil, ParseUtil, StructuredText).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Poderosa {
    public interface IAdaptable {
        IAdaptable GetAdapter(Type adapter);
    }

    public static class RuntimeUtil {
        public static string messageBoxTitle = "Error";

        // Works with no host at all: a plain message box, or the console when no display can show one.
        public static void ReportException(Exception ex) {
            Console.Error.WriteLine(ex);
            try {
                MessageBox.Show(ex.Message + "\n\n" + ex.StackTrace, messageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception) {
            }
        }

        public static void SilentReportException(Exception ex) {
            Console.Error.WriteLine(ex);
        }

        public static int AdjustIntRange(int value, int min, int max) {
            return value < min ? min : value > max ? max : value;
        }
    }

    public static class ParseUtil {
        public static int ParseInt(string s, int defaultValue) {
            int r;
            return s != null && Int32.TryParse(s.Trim(), out r) ? r : defaultValue;
        }

        // by member name (case-insensitive) or number; the default when neither fits
        public static T ParseEnum<T>(string s, T defaultValue) where T : struct {
            T r;
            if (String.IsNullOrEmpty(s) || !Enum.TryParse<T>(s.Trim(), true, out r) || !(Enum.IsDefined(typeof(T), r) || typeof(T).IsDefined(typeof(FlagsAttribute), false)))
                return defaultValue;
            return r;
        }
    }

    // A named node holding entries (name=value) and child nodes, in insertion order.
    public class StructuredText {
        public class Entry {
            public string name;
            public string value;
            public Entry(string name, string value) {
                this.name = name;
                this.value = value;
            }
        }

        private readonly string _name;
        private readonly List<object> _children = new List<object>();

        public StructuredText(string name) {
            _name = name;
        }

        public string Name {
            get { return _name; }
        }
        public IEnumerable Children {
            get { return _children; }
        }
        public int ChildCount {
            get { return _children.Count; }
        }

        public void AddChild(StructuredText child) {
            _children.Add(child);
        }
        public void Set(string name, string value) {
            foreach (object o in _children) {
                Entry e = o as Entry;
                if (e != null && e.name == name) {
                    e.value = value;
                    return;
                }
            }
            _children.Add(new Entry(name, value));
        }
        public string Get(string name) {
            foreach (object o in _children) {
                Entry e = o as Entry;
                if (e != null && e.name == name)
                    return e.value;
            }
            return null;
        }
        // the index-th child node (entries are not counted), or null
        public StructuredText GetChildOrNull(int index) {
            foreach (object o in _children) {
                StructuredText t = o as StructuredText;
                if (t != null && index-- == 0)
                    return t;
            }
            return null;
        }
        public StructuredText FindChild(string name) {
            foreach (object o in _children) {
                StructuredText t = o as StructuredText;
                if (t != null && t.Name == name)
                    return t;
            }
            return null;
        }
        public void Clear() {
            _children.Clear();
        }

        // text form: "name {", "key=value" lines, "}"; \ { } = and line breaks escaped
        public void WriteTo(TextWriter w, int indent) {
            string pad = new string('\t', indent);
            w.WriteLine(pad + Escape(_name) + " {");
            foreach (object o in _children) {
                Entry e = o as Entry;
                if (e != null)
                    w.WriteLine(pad + "\t" + Escape(e.name) + "=" + Escape(e.value ?? ""));
                else
                    ((StructuredText)o).WriteTo(w, indent + 1);
            }
            w.WriteLine(pad + "}");
        }

        public static StructuredText Read(TextReader r) {
            StructuredText root = null;
            Stack<StructuredText> stack = new Stack<StructuredText>();
            string line;
            while ((line = r.ReadLine()) != null) {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                if (line == "}") {
                    if (stack.Count > 0)
                        stack.Pop();
                }
                else if (line.EndsWith(" {")) {
                    StructuredText t = new StructuredText(Unescape(line.Substring(0, line.Length - 2)));
                    if (stack.Count > 0)
                        stack.Peek().AddChild(t);
                    else if (root == null)
                        root = t;
                    stack.Push(t);
                }
                else if (stack.Count > 0) {
                    int eq = -1;
                    for (int i = 0; i < line.Length && eq < 0; i++) {
                        if (line[i] == '\\')
                            i++;
                        else if (line[i] == '=')
                            eq = i;
                    }
                    if (eq > 0)
                        stack.Peek()._children.Add(new Entry(Unescape(line.Substring(0, eq)), Unescape(line.Substring(eq + 1))));
                }
            }
            return root;
        }

        private static string Escape(string s) {
            StringBuilder b = new StringBuilder();
            foreach (char c in s) {
                switch (c) {
                    case '\\': b.Append("\\\\"); break;
                    case '\n': b.Append("\\n"); break;
                    case '\r': b.Append("\\r"); break;
                    case '\t': b.Append("\\t"); break;
                    case '{': case '}': case '=': b.Append('\\').Append(c); break;
                    default: b.Append(c); break;
                }
            }
            return b.ToString();
        }

        private static string Unescape(string s) {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < s.Length; i++) {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) {
                    c = s[++i];
                    b.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c == 't' ? '\t' : c);
                }
                else
                    b.Append(c);
            }
            return b.ToString();
        }
    }
}
