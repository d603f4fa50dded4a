// Stand-in for AutoCAD: the host program. It loads the plug-in assemblies, calls their
// IExtensionApplication.Initialize, then reads typed lines: a command name runs its
// [CommandMethod], "(name args...)" calls its [LispFunction] and prints the result in Lisp
// notation. Not the real product; see README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Host
{
    public static class Program
    {
        /// <summary>acad.exe plugin.dll... [script]: loads the plug-ins, runs the script's lines, then reads the console.</summary>
        public static int Main(string[] args)
        {
            Host.NewDocument();
            foreach (var a in args.Where(a => a.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)))
                Host.Load(Assembly.LoadFrom(a));
            foreach (var s in args.Where(a => !a.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)))
                Input.Enqueue(File.ReadAllLines(s));
            Input.Interactive = true;
            Input.StartConsole();
            string line;
            while ((line = Input.ReadLine("Command: ")) != null && Host.Execute(line)) { }
            Console.WriteLine();
            return 0;
        }
    }

    public static class Host
    {
        static readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, MethodInfo> functions = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<KeyValuePair<Document, Type>, object> instances = new Dictionary<KeyValuePair<Document, Type>, object>();
        static readonly HashSet<Assembly> loaded = new HashSet<Assembly>();

        static Document Doc { get { return ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument; } }

        /// <summary>A new empty drawing, made current.</summary>
        public static Document NewDocument()
        {
            return ApplicationServices.Core.Application.DocumentManager.Add(new Database(true, false), "Drawing" + (ApplicationServices.Core.Application.DocumentManager.Count + 1) + ".dwg");
        }

        /// <summary>Registers the plug-in's commands and Lisp functions and initializes it.</summary>
        public static void Load(Assembly assembly)
        {
            // Every type in the assembly is searched for command and Lisp attributes and for the
            // extension application. AutoCAD narrows the search when the assembly carries
            // CommandClass or ExtensionApplication attributes: it then looks only in the types
            // those attributes name.
            if (!loaded.Add(assembly)) return;
            foreach (var t in assembly.GetTypes())
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    foreach (CommandMethodAttribute c in m.GetCustomAttributes(typeof(CommandMethodAttribute), false)) commands[c.GlobalName] = m;
                    foreach (LispFunctionAttribute l in m.GetCustomAttributes(typeof(LispFunctionAttribute), false)) functions[l.GlobalName] = m;
                }
            // The extension application is the class that implements the interface itself, not one inheriting it.
            var app = assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && typeof(IExtensionApplication).IsAssignableFrom(t)
                                                             && (t.BaseType == null || !typeof(IExtensionApplication).IsAssignableFrom(t.BaseType)));
            if (app != null) Report("Initialize", () => ((IExtensionApplication)Activator.CreateInstance(app, true)).Initialize());
        }

        static void Report(string what, Action action)
        {
            try { action(); }
            catch (System.Exception e)
            {
                var x = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                // Failures print as "; error in <what>: <type name>: <message>", and the host goes
                // on reading lines. AutoCAD's own AutoLISP errors read "; error: " followed only
                // by the message.
                Console.Write("\n; error in " + what + ": " + x.GetType().FullName + ": " + x.Message);
            }
        }

        static object Instance(MethodInfo m)
        {
            if (m.IsStatic) return null;
            var key = new KeyValuePair<Document, Type>(Doc, m.DeclaringType);
            object o;
            if (!instances.TryGetValue(key, out o)) instances[key] = o = Activator.CreateInstance(m.DeclaringType, true);
            return o;
        }

        /// <summary>Runs one typed line; false after QUIT.</summary>
        public static bool Execute(string line)
        {
            var trimmed = line.Trim();
            if (trimmed == "") return true;
            // Only a line starting with "(" is taken as Lisp here. AutoCAD's command line also
            // evaluates a line starting with "!" as a symbol.
            if (trimmed.StartsWith("(")) { Lisp(trimmed); return true; }
            var t = DrawingScript.Tokens(trimmed);
            string name = t[0].ToUpperInvariant();
            MethodInfo m;
            // LIST here prints the whole drawing without asking for objects, while AutoCAD's LIST
            // prompts for a selection and lists only that. QUIT here ends at once, while AutoCAD's
            // QUIT first asks whether to save changes.
            if (DrawingScript.Commands.Contains(name)) Report(name, () => DrawingScript.Execute(Doc.Database, t));
            else if (name == "LIST") Console.Write(Listing.Of(Doc.Database));
            else if (name == "OPEN") Report(name, () => ApplicationServices.Core.Application.DocumentManager.Open(t[1]));
            else if (name == "OPTIONS") Report(name, () => ApplicationServices.Application.ShowOptionsDialog());
            else if (name == "QUIT") return false;
            else if (commands.TryGetValue(name, out m))
            {
                Input.PushFront(t.Skip(1));
                Report(t[0], () => m.Invoke(Instance(m), null));
            }
            else Console.Write("\nUnknown command \"" + t[0] + "\".  Press F1 for help.");
            return true;
        }

        /// <summary>Evaluates "(name args...)", prints the result and returns it in Lisp notation.</summary>
        public static string Lisp(string expression)
        {
            string result = "nil";
            Report("Lisp", () =>
            {
                var call = LispReader.Read(expression) as List<object>;
                if (call == null || call.Count == 0 || !(call[0] is LispReader.Symbol)) throw new FormatException("bad function: " + expression);
                string fname = ((LispReader.Symbol)call[0]).Name;
                var args = new List<TypedValue>();
                foreach (var a in call.Skip(1)) LispReader.ToTypedValues(Evaluate(a), args);
                object value = Evaluate(call);
                if (value == (object)call)
                {
                    MethodInfo m;
                    if (!functions.TryGetValue(fname, out m)) throw new MissingMethodException("no function definition: " + fname.ToUpperInvariant());
                    value = m.Invoke(Instance(m), new object[] { args.Count == 0 ? null : new ResultBuffer(args.ToArray()) });
                    if (m.ReturnType == typeof(void)) value = null;
                }
                result = LispReader.Print(value);
            });
            Console.Write("\n" + result);
            return result;
        }

        /// <summary>(handent "h"), (entlast), (getvar "name") and (quote x) are evaluated; everything else stands for itself.</summary>
        static object Evaluate(object node)
        {
            var list = node as List<object>;
            if (list == null || list.Count == 0 || !(list[0] is LispReader.Symbol)) return node;
            string f = ((LispReader.Symbol)list[0]).Name.ToLowerInvariant();
            if (f == "quote") return list[1];
            if (f == "getvar") return ApplicationServices.Core.Application.GetSystemVariable((string)list[1]);
            if (f == "handent")
            {
                var o = Input.ByHandle(Doc.Database, (string)list[1]);
                return o == null ? (object)new LispReader.Symbol("nil") : o.ObjectId;
            }
            if (f == "entlast")
            {
                var ms = (BlockTableRecord)((BlockTable)Doc.Database.BlockTableId.Obj)[BlockTableRecord.ModelSpace].Obj;
                var last = ms.entities.LastOrDefault(e => !e.IsErased);
                return last == null ? (object)new LispReader.Symbol("nil") : last.ObjectId;
            }
            // Any other list, and any list nested inside these forms, is returned as it was read.
            // In AutoLISP every list whose head is a function name is evaluated as a call, so (foo
            // (+ 1 2)) would pass 3 rather than the list (+ 1 2).
            return node;
        }
    }

    /// <summary>Reads Lisp text into nested lists and prints values back in Lisp notation.</summary>
    public static class LispReader
    {
        public sealed class Symbol { public Symbol(string n) { Name = n; } public string Name { get; } }
        /// <summary>The "." of a dotted pair inside a read list.</summary>
        sealed class Dot { }
        /// <summary>A list whose last cdr is not nil.</summary>
        sealed class Dotted { public List<object> Items = new List<object>(); public object Cdr; }

        public static object Read(string text)
        {
            int i = 0;
            return ReadNode(text, ref i);
        }

        static object ReadNode(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            if (i >= s.Length) throw new FormatException("unexpected end of input");
            char c = s[i];
            if (c == '\'') { i++; return new List<object> { new Symbol("quote"), ReadNode(s, ref i) }; }
            if (c == '(')
            {
                i++;
                var items = new List<object>();
                while (true)
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    if (i >= s.Length) throw new FormatException("malformed list");
                    if (s[i] == ')') { i++; break; }
                    items.Add(ReadNode(s, ref i));
                }
                int dot = items.FindIndex(x => x is Dot);
                if (dot < 0) return items;
                return new Dotted { Items = items.Take(dot).ToList(), Cdr = items[dot + 1] };
            }
            if (c == '"')
            {
                var sb = new StringBuilder();
                for (i++; i < s.Length && s[i] != '"'; i++)
                {
                    if (s[i] == '\\' && i + 1 < s.Length) { i++; sb.Append(s[i] == 'n' ? '\n' : s[i] == 't' ? '\t' : s[i]); }
                    else sb.Append(s[i]);
                }
                i++;
                return sb.ToString();
            }
            int start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '(' && s[i] != ')') i++;
            string atom = s.Substring(start, i - start);
            long l;
            double d;
            if (atom == ".") return new Dot();
            if (long.TryParse(atom, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
            if (double.TryParse(atom, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            return new Symbol(atom);
        }

        /// <summary>Arguments as AutoCAD passes them: a list of 2 or 3 numbers is a point, (a . b) is ListBegin a b DottedPair.</summary>
        public static void ToTypedValues(object node, List<TypedValue> values)
        {
            var list = node as List<object>;
            var dotted = node as Dotted;
            var sym = node as Symbol;
            if (node is string) values.Add(new TypedValue((int)LispDataType.Text, node));
            else if (node is long)
            {
                long l = (long)node;
                values.Add(l >= short.MinValue && l <= short.MaxValue ? new TypedValue((int)LispDataType.Int16, (short)l) : new TypedValue((int)LispDataType.Int32, (int)l));
            }
            else if (node is double) values.Add(new TypedValue((int)LispDataType.Double, node));
            else if (node is ObjectId) values.Add(new TypedValue((int)LispDataType.ObjectId, node));
            else if (sym != null) values.Add(new TypedValue((int)(sym.Name.Equals("T", StringComparison.OrdinalIgnoreCase) ? LispDataType.T_atom : LispDataType.Nil)));
            else if (dotted != null)
            {
                values.Add(new TypedValue((int)LispDataType.ListBegin));
                foreach (var x in dotted.Items) ToTypedValues(x, values);
                ToTypedValues(dotted.Cdr, values);
                values.Add(new TypedValue((int)LispDataType.DottedPair));
            }
            else if (list.Count == 0) values.Add(new TypedValue((int)LispDataType.Nil));
            else if ((list.Count == 2 || list.Count == 3) && list.All(x => x is long || x is double))
            {
                var n = list.Select(x => Convert.ToDouble(x, CultureInfo.InvariantCulture)).ToList();
                values.Add(n.Count == 2 ? new TypedValue((int)LispDataType.Point2d, new Point2d(n[0], n[1]))
                                        : new TypedValue((int)LispDataType.Point3d, new Point3d(n[0], n[1], n[2])));
            }
            else
            {
                values.Add(new TypedValue((int)LispDataType.ListBegin));
                foreach (var x in list) ToTypedValues(x, values);
                values.Add(new TypedValue((int)LispDataType.ListEnd));
            }
        }

        /// <summary>A returned value in Lisp notation; a result buffer reads ListBegin a DottedPair b ListEnd as (a . b).</summary>
        public static string Print(object value)
        {
            var rb = value as ResultBuffer;
            if (rb == null) return Atom(value);
            var top = new Dotted();
            var stack = new Stack<Dotted>();
            stack.Push(top);
            bool cdrNext = false;
            foreach (var tv in rb)
            {
                switch ((LispDataType)tv.TypeCode)
                {
                    case LispDataType.ListBegin: var l = new Dotted(); Put(stack.Peek(), l, ref cdrNext); stack.Push(l); break;
                    case LispDataType.ListEnd: if (stack.Count > 1) stack.Pop(); cdrNext = false; break;
                    case LispDataType.DottedPair: cdrNext = true; break;
                    default: Put(stack.Peek(), tv, ref cdrNext); break;
                }
            }
            if (top.Items.Count == 0) return "nil";
            return top.Items.Count == 1 ? Node(top.Items[0]) : Node(top);
        }
        static void Put(Dotted list, object item, ref bool cdrNext)
        {
            if (cdrNext) list.Cdr = item; else list.Items.Add(item);
            cdrNext = false;
        }
        static string Node(object n)
        {
            var d = n as Dotted;
            if (d == null) return TypedAtom((TypedValue)n);
            var items = new List<string>(d.Items.Select(Node));
            var cdr = d.Cdr;
            while (cdr is Dotted) { var c = (Dotted)cdr; items.AddRange(c.Items.Select(Node)); cdr = c.Cdr; }
            if (cdr is TypedValue && ((TypedValue)cdr).TypeCode != (short)LispDataType.Nil) return "(" + string.Join(" ", items) + " . " + Node(cdr) + ")";
            return items.Count == 0 ? "nil" : "(" + string.Join(" ", items) + ")";
        }
        static string TypedAtom(TypedValue tv)
        {
            switch ((LispDataType)tv.TypeCode)
            {
                case LispDataType.Nil: return "nil";
                case LispDataType.T_atom: return "T";
                default: return Atom(tv.Value);
            }
        }
        static string Atom(object v)
        {
            if (v == null) return "nil";
            if (v is bool) return (bool)v ? "T" : "nil";
            if (v is Symbol) return ((Symbol)v).Name;
            if (v is string) return "\"" + ((string)v).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
            if (v is double) return Real((double)v);
            if (v is Point3d) { var p = (Point3d)v; return "(" + Real(p.X) + " " + Real(p.Y) + " " + Real(p.Z) + ")"; }
            if (v is Point2d) { var p = (Point2d)v; return "(" + Real(p.X) + " " + Real(p.Y) + ")"; }
            if (v is ObjectId) return "<Entity name: " + ((ObjectId)v).Handle + ">";
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }
        static string Real(double d)
        {
            string s = d.ToString("G6", CultureInfo.InvariantCulture);
            return s.Contains(".") || s.Contains("E") ? s : s + ".0";
        }
    }

    /// <summary>LIST: layers, every block's entities (with attributes), and the layouts.</summary>
    public static class Listing
    {
        public static string Of(Database db)
        {
            var sb = new StringBuilder("\nLayers:");
            foreach (ObjectId id in (LayerTable)db.LayerTableId.Obj)
            {
                var l = (LayerTableRecord)id.Obj;
                sb.Append("\n  " + l.Name + "  colour " + l.Color + (l.Description != "" ? "  \"" + l.Description + "\"" : "") + (id == db.Clayer ? "  (current)" : ""));
            }
            var blocks = ((BlockTable)db.BlockTableId.Obj).records.Where(r => !r.IsErased).Cast<BlockTableRecord>().OrderBy(b => b.IsLayout ? 0 : 1).ToList();
            foreach (var b in blocks)
            {
                sb.Append("\nBlock " + b.Name + (b.IsLayout ? " (layout " + ((Layout)b.LayoutId.Obj).LayoutName + ")" : "") + ":");
                foreach (var e in b.entities.Where(e => !e.IsErased))
                {
                    sb.Append("\n  " + Line(e));
                    var r = e as BlockReference;
                    if (r != null) foreach (var a in r.AttributeCollection.items.Where(a => !a.IsErased)) sb.Append("\n      " + Line(a));
                }
            }
            sb.Append("\nLayouts:");
            var dict = (DBDictionary)((DBDictionary)db.NamedObjectsDictionaryId.Obj).GetAt("ACAD_LAYOUT").Obj;
            foreach (DBDictionaryEntry entry in dict)
            {
                var lo = (Layout)entry.Value.Obj;
                sb.Append("\n  " + lo.LayoutName + (lo.LayoutName == db.currentLayout ? " (current)" : "") + "  page setup " + lo.PlotConfigurationName + " / " + lo.CanonicalMediaName
                          + "  viewports " + lo.GetViewports().Count);
            }
            return sb.ToString();
        }
        static string Line(Entity e)
        {
            return e.Handle + "  " + e.ObjectId.ObjectClass.DxfName + "  layer " + e.Layer + "  colour " + e.Color + "  " + e.Describe();
        }
    }
}
