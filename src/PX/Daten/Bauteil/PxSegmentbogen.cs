using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace PX.Daten.Bauteil
{
    /// <summary>
    /// Segmentbogen (BS). Spalten des Katalogs: DA1 Rohraußendurchmesser, Länge1 Biegeradius (Mitte),
    /// e Winkel in Grad, c Anzahl der Segmente (mindestens 2).
    /// </summary>
    public class PxSegmentbogen : PXBauteilDatenSatz
    {
        public PxSegmentbogen(string _kz, string _mkl, string _zeile) : base(_kz, _mkl, _zeile) { }

        /// <summary>
        /// Gerade Rohrstücke um den Biegeradius (die Endstücke halb so lang, jedes tangential am Kreis),
        /// beginnend im Ursprung entlang +Z, Abknickung nach -X wie beim Muffenbogen.
        /// </summary>
        public override List<Entity> Draw()
        {
            double winkel = e * Math.PI / 180;
            int n = Math.Max(2, (int)c);
            double schritt = winkel / (n - 1);
            double laenge = 2 * Länge1 * Math.Tan(schritt / 2);
            List<Entity> ents = new List<Entity>();
            Point3d p = Point3d.Origin;
            Vector3d richtung = Vector3d.ZAxis;
            Solid3d koerper = null;
            for (int k = 0; k < n; k++)
            {
                richtung = new Vector3d(-Math.Sin(k * schritt), 0, Math.Cos(k * schritt));
                double l = (k == 0 || k == n - 1) ? laenge / 2 : laenge;
                Circle kreis = new Circle(p, richtung, DA1 / 2);
                Solid3d stueck = AcObjectExtensions._Solid3d.dtExtrude(kreis, l);
                if (koerper == null)
                {
                    koerper = stueck;
                }
                else
                {
                    koerper.BooleanOperation(BooleanOperationType.BoolUnite, stueck);
                }
                Line achse = new Line(p, p.Add(richtung.MultiplyBy(l)));
                SetLayerIsoKreise(kreis);
                SetLayerIsoLine(achse);
                ents.Add(kreis);
                ents.Add(achse);
                p = achse.EndPoint;
            }
            SetLayer3DGeometrie(koerper);
            ents.Add(koerper);
            ents.AddRange(BauteilGeometrie.Anschluesse(this, p, richtung, new Point3d(0, 0, Länge1 * Math.Tan(winkel / 2)), DA1 / 2));
            return ents;
        }
    }
}
