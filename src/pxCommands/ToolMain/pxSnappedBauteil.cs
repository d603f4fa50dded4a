/*
 * Keeps snap state in static fields. pxAxis is a list of point pairs whose lookup ignores the
 * direction of a pair. The two static classes hold, for component snaps and line snaps
 * respectively, the current result objects, validity flags, a layer name starting at "0", a DNN
 * value, known axes and current snap points.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using AcObjectExtensions;

namespace pxCommands.ToolMain
{
    class pxAxis
    {
        private List<KeyValuePair<Point3d, Point3d>> _Axen;

        public List<KeyValuePair<Point3d, Point3d>> Axen
        {
            get { return _Axen; }
            set { _Axen = value; }
        }

        public pxAxis()
        {
            this._Axen = new List<KeyValuePair<Point3d, Point3d>>();
        }

        public void AddAxe(Point3d _p1, Point3d _p2)
        {
            _Axen.Add(new KeyValuePair<Point3d, Point3d>(_p1, _p2));
        }

        public void Clear()
        {
            _Axen.Clear();
        }

        /// <summary>
        /// Matches a pair in either direction with _Point.dtIsEqualTo and stops at the first hit;
        /// AddAxe adds without checking, so the same pair can be stored twice unless this is
        /// checked first.
        /// </summary>
        public bool ContainsAxe(Point3d _p1, Point3d _p2)
        {
            bool ret = false;

            foreach (KeyValuePair<Point3d, Point3d> kpPoint3d in _Axen)
            {
                if ((_Point.dtIsEqualTo(kpPoint3d.Key, _p1) && _Point.dtIsEqualTo(kpPoint3d.Value, _p2)) || 
                    (_Point.dtIsEqualTo(kpPoint3d.Key, _p2) && _Point.dtIsEqualTo(kpPoint3d.Value, _p1)))
                {
                    ret = true;break;
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Static fields shared by every caller; they keep their values between snaps until something
    /// assigns them.
    /// </summary>
    static class pxSnappedBauteilPoints
    {
        public static SnapPXBauteilResult CurrentSnapBauteilResult = null;

        public static bool IsValid = false;

        public static string LayerName = "0";

        public static double DNN = 0.0;

        public static pxAxis BauteilAxen = new pxAxis();

        public static Point3dCollection CurrentSnapPoints = new Point3dCollection();
    }

    static class pxSnappedLinePoints
    {
        public static SnapPXLineResult CurrentSnapLineResult = null;
        public static SnapPX2LinesResult CurrentSnap2LinesResult = null;

        public static bool OneLineSnap = false;
        public static bool TwoLinesSnap = false;

        public static string LayerName = "0";

        public static double DNN = 0.0;

        public static pxAxis BauteilAxen = new pxAxis();

        public static Point3dCollection CurrentSnapPoints = new Point3dCollection();
    }
}
