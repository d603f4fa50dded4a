using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using pxCommands;

namespace pxCommands.ToolMain
{
    /// <summary>
    /// Basisklasse für alle Snapergebnisse des Positionsaligned-Jigs. Basiert auf die Klasse eines ObjectSnapInfo, jedoch auf einem Typen datei
    /// </summary>
    public abstract class Snapresult
    {

        /// <summary>
        /// gibt an, ob der Snap gültig ist
        /// </summary>
        protected bool _IsValid { get; set; }
        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }

        /// <summary>
        /// Der Snappunkt. Sollte mit ComputeSnapPoints gesetzt worden sein
        /// </summary>
        protected Point3d _BasePoint { get; set; }

        public Point3d BasePoint
        {
            get { return _BasePoint; }
            set { _BasePoint = value; }
        }

        /// <summary>
        /// der Target Vektor, der beim Snap entsteht und für Ausrichtung auf das Bauteil dient
        /// </summary>
        protected Vector3d _Target { get; set; }

        public Vector3d Target
        {
            get { return _Target; }
            set { _Target = value; }
        }

        /// <summary>
        /// Each snap type adds its own snap points to the AutoCAD object snap result.
        /// </summary>
        public abstract void AddNewSnap(ref Autodesk.AutoCAD.DatabaseServices.ObjectSnapContext context, ref Autodesk.AutoCAD.DatabaseServices.ObjectSnapInfo result);

        /// <summary>
        /// Berechnet anhand des berechneten 3D-Mauspunkts die relevanten 3D-Punkte für das Bauteil.
        /// </summary>
        /// <param name="_ComputedPoint"></param>
        public abstract void ComputeSnapPoints(Autodesk.AutoCAD.Geometry.Point3d _ComputedPoint);
    }
}
