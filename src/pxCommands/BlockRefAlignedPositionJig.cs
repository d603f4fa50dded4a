using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace pxCommands
{
    /// <summary>
    /// Positioniert das Bauteil und richtet es am gefangenen Anschluss aus.
    /// </summary>
    public class BlockRefAlignedPositionJig : EntityJig
    {
        public BlockRefAlignedPositionJig(BlockReference _br) : base(_br) { }
        public BlockRefAlignedPositionJig(BlockReference _br, PX.Daten.PXBauteilDaten _daten) : base(_br) { }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            throw new NotImplementedException("BlockRefAlignedPositionJig (issue 8)");
        }

        protected override bool Update()
        {
            throw new NotImplementedException("BlockRefAlignedPositionJig (issue 8)");
        }
    }
}
