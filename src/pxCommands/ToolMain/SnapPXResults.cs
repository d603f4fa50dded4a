using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace pxCommands.ToolMain
{
    /// <summary>
    /// Fang am Anschluss eines Bauteils.
    /// </summary>
    public class SnapPXBauteilResult : Snapresult
    {
        public override void AddNewSnap(ref ObjectSnapContext context, ref ObjectSnapInfo result)
        {
            throw new NotImplementedException("SnapPXBauteilResult (issue 8)");
        }

        public override void ComputeSnapPoints(Point3d _ComputedPoint)
        {
            throw new NotImplementedException("SnapPXBauteilResult (issue 8)");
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
            throw new NotImplementedException("SnapPXLineResult (issue 8)");
        }

        public override void ComputeSnapPoints(Point3d _ComputedPoint)
        {
            throw new NotImplementedException("SnapPXLineResult (issue 8)");
        }
    }

    /// <summary>
    /// Fang an der gemeinsamen Ecke zweier Linien.
    /// </summary>
    public class SnapPX2LinesResult : Snapresult
    {
        public Line Line1 { get; set; }
        public Line Line2 { get; set; }
        public ObjectId Line1Id { get; set; }
        public ObjectId Line2Id { get; set; }

        public override void AddNewSnap(ref ObjectSnapContext context, ref ObjectSnapInfo result)
        {
            throw new NotImplementedException("SnapPX2LinesResult (issue 8)");
        }

        public override void ComputeSnapPoints(Point3d _ComputedPoint)
        {
            throw new NotImplementedException("SnapPX2LinesResult (issue 8)");
        }
    }
}
