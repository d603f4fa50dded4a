using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace pxCommands.ViewPortBaugruppe
{
    /// <summary>
    /// Ansichtsfenster im aktuellen Layout zwischen zwei Ecken, das auf eine Baugruppe schaut.
    /// </summary>
    public class BGViewPort
    {
        public BGViewPort(Point3d _target, Vector3d _viewDirection, Point3d _corner1, Point3d _corner2)
        {
            throw new NotImplementedException("BGViewPort (issue 9)");
        }
        public double Scale { get; private set; }
        public int Number { get; private set; }
        public void SetScale(double _dx, double _dy, double _dz) { throw new NotImplementedException("BGViewPort (issue 9)"); }
        public void SetScale(double _scale) { throw new NotImplementedException("BGViewPort (issue 9)"); }
        public void SetLayer(ObjectId _layerId) { throw new NotImplementedException("BGViewPort (issue 9)"); }
        public void Close() { throw new NotImplementedException("BGViewPort (issue 9)"); }
    }

    public class BGViewPort_FrontView : BGViewPort { public BGViewPort_FrontView(Point3d t, Point3d c1, Point3d c2) : base(t, Vector3d.YAxis.Negate(), c1, c2) { } }
    public class BGViewPort_LeftView : BGViewPort { public BGViewPort_LeftView(Point3d t, Point3d c1, Point3d c2) : base(t, Vector3d.XAxis.Negate(), c1, c2) { } }
    public class BGViewPort_RightView : BGViewPort { public BGViewPort_RightView(Point3d t, Point3d c1, Point3d c2) : base(t, Vector3d.XAxis, c1, c2) { } }
    public class BGViewPort_TopView : BGViewPort { public BGViewPort_TopView(Point3d t, Point3d c1, Point3d c2) : base(t, Vector3d.ZAxis, c1, c2) { } }
    public class BGViewPort_BottomView : BGViewPort { public BGViewPort_BottomView(Point3d t, Point3d c1, Point3d c2) : base(t, Vector3d.ZAxis.Negate(), c1, c2) { } }
    public class BGViewPort_NonOrthoView : BGViewPort { public BGViewPort_NonOrthoView(Point3d t, Vector3d v, Point3d c1, Point3d c2) : base(t, v, c1, c2) { } }
}
