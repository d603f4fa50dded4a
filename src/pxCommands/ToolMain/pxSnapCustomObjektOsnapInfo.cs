/*
 * Provides custom object snap behaviour. pxBlockRefGlyph draws the snap marker as a red circle,
 * and pxBlockRefOsnapInfo offers snap callbacks for block references, lines, curves and polylines.
 * The block and line callbacks share static state: CurrentSnap points at the last result. Before
 * each new check, lines highlighted by a previous line result are unhighlighted and their ids
 * cleared. The result objects are created on first use and reused until ResetOsnapInfo discards
 * them.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;

namespace pxCommands.ToolMain
{
    public class pxBlockRefGlyph : Glyph
    {
        private Point3d pt;

        public override void SetLocation(Point3d point)
        {
            this.pt = point;
        }

        /// <summary>
        /// The radius is the glyph size in pixels converted to drawing units at the point and
        /// enlarged by 1.2; for example, glyph size 5 at 10 pixels per unit gives 5 / 10 × 1.2 =
        /// 0.6.
        /// </summary>
        protected override void SubViewportDraw(ViewportDraw vd)
        {
            // set a linewidth so the point candidate is clearly visible
            int iGlyphSize = CustomObjectSnapMode.GlyphSize;
            Point2d pixelsPerUnit = vd.Viewport.GetNumPixelsInUnitSquare(this.pt);
            double dGlyphRadius = (iGlyphSize / pixelsPerUnit.Y) * 1.2;

            Matrix3d aEyeToWorld = vd.Viewport.EyeToWorldTransform;
            Point3d acPt3dCenter = this.pt.TransformBy(aEyeToWorld);

            // Color and line weight are saved and restored after the circle so later drawing in
            // the viewport keeps its traits; color 1 is red in the AutoCAD color index.
            short iOldColor = vd.SubEntityTraits.Color;
            LineWeight aOldWeight = vd.SubEntityTraits.LineWeight;
            vd.SubEntityTraits.Color = 1;
            vd.SubEntityTraits.LineWeight = LineWeight.LineWeight050;
            vd.Geometry.Circle(acPt3dCenter, dGlyphRadius, vd.Viewport.ViewDirection);
            vd.SubEntityTraits.Color = iOldColor; vd.SubEntityTraits.LineWeight = aOldWeight;
        }
    }
    public class pxBlockRefOsnapInfo
    {
        /// <summary>
        /// Shared by all instances and by both the block and line callbacks; keeps the last result
        /// so its highlighted lines can be released on the next call.
        /// </summary>
        public static Snapresult CurrentSnap;

        private static SnapPXBauteilResult CurrentSnapBauteilResult = null;
        private static SnapPXLineResult CurrentSnapLineResult = null;
        private static SnapPX2LinesResult CurrentSnap2LinesResult = null;

        /// <summary>
        /// Releases any highlighted lines first, then always makes the component result current,
        /// whatever AddNewSnap found.
        /// </summary>
        public void SnapInfoBlockReference(ObjectSnapContext context, ObjectSnapInfo result)
        {
            if (CurrentSnap != null)
            {
                if (CurrentSnap.GetType() == typeof(SnapPXLineResult))
                {
                    ((SnapPXLineResult)CurrentSnap).Line1.Unhighlight();
                    ((SnapPXLineResult)CurrentSnap).Line1Id = ObjectId.Null;
                }
                if (CurrentSnap.GetType() == typeof(SnapPX2LinesResult))
                {
                    ((SnapPX2LinesResult)CurrentSnap).Line1.Unhighlight();
                    ((SnapPX2LinesResult)CurrentSnap).Line2.Unhighlight();
                    ((SnapPX2LinesResult)CurrentSnap).Line1Id = ObjectId.Null;
                    ((SnapPX2LinesResult)CurrentSnap).Line2Id = ObjectId.Null;
                }
            }

            //1.Prüfung Bauteil
            if (CurrentSnapBauteilResult == null)
                CurrentSnapBauteilResult = new SnapPXBauteilResult();

            CurrentSnapBauteilResult.AddNewSnap(ref context, ref result);

            CurrentSnap = CurrentSnapBauteilResult;
        }

        public void SnapInfoLine(ObjectSnapContext context, ObjectSnapInfo result)
        {
            //2.Prüfung Rohrverbindungselemente
            if (CurrentSnap != null)
            {
                if (CurrentSnap.GetType() == typeof(SnapPXLineResult))
                {
                    ((SnapPXLineResult)CurrentSnap).Line1.Unhighlight();
                    ((SnapPXLineResult)CurrentSnap).Line1Id = ObjectId.Null;
                }
                if (CurrentSnap.GetType() == typeof(SnapPX2LinesResult))
                {
                    ((SnapPX2LinesResult)CurrentSnap).Line1.Unhighlight();
                    ((SnapPX2LinesResult)CurrentSnap).Line2.Unhighlight();
                    ((SnapPX2LinesResult)CurrentSnap).Line1Id = ObjectId.Null;
                    ((SnapPX2LinesResult)CurrentSnap).Line2Id = ObjectId.Null;
                }
            }

            // Only entities in model space are checked, compared without regard to case. For any
            // other owner the method returns after releasing highlights, and CurrentSnap keeps its
            // previous result.
            if (context.PickedObject.BlockName.ToUpper() != BlockTableRecord.ModelSpace.ToUpper())
                return;

            if (CurrentSnap2LinesResult == null)
                CurrentSnap2LinesResult = new SnapPX2LinesResult();

            if (CurrentSnapLineResult == null)
                CurrentSnapLineResult = new SnapPXLineResult();

            // Both results are updated on every call; the two-line result wins when it is valid.
            CurrentSnap2LinesResult.AddNewSnap(ref context, ref result);
            CurrentSnapLineResult.AddNewSnap(ref context, ref result);

            if (CurrentSnap2LinesResult.IsValid)
                CurrentSnap = CurrentSnap2LinesResult;
            else
                CurrentSnap = CurrentSnapLineResult;
        }

        public void SnapInfoCurve(ObjectSnapContext context, ObjectSnapInfo result)
        {
            Curve cu = context.PickedObject as Curve;
            if (cu == null)
                return;

            // Snap points sit at a quarter and three quarters of the parameter range; for example,
            // StartParam 0 and EndParam 4 give parameters 1 and 3.
            double param0 = cu.StartParam;
            double param1 = cu.EndParam;

            double param = param0 + (param1 - param0) * 0.25;
            Point3d p = cu.StartPoint;
            // A quarter parameter of exactly 0 takes the start point directly.
            if (param != 0)
                p = cu.GetPointAtParameter(param);
            result.SnapPoints.Add(p);

            param = param0 + (param1 - param0) * 0.75;
            // If the three-quarter point cannot be evaluated, it is left out.
            try
            {
                p = cu.GetPointAtParameter(param);
                result.SnapPoints.Add(p);
            }
            catch { }

            // Closed curves also offer their start point.
            if (cu.Closed)
            {
                p = cu.StartPoint;
                result.SnapPoints.Add(p);
            }
        }

        public void SnapInfoPolyline(ObjectSnapContext context, ObjectSnapInfo result)
        {
            Polyline pl = context.PickedObject as Polyline;
            if (pl == null)
                return;

            double param0 = pl.StartParam;
            double param1 = pl.EndParam;

            double prevParam = param0;

            // Polyline parameters step by 1 per segment, so each segment gets points at its
            // quarter and three-quarter parameter; EndParam 3 yields 0.25, 0.75, 1.25, 1.75, 2.25
            // and 2.75. A fractional remainder of EndParam gets no points.
            for (double p = prevParam + 1; p <= param1; p += 1)
            {
                double param = prevParam + (p - prevParam) * 0.25;
                Point3d pt = pl.GetPointAtParameter(param);
                result.SnapPoints.Add(pt);

                param = prevParam + (p - prevParam) * 0.75;
                pt = pl.GetPointAtParameter(param);
                result.SnapPoints.Add(pt);

                prevParam = p;
            }
        }

        /// <summary>
        /// Drops all cached results so the next callback creates new ones.
        /// </summary>
        public static void ResetOsnapInfo()
        {
            CurrentSnapBauteilResult = null;
            CurrentSnapLineResult = null;
            CurrentSnap2LinesResult = null;
            CurrentSnap = null;
        }
    }
}
