using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using AcObjectExtensions;

namespace LayerHandling
{
    /// <summary>
    /// Leitungs- und Grundlayer der aktuellen Zeichnung: Suche, Anlage und die Befehle dazu.
    /// </summary>
    public class clLayerManagement : pxCommands.acMain.acMain
    {
        static Database Db { get { return HostApplicationServices.WorkingDatabase; } }

        public static List<clLeitungLayer> GetLayerSettingsFromDrawing(string _dictKey)
        {
            List<clLeitungLayer> layers = new List<clLeitungLayer>();
            foreach (KeyValuePair<string, Xrecord> entry in clLeitungLayersCollection.ReadFromDrawing(_dictKey))
            {
                layers.Add(new clLeitungLayer(Convert.ToInt32(entry.Key), entry.Value));
            }
            layers.Sort(CompareNummer);
            return layers;
        }

        static int CompareNummer(clLeitungLayer _a, clLeitungLayer _b)
        {
            return _a.PXLeitungNummer.CompareTo(_b.PXLeitungNummer);
        }

        public static List<clBasicLayer> GetBasicLayerSettingsFromDrawing(string _dictKey)
        {
            List<clBasicLayer> layers = new List<clBasicLayer>();
            foreach (KeyValuePair<string, Xrecord> entry in clBasicLayersCollection.ReadFromDrawing(_dictKey))
            {
                layers.Add(new clBasicLayer(entry.Key, entry.Value));
            }
            return layers;
        }

        static List<clLeitungLayer> LeitungLayers { get { return GetLayerSettingsFromDrawing(clLeitungLayersCollection.DictKey); } }

        /// <summary>
        /// _nr, wenn die Zeichnung diese Leitungsebene hat, sonst ihre kleinste Nummer; -1, wenn sie keine hat.
        /// </summary>
        public static int GetLeitungLayer(int _nr)
        {
            List<clLeitungLayer> layers = LeitungLayers;
            if (FindLeitungLayer(layers, _nr) != null)
            {
                return _nr;
            }
            return layers.Count > 0 ? layers[0].PXLeitungNummer : -1;
        }

        /// <summary>
        /// Namen der Leitungsebenen der Zeichnung (groß geschrieben bei _upper); hat die Zeichnung noch
        /// keine, die der Einstellungen.
        /// </summary>
        public static List<string> GetLeitungLayerNamen(bool _upper)
        {
            List<string> names = new List<string>();
            foreach (clLeitungLayer l in LeitungLayers)
            {
                names.Add(l.LayerName);
            }
            if (names.Count == 0 && _regObject != null)
            {
                foreach (PipeOptions.pxRegistry.PX_RegLayer l in _regObject.RegLayers)
                {
                    names.Add(l.Name);
                }
            }
            List<string> result = new List<string>();
            foreach (string n in names)
            {
                result.Add(_upper ? n.ToUpper() : n);
            }
            return result;
        }

        static clLeitungLayer FindLeitungLayer(List<clLeitungLayer> _layers, int _nr)
        {
            foreach (clLeitungLayer l in _layers)
            {
                if (l.PXLeitungNummer == _nr)
                {
                    return l;
                }
            }
            return null;
        }

        /// <summary>
        /// Die Leitungsebene _nr der Zeichnung. Fehlt sie, wird sie angelegt und gespeichert: mit _name
        /// (leer: Name aus den Einstellungen), Farbe und Beschreibung aus den Einstellungen.
        /// </summary>
        public static clLeitungLayer cmdGetLayer(int _nr, string _name)
        {
            List<clLeitungLayer> layers = LeitungLayers;
            clLeitungLayer found = FindLeitungLayer(layers, _nr);
            if (found != null)
            {
                return found;
            }
            PipeOptions.pxRegistry.PX_RegLayer reg = null;
            if (_regObject != null)
            {
                foreach (PipeOptions.pxRegistry.PX_RegLayer l in _regObject.RegLayers)
                {
                    if (reg == null && l.Nummer == _nr)
                    {
                        reg = l;
                    }
                }
            }
            if (string.IsNullOrEmpty(_name))
            {
                _name = reg != null ? reg.Name : (_regObject == null ? "" : _regObject.PREFIX) + _nr.ToString("00");
            }
            found = new clLeitungLayer(_nr, _name, reg != null ? reg.Color : System.Drawing.Color.White.ToArgb(), reg != null ? reg.Description : "");
            clLeitungLayersCollection col = new clLeitungLayersCollection();
            col.AddRange(layers);
            col.Add(found);
            col.SaveToDrawing();
            return found;
        }

