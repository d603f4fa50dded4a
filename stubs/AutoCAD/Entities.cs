// Stand-in for AutoCAD (Autodesk.AutoCAD.DatabaseServices): the entities the plug-ins use, with
// the geometry they call. Solid3d is kept plain: a union of circular profiles extruded along a line
// or swept along an arc. Not the real product; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Imitates the AutoCAD entity classes with simplified geometry. Curves are walked by
    /// parameter, both for sampling extents and for closest-point searches. A Solid3d is kept as a
    /// union of circular tubes, each around a line or an arc, and tests containment against them.
    /// Block references place clones of their block's entities through one transform matrix. A
    /// minsert repeats those clones in rows and columns.
    /// </summary>
    public enum LineWeight { ByLayer = -1, LineWeight000 = 0, LineWeight050 = 50 }
    public enum Intersect { OnBothOperands = 0, ExtendThis = 1, ExtendArgument = 2, ExtendBoth = 3 }
    public enum BooleanOperationType { BoolUnite = 0, BoolIntersect = 1, BoolSubtract = 2 }

    public abstract class Entity : DBObject
    {
        /// <summary>Null until the code sets it; AppendEntity then gives the current layer (CLAYER).</summary>
        internal string layer;
        public string Layer { get { return layer ?? "0"; } set { layer = value; } }
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        public string BlockName { get { var b = owner as BlockTableRecord; return b == null ? "" : b.Name; } }
        /// <summary>
        /// Highlight and Unhighlight do nothing in this stub, whereas AutoCAD draws the entity
        /// highlighted on screen and then clears that.
        /// </summary>
        public void Highlight() { }
        public void Unhighlight() { }
        public abstract void TransformBy(Matrix3d transform);
        public virtual Extents3d GeometricExtents { get { return Extents3d.Of(Samples()); } }
        /// <summary>Points on the entity from which its extents are taken.</summary>
        internal abstract IEnumerable<Point3d> Samples();
        /// <summary>The shortest distance from a point to the entity.</summary>
        internal virtual double DistanceTo(Point3d p) { return Samples().Min(q => q.DistanceTo(p)); }
        /// <summary>The geometry as LIST prints it.</summary>
        internal abstract string Describe();

        public void IntersectWith(Entity other, Intersect type, Point3dCollection points, IntPtr thisGsMarker, IntPtr otherGsMarker)
        {
            // Both GS markers are ignored here, whereas AutoCAD can use them to limit the test to
            // subentities.
            foreach (var p in Intersections(other, type)) points.Add(p);
        }
        internal virtual IEnumerable<Point3d> Intersections(Entity other, Intersect type)
        {
            throw new NotSupportedException("IntersectWith " + GetType().Name + " / " + other.GetType().Name);
        }
    }

    public abstract class Curve : Entity
    {
        public abstract Point3d StartPoint { get; set; }
        public abstract Point3d EndPoint { get; set; }
        internal static Exception NotApplicable() { return new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "eNotApplicable"); }
        public virtual double StartParam { get { return 0; } }
        public abstract double EndParam { get; }
        public virtual bool Closed { get { return false; } }
        public abstract Point3d GetPointAtParameter(double value);
        internal override IEnumerable<Point3d> Samples()
        {
            for (int i = 0; i <= 64; i++) yield return GetPointAtParameter(StartParam + (EndParam - StartParam) * i / 64);
        }
        /// <summary>
        /// The extend argument is ignored and the search stays between StartParam and EndParam,
        /// whereas AutoCAD, given true, may return a point on the curve's extension.
        /// </summary>
        public Point3d GetClosestPointTo(Point3d p, bool extend)
        {
            // Coarse search over the parameter, then refinement around the best sample.
            double a = StartParam, b = EndParam, best = a;
            for (int round = 0; round < 6; round++)
            {
                double step = (b - a) / 64, bestD = double.MaxValue;
                for (int i = 0; i <= 64; i++)
                {
                    double t = a + step * i, d = GetPointAtParameter(t).DistanceTo(p);
                    if (d < bestD) { bestD = d; best = t; }
                }
                a = Math.Max(StartParam, best - step); b = Math.Min(EndParam, best + step);
            }
            return GetPointAtParameter(best);
        }
        internal override double DistanceTo(Point3d p) { return GetClosestPointTo(p, false).DistanceTo(p); }
    }

    public class Line : Curve
    {
        public Line(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        Point3d start, end;
        public override Point3d StartPoint { get { return start; } set { start = value; } }
        public override Point3d EndPoint { get { return end; } set { end = value; } }
        public Vector3d Delta { get { return start.GetVectorTo(end); } }
        public double Length { get { return Delta.Length; } }
        public override double EndParam { get { return Length; } }
        public override Point3d GetPointAtParameter(double value) { return Length == 0 ? start : start.Add(Delta.MultiplyBy(value / Length)); }
        public override void TransformBy(Matrix3d m) { start = start.TransformBy(m); end = end.TransformBy(m); }
        internal override IEnumerable<Point3d> Samples() { return new[] { start, end }; }
        internal override string Describe() { return "from " + start + " to " + end; }
        internal override IEnumerable<Point3d> Intersections(Entity other, Intersect type)
        {
            var l = other as Line;
            if (l == null) return other.Intersections(this, type);
            // The closest points of the two lines; they meet where those coincide.
            Vector3d u = Delta, v = l.Delta, w = l.start.GetVectorTo(start);
            double a = u.DotProduct(u), b = u.DotProduct(v), c = v.DotProduct(v), d = u.DotProduct(w), e = v.DotProduct(w), den = a * c - b * b;
            if (Math.Abs(den) < 1e-12 * a * c) return new Point3d[0];
            double s = (b * e - c * d) / den, t = (a * e - b * d) / den;
            Point3d p = start.Add(u.MultiplyBy(s)), q = l.start.Add(v.MultiplyBy(t));
            bool thisOk = type == Intersect.ExtendThis || type == Intersect.ExtendBoth || (s >= -1e-9 && s <= 1 + 1e-9);
            bool otherOk = type == Intersect.ExtendArgument || type == Intersect.ExtendBoth || (t >= -1e-9 && t <= 1 + 1e-9);
            return p.DistanceTo(q) < 1e-6 && thisOk && otherOk ? new[] { p } : new Point3d[0];
        }
    }

    /// <summary>A circle or arc in the plane of its normal; angles are measured from the plane's arbitrary X axis.</summary>
    public abstract class CircularCurve : Curve
    {
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        internal Point3d At(double angle)
        {
            var pl = new Plane(Center, Normal);
            return Center.Add(pl.XAxis.MultiplyBy(Radius * Math.Cos(angle))).Add(pl.YAxis.MultiplyBy(Radius * Math.Sin(angle)));
        }
        internal double AngleOf(Point3d p)
        {
            var pl = new Plane(Center, Normal);
            var v = Center.GetVectorTo(p);
            double a = Math.Atan2(v.DotProduct(pl.YAxis), v.DotProduct(pl.XAxis));
            return a < 0 ? a + 2 * Math.PI : a;
        }
        /// <summary>A mirroring matrix turns the normal round, so that the curve keeps its points.</summary>
        protected void TransformFrame(Matrix3d m)
        {
            Center = Center.TransformBy(m);
            Normal = Normal.TransformBy(m).GetNormal().MultiplyBy(m.IsMirroring ? -1 : 1);
            Radius = Radius * m.ScaleFactor;
        }
    }

    public class Circle : CircularCurve
    {
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Normal = normal; Radius = radius; }
        public override Point3d StartPoint { get { return At(0); } set { throw NotApplicable(); } }
        public override Point3d EndPoint { get { return At(0); } set { throw NotApplicable(); } }
        public override double EndParam { get { return 2 * Math.PI; } }
        public override bool Closed { get { return true; } }
        public override Point3d GetPointAtParameter(double value) { return At(value); }
        public override void TransformBy(Matrix3d m) { TransformFrame(m); }
        internal override string Describe() { return "center " + Center + " radius " + Fmt(Radius) + " normal " + Normal; }
        internal static string Fmt(double d) { return d.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture); }
    }

    public class Arc : CircularCurve
    {
        double start, end;
        public Arc(Point3d center, double radius, double startAngle, double endAngle) : this(center, Vector3d.ZAxis, radius, startAngle, endAngle) { }
        public Arc(Point3d center, Vector3d normal, double radius, double startAngle, double endAngle)
        {
            Center = center; Normal = normal; Radius = radius; StartAngle = startAngle; EndAngle = endAngle;
        }
        public double StartAngle { get { return start; } set { start = Norm(value); } }
        public double EndAngle { get { return end; } set { end = Norm(value); } }
        static double Norm(double a) { a %= 2 * Math.PI; return a < 0 ? a + 2 * Math.PI : a; }
        public double TotalAngle { get { double t = end - start; return t <= 0 ? t + 2 * Math.PI : t; } }
        public override Point3d StartPoint { get { return At(start); } set { throw NotApplicable(); } }
        public override Point3d EndPoint { get { return At(end); } set { throw NotApplicable(); } }
        public override double StartParam { get { return start; } }
        public override double EndParam { get { return start + TotalAngle; } }
        public override Point3d GetPointAtParameter(double value) { return At(value); }
        public override void TransformBy(Matrix3d m)
        {
            Point3d s = StartPoint.TransformBy(m), e = EndPoint.TransformBy(m);
            TransformFrame(m);
            start = AngleOf(s); end = AngleOf(e);
        }
        internal override string Describe()
        {
            return "center " + Center + " radius " + Circle.Fmt(Radius) + " normal " + Normal + " from " + StartPoint + " to " + EndPoint;
        }
    }

    /// <summary>Declared because the plug-ins' snap callbacks test for it; nothing here creates one.</summary>
    public abstract class Polyline : Curve { }

    public class DBPoint : Entity
    {
        public DBPoint(Point3d position) { Position = position; }
        public Point3d Position { get; set; }
        public override void TransformBy(Matrix3d m) { Position = Position.TransformBy(m); }
        internal override IEnumerable<Point3d> Samples() { return new[] { Position }; }
        internal override string Describe() { return "at " + Position; }
    }

    /// <summary>A planar area bounded by one circle.</summary>
    public class Region : Entity
    {
        internal Circle Boundary;
        /// <summary>
        /// Only circles are accepted here, one region per circle, and anything else throws, whereas
        /// AutoCAD builds regions from closed loops of lines, arcs, polylines and other curves.
        /// </summary>
        public static DBObjectCollection CreateFromCurves(DBObjectCollection curves)
        {
            var result = new DBObjectCollection();
            foreach (var c in curves)
            {
                var circle = c as Circle;
                if (circle == null) throw new NotSupportedException("Region from " + c.GetType().Name);
                result.Add(new Region { Boundary = (Circle)circle.Clone() });
            }
            return result;
        }
        public override void TransformBy(Matrix3d m) { Boundary.TransformBy(m); }
        internal override void CopyDeep() { Boundary = (Circle)Boundary.Clone(); }
        internal override IEnumerable<Point3d> Samples() { return Boundary.Samples(); }
        internal override string Describe() { return "bounded by circle " + Boundary.Describe(); }
    }

    /// <summary>
    /// A solid kept as a union of tubes: circular profiles extruded along a line or swept along an
    /// arc. It knows its extents, which points it contains and where a line enters and leaves it.
    /// </summary>
    public class Solid3d : Entity
    {
        /// <summary>A tube of radius R around a path (a line or an arc).</summary>
        internal class Tube
        {
            public Curve Path;
            public double R;
            /// <summary>Inside: within R of the path, between the planes of its two ends.</summary>
            public bool Contains(Point3d p)
            {
                var line = Path as Line;
                if (line != null)
                {
                    double t = line.StartPoint.GetVectorTo(p).DotProduct(line.Delta) / line.Delta.DotProduct(line.Delta);
                    return t >= 0 && t <= 1 && line.GetPointAtParameter(t * line.Length).DistanceTo(p) <= R;
                }
                var arc = (Arc)Path;
                double a = arc.AngleOf(p);
                if (a < arc.StartParam) a += 2 * Math.PI;
                return a <= arc.EndParam && arc.At(a).DistanceTo(p) <= R;
            }
        }
        internal List<Tube> Tubes = new List<Tube>();

        /// <summary>
        /// The taper angle is ignored and the profile is taken as the region's bounding circle,
        /// whereas AutoCAD tapers the sides by that angle and extrudes any region shape.
        /// </summary>
        public void Extrude(Region region, double height, double taperAngle)
        {
            var c = region.Boundary;
            Tubes.Add(new Tube { Path = new Line(c.Center, c.Center.Add(c.Normal.GetNormal().MultiplyBy(height))), R = c.Radius });
        }

        /// <summary>Sweeps the region along the path, moved so that the path starts at the region's centre.</summary>
        public void ExtrudeAlongPath(Region region, Curve path, double taperAngle)
        {
            // The taper angle is ignored here too, unlike in AutoCAD, and only the circular
            // profile is swept.
            var c = region.Boundary;
            var p = (Curve)path.Clone();
            p.TransformBy(Matrix3d.Displacement(path.StartPoint.GetVectorTo(c.Center)));
            Tubes.Add(new Tube { Path = p, R = c.Radius });
        }

        public void BooleanOperation(BooleanOperationType operation, Solid3d solid)
        {
            // Only union is supported in this stub, whereas AutoCAD also intersects and subtracts
            // solids.
            if (operation != BooleanOperationType.BoolUnite) throw new NotSupportedException("only union is kept");
            Tubes.AddRange(solid.Tubes);
            solid.Tubes = new List<Tube>();
        }

        internal bool Contains(Point3d p) { return Tubes.Any(t => t.Contains(p)); }
        internal override double DistanceTo(Point3d p) { return Contains(p) ? 0 : base.DistanceTo(p); }

        public override void TransformBy(Matrix3d m)
        {
            foreach (var t in Tubes) { t.Path.TransformBy(m); t.R *= m.ScaleFactor; }
        }
        internal override void CopyDeep() { Tubes = Tubes.Select(t => new Tube { Path = (Curve)t.Path.Clone(), R = t.R }).ToList(); }

        internal override IEnumerable<Point3d> Samples()
        {
            foreach (var t in Tubes)
                foreach (var c in Rings(t))
                    foreach (var p in c.Samples()) yield return p;
        }
        /// <summary>Circles of the tube's surface along its path.</summary>
        static IEnumerable<Circle> Rings(Tube t)
        {
            for (int i = 0; i <= 16; i++)
            {
                double par = t.Path.StartParam + (t.Path.EndParam - t.Path.StartParam) * i / 16;
                Point3d a = t.Path.GetPointAtParameter(par), b = t.Path.GetPointAtParameter(par + (t.Path.EndParam - t.Path.StartParam) * 1e-4);
                var dir = a.GetVectorTo(b);
                if (dir.Length == 0) dir = Vector3d.ZAxis;
                yield return new Circle(a, dir, t.R);
            }
        }

        /// <summary>Where a line enters and leaves the solid: the sign changes of containment along it.</summary>
        internal override IEnumerable<Point3d> Intersections(Entity other, Intersect type)
        {
            var line = other as Line;
            if (line == null) throw new NotSupportedException("IntersectWith Solid3d / " + other.GetType().Name);
            var result = new List<Point3d>();
            const int n = 4000;
            double len = line.Length;
            bool inside = Contains(line.StartPoint);
            for (int i = 1; i <= n; i++)
            {
                double a = len * (i - 1) / n, b = len * i / n;
                if (Contains(line.GetPointAtParameter(b)) == inside) continue;
                for (int k = 0; k < 50; k++)
                {
                    double mid = (a + b) / 2;
                    if (Contains(line.GetPointAtParameter(mid)) == inside) a = mid; else b = mid;
                }
                result.Add(line.GetPointAtParameter((a + b) / 2));
                inside = !inside;
            }
            return result;
        }

        internal override string Describe()
        {
            var e = GeometricExtents;
            return Tubes.Count + " tube(s), extents " + e.MinPoint + " to " + e.MaxPoint;
        }
    }

    public class AttributeCollection : IEnumerable
    {
        readonly BlockReference owner;
        internal readonly List<AttributeReference> items = new List<AttributeReference>();
        internal AttributeCollection(BlockReference owner) { this.owner = owner; }
        public ObjectId AppendAttribute(AttributeReference att)
        {
            att.Attach(owner.Database, owner);
            items.Add(att);
            return att.ObjectId;
        }
        public int Count { get { return items.Count(a => !a.IsErased); } }
        public IEnumerator GetEnumerator() { return items.Where(a => !a.IsErased).Select(a => a.ObjectId).ToList().GetEnumerator(); }
    }

    public class BlockReference : Entity
    {
        Matrix3d transform = Matrix3d.Identity;
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            transform = Matrix3d.Displacement(position.GetAsVector());
            BlockTableRecord = blockTableRecord;
            AttributeCollection = new AttributeCollection(this);
        }
        public ObjectId BlockTableRecord { get; set; }
        public string Name { get { return ((BlockTableRecord)BlockTableRecord.Obj).Name; } }
        public AttributeCollection AttributeCollection { get; private set; }
        public Matrix3d BlockTransform { get { return transform; } set { transform = value; } }
        public Point3d Position
        {
            get { return transform.Origin; }
            set { transform = Matrix3d.Displacement(transform.Origin.GetVectorTo(value)) * transform; }
        }
        public Vector3d Normal { get { return transform.ZAxis.GetNormal(); } }
        /// <summary>The angle of the block's X axis in the plane of its normal.</summary>
        public double Rotation
        {
            get
            {
                var pl = new Plane(Point3d.Origin, Normal);
                var x = transform.XAxis;
                double a = Math.Atan2(x.DotProduct(pl.YAxis), x.DotProduct(pl.XAxis));
                return a < 0 ? a + 2 * Math.PI : a;
            }
        }
        public override void TransformBy(Matrix3d m)
        {
            transform = m * transform;
            foreach (var a in AttributeCollection.items) a.TransformBy(m);
        }
        internal override void CopyDeep() { AttributeCollection = new AttributeCollection(this); }

        /// <summary>The block's entities as they stand in the owner's space.</summary>
        internal virtual IEnumerable<Entity> Placed()
        {
            foreach (var e in ((BlockTableRecord)BlockTableRecord.Obj).entities.Where(e => !e.IsErased && !(e is AttributeDefinition)))
            {
                var c = (Entity)e.Clone();
                c.TransformBy(transform);
                yield return c;
            }
        }
        public ObjectIdCollection ExplodeToOwnerSpace()
        {
            var ids = new ObjectIdCollection();
            foreach (var e in Placed().ToList()) ids.Add(((BlockTableRecord)owner).AppendEntity(e));
            return ids;
        }
        internal override IEnumerable<Point3d> Samples() { return Placed().SelectMany(e => e.Samples()); }
        internal override double DistanceTo(Point3d p) { var d = Placed().Select(e => e.DistanceTo(p)).ToList(); return d.Count == 0 ? double.MaxValue : d.Min(); }
        internal override string Describe() { return "block " + Name + " at " + Position + " rotation " + Circle.Fmt(Rotation * 180 / Math.PI) + " normal " + Normal; }
    }

    /// <summary>A block reference repeated in rows and columns.</summary>
    public class MInsertBlock : BlockReference
    {
        public MInsertBlock(Point3d position, ObjectId blockTableRecord, int columns, int rows, double columnSpacing, double rowSpacing)
            : base(position, blockTableRecord)
        {
            Columns = columns; Rows = rows; ColumnSpacing = columnSpacing; RowSpacing = rowSpacing;
        }
        public int Columns { get; set; }
        public int Rows { get; set; }
        public double ColumnSpacing { get; set; }
        public double RowSpacing { get; set; }
        internal override IEnumerable<Entity> Placed()
        {
            var single = base.Placed().ToList();
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Columns; c++)
                    foreach (var e in single)
                    {
                        var copy = (Entity)e.Clone();
                        copy.TransformBy(Matrix3d.Displacement(BlockTransform.XAxis.MultiplyBy(c * ColumnSpacing).Add(BlockTransform.YAxis.MultiplyBy(r * RowSpacing))));
                        yield return copy;
                    }
        }
        internal override string Describe() { return base.Describe() + " " + Rows + " row(s) x " + Columns + " column(s)"; }
    }

    public class AttributeDefinition : Entity
    {
        public AttributeDefinition(Point3d position, string text, string tag, string prompt, ObjectId style)
        {
            Position = position; TextString = text; Tag = tag; Prompt = prompt;
        }
        public Point3d Position { get; set; }
        public string Tag { get; set; } = "";
        public string TextString { get; set; } = "";
        public string Prompt { get; set; } = "";
        public bool Constant { get; set; }
        public override void TransformBy(Matrix3d m) { Position = Position.TransformBy(m); }
        internal override IEnumerable<Point3d> Samples() { return new[] { Position }; }
        internal override string Describe() { return "tag " + Tag + " prompt \"" + Prompt + "\" default \"" + TextString + "\" at " + Position; }
    }

    public class AttributeReference : Entity
    {
        public Point3d Position { get; set; }
        public string Tag { get; set; } = "";
        public string TextString { get; set; } = "";
        public void SetAttributeFromBlock(AttributeDefinition definition, Matrix3d blockTransform)
        {
            Tag = definition.Tag; TextString = definition.TextString; Layer = definition.Layer;
            Position = definition.Position.TransformBy(blockTransform);
        }
        public override void TransformBy(Matrix3d m) { Position = Position.TransformBy(m); }
        internal override IEnumerable<Point3d> Samples() { return new[] { Position }; }
        internal override string Describe() { return Tag + "=" + TextString; }
    }

    /// <summary>A paper-space window onto model space.</summary>
    public class Viewport : Entity
    {
        readonly List<ObjectId> frozen = new List<ObjectId>();
        public Point3d CenterPoint { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
        public Point3d ViewTarget { get; set; }
        public Point2d ViewCenter { get; set; }
        public double CustomScale { get; set; } = 1;
        public bool On { get; set; }
        /// <summary>1 is the layout's own paper space, so the viewports of a layout count from 2.</summary>
        public int Number
        {
            get
            {
                var btr = owner as BlockTableRecord;
                return btr == null ? -1 : btr.entities.OfType<Viewport>().Where(v => !v.IsErased).ToList().IndexOf(this) + 2;
            }
        }
        public ObjectIdCollection GetFrozenLayers() { return new ObjectIdCollection(frozen.ToArray()); }
        public void FreezeLayersInViewport(IEnumerator layerIds)
        {
            while (layerIds.MoveNext()) { var id = (ObjectId)layerIds.Current; if (!frozen.Contains(id)) frozen.Add(id); }
        }
        internal string FrozenNames { get { return string.Join(",", frozen.Select(id => ((LayerTableRecord)id.Obj).Name)); } }
        public override void TransformBy(Matrix3d m) { CenterPoint = CenterPoint.TransformBy(m); }
        internal override IEnumerable<Point3d> Samples()
        {
            return new[] { CenterPoint.Add(new Vector3d(-Width / 2, -Height / 2, 0)), CenterPoint.Add(new Vector3d(Width / 2, Height / 2, 0)) };
        }
        internal override string Describe()
        {
            return "number " + Number + " center " + CenterPoint + " size " + Circle.Fmt(Width) + "x" + Circle.Fmt(Height) + " view direction " + ViewDirection +
                   " target " + ViewTarget + " view center " + ViewCenter + " scale " + Circle.Fmt(CustomScale) + " frozen layers [" + FrozenNames + "]";
        }
    }

    /// <summary>A table whose cells hold a block each.</summary>
    public class Table : Entity
    {
        ObjectId[,] cells = new ObjectId[0, 0];
        public Point3d Position { get; set; }
        public int NumRows { get { return cells.GetLength(0); } }
        public int NumColumns { get { return cells.GetLength(1); } }
        public void SetSize(int rows, int columns) { cells = new ObjectId[rows, columns]; }
        /// <summary>
        /// Each cell holds a single block and contentIndex is ignored, whereas AutoCAD cells can
        /// hold several contents selected by that index.
        /// </summary>
        public ObjectId GetBlockTableRecordId(int row, int column, int contentIndex) { return cells[row, column]; }
        public void SetBlockTableRecordId(int row, int column, ObjectId blockId, bool autoFit) { cells[row, column] = blockId; }
        public object Value(int row, int column) { var id = cells[row, column]; return id.IsNull ? null : ((BlockTableRecord)id.Obj).Name; }
        public override void TransformBy(Matrix3d m) { Position = Position.TransformBy(m); }
        internal override void CopyDeep() { cells = (ObjectId[,])cells.Clone(); }
        internal override IEnumerable<Point3d> Samples() { return new[] { Position }; }
        internal override string Describe()
        {
            var rows = new List<string>();
            for (int r = 0; r < NumRows; r++)
            {
                var cols = new List<string>();
                for (int c = 0; c < NumColumns; c++) cols.Add((string)Value(r, c) ?? "-");
                rows.Add(string.Join(" ", cols));
            }
            return "at " + Position + " " + NumRows + "x" + NumColumns + " cells [" + string.Join(" | ", rows) + "]";
        }
    }
}
