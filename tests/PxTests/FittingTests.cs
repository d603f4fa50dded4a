/*
 * Inserts pipe fittings with the Lisp function px-DrawMuffenBogenDynamic from a catalogue text
 * file and checks the resulting block references both in the listing and in the working database.
 * LastInsert takes the last block reference in model space, Connections maps the points inside its
 * definition through the insert's BlockTransform into world coordinates, and Near compares two
 * points within 1e-6. Draw builds the Lisp call from the catalogue path, the type and the DN, and
 * queues the prompt answers in order. The asserted numbers trace each fitting's leg lengths along
 * the lines it joins.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using PX.Daten.Bauteil;
using Xunit;

namespace PxTests
{
    public class FittingTests
    {
        /// <summary>
        /// A relative path, resolved against the repository root that Acad makes the current
        /// directory.
        /// </summary>
        const string BM = "settings/parts/PXSTD_BM.txt";

        static string Draw(string catalogue, string type, string dn, params string[] answers)
        {
            // dn goes in unquoted, so "100.0" passes a real and "nil" passes Lisp nil, which makes
            // the function ask for the DN.
            return Acad.Run("(px-DrawMuffenBogenDynamic \"" + catalogue + "\" \"" + type + "\" " + dn + ")", answers);
        }

        static BlockReference LastInsert()
        {
            var db = HostApplicationServices.WorkingDatabase;
            var ms = (BlockTableRecord)((BlockTable)db.BlockTableId.GetObject(OpenMode.ForRead))[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead);
            // The last block reference in model space enumeration is taken to be the newest
            // insert.
            return ms.Cast<ObjectId>().Select(id => id.GetObject(OpenMode.ForRead)).OfType<BlockReference>().Last();
        }

        /// <summary>The fitting's connections (its help points) in world coordinates.</summary>
        static Point3d[] Connections(BlockReference br)
        {
            var btr = (BlockTableRecord)br.BlockTableRecord.GetObject(OpenMode.ForRead);
            // The connections come back in the order the points are stored in the definition,
            // which the tests index as [0] and [1].
            return btr.Cast<ObjectId>().Select(id => id.GetObject(OpenMode.ForRead)).OfType<DBPoint>().Select(p => p.Position.TransformBy(br.BlockTransform)).ToArray();
        }

        static void Near(Point3d expected, Point3d actual) { Assert.True(expected.DistanceTo(actual) < 1e-6, expected + " != " + actual); }

        [Fact]
        public void FittingSnapsToTheLineEndAsksTheRotationAndCarriesTheRecordsValues()
        {
            Acad.NewDrawing("LINE 0,0,0 100,0,0");
            Acad.Lisp("(pxSelectLeitung 1)");
            // The answers are the insertion point at the line's end and the rotation of 90.
            string output = Draw(BM, "BM", "100.0", "100,0,0", "90");
            Assert.Contains("Drehung um die Bauteilachse: 90", output);
            string list = Acad.List();
            // The normal (1,0,0) shows that the block's plane faces along the line's direction.
            Assert.Contains("INSERT  layer LTG-Vorlauf  colour BYLAYER  block PXSTD_BM_100 at (100,0,0) rotation 90 normal (1,0,0)", list);
            foreach (string att in new[] { "BENENNUNG=Bogen 90 mit Muffe", "DN1=100", "MKL=PXSTD", "DA1=114.3", "HERSTELLER=Northwind", "BESTELLNR=BM-100", "LAENGE=152.4" })
                Assert.Contains("ATTRIB  layer 0  colour BYLAYER  " + att + "\n", list);
            Assert.Contains("3DSOLID  layer PX-3D-Geometrie  colour 8  2 tube(s)", list);
            // The fitting continues the line: its second connection lies 232.4 further along X.
            Assert.Equal(332.4, Connections(LastInsert()).Max(p => p.X), 6);
            // The bend's arc sweeps the catalogue's 90 degrees and ends there.
            BlockReference br = LastInsert();
            Arc arc = ((BlockTableRecord)br.BlockTableRecord.GetObject(OpenMode.ForRead)).Cast<ObjectId>().Select(id => id.GetObject(OpenMode.ForRead)).OfType<Arc>().Single();
            // The arc's end, mapped into world coordinates, must meet the second connection.
            Near(Connections(br)[1], arc.EndPoint.TransformBy(br.BlockTransform));
        }

        [Fact]
        public void CatalogueColumnsMaySitSeveralBlanksApartAndEndEarly()
        {
            string catalogue = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "PXT_BM.txt");
            // Columns are separated by two blanks, a tab and single blanks, and the row stops
            // before the catalogue's last column.
            System.IO.File.WriteAllText(catalogue, "(\"Bogen 90 mit Muffe\"  80\t80 3.2 88.9 88.9 EN10253 114.3 PN16 Northwind P235GH BM-080 1.4 3.2 114.3)\n");
            Acad.NewDrawing();
            // The answers are DN 80, the insertion point and an empty rotation.
            Assert.DoesNotContain("error", Draw(catalogue, "BM", "nil", "80", "0,0,0", ""));
            string list = Acad.List();
            // FREI1 must exist with an empty value because the row ended before that column.
            foreach (string att in new[] { "DN1=80", "DA1=88.9", "BESTELLNR=BM-080", "FREI1=" })
                Assert.Contains("ATTRIB  layer 0  colour BYLAYER  " + att + "\n", list);
        }

        [Fact]
        public void WithoutDnItAsksAmongTheCataloguesValues()
        {
            Acad.NewDrawing();
            string output = Draw(BM, "BM", "nil", "125", "500,0,0", "");
            // The prompt lists the catalogue's DN values with the first as default.
            Assert.Contains("Nennweite des Bogens mit Muffen? [80/100/125/150] <80>: 125", output);
            // With no line to follow, the fitting lies flat with normal (0,0,1).
            Assert.Contains("block PXSTD_BM_125 at (500,0,0) rotation 0 normal (0,0,1)", Acad.List());
        }

        [Fact]
        public void AtTheCornerOfTwoLinesTheBendFitsBetweenThem()
        {
            Acad.NewDrawing("LINE 1000,0,0 2000,0,0", "LINE 1000,0,0 1000,1000,0");
            // The two lines meet at 1000,0,0, where the fitting is placed.
            Draw(BM, "BM", "100.0", "1000,0,0");
            Point3d[] c = Connections(LastInsert());
            // Each connection sits on one of the lines, as far from the corner as the bend's legs reach.
            Near(new Point3d(1000, 232.4, 0), c[0]);
            // The legs differ: 232.4 along the vertical line and 152.4 along the horizontal one,
            // the same figures as the first fact's 232.4 offset and its LAENGE.
            Near(new Point3d(1152.4, 0, 0), c[1]);
        }

        [Fact]
        public void AtAFittingsFreeEndTheNextJoinsWithTheDnFromItsAttributes()
        {
            Acad.NewDrawing("LINE 0,0,0 100,0,0");
            Draw(BM, "BM", "100.0", "100,0,0", "");
            Point3d free = Connections(LastInsert())[1];
            // DN 125.0 is asked for, but the name asserted next shows that the free end's DN 100
            // is used.
            Draw(BM, "BM", "125.0", free.X + "," + free.Y + "," + free.Z, "");
            BlockReference next = LastInsert();
            Assert.Equal("PXSTD_BM_100", next.Name);
            Near(free, Connections(next)[0]);
            // The new fitting faces along -Y, checked with a dot product near 1.
            Assert.True(next.Normal.DotProduct(new Vector3d(0, -1, 0)) > 1 - 1e-9, next.Normal.ToString());
        }

        [Fact]
        public void AMissingDnACancelOrAnEmptyCatalogueInsertsNothing()
        {
            Acad.NewDrawing("LINE 0,0,0 100,0,0");
            // This OK is for the message shown when DN 90 is asked for, a value the catalogue
            // lacks.
            Acad.OnDialog(form => Acad.Press(form, "OK"));
            Draw(BM, "BM", "90.0", "100,0,0", "");
            // A "*cancel*" answer aborts the point prompt.
            Assert.DoesNotContain("error", Draw(BM, "BM", "100.0", "*cancel*"));
            Assert.DoesNotContain("INSERT", Acad.List());
            Assert.DoesNotContain("error", Draw(BM, "BM", "nil", "*cancel*"));
            string empty = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "PXE_BM.txt");
            System.IO.File.WriteAllText(empty, "");
            // An empty catalogue needs no answers at all.
            Assert.DoesNotContain("error", Draw(empty, "BM", "nil"));
            Assert.DoesNotContain("INSERT", Acad.List());
        }

        [Fact]
        public void BsInsertsASegmentBend()
        {
            Acad.NewDrawing();
            Draw("settings/parts/PXSTD_BS.txt", "BS", "100.0", "0,0,0", "");
            string list = Acad.List();
            Assert.Contains("block PXSTD_BS_100 at (0,0,0)", list);
            Assert.Contains("3DSOLID  layer PX-3D-Geometrie  colour 8  3 tube(s)", list);
            Point3d[] c = Connections(LastInsert());
            // The segment bend's free connection lies at (-250,0,250).
            Near(new Point3d(-250, 0, 250), c[1]);
        }

        [Fact]
        public void IntersectSolidLineGivesEntryAndExitOrNil()
        {
            Acad.NewDrawing();
            Draw(BM, "BM", "100.0", "0,0,0", "");
            string solid = System.Text.RegularExpressions.Regex.Match(Acad.List(), "\n  ([0-9A-F]+)  3DSOLID").Groups[1].Value;
            Acad.Run("LINE -100,0,40 100,0,40");
            string through = "(handent \"" + LastEntity() + "\")";
            // A line at height 40 along X crosses the fitting's solid between x = -64 and 64, and
            // swapping the arguments gives the same pair.
            Assert.Equal("((-64.0 0.0 40.0) . (64.0 0.0 40.0))", Acad.Lisp("(pxGetIntersectSolidLine (handent \"" + solid + "\") " + through + ")"));
            Assert.Equal("((-64.0 0.0 40.0) . (64.0 0.0 40.0))", Acad.Lisp("(pxGetIntersectSolidLine " + through + " (handent \"" + solid + "\"))"));
            Acad.Run("LINE -100,200,40 100,200,40");
            // A line at y = 200 misses the solid.
            Assert.Equal("nil", Acad.Lisp("(pxGetIntersectSolidLine (handent \"" + solid + "\") (handent \"" + LastEntity() + "\"))"));
            // Two lines and no solid also give nil.
            Assert.Equal("nil", Acad.Lisp("(pxGetIntersectSolidLine " + through + " (handent \"" + LastEntity() + "\"))"));
        }

        /// <summary>
        /// entlast prints as "&lt;Entity name: X&gt;", and only X is kept for use with handent.
        /// </summary>
        static string LastEntity() { return Acad.Lisp("(entlast)").Replace("<Entity name: ", "").TrimEnd('>'); }
    }
}