        /// <summary>
        /// Die Leitungsebene mit diesem AutoCAD-Layernamen; Nummer -1, wenn es keine ist.
        /// </summary>
        public static clLeitungLayer cmdGetLayer(string _layerName)
        {
            clLeitungLayer found = FindByLayerName(LeitungLayers, _layerName);
            if (found != null)
            {
                return found;
            }
            return new clLeitungLayer(-1, _layerName, System.Drawing.Color.White.ToArgb(), "");
        }

        /// <summary>
        /// Der erste Layer mit diesem AutoCAD-Layernamen (ohne Groß-/Kleinschreibung); null, wenn es keinen gibt.
        /// </summary>
        static T FindByLayerName<T>(List<T> _layers, string _layerName) where T : clLayer
        {
            foreach (T l in _layers)
            {
                if (string.Equals(l.LayerName, _layerName, StringComparison.OrdinalIgnoreCase))
                {
                    return l;
                }
            }
            return null;
        }

        /// <summary>
        /// Der Grundlayer mit diesem Anzeige- oder Layernamen. Fehlt er, wird er mit diesem Namen als
        /// Layername und _descr angelegt und gespeichert.
        /// </summary>
        public static clBasicLayer cmdGetBasicLayer(string _name, string _descr)
        {
            List<clBasicLayer> layers = GetBasicLayerSettingsFromDrawing(clBasicLayersCollection.DictKey);
            foreach (clBasicLayer l in layers)
            {
                if (string.Equals(l.Name, _name, StringComparison.OrdinalIgnoreCase))
                {
                    return l;
                }
            }
            clBasicLayer found = FindByLayerName(layers, _name);
            if (found != null)
            {
                return found;
            }
            found = new clBasicLayer(_name, _name, System.Drawing.Color.White.ToArgb());
            found.LayerDescription = _descr;
            clBasicLayersCollection col = new clBasicLayersCollection();
            col.AddRange(layers);
            col.Add(found);
            col.SaveToDrawing();
            return found;
        }

        /// <summary>
        /// Macht die Leitungsebene _nr zum aktuellen Layer und liefert ihren Namen.
        /// </summary>
        public static string cmdGetSetLeitungLay(int _nr)
        {
            clLeitungLayer layer = cmdGetLayer(_nr, "");
            layer.SetToCurrentLayer(Db);
            return layer.LayerName;
        }

        /// <summary>
        /// Befehl pxSetLtgLay: fragt die Nummer der Leitungsebene ab und macht sie zum aktuellen Layer.
        /// </summary>
        public static void cmdGetSetLeitungLay()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptIntegerOptions opt = new PromptIntegerOptions("\nNummer der Leitungsebene");
            opt.AllowNone = true;
            PromptIntegerResult res = ed.GetInteger(opt);
            if (res.Status != PromptStatus.OK)
            {
                return;
            }
            string name = cmdGetSetLeitungLay(res.Value);
            ed.WriteMessage("\nAktueller Layer: " + name);
        }

        /// <summary>
        /// Befehl pxLayerSettings: Dialog mit den Leitungs- und Grundlayern der Zeichnung.
        /// </summary>
        public static void cmdLayerConfig(string _version)
        {
            using (frmLayerConfig dlg = new frmLayerConfig(_version, LeitungLayers, GetBasicLayerSettingsFromDrawing(clBasicLayersCollection.DictKey)))
            {
                if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dlg) != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                clLeitungLayersCollection leitung = dlg.LeitungLayers;
                clBasicLayersCollection basic = dlg.BasicLayers;
                leitung.SaveToDrawing();
                basic.SaveToDrawing();
                List<clLayer> layers = new List<clLayer>(leitung);
                layers.AddRange(basic);
                UpdateLayers(layers);
            }
        }

        /// <summary>
        /// Legt die AutoCAD-Layer an bzw. übernimmt Farbe und Beschreibung in die vorhandenen.
        /// </summary>
        static void UpdateLayers(IEnumerable<clLayer> layers)
        {
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                foreach (clLayer l in layers)
                {
                    l.UpdateLayer(tr, Db.dtAddLayer(tr, l.LayerName));
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Befehl pxLeitungLayerPalette: Palette der Leitungsebenen.
        /// </summary>
        public static void cmdLayerPalette(string _version)
        {
            if (_palette == null)
            {
                _paletteControl = new ucLeitungLayerPalette();
                _palette = new Autodesk.AutoCAD.Windows.PaletteSet("pipeXPRESS " + _version);
                _palette.Add("Leitungen", _paletteControl);
            }
            _paletteControl.Fill(LeitungLayers);
            _palette.Visible = true;
        }

        static Autodesk.AutoCAD.Windows.PaletteSet _palette;
        static ucLeitungLayerPalette _paletteControl;
    }
}
