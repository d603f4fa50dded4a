// Stand-in for AutoCAD (Autodesk.AutoCAD.EditorInput, object snap and glyphs): every prompt reads
// the next typed line; an empty line or "*cancel*" answers None/Cancel. Not the real product; see
// README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Host;

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// Answers each prompt from a typed line read through Input. The Get methods for keywords,
    /// integers and entities read again after an answer they cannot use, while points, angles and
    /// selections give a failing status at once. A typed point passes through ObjectSnap, which
    /// calls the callbacks of active CustomObjectSnapMode entries for entities lying at that point
    /// and keeps the nearest point they add. Selections take "all" or handles, pass SelectionFilter
    /// and give Error when nothing remains. Drag asks the jig for one sample and then updates it
    /// once.
    /// </summary>
    public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }

    public class Keyword
    {
        internal Keyword(string global, string local) { GlobalName = global; LocalName = local; }
        public string GlobalName { get; }
        public string LocalName { get; }
    }

    public class KeywordCollection : IEnumerable
    {
        readonly List<Keyword> items = new List<Keyword>();
        public void Add(string globalName) { Add(globalName, globalName); }
        public void Add(string globalName, string localName) { items.Add(new Keyword(globalName, localName)); }
        public string Default { get; set; }
        public int Count { get { return items.Count; } }
        public Keyword this[int i] { get { return items[i]; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        /// <summary>The keyword an answer names: equal or a prefix, without case.</summary>
        internal Keyword Match(string answer)
        {
            return items.FirstOrDefault(k => string.Equals(k.LocalName, answer, StringComparison.OrdinalIgnoreCase))
                ?? items.FirstOrDefault(k => k.LocalName.StartsWith(answer, StringComparison.OrdinalIgnoreCase));
        }
        public override string ToString() { return items.Count == 0 ? "" : " [" + string.Join("/", items.Select(k => k.LocalName)) + "]"; }
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
        public bool AppendKeywordsToMessage { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        internal string Text
        {
            get
            {
                string m = Message ?? "";
                if (AppendKeywordsToMessage && Keywords.Count > 0) m += Keywords + (Keywords.Default != null ? " <" + Keywords.Default + ">" : "");
                return m + (m.EndsWith(": ") || m.EndsWith(":") ? "" : ": ");
            }
        }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public bool UseDashedLine { get; set; }
        public bool AllowNone { get; set; }
    }

    public class PromptCornerOptions : PromptPointOptions
    {
        public PromptCornerOptions(string message, Point3d basePoint) : base(message) { BasePoint = basePoint; UseBasePoint = true; }
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
    }

    public class PromptIntegerOptions : PromptOptions
    {
        public PromptIntegerOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
    }

    public class PromptEntityOptions : PromptOptions
    {
        public PromptEntityOptions(string message) : base(message) { }
    }

    public class PromptSelectionOptions : PromptOptions
    {
        public PromptSelectionOptions() : base("Select objects") { }
        public string MessageForAdding { get { return Message; } set { Message = value; } }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string s) { Status = status; StringResult = s; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status, null) { Value = value; }
        public Point3d Value { get; }
    }

    public class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, int value) : base(status, null) { Value = value; }
        public int Value { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, double value) : base(status, null) { Value = value; }
        public double Value { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id, Point3d picked) : base(status, null) { ObjectId = id; PickedPoint = picked; }
        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
    }

    public class SelectionSet : IEnumerable
    {
        readonly ObjectId[] ids;
        internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public ObjectId[] GetObjectIds() { return (ObjectId[])ids.Clone(); }
        public IEnumerator GetEnumerator() { return ids.GetEnumerator(); }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    /// <summary>Filters by DXF type (code 0), layer (8) and block name (2); values may hold * and comma lists.</summary>
    public class SelectionFilter
    {
        readonly TypedValue[] values;
        public SelectionFilter(TypedValue[] value) { values = value; }
        internal bool Accepts(Entity e)
        {
            foreach (var v in values)
            {
                // Only type codes 0, 8 and 2 are tested here, and any other code lets every entity
                // through; AutoCAD tests other group codes and logical operator codes as well.
                string field = v.TypeCode == 0 ? e.ObjectId.ObjectClass.DxfName : v.TypeCode == 8 ? e.Layer : v.TypeCode == 2 && e is BlockReference ? ((BlockReference)e).Name : null;
                if (v.TypeCode == 0 || v.TypeCode == 8 || v.TypeCode == 2)
                    if (field == null || !Wildcard(Convert.ToString(v.Value), field)) return false;
            }
            return true;
        }
        /// <summary>
        /// Only "*", "?" and comma lists are understood here, matched without case; AutoCAD's
        /// wildcard patterns also accept forms such as "#", "@", brackets and a leading "~", which
        /// this stub treats as literal text.
        /// </summary>
        static bool Wildcard(string pattern, string s)
        {
            return pattern.Split(',').Any(p => System.Text.RegularExpressions.Regex.IsMatch(s,
                "^" + System.Text.RegularExpressions.Regex.Escape(p).Replace("\\*", ".*").Replace("\\?", ".") + "$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase));
        }
    }

    public class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(InputPointContext c) { Context = c; }
        public InputPointContext Context { get; }
    }
    public class InputPointContext
    {
        internal InputPointContext(Point3d computed) { ComputedPoint = computed; }
        public Point3d ComputedPoint { get; }
    }
    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);
    public class PromptPointOptionsEventArgs : EventArgs { }
    public class DraggingEventArgs : EventArgs { }

    public enum SamplerStatus { OK = 0, NoChange = 1, Cancel = 2 }

    [Flags]
    public enum UserInputControls { Accept3dCoordinates = 0x80, NullResponseAccepted = 0x2, NoZeroResponseAccepted = 0x8, GovernedByOrthoMode = 0x20 }

    public abstract class JigPromptOptions : PromptOptions
    {
        protected JigPromptOptions(string message) : base(message) { }
        public UserInputControls UserInputControls { get; set; }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }
    public class JigPromptPointOptions : JigPromptOptions { public JigPromptPointOptions(string message) : base(message) { } }
    public class JigPromptAngleOptions : JigPromptOptions { public JigPromptAngleOptions(string message) : base(message) { } }

    public class JigPrompts
    {
        readonly Editor ed;
        internal JigPrompts(Editor e) { ed = e; }
        internal PromptStatus Last = PromptStatus.OK;
        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            var r = ed.ReadPoint(options.Text, (options.UserInputControls & UserInputControls.NullResponseAccepted) != 0);
            Last = r.Status;
            return r;
        }
        /// <summary>An angle typed in degrees, or a point whose direction from the base point gives it; returned in radians.</summary>
        public PromptDoubleResult AcquireAngle(JigPromptAngleOptions options)
        {
            string s = Input.ReadLine(options.Text);
            double deg;
            PromptDoubleResult r;
            if (s == null || s.Trim() == "*cancel*") r = new PromptDoubleResult(PromptStatus.Cancel, 0);
            else if (s.Trim() == "") r = new PromptDoubleResult(PromptStatus.None, 0);
            else if (double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out deg)) r = new PromptDoubleResult(PromptStatus.OK, deg * Math.PI / 180);
            else
            {
                Point3d p;
                if (!Input.TryParsePoint(s, out p)) { Input.Error("Requires valid numeric angle or second point."); r = new PromptDoubleResult(PromptStatus.Cancel, 0); }
                else
                {
                    var v = options.BasePoint.GetVectorTo(p);
                    r = new PromptDoubleResult(PromptStatus.OK, Math.Atan2(v.Y, v.X));
                }
            }
            Last = r.Status;
            return r;
        }
    }

    public abstract class Jig
    {
        internal abstract SamplerStatus RunSampler(JigPrompts prompts);
        internal abstract bool RunUpdate();
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity) { Entity = entity; }
        protected Entity Entity { get; }
        protected abstract SamplerStatus Sampler(JigPrompts prompts);
        protected abstract bool Update();
        internal override SamplerStatus RunSampler(JigPrompts prompts) { return Sampler(prompts); }
        internal override bool RunUpdate() { return Update(); }
    }

    /// <summary>The command line of the document: prints messages and reads typed answers.</summary>
    public class Editor
    {
        internal Editor(Document doc) { document = doc; }
        readonly Document document;
        Database Db { get { return document.Database; } }

        public event PointMonitorEventHandler PointMonitor;

        public void WriteMessage(string message, params object[] parameter)
        {
            // Always formatted, as in the host: a placeholder without its argument throws.
            Console.Write(string.Format(message, parameter ?? new object[0]));
        }

        internal PromptPointResult ReadPoint(string prompt, bool allowNone)
        {
            string s = Input.ReadLine(prompt);
            Point3d p;
            if (s == null || s.Trim() == "*cancel*") return new PromptPointResult(PromptStatus.Cancel, new Point3d());
            if (s.Trim() == "") return new PromptPointResult(allowNone ? PromptStatus.None : PromptStatus.Cancel, new Point3d());
            // An unreadable point returns Error here and ends the prompt, whereas AutoCAD reports
            // the bad input and asks for the point again.
            if (!Input.TryParsePoint(s, out p)) { Input.Error("Invalid point."); return new PromptPointResult(PromptStatus.Error, new Point3d()); }
            return new PromptPointResult(PromptStatus.OK, ObjectSnap(p));
        }

        /// <summary>
        /// While a custom object snap mode is active, a point lying on an entity of a type the mode
        /// applies to runs the mode's callback and snaps to the nearest point it adds.
        /// </summary>
        Point3d ObjectSnap(Point3d typed)
        {
            var modes = CustomObjectSnapMode.ActiveModes;
            if (modes.Count > 0 && PointMonitor != null) PointMonitor(this, new PointMonitorEventArgs(new InputPointContext(typed)));
            var snaps = new List<Point3d>();
            foreach (var e in CurrentSpace().entities.Where(x => !x.IsErased).ToList())
                foreach (var mode in modes)
                    foreach (var applied in mode.Applied)
                        if (applied.Key.Type.IsInstanceOfType(e) && e.DistanceTo(typed) <= 1e-6)
                        {
                            var info = new ObjectSnapInfo();
                            applied.Value(new ObjectSnapContext(e, typed), info);
                            snaps.AddRange(info.SnapPoints);
                        }
            Point3d result = snaps.Count == 0 ? typed : snaps.OrderBy(p => p.DistanceTo(typed)).First();
            if (modes.Count > 0 && PointMonitor != null) PointMonitor(this, new PointMonitorEventArgs(new InputPointContext(result)));
            return result;
        }

        /// <summary>
        /// Always model space here, even when a paper layout is current, so entity picks,
        /// selections, windows and snaps never see paper space entities, unlike AutoCAD, which
        /// works in the current space.
        /// </summary>
        BlockTableRecord CurrentSpace() { return (BlockTableRecord)((BlockTable)Db.BlockTableId.Obj)[BlockTableRecord.ModelSpace].Obj; }

        public PromptPointResult GetPoint(PromptPointOptions options) { return ReadPoint(options.Text, options.AllowNone); }
        public PromptPointResult GetCorner(PromptCornerOptions options) { return ReadPoint(options.Text, options.AllowNone); }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            while (true)
            {
                string s = Input.ReadLine(options.Text);
                if (s == null || s.Trim() == "*cancel*") return new PromptResult(PromptStatus.Cancel, null);
                s = s.Trim();
                if (s == "")
                {
                    if (options.Keywords.Default != null) return new PromptResult(PromptStatus.OK, options.Keywords.Default);
                    return new PromptResult(options.AllowNone ? PromptStatus.None : PromptStatus.Cancel, null);
                }
                var k = options.Keywords.Match(s);
                if (k != null) return new PromptResult(PromptStatus.OK, k.GlobalName);
                Input.Error("Invalid option keyword.");
            }
        }

        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            while (true)
            {
                string s = Input.ReadLine(options.Text);
                int v;
                if (s == null || s.Trim() == "*cancel*") return new PromptIntegerResult(PromptStatus.Cancel, 0);
                if (s.Trim() == "") return new PromptIntegerResult(options.AllowNone ? PromptStatus.None : PromptStatus.Cancel, 0);
                if (int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) return new PromptIntegerResult(PromptStatus.OK, v);
                Input.Error("Requires an integer value.");
            }
        }

        /// <summary>An entity by a point on it ("x,y[,z]") or by its handle.</summary>
        public PromptEntityResult GetEntity(string message) { return GetEntity(new PromptEntityOptions(message)); }
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string s = Input.ReadLine(options.Text);
                if (s == null || s.Trim() == "*cancel*") return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null, new Point3d());
                if (s.Trim() == "") return new PromptEntityResult(PromptStatus.None, ObjectId.Null, new Point3d());
                Point3d p;
                Entity e;
                if (Input.TryParsePoint(s, out p)) e = CurrentSpace().entities.FirstOrDefault(x => !x.IsErased && x.DistanceTo(p) <= 1e-6);
                else { e = Input.ByHandle(Db, s.Trim()) as Entity; if (e != null) p = e.GeometricExtents.MinPoint; }
                if (e != null) return new PromptEntityResult(PromptStatus.OK, e.ObjectId, p);
                Input.Error("Nothing selected.");
            }
        }

        /// <summary>"all", or handles separated by spaces.</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            string s = Input.ReadLine(options.Text);
            if (s == null || s.Trim() == "*cancel*") return new PromptSelectionResult(PromptStatus.Cancel, null);
            IEnumerable<Entity> picked;
            if (s.Trim().Equals("all", StringComparison.OrdinalIgnoreCase)) picked = CurrentSpace().entities.Where(e => !e.IsErased);
            else picked = s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(h => Input.ByHandle(Db, h) as Entity).Where(e => e != null && !e.IsErased);
            return Result(picked.Where(e => filter == null || filter.Accepts(e)));
        }

        /// <summary>The entities of the current space lying wholly inside the window.</summary>
        public PromptSelectionResult SelectWindow(Point3d pt1, Point3d pt2) { return SelectWindow(pt1, pt2, null); }
        public PromptSelectionResult SelectWindow(Point3d pt1, Point3d pt2, SelectionFilter filter)
        {
            double x0 = Math.Min(pt1.X, pt2.X), x1 = Math.Max(pt1.X, pt2.X), y0 = Math.Min(pt1.Y, pt2.Y), y1 = Math.Max(pt1.Y, pt2.Y);
            Func<Point3d, bool> inside = p => p.X >= x0 && p.X <= x1 && p.Y >= y0 && p.Y <= y1;
            return Result(CurrentSpace().entities.Where(e => !e.IsErased && inside(e.GeometricExtents.MinPoint) && inside(e.GeometricExtents.MaxPoint) && (filter == null || filter.Accepts(e))));
        }

        static PromptSelectionResult Result(IEnumerable<Entity> entities)
        {
            var ids = entities.Select(e => e.ObjectId).ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        /// <summary>Each typed answer to the jig's prompt is one sample; the drag ends after it.</summary>
        public PromptResult Drag(Jig jig)
        {
            var prompts = new JigPrompts(this);
            var st = jig.RunSampler(prompts);
            if (prompts.Last != PromptStatus.OK || st == SamplerStatus.Cancel)
                return new PromptResult(prompts.Last == PromptStatus.OK ? PromptStatus.Cancel : prompts.Last, null);
            jig.RunUpdate();
            return new PromptResult(PromptStatus.OK, null);
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    using Autodesk.AutoCAD.Runtime;

    public class ObjectSnapContext
    {
        internal ObjectSnapContext(Entity picked, Point3d point) { PickedObject = picked; PickedPoint = point; }
        public Entity PickedObject { get; }
        public Point3d PickedPoint { get; }
    }

    public class ObjectSnapInfo
    {
        public Point3dCollection SnapPoints { get; } = new Point3dCollection();
    }

    public delegate void AddObjectSnapInfo(ObjectSnapContext context, ObjectSnapInfo result);

    /// <summary>A named object snap mode whose callbacks add snap points for the entity types it is applied to.</summary>
    public class CustomObjectSnapMode
    {
        static readonly List<CustomObjectSnapMode> modes = new List<CustomObjectSnapMode>();
        internal readonly List<KeyValuePair<RXClass, AddObjectSnapInfo>> Applied = new List<KeyValuePair<RXClass, AddObjectSnapInfo>>();
        bool active;
        /// <summary>
        /// The local name, tooltip and glyph are ignored here; AutoCAD uses them for the mode's
        /// name, its tooltip and the marker drawn at the snap point.
        /// </summary>
        public CustomObjectSnapMode(string globalModeString, string localModeString, string toolTipString, GraphicsInterface.Glyph glyph)
        {
            GlobalModeString = globalModeString;
            modes.RemoveAll(m => m.GlobalModeString == globalModeString);
            modes.Add(this);
        }
        public string GlobalModeString { get; }
        public static int GlyphSize { get { return 5; } }
        public void ApplyToEntityType(RXClass entityType, AddObjectSnapInfo callback) { Applied.Add(new KeyValuePair<RXClass, AddObjectSnapInfo>(entityType, callback)); }
        public static void Activate(string globalModeString) { Set(globalModeString, true); }
        public static void Deactivate(string globalModeString) { Set(globalModeString, false); }
        static void Set(string name, bool on)
        {
            var m = modes.FirstOrDefault(x => x.GlobalModeString == name);
            if (m == null) throw new Runtime.Exception(ErrorStatus.KeyNotFound, "no object snap mode " + name);
            m.active = on;
        }
        internal static List<CustomObjectSnapMode> ActiveModes { get { return modes.Where(m => m.active).ToList(); } }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices.Filters
{
    /// <summary>Present because the plug-ins import this namespace.</summary>
    public abstract class Filter : DBObject { }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    using Autodesk.AutoCAD.DatabaseServices;

    // No renderer stands in here: glyphs are declared so that the plug-ins' glyphs compile; nothing
    // draws them.
    public abstract class Drawable : Runtime.RXObject { }

    public abstract class Glyph : Drawable
    {
        public abstract void SetLocation(Point3d point);
        protected abstract void SubViewportDraw(ViewportDraw vd);
    }

    public abstract class ViewportDraw
    {
        public abstract Viewport Viewport { get; }
        public abstract SubEntityTraits SubEntityTraits { get; }
        public abstract ViewportGeometry Geometry { get; }
    }

    public abstract class Viewport
    {
        public abstract Point2d GetNumPixelsInUnitSquare(Point3d point);
        public abstract Matrix3d EyeToWorldTransform { get; }
        public abstract Vector3d ViewDirection { get; }
    }

    public abstract class SubEntityTraits
    {
        public abstract short Color { get; set; }
        public abstract LineWeight LineWeight { get; set; }
    }

    public abstract class ViewportGeometry
    {
        public abstract bool Circle(Point3d center, double radius, Vector3d normal);
    }
}
