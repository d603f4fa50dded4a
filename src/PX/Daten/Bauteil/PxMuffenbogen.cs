using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace PX.Daten.Bauteil
{
    /// <summary>
    /// Bogen mit Muffen (BM, BMK).
    /// </summary>
    public class PxMuffenbogen : PXBauteilDatenSatz
    {
        public PxMuffenbogen(string _mkl, string _zeile) : this("BM", _mkl, _zeile) { }
        public PxMuffenbogen(string _kz, string _mkl, string _zeile) : base(_kz, _mkl, _zeile) { }

        public override List<Entity> Draw()
        {
            throw new NotImplementedException("PxMuffenbogen.Draw (issue 8)");
        }
    }
}
