/*
 * Three snap results, for a picked component, a line or a line corner. Each one collects snap
 * points in AddNewSnap and sets IsValid. Later, in ComputeSnapPoints, it chooses BasePoint and a
 * unit Target direction from what AddNewSnap stored. ComputeSnapPoints works on the lines and
 * connections found by the last AddNewSnap, so it must follow a call that set IsValid to true.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcObjectExtensions;

namespace pxCommands.ToolMain
{
    /// <summary>
    /// Fang am Anschluss eines Bauteils. Die Anschlüsse sind die Hilfspunkte im Block; die Hilfslinie,
    /// die an einem Hilfspunkt beginnt, zeigt aus dem Bauteil heraus.
    /// </summary>
    public class SnapPXBauteilResult : Snapresult
    {
        /// <summary>
        /// Connection points in world coordinates, each paired with the unit direction leading out
        /// of the component; rebuilt on every AddNewSnap.
        /// </summary>
        List<KeyValuePair<Point3d, Vector3d>> _Anschluesse = new List<KeyValuePair<Point3d, Vector3d>>();

        /// <summary>Das gefangene Bauteil.</summary>
        public BlockReference Bauteil { get; set; }

        public override void AddNewSnap(ref ObjectSnapContext context, ref ObjectSnapInfo result)
        {
            Bauteil = context.PickedObject as BlockReference;
            // Cleared first, so a pick on something other than a block reference leaves no
            // connections from the previous pick.
            _Anschluesse = new List<KeyValuePair<Point3d, Vector3d>>();
            if (Bauteil != null)
            {
                // Points and lines are read from the block definition, so they stay in block
                // coordinates until they are transformed below.
                BlockTableRecord btr = (BlockTableRecord)Bauteil.BlockTableRecord.GetObject(OpenMode.ForRead);
                List<DBPoint> punkte = new List<DBPoint>();
                List<Line> linien = new List<Line>();
                foreach (ObjectId id in btr)
                {
                    DBObject obj = id.GetObject(OpenMode.ForRead);
                    if (obj is DBPoint)
                    {
                        punkte.Add((DBPoint)obj);
                    }
                    if (obj is Line)
                    {
                        linien.Add((Line)obj);
                    }
                }
                foreach (DBPoint punkt in punkte)
                {
                    Line hilfslinie = null;
                    foreach (Line l in linien)
                    {
                        // Only the first line on the point's layer whose start point matches is
                        // used; a line that merely ends at the point does not count.
                        if (hilfslinie == null && l.Layer == punkt.Layer && _Point.dtIsEqualTo(l.StartPoint, punkt.Position))
                        {
                            hilfslinie = l;
                        }
                    }
                    // A point without such a line is not a connection and gives no snap point.
                    if (hilfslinie == null)
                    {
                        continue;
                    }
                    Point3d p = punkt.Position.TransformBy(Bauteil.BlockTransform);
                    // The direction is the line's Delta in world space, normalized. For example, a
                    // block line from (0,0,0) to (0,5,0) in a reference rotated 90° about Z gives
                    // (-1,0,0).
                    _Anschluesse.Add(new KeyValuePair<Point3d, Vector3d>(p, hilfslinie.Delta.TransformBy(Bauteil.BlockTransform).GetNormal()));
                    result.SnapPoints.Add(p);
                }
            }
            IsValid = _Anschluesse.Count > 0;
        }

        /// <summary>Der Anschluss, der dem Punkt am nächsten liegt; Target zeigt aus dem Bauteil heraus.</summary>
        public override void ComputeSnapPoints(Point3d _ComputedPoint)
        {
            // The nearest connection wins, and on a tie the earlier one stays. With connections at
            // (0,0,0) and (10,0,0) and point (7,0,0), the distances 7 and 3 pick the second. With
            // no connections, BasePoint and Target keep their values.
            double best = double.MaxValue;
            foreach (KeyValuePair<Point3d, Vector3d> a in _Anschluesse)
            {
                if (a.Key.DistanceTo(_ComputedPoint) < best)
                {
                    best = a.Key.DistanceTo(_ComputedPoint);
                    BasePoint = a.Key;
                    Target = a.Value;
                }
            }
        }
    }

    /// <summary>
    /// Fang am Ende einer Linie.
    /// </summary>
    public class SnapPXLineResult : Snapresult
    {
        public Line Line1 { get; set; }
        public ObjectId Line1Id { get; set; }

        public override void AddNewSnap(ref ObjectSnapContext context, ref ObjectSnapInfo result)
        {
            Line1 = context.PickedObject as Line;
            IsValid = Line1 != null;
            if (!IsValid)
            {
                return;
            }
            Line1Id = Line1.ObjectId;
            Line1.Highlight();
            result.SnapPoints.Add(Line1.StartPoint);
            result.SnapPoints.Add(Line1.EndPoint);
        }

        /// <summary>Das Linienende nahe dem Punkt; Target setzt die Linie über dieses Ende hinaus fort.</summary>
        public override void ComputeSnapPoints(Point3d _ComputedPoint)
        {
            // The comparison is strict, so a point equally far from both ends selects the end
            // point.
            bool amStart = Line1.StartPoint.DistanceTo(_ComputedPoint) < Line1.EndPoint.DistanceTo(_ComputedPoint);
            BasePoint = amStart ? Line1.StartPoint : Line1.EndPoint;
            // Target points past the chosen end, away from the line: for (0,0,0)→(4,0,0) and a
            // point near the start it is (-1,0,0).
            Target = (amStart ? Line1.Delta.Negate() : Line1.Delta).GetNormal();
        }
    }

    /// <summary>
    /// Fang an der gemeinsamen Ecke zweier Linien im Modellbereich.
    /// </summary>
    public class SnapPX2LinesResult : Snapresult
    {
        public Line Line1 { get; set; }
        public Line Line2 { get; set; }
        public ObjectId Line1Id { get; set; }
        public ObjectId Line2Id { get; set; }

        /// <summary>Richtungen von der Ecke weg entlang Line1 bzw. Line2.</summary>
        public Vector3d Richtung1 { get { return Weg(Line1); } }
        public Vector3d Richtung2 { get { return Weg(Line2); } }

        /// <summary>
        /// Delta points away from BasePoint when the line starts there; otherwise the line is taken
        /// to end there and Delta is reversed. BasePoint must already be the corner.
        /// </summary>
        Vector3d Weg(Line _line)
        {
            return (_Point.dtIsEqualTo(_line.StartPoint, BasePoint) ? _line.Delta : _line.Delta.Negate()).GetNormal();
        }

        /// <summary>
        /// Gültig, wenn eine andere Linie desselben Bereichs an dem Ende der gefangenen Linie beginnt
        /// oder endet, das dem Fangpunkt am nächsten liegt.
        /// </summary>
        public override void AddNewSnap(ref ObjectSnapContext context, ref ObjectSnapInfo result)
        {
            IsValid = false;
            Line picked = context.PickedObject as Line;
            if (picked == null)
            {
                return;
            }
            // The corner is the end nearer the pick point; on a tie it is the end point.
            Point3d ecke = picked.StartPoint.DistanceTo(context.PickedPoint) < picked.EndPoint.DistanceTo(context.PickedPoint) ? picked.StartPoint : picked.EndPoint;
            // Only the block table record that owns the picked line is searched.
            BlockTableRecord space = (BlockTableRecord)picked.OwnerId.GetObject(OpenMode.ForRead);
            foreach (ObjectId id in space)
            {
                Line other = id.GetObject(OpenMode.ForRead) as Line;
                // This skips non-lines, the picked line itself, lines parallel to it (collinear
                // ones included), and lines that touch the corner with neither end.
                if (other == null || id == picked.ObjectId || other.Delta.IsParallelTo(picked.Delta)
                    || !(_Point.dtIsEqualTo(other.StartPoint, ecke) || _Point.dtIsEqualTo(other.EndPoint, ecke)))
                {
                    continue;
                }
                // The first qualifying line becomes Line2 and the search stops. BasePoint is set
                // before Richtung1 because Weg compares against it.
                Line1 = picked;
                Line2 = other;
                Line1Id = picked.ObjectId;
                Line2Id = id;
                Line1.Highlight();
                Line2.Highlight();
                BasePoint = ecke;
                Target = Richtung1;
                result.SnapPoints.Add(ecke);
                IsValid = true;
                return;
            }
        }

        /// <summary>Die Ecke bleibt der Fangpunkt.</summary>
        public override void ComputeSnapPoints(Point3d _ComputedPoint)
        {
            // Only Target is refreshed; BasePoint stays at the corner whatever the computed point.
            Target = Richtung1;
        }
    }
}
