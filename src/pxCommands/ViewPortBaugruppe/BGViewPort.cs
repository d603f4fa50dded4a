/*
 * Creates a viewport in the current layout's block table record that fills the rectangle between
 * two corners and looks along a given direction at a target point; the subclasses only fix that
 * direction. After construction the caller can set the scale on the held Viewport, either directly
 * or fitted to a box size, and can set its layer, then call Close.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace pxCommands.ViewPortBaugruppe
{
    /// <summary>
    /// Ansichtsfenster im aktuellen Layout zwischen zwei Ecken, das aus einer Richtung auf den
    /// Einfügepunkt einer Baugruppe schaut.
    /// </summary>
    public class BGViewPort
    {
        /// <summary>
        /// The created viewport; every later method works on it.
        /// </summary>
        readonly Viewport _vp;

        public BGViewPort(Point3d _target, Vector3d _viewDirection, Point3d _corner1, Point3d _corner2)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The current layout is looked up by name, and its block table record is opened
                // for write to receive the viewport.
                Layout lo = (Layout)tr.GetObject(LayoutManager.Current.GetLayoutId(LayoutManager.Current.CurrentLayout), OpenMode.ForRead);
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(lo.BlockTableRecordId, OpenMode.ForWrite);
                _vp = new Viewport();
                // Center and size come from the corners in either order: (10,20) and (110,80) give
                // center (60,50,0), width 100 and height 60.
                _vp.CenterPoint = new Point3d((_corner1.X + _corner2.X) / 2, (_corner1.Y + _corner2.Y) / 2, 0);
                _vp.Width = Math.Abs(_corner2.X - _corner1.X);
                _vp.Height = Math.Abs(_corner2.Y - _corner1.Y);
                space.AppendEntity(_vp);
                tr.AddNewlyCreatedDBObject(_vp, true);
                _vp.On = true;
                _vp.ViewDirection = _viewDirection;
                _vp.ViewTarget = _target;
                // A view center of (0,0) puts the view target in the middle of the window.
                _vp.ViewCenter = new Point2d(0, 0);
                tr.Commit();
            }
        }

        /// <summary>Maßstab: Papiereinheiten je Modelleinheit.</summary>
        public double Scale { get { return _vp.CustomScale; } }

        public int Number { get { return _vp.Number; } }

        /// <summary>
        /// Maßstab, mit dem ein Quader der Größe dx, dy, dz in dieser Blickrichtung ins Fenster passt.
        /// </summary>
        public void SetScale(double _dx, double _dy, double _dz)
        {
            // The box is centered at the origin. Its eight corners are projected into the plane
            // perpendicular to the view direction, and their X and Y extents are measured there.
            Matrix3d toView = Matrix3d.WorldToPlane(_vp.ViewDirection);
            double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;
            foreach (double x in new[] { -_dx / 2, _dx / 2 })
            {
                foreach (double y in new[] { -_dy / 2, _dy / 2 })
                {
                    foreach (double z in new[] { -_dz / 2, _dz / 2 })
                    {
                        Point3d p = new Point3d(x, y, z).TransformBy(toView);
                        minX = Math.Min(minX, p.X);
                        maxX = Math.Max(maxX, p.X);
                        minY = Math.Min(minY, p.Y);
                        maxY = Math.Max(maxY, p.Y);
                    }
                }
            }
            // Window size is divided by the projected extent, and the smaller axis wins. Looking
            // along Z at a 200×100×50 box in a 100×60 window gives 0.5 and 0.6, so 0.5. A zero
            // extent drops that axis; if both are zero, the scale is 1.
            double scaleX = maxX - minX > 0 ? _vp.Width / (maxX - minX) : double.MaxValue;
            double scaleY = maxY - minY > 0 ? _vp.Height / (maxY - minY) : double.MaxValue;
            SetScale(Math.Min(scaleX, scaleY) == double.MaxValue ? 1 : Math.Min(scaleX, scaleY));
        }

        public void SetScale(double _scale)
        {
            // CustomScale is paper units per model unit: 0.5 draws 1 model unit as 0.5 paper
            // units.
            _vp.CustomScale = _scale;
        }

        /// <summary>Legt das Fenster auf den Layer; ohne Layer (ObjectId.Null) bleibt es, wo es ist.</summary>
        public void SetLayer(ObjectId _layerId)
        {
            if (_layerId != ObjectId.Null)
            {
                // The viewport's layer is set by the name read from the layer record.
                _vp.Layer = ((LayerTableRecord)_layerId.GetObject(OpenMode.ForRead)).Name;
            }
        }

        public void Close()
        {
            _vp.Close();
        }
    }

    /// <summary>Vorderansicht: Blick von vorn (-Y).</summary>
    public class BGViewPort_FrontView : BGViewPort
    {
        /// <summary>
        /// ViewDirection points from the target toward the viewer, so -Y puts the viewer on the
        /// negative Y side.
        /// </summary>
        public BGViewPort_FrontView(Point3d _target, Point3d _corner1, Point3d _corner2) : base(_target, Vector3d.YAxis.Negate(), _corner1, _corner2) { }
    }

    /// <summary>Linke Seitenansicht: Blick von links (-X).</summary>
    public class BGViewPort_LeftView : BGViewPort
    {
        public BGViewPort_LeftView(Point3d _target, Point3d _corner1, Point3d _corner2) : base(_target, Vector3d.XAxis.Negate(), _corner1, _corner2) { }
    }

    /// <summary>Rechte Seitenansicht: Blick von rechts (+X).</summary>
    public class BGViewPort_RightView : BGViewPort
    {
        public BGViewPort_RightView(Point3d _target, Point3d _corner1, Point3d _corner2) : base(_target, Vector3d.XAxis, _corner1, _corner2) { }
    }

    /// <summary>Draufsicht: Blick von oben (+Z).</summary>
    public class BGViewPort_TopView : BGViewPort
    {
        public BGViewPort_TopView(Point3d _target, Point3d _corner1, Point3d _corner2) : base(_target, Vector3d.ZAxis, _corner1, _corner2) { }
    }

    /// <summary>Untersicht: Blick von unten (-Z).</summary>
    public class BGViewPort_BottomView : BGViewPort
    {
        public BGViewPort_BottomView(Point3d _target, Point3d _corner1, Point3d _corner2) : base(_target, Vector3d.ZAxis.Negate(), _corner1, _corner2) { }
    }

    /// <summary>Ansicht aus einer beliebigen Richtung, z. B. isometrisch (1,1,1).</summary>
    public class BGViewPort_NonOrthoView : BGViewPort
    {
        public BGViewPort_NonOrthoView(Point3d _target, Vector3d _viewDirection, Point3d _corner1, Point3d _corner2) : base(_target, _viewDirection, _corner1, _corner2) { }
    }
}
