/*
 * Tests the layer-settings dialog, the layer palette and pxSetLtgLay on new drawings.
 * EditLayerSettings queues a handler that edits one cell in each of the two grids and presses the
 * named button, then runs the command that opens the dialog. The tests then read the settings
 * stored in the drawing and the layer listing, to see whether the edits were kept or dropped.
 */
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using LayerHandling;
using Xunit;

namespace PxTests
{
    public class LayerDialogTests
    {
        /// <summary>
        /// Gives the name of the working database's current layer, read through Clayer.
        /// </summary>
        static string Current { get { return ((LayerTableRecord)HostApplicationServices.WorkingDatabase.Clayer.GetObject(OpenMode.ForRead)).Name; } }

        static void EditLayerSettings(string button, int[] rows = null)
        {
            Acad.OnDialog(form =>
            {
                // For each caption it takes the first DataGridView on that tab: index 0 is the
                // Leitungen grid and index 1 the Grundlayer grid.
                DataGridView[] grids = new[] { "Leitungen", "Grundlayer" }.Select(t => Acad.Find<DataGridView>(Acad.Find<TabPage>(form, p => p.Text == t), g => true)).ToArray();
                if (rows != null)
                {
                    // The row counts are passed out through the caller's array, because the
                    // handler runs inside the dialog and cannot return a value.
                    rows[0] = grids[0].Rows.Count;
                    rows[1] = grids[1].Rows.Count;
                }
                // Row 1 of the pipeline grid is the second pipeline layer, and its cell 2 gets the
                // colour 140. Row 3 of the basic grid gets a new description in cell 3.
                grids[0].Rows[1].Cells[2].Value = "140";
                grids[1].Rows[3].Cells[3].Value = "Kreise der Isometrie";
                Acad.Press(form, button);
            });
            Acad.Run("pxLayerSettings");
        }

        [Fact]
        public void LayerSettingsOkSavesTheEditsAndUpdatesTheLayers()
        {
            Acad.NewDrawing();
            // The call stores the default layer settings in the drawing before the dialog reads
            // them.
            Acad.Lisp("(pxSelectLeitung 2)");
            int[] rows = new int[2];
            EditLayerSettings("OK", rows);
            // Five pipeline rows and six basic rows, matching the stored defaults.
            Assert.Equal(new[] { 5, 6 }, rows);
            Assert.Equal(140, clLayerManagement.GetLayerSettingsFromDrawing("PXLEITUNGLAYERS")[1].Color);
            Assert.Equal("Kreise der Isometrie", clLayerManagement.GetBasicLayerSettingsFromDrawing("PXBASICLAYERS")[3].LayerDescription);
            string list = Acad.List();
            // OK both saves colour 140 in the settings and recolours the existing LTG-Ruecklauf
            // layer.
            Assert.Contains("\n  LTG-Ruecklauf  colour 140  \"Heizung Rücklauf\"", list);
            Assert.Contains("\n  PX-ISO-Kreise  colour 3  \"Kreise der Isometrie\"", list);
        }

        [Fact]
        public void LayerSettingsCancelChangesNothing()
        {
            Acad.NewDrawing();
            Acad.Lisp("(pxSelectLeitung 2)");
            EditLayerSettings("Abbrechen");
            Assert.Equal(5, clLayerManagement.GetLayerSettingsFromDrawing("PXLEITUNGLAYERS")[1].Color);
            Assert.Contains("\n  LTG-Ruecklauf  colour 5  \"Heizung Rücklauf\"", Acad.List());
        }

        [Fact]
        public void PaletteListsThePipelineLayersAndAChoiceMakesOneCurrent()
        {
            Acad.NewDrawing();
            Acad.Lisp("(pxSelectLeitung 1)");
            Acad.Run("pxLeitungLayerPalette");
            // The palette is found among the open forms by its caption and stays open after the
            // command, so the test hides it at the end.
            Form palette = Application.OpenForms.Cast<Form>().Single(f => f.Text == "pipeXPRESS 2014");
            ListBox list = Acad.Find<ListBox>(palette, l => true);
            Assert.Equal("3 - LTG-TWK (Trinkwasser kalt)", list.Items[2]);
            Assert.Equal(5, list.Items.Count);
            // Selecting an entry is enough to make its layer current; index 2 is LTG-TWK.
            list.SelectedIndex = 2;
            Assert.Equal("LTG-TWK", Current);
            palette.Hide();
        }

        [Fact]
        public void SetLtgLayMakesTheAnsweredLayerCurrentAndNothingWithoutAnswer()
        {
            Acad.NewDrawing();
            // The layer number comes from the answered prompt. An empty answer leaves the current
            // layer as it was.
            Acad.Run("pxSetLtgLay", "2");
            Assert.Equal("LTG-Ruecklauf", Current);
            Acad.Run("pxSetLtgLay", "");
            Assert.Equal("LTG-Ruecklauf", Current);
        }
    }
}
