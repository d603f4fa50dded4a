using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace PX.Daten.Jigs
{
    /// <summary>
    /// Dreht das eingefügte Bauteil um seine Achse am Anschluss (die Z-Achse des Blocks).
    /// </summary>
    public class BlockRefAlignedRotateJig : EntityJig
    {
        /// <summary>
        /// The transform at construction time. Update always rebuilds from it, so the angles of
        /// successive samples replace each other instead of adding up.
        /// </summary>
        readonly Matrix3d _start;
        double _winkel;

        public BlockRefAlignedRotateJig(BlockReference _br) : base(_br)
        {
            _start = _br.BlockTransform;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptAngleOptions opt = new JigPromptAngleOptions("\nDrehung um die Bauteilachse");
            opt.BasePoint = ((BlockReference)Entity).Position;
            opt.UseBasePoint = true;
            opt.UserInputControls = UserInputControls.NullResponseAccepted;
            PromptDoubleResult res = prompts.AcquireAngle(opt);
            // Any status other than OK ends the jig with Cancel.
            if (res.Status != PromptStatus.OK)
            {
                return SamplerStatus.Cancel;
            }
            _winkel = res.Value;
            return SamplerStatus.OK;
        }

        /// <summary>
        /// The rotation is multiplied on the right of _start, so it acts in block space: about the
        /// block's own Z axis through its insertion point, not the world Z axis.
        /// </summary>
        protected override bool Update()
        {
            ((BlockReference)Entity).BlockTransform = _start * Matrix3d.Rotation(_winkel, Vector3d.ZAxis, Point3d.Origin);
            return true;
        }
    }
}
