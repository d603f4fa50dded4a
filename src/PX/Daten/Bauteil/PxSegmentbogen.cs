using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace PX.Daten.Bauteil
{
    /// <summary>
    /// Segmentbogen (BS).
    /// </summary>
    public class PxSegmentbogen : PXBauteilDatenSatz
    {
        public PxSegmentbogen(string _kz, string _mkl, string _zeile) : base(_kz, _mkl, _zeile) { }

        public override List<Entity> Draw()
        {
            throw new NotImplementedException("PxSegmentbogen.Draw (issue 8)");
        }
    }
}
