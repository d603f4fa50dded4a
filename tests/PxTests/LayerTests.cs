/*
 * Exercises the Lisp functions that create pipeline and basic layers, look them up and make them
 * current, together with the settings they store in the drawing. It also covers the command that
 * moves a block's entities onto basic layers, and the transform into a plane. Each test starts
 * from a new drawing and checks Lisp return values, the current layer, or the listing produced by
 * Acad.List.
 */
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using LayerHandling;
using Xunit;

namespace PxTests
{
    public class LayerTests
    {
        static string Current { get { return ((LayerTableRecord)HostApplicationServices.WorkingDatabase.Clayer.GetObject(OpenMode.ForRead)).Name; } }

        [Fact]
        public void SelectLeitungCreatesTheSettingsLayerAndMakesItCurrent()
        {
            Acad.NewDrawing();
            // Acad.Run returns the command-line text, which must show the chosen entry's line
            // followed by the returned number.
            string output = Acad.Run("(pxSelectLeitung 3)");
            Assert.Contains("\n3 - LTG-TWK (Trinkwasser kalt)\n3", output);
            Assert.Equal("LTG-TWK", Current);
            Assert.Contains("\n  LTG-TWK  colour 3  \"Trinkwasser kalt\"  (current)", Acad.List());

            // With no argument, the first pipeline layer is made current and 1 is returned.
            Assert.Equal("1", Acad.Lisp("(pxSelectLeitung)"));
            Assert.Equal("LTG-Vorlauf", Current);
            // A number the settings lack falls back to the lowest pipeline layer.
            Assert.Equal("1", Acad.Lisp("(pxSelectLeitung 9)"));
        }

        [Fact]
        public void LeitungLayersByNumberAndByName()
        {
            Acad.NewDrawing();
            // The layer name comes back as a Lisp string, and a missing layer is created.
            Assert.Equal("\"LTG-Abwasser\"", Acad.Lisp("(pxGetOrCreateLeitungLayer 5)"));
            Assert.Equal("5", Acad.Lisp("(pxGetLeitungLayerByName \"LTG-Abwasser\")"));
            // A name that is not a pipeline layer gives -1.
            Assert.Equal("-1", Acad.Lisp("(pxGetLeitungLayerByName \"keine Leitung\")"));
            // Besides returning the name, pxSetLeitungLayer makes the layer current.
            Assert.Equal("\"LTG-Ruecklauf\"", Acad.Lisp("(pxSetLeitungLayer 2)"));
            Assert.Equal("LTG-Ruecklauf", Current);
            // A number the drawing lacks is created with the standard name.
            Assert.Equal("\"LTG-12\"", Acad.Lisp("(pxGetOrCreateLeitungLayer 12)"));
        }

        [Fact]
        public void LayerSettingsAreKeptInTheDrawing()
        {
            Acad.NewDrawing();
            // The call writes the default settings under both keys that are read below.
            Acad.Lisp("(pxSelectLeitung 1)");
            var leitung = clLayerManagement.GetLayerSettingsFromDrawing("PXLEITUNGLAYERS");
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, leitung.Select(l => l.PXLeitungNummer));
            // Colours are listed in number order, so index 1 is pipeline number 2, with colour 5
            // and the description Heizung Rücklauf.
            Assert.Equal(new[] { 1, 5, 3, 30, 36 }, leitung.Select(l => l.Color));
            Assert.Equal("Heizung Rücklauf", leitung[1].LayerDescription);
            var basic = clLayerManagement.GetBasicLayerSettingsFromDrawing("PXBASICLAYERS");
            Assert.Equal(new[] { "Blöcke", "Mittellinien", "ISO-Linien", "ISO-Kreise", "3D-Geometrie", "Hilfspunkte" }, basic.Select(l => l.Name));
            Assert.Equal("PX-Hilfspunkte", basic[5].LayerName);
        }

        [Fact]
        public void BasicLayersAreCreatedWithTheirColourAndTheLastOneMadeCurrent()
        {
            Acad.NewDrawing();
            // pxGetBasicLayer creates the layer but leaves layer 0 current, while
            // pxGetOrCreateBasicLayer also makes its layer current.
            Assert.Equal("\"PX-ISO-Linien\"", Acad.Lisp("(pxGetBasicLayer \"ISO-Linien\")"));
            Assert.Equal("0", Current);
            Assert.Equal("\"PX-3D-Geometrie\"", Acad.Lisp("(pxGetOrCreateBasicLayer \"3D-Geometrie\")"));
            Assert.Equal("PX-3D-Geometrie", Current);
            Assert.Equal("3", Acad.Lisp("(pxGetBasicLayerColor \"ISO-Kreise\")"));
            Assert.Contains("\n  PX-ISO-Linien  colour 4", Acad.List());
        }

        [Fact]
        public void BlockBauteilSetLayersMovesTheBlocksEntitiesOntoTheBasicLayers()
        {
            // Block BT holds a point and a line on layer 0, a line on _HELPPOINT, then a circle
            // and a solid back on layer 0.
            Acad.NewDrawing("BLOCK BT", "POINT 0,0", "LINE 0,0 10,0", "LAYER _HELPPOINT", "LINE 0,0 0,10", "LAYER 0",
                            "CIRCLE 0,0 5", "CYLINDER 0,0,0 2 10", "ENDBLOCK");
            Acad.Lisp("(pxGetBasicLayer \"ISO-Linien\")");
            // Without a block name nothing is moved, and the point keeps layer 0 and BYLAYER.
            Acad.Lisp("(pxMnuBlockBauteilSetLayers)");
            Assert.Contains("POINT  layer 0  colour BYLAYER", Acad.List());
            Acad.Lisp("(pxMnuBlockBauteilSetLayers \"BT\")");
            string list = Acad.List();
            // With the name given, the point and the _HELPPOINT line go to PX-Hilfspunkte, the
            // other line to PX-ISO-Linien, the circle to PX-ISO-Kreise and the solid to
            // PX-3D-Geometrie. Each gets an explicit colour instead of BYLAYER.
            Assert.Contains("POINT  layer PX-Hilfspunkte  colour 6", list);
            Assert.Contains("LINE  layer PX-ISO-Linien  colour 4  from (0,0,0) to (10,0,0)", list);
            Assert.Contains("LINE  layer PX-Hilfspunkte  colour 6  from (0,0,0) to (0,10,0)", list);
            Assert.Contains("CIRCLE  layer PX-ISO-Kreise  colour 3", list);
            Assert.Contains("3DSOLID  layer PX-3D-Geometrie  colour 8", list);
        }

        [Fact]
        public void TransObjectToWcsMapsIntoThePlaneAndBackWithT()
        {
            Acad.NewDrawing("LINE 1,2,3 4,5,6");
            // The line from (1,2,3) to (4,5,6) has length √(3²+3²+3²) ≈ 5.1962, and the mapped
            // line keeps that length.
            Acad.Lisp("(pxTransObjectToWCS (entlast) '(1 2 3) '(4 5 6))");
            // The line runs from the plane's origin along its normal.
            Assert.Contains("from (0,0,0) to (0,0,5.1962)", Acad.List());
            // A trailing T applies the inverse mapping, which returns the line to its first
            // points.
            Acad.Lisp("(pxTransObjectToWCS (entlast) '(1 2 3) '(4 5 6) T)");
            Assert.Contains("from (1,2,3) to (4,5,6)", Acad.List());
        }
    }
}
