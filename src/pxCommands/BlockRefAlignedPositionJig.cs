using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using pxCommands.ToolMain;

namespace pxCommands
{
    /// <summary>
    /// Positioniert das Bauteil am Einfügepunkt und richtet es nach dem Fang aus: am Linienende setzt
    /// es die Linie fort, an der Ecke zweier Linien liegt es zwischen ihnen, am freien Anschluss eines
    /// Bauteils schließt es mit dessen DN an. Ohne Fang steht es achsparallel am Punkt.
    /// </summary>
    public class BlockRefAlignedPositionJig : EntityJig
    {
        readonly PX.Daten.PXBauteilDaten _daten;
        Point3d _punkt;

        public BlockRefAlignedPositionJig(BlockReference _br) : this(_br, null) { }

        public BlockRefAlignedPositionJig(BlockReference _br, PX.Daten.PXBauteilDaten _daten) : base(_br)
        {
            this._daten = _daten;
            // Füllt den Block mit dem Bauteil, das die Filter von InsertJig bestimmen (der Wert zählt nicht).
            if (_daten != null)
            {
                _daten.SetBlockEntsByDN1(0);
            }
        }

        Point3d BasisPunkt { get { return _daten == null ? Point3d.Origin : _daten.BasePoint; } }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions opt = new JigPromptPointOptions("\nEinfügepunkt");
            opt.UserInputControls = UserInputControls.Accept3dCoordinates;
            PromptPointResult res = prompts.AcquirePoint(opt);
            if (res.Status != PromptStatus.OK)
            {
                return SamplerStatus.Cancel;
            }
            _punkt = res.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            BlockReference br = (BlockReference)Entity;
            Snapresult snap = pxBlockRefOsnapInfo.CurrentSnap;
            if (snap == null || !snap.IsValid || _daten == null)
            {
                br.BlockTransform = Matrix3d.Displacement(BasisPunkt.GetVectorTo(_punkt));
                return true;
            }
            snap.ComputeSnapPoints(_punkt);
            SnapPX2LinesResult zweiLinien = snap as SnapPX2LinesResult;
            if (zweiLinien != null)
            {
                // Die Achsen der Schenkel (LineLine_X, LineLine_Y) legen sich auf die Linien.
                Vector3d z = zweiLinien.Richtung1.CrossProduct(zweiLinien.Richtung2).GetNormal();
                br.BlockTransform = Matrix3d.AlignCoordinateSystem(
                    _daten.LineLinePosition, _daten.LineLine_X, _daten.LineLine_Z.CrossProduct(_daten.LineLine_X), _daten.LineLine_Z,
                    zweiLinien.BasePoint, zweiLinien.Richtung1, z.CrossProduct(zweiLinien.Richtung1), z);
                return true;
            }
            SnapPXBauteilResult bauteil = snap as SnapPXBauteilResult;
            if (bauteil != null)
            {
                _daten.SetBlockEntsByDN1(bauteil.Bauteil.AttributeCollection);
            }
            // Anschluss 1 an den Fangpunkt, die Bauteilachse (Block_Z) in Richtung Target.
            Vector3d x = snap.Target.GetPerpendicularVector();
            br.BlockTransform = Matrix3d.AlignCoordinateSystem(_daten.BasePoint, _daten.Block_X, _daten.Block_Y, _daten.Block_Z,
                                                               snap.BasePoint, x, snap.Target.CrossProduct(x), snap.Target);
            return true;
        }
    }
}
