using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace PX.Daten.Jigs
{
    /// <summary>
    /// Dreht das eingefügte Bauteil um seine Achse.
    /// </summary>
    public class BlockRefAlignedRotateJig : EntityJig
    {
        public BlockRefAlignedRotateJig(BlockReference _br) : base(_br) { }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            throw new NotImplementedException("BlockRefAlignedRotateJig (issue 8)");
        }

        protected override bool Update()
        {
            throw new NotImplementedException("BlockRefAlignedRotateJig (issue 8)");
        }
    }
}
