// Stand-in for AutoCAD: the host's drawing commands, which build a drawing from typed lines. A
// drawing file here is a script of these commands. Not the real product; see README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Host
{
    /// <summary>
    /// Builds a drawing database from script lines. Run splits each line into tokens, skips empty
    /// lines and lines whose first token starts with a semicolon, rejects any name not in Commands,
    /// and passes the tokens to Execute. Execute appends each entity to model space, or to the
    /// block that BLOCK opened for that database until ENDBLOCK. PAGESETUP works on the layout
    /// named by the database's current layout, which LAYOUT sets.
    /// </summary>
    public static class DrawingScript
    {
        public static readonly string[] Commands = { "LAYER", "LINE", "CIRCLE", "ARC", "POINT", "CYLINDER", "BLOCK", "ENDBLOCK", "ATTDEF", "INSERT", "TABLE", "LAYOUT", "PAGESETUP" };

        /// <summary>The block that BLOCK opened and ENDBLOCK closes, per database.</summary>
        static readonly Dictionary<Database, BlockTableRecord> open = new Dictionary<Database, BlockTableRecord>();

        public static void Run(Database db, IEnumerable<string> script)
        {
            foreach (var line in script)
            {
                var t = Tokens(line);
                if (t.Count == 0 || t[0].StartsWith(";")) continue;
                if (!Commands.Contains(t[0].ToUpperInvariant())) throw new FormatException("not a drawing command: " + line);
                Execute(db, t);
            }
        }

        /// <summary>Splits a line at blanks; double quotes keep blanks inside one token.</summary>
        public static List<string> Tokens(string line)
        {
            var result = new List<string>();
            var cur = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted) { if (any) result.Add(cur.ToString()); cur.Clear(); any = false; }
                else { cur.Append(c); any = true; }
            }
            if (any) result.Add(cur.ToString());
            return result;
        }

        static Point3d P(string s)
        {
            Point3d p;
            if (!Input.TryParsePoint(s, out p)) throw new FormatException("not a point: " + s);
            return p;
        }
        static double D(string s) { return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); }
        static double Rad(string deg) { return D(deg) * Math.PI / 180; }

        static BlockTable Blocks(Database db) { return (BlockTable)db.BlockTableId.Obj; }
        static LayerTable Layers(Database db) { return (LayerTable)db.LayerTableId.Obj; }

        static void Add(Database db, Entity e)
        {
            BlockTableRecord target;
            if (!open.TryGetValue(db, out target)) target = (BlockTableRecord)Blocks(db)[BlockTableRecord.ModelSpace].Obj;
            target.AppendEntity(e);
        }

        /// <summary>Runs one drawing command given as tokens; the first is the command name.</summary>
        public static void Execute(Database db, List<string> t)
        {
            switch (t[0].ToUpperInvariant())
            {
                case "LAYER": // LAYER name [colour index]: creates the layer if needed and makes it current
                    {
                        var lt = Layers(db);
                        LayerTableRecord r;
                        if (!lt.Has(t[1])) { r = new LayerTableRecord { Name = t[1] }; lt.Add(r); }
                        else r = (LayerTableRecord)lt[t[1]].Obj;
                        if (t.Count > 2) r.Color = Color.FromColorIndex(ColorMethod.ByAci, short.Parse(t[2], CultureInfo.InvariantCulture));
                        db.Clayer = r.ObjectId;
                        break;
                    }
                case "LINE": Add(db, new Line(P(t[1]), P(t[2]))); break;
                case "CIRCLE": Add(db, new Circle(P(t[1]), Vector3d.ZAxis, D(t[2]))); break;
                case "ARC": Add(db, new Arc(P(t[1]), D(t[2]), Rad(t[3]), Rad(t[4]))); break;
                case "POINT": Add(db, new DBPoint(P(t[1]))); break;
                case "CYLINDER": // CYLINDER base radius height: along Z
                    {
                        var s = new Solid3d();
                        s.Extrude((Region)Region.CreateFromCurves(new DBObjectCollection { new Circle(P(t[1]), Vector3d.ZAxis, D(t[2])) })[0], D(t[3]), 0);
                        Add(db, s);
                        break;
                    }
                case "BLOCK": // BLOCK name [base point] ... ENDBLOCK
                    {
                        var btr = new BlockTableRecord { Name = t[1], Origin = t.Count > 2 ? P(t[2]) : Point3d.Origin };
                        Blocks(db).Add(btr);
                        open[db] = btr;
                        break;
                    }
                case "ENDBLOCK": open.Remove(db); break;
                case "ATTDEF": // ATTDEF tag [prompt [default]]
                    Add(db, new AttributeDefinition(Point3d.Origin, t.Count > 3 ? t[3] : "", t[1], t.Count > 2 ? t[2] : t[1], ObjectId.Null));
                    break;
                case "INSERT": // INSERT block point [rotation degrees] [TAG=value ...]
                    {
                        var btr = (BlockTableRecord)Blocks(db)[t[1]].Obj;
                        var r = new BlockReference(P(t[2]), btr.ObjectId);
                        var values = t.Skip(3).Where(x => x.Contains("=")).ToDictionary(x => x.Substring(0, x.IndexOf('=')), x => x.Substring(x.IndexOf('=') + 1), StringComparer.OrdinalIgnoreCase);
                        var rot = t.Skip(3).FirstOrDefault(x => !x.Contains("="));
                        if (rot != null) r.TransformBy(Matrix3d.Rotation(Rad(rot), Vector3d.ZAxis, r.Position));
                        Add(db, r);
                        foreach (var def in btr.entities.OfType<AttributeDefinition>().Where(a => !a.IsErased))
                        {
                            var a = new AttributeReference();
                            a.SetAttributeFromBlock(def, r.BlockTransform);
                            string v;
                            if (values.TryGetValue(def.Tag, out v)) a.TextString = v;
                            r.AttributeCollection.AppendAttribute(a);
                        }
                        break;
                    }
                case "TABLE": // TABLE point rows columns [block per cell, row by row]
                    {
                        var table = new Table { Position = P(t[1]) };
                        int rows = int.Parse(t[2], CultureInfo.InvariantCulture), cols = int.Parse(t[3], CultureInfo.InvariantCulture);
                        table.SetSize(rows, cols);
                        for (int i = 4; i < t.Count && i - 4 < rows * cols; i++)
                            table.SetBlockTableRecordId((i - 4) / cols, (i - 4) % cols, Blocks(db)[t[i]], true);
                        Add(db, table);
                        break;
                    }
                case "LAYOUT": // LAYOUT name: a new paper layout if needed, made current
                    {
                        var dict = (DBDictionary)((DBDictionary)db.NamedObjectsDictionaryId.Obj).GetAt("ACAD_LAYOUT").Obj;
                        if (!dict.Contains(t[1])) db.AddLayout(t[1], "*Paper_Space");
                        db.currentLayout = ((Layout)dict.GetAt(t[1]).Obj).LayoutName;
                        break;
                    }
                case "PAGESETUP": // PAGESETUP device paper: the current layout's page setup
                    {
                        var dict = (DBDictionary)((DBDictionary)db.NamedObjectsDictionaryId.Obj).GetAt("ACAD_LAYOUT").Obj;
                        PlotSettingsValidator.Current.SetPlotConfigurationName((Layout)dict.GetAt(db.currentLayout).Obj, t[1], t.Count > 2 ? t[2] : "");
                        break;
                    }
            }
        }
    }
}
