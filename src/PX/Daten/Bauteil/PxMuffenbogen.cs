using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace PX.Daten.Bauteil
{
    /// <summary>
    /// Bogen mit Muffe (BM, BMK). Spalten des Katalogs: DA1 Rohraußendurchmesser, d3 Muffenaußendurchmesser,
    /// c Muffenlänge, Länge1 Biegeradius (Mitte), e Winkel in Grad.
    /// </summary>
    public class PxMuffenbogen : PXBauteilDatenSatz
    {
        public PxMuffenbogen(string _mkl, string _zeile) : this("BM", _mkl, _zeile) { }
        public PxMuffenbogen(string _kz, string _mkl, string _zeile) : base(_kz, _mkl, _zeile) { }

        /// <summary>
        /// Die Muffe steht im Ursprung entlang +Z, der Bogen schließt an ihrem Ende an und biegt nach -X
        /// ab (Tool.GetPxObjects).
        /// </summary>
        public override List<Entity> Draw()
        {
            double winkel = e * Math.PI / 180;
            List<Entity> ents = pxCommands.Tool.GetPxObjects(DA1, Länge1, d3, c, e);
            foreach (Entity ent in ents)
            {
                if (ent is Circle)
                {
                    SetLayerIsoKreise((Circle)ent);
                }
                else if (ent is Solid3d)
                {
                    SetLayer3DGeometrie((Solid3d)ent);
                }
                else
                {
                    SetBasicLayer(ent, ISOLinien);
                }
            }
            Point3d ende = new Point3d(Länge1 * (Math.Cos(winkel) - 1), 0, c + Länge1 * Math.Sin(winkel));
            Vector3d richtungEnde = new Vector3d(-Math.Sin(winkel), 0, Math.Cos(winkel));
            Point3d tangentenSchnitt = new Point3d(0, 0, c + Länge1 * Math.Tan(winkel / 2));
            ents.AddRange(BauteilGeometrie.Anschluesse(this, ende, richtungEnde, tangentenSchnitt, DA1 / 2));
            return ents;
        }
    }

    /// <summary>
    /// Gemeinsame Geometrie der Bögen: Anschlüsse und Ausrichtung. Anschluss 1 liegt im Ursprung des
    /// Blocks, das Bauteil beginnt dort entlang +Z.
    /// </summary>
    static class BauteilGeometrie
    {
        /// <summary>
        /// Setzt Basispunkt und Richtungen des Datensatzes und liefert für jeden Anschluss einen
        /// Hilfspunkt mit einer Hilfslinie nach außen (Länge _hilfsLaenge).
        /// BasePoint/Block_*: Anschluss 1, Block_Z zeigt ins Bauteil; Line_*: Anschluss 2, Line_Z zeigt
        /// aus dem Bauteil; LineLinePosition/LineLine_*: Schnitt der Achsen beider Schenkel, LineLine_X
        /// zum Anschluss 1, LineLine_Y zum Anschluss 2.
        /// </summary>
        internal static List<Entity> Anschluesse(PXBauteilDatenSatz _satz, Point3d _ende, Vector3d _richtungEnde, Point3d _tangentenSchnitt, double _hilfsLaenge)
        {
            _satz.BasePoint = Point3d.Origin;
            _satz.Block_X = Vector3d.XAxis;
            _satz.Block_Y = Vector3d.YAxis;
            _satz.Block_Z = Vector3d.ZAxis;
            _satz.Line_Z = _richtungEnde;
            _satz.Line_X = _richtungEnde.GetPerpendicularVector();
            _satz.Line_Y = _satz.Line_Z.CrossProduct(_satz.Line_X);
            _satz.LineLinePosition = _tangentenSchnitt;
            _satz.LineLine_X = Vector3d.ZAxis.Negate();
            _satz.LineLine_Y = _richtungEnde;
            _satz.LineLine_Z = _satz.LineLine_X.CrossProduct(_satz.LineLine_Y).GetNormal();

            List<Entity> ents = new List<Entity>();
            foreach (KeyValuePair<Point3d, Vector3d> a in new[] { new KeyValuePair<Point3d, Vector3d>(Point3d.Origin, Vector3d.ZAxis.Negate()),
                                                                   new KeyValuePair<Point3d, Vector3d>(_ende, _richtungEnde) })
            {
                DBPoint punkt = new DBPoint(a.Key);
                _satz.SetLayerHilfspunkt(punkt);
                Line linie = new Line(a.Key, a.Key.Add(a.Value.MultiplyBy(_hilfsLaenge)));
                _satz.SetBasicLayer(linie, _satz.Hilfspunkte);
                ents.Add(punkt);
                ents.Add(linie);
            }
            return ents;
        }
    }
}
