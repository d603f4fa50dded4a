/*
 * Shows and edits layer settings in two ways. frmLayerConfig copies the line layers and base
 * layers into two grids, one per tab. After the dialog closes with OK, the caller reads
 * LeitungLayers and BasicLayers, which rebuild layer objects from whatever the grid rows hold at
 * that moment. ucLeitungLayerPalette lists line layers and, on selection, asks
 * clLayerManagement.cmdGetSetLeitungLay to make that layer current, under a document lock because
 * the palette is modeless.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;

namespace LayerHandling
{
    /// <summary>
    /// Dialog der Layereinstellungen: Leitungs- und Grundlayer der Zeichnung (Nummer bzw. Name, Layer,
    /// Farbindex, Beschreibung), bearbeitbar.
    /// </summary>
    public class frmLayerConfig : Form
    {
        readonly DataGridView _gridLeitung = Grid("Nr.");
        readonly DataGridView _gridBasic = Grid("Name");

        public frmLayerConfig(string _version, List<clLeitungLayer> _leitung, List<clBasicLayer> _basic)
        {
            Text = "pipeXPRESS Layereinstellungen (" + _version + ")";
            Size = new Size(640, 520);
            foreach (clLeitungLayer l in _leitung)
            {
                // The grid holds the colour index already stored in the layer, not an ARGB value.
                _gridLeitung.Rows.Add(l.PXLeitungNummer, l.LayerName, l.Color, l.LayerDescription);
            }
            foreach (clBasicLayer l in _basic)
            {
                _gridBasic.Rows.Add(l.Name, l.LayerName, l.Color, l.LayerDescription);
            }

            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            tabs.TabPages.Add(Page("Leitungen", _gridLeitung));
            tabs.TabPages.Add(Page("Grundlayer", _gridBasic));

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            Button cancel = new Button();
            cancel.Text = "Abbrechen";
            cancel.DialogResult = DialogResult.Cancel;
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 36;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            // With right-to-left flow, Cancel, added first, sits at the right edge and OK to its
            // left.
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;

            // The later-added bottom panel is docked first, so the filling tab control takes only
            // the space above the buttons.
            Controls.Add(tabs);
            Controls.Add(buttons);
        }

        static DataGridView Grid(string firstColumn)
        {
            DataGridView grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            // Without the empty new-row placeholder, every row in Rows is a real layer, and the
            // getters never read a row of null cells.
            grid.AllowUserToAddRows = false;
            grid.Columns.Add("Key", firstColumn);
            grid.Columns.Add("Layer", "Layer");
            grid.Columns.Add("Farbe", "Farbe");
            grid.Columns.Add("Beschreibung", "Beschreibung");
            // The number or name column becomes the dictionary key when saved, so it cannot be
            // edited; only layer name, colour and description change.
            grid.Columns[0].ReadOnly = true;
            return grid;
        }

        static TabPage Page(string text, Control content)
        {
            TabPage page = new TabPage(text);
            page.Controls.Add(content);
            return page;
        }

        static string Cell(DataGridViewRow row, int i)
        {
            return Convert.ToString(row.Cells[i].Value);
        }

        /// <summary>Die Leitungslayer, wie sie im Dialog stehen.</summary>
        public clLeitungLayersCollection LeitungLayers
        {
            get
            {
                clLeitungLayersCollection col = new clLeitungLayersCollection();
                foreach (DataGridViewRow row in _gridLeitung.Rows)
                {
                    // The constructor converts an ARGB value, so it gets 0 here and Color is then
                    // overwritten with the grid's index; number or colour text that is not a whole
                    // number makes Convert.ToInt32 throw.
                    clLeitungLayer l = new clLeitungLayer(Convert.ToInt32(row.Cells[0].Value), Cell(row, 1), 0, Cell(row, 3));
                    l.Color = Convert.ToInt32(row.Cells[2].Value);
                    col.Add(l);
                }
                return col;
            }
        }

        /// <summary>Die Grundlayer, wie sie im Dialog stehen.</summary>
        public clBasicLayersCollection BasicLayers
        {
            get
            {
                clBasicLayersCollection col = new clBasicLayersCollection();
                foreach (DataGridViewRow row in _gridBasic.Rows)
                {
                    // Same pattern as above; the base-layer constructor also sets an empty
                    // description, so the grid's description is assigned afterwards.
                    clBasicLayer l = new clBasicLayer(Cell(row, 0), Cell(row, 1), 0);
                    l.Color = Convert.ToInt32(row.Cells[2].Value);
                    l.LayerDescription = Cell(row, 3);
                    col.Add(l);
                }
                return col;
            }
        }
    }

    /// <summary>
    /// Palette der Leitungsebenen; ein Klick auf eine Ebene macht sie zum aktuellen Layer.
    /// </summary>
    public class ucLeitungLayerPalette : UserControl
    {
        readonly ListBox _list = new ListBox();
        List<clLeitungLayer> _layers = new List<clLeitungLayer>();

        public ucLeitungLayerPalette()
        {
            _list.Dock = DockStyle.Fill;
            _list.SelectedIndexChanged += new EventHandler(_list_SelectedIndexChanged);
            Controls.Add(_list);
        }

        // Die Palette ist ein nicht-modales Fenster: die Zeichnung wird für die Änderung gesperrt.
        void _list_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips index -1, which the list reports when nothing is selected, for example after
            // Fill clears the items.
            if (_list.SelectedIndex >= 0)
            {
                using (DocumentLock docLock = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    // The list position indexes _layers, so the item order and the layer list must
                    // stay in step, as Fill keeps them.
                    clLayerManagement.cmdGetSetLeitungLay(_layers[_list.SelectedIndex].PXLeitungNummer);
                }
            }
        }

        /// <summary>Zeigt die Leitungsebenen der aktuellen Zeichnung.</summary>
        public void Fill(List<clLeitungLayer> _leitung)
        {
            // Keeps the caller's list itself; a later Fill replaces it together with the items.
            _layers = _leitung;
            _list.Items.Clear();
            foreach (clLeitungLayer l in _leitung)
            {
                // Item text looks like "3 - name (description)"; a null description shows as empty
                // parentheses.
                _list.Items.Add(l.PXLeitungNummer + " - " + l.LayerName + " (" + l.LayerDescription + ")");
            }
        }
    }
}
