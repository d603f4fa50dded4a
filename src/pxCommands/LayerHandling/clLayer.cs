using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using AcObjectExtensions;

namespace LayerHandling
{
    /// <summary>
    /// Gemeinsames der PX-Layer: AutoCAD-Layername, Farbindex und Beschreibung.
    /// </summary>
    public abstract class clLayer
    {
        public string LayerName { get; set; }
        /// <summary>AutoCAD-Farbindex (die Einstellungen liefern ARGB, der Konstruktor rechnet um).</summary>
        public int Color { get; set; }
        public string LayerDescription { get; set; }

        /// <summary>
        /// Legt den AutoCAD-Layer mit Farbe und Beschreibung an, wenn es ihn nicht gibt, und macht ihn
        /// bei _SetToCurrent zum aktuellen Layer.
        /// </summary>
        public ObjectId CreateLayer(Database db, bool _SetToCurrent)
        {
            ObjectId id;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                id = db.dtGetLayerTableRecord(tr, LayerName);
                if (id == ObjectId.Null)
                {
                    id = db.dtAddLayer(tr, LayerName);
                    UpdateLayer(tr, id);
                }
                tr.Commit();
            }
            if (_SetToCurrent)
            {
                db.Clayer = id;
            }
            return id;
        }

        /// <summary>
        /// Überträgt Farbe und Beschreibung auf den AutoCAD-Layer.
        /// </summary>
        internal void UpdateLayer(Transaction tr, ObjectId id)
        {
            LayerTableRecord ltr = (LayerTableRecord)tr.GetObject(id, OpenMode.ForWrite);
            ltr.Color = _Color.dtConvertToAcColor(Color);
            ltr.Description = DescriptionOrEmpty;
        }

        /// <summary>Die Beschreibung, leer statt null.</summary>
        string DescriptionOrEmpty
        {
            get
            {
                if (LayerDescription == null)
                {
                    return "";
                }
                return LayerDescription;
            }
        }

        /// <summary>Schlüssel im Dictionary der Zeichnung.</summary>
        internal abstract string Key { get; }

        internal Xrecord ToXrecord()
        {
            return Helper.MakeXRecord(new object[] { LayerName, Color, DescriptionOrEmpty });
        }

        protected clLayer() { }

        /// <summary>
        /// Layername, Farbindex und Beschreibung aus einem Xrecord von ToXrecord.
        /// </summary>
        protected clLayer(Xrecord xrec)
        {
            TypedValue[] data = xrec.Data.AsArray();
            LayerName = (string)data[0].Value;
            Color = System.Convert.ToInt32(data[1].Value);
            LayerDescription = (string)data[2].Value;
        }
    }

    /// <summary>
    /// Leitungsebene (Layer einer Leitung) mit Nummer 0..19.
    /// </summary>
    public class clLeitungLayer : clLayer
    {
        public clLeitungLayer(int _nummer, string _layerName, int _argb, string _description)
        {
            PXLeitungNummer = _nummer;
            LayerName = _layerName;
            Color = pxHelper.PipeHelperClass.GetColorIndexByARGB(_argb);
            LayerDescription = _description;
        }

        internal clLeitungLayer(int _nummer, Xrecord xrec) : base(xrec)
        {
            PXLeitungNummer = _nummer;
        }

        public int PXLeitungNummer { get; set; }

        internal override string Key { get { return PXLeitungNummer.ToString("00"); } }

        public void SetToCurrentLayer(Database db)
        {
            CreateLayer(db, true);
        }
    }

    /// <summary>
    /// Grundlayer (z. B. "ISO-Linien") mit Anzeigenamen und AutoCAD-Layer.
    /// </summary>
    public class clBasicLayer : clLayer
    {
        public clBasicLayer(string _name, string _layerName, int _argb)
        {
            Name = _name;
            LayerName = _layerName;
            Color = pxHelper.PipeHelperClass.GetColorIndexByARGB(_argb);
            LayerDescription = "";
        }

        internal clBasicLayer(string _name, Xrecord xrec) : base(xrec)
        {
            Name = _name;
        }

        /// <summary>Anzeigename, unter dem der Layer gesucht wird.</summary>
        public string Name { get; set; }

        internal override string Key { get { return Name; } }
    }

    /// <summary>
    /// Speichert Layer im benannten Dictionary der Zeichnung (je Layer ein Xrecord) und liest sie zurück.
    /// </summary>
    public abstract class clLayersCollection<T> : List<T> where T : clLayer
    {
        protected abstract string DictionaryKey { get; }

        /// <summary>
        /// Ersetzt den Inhalt des Dictionarys der aktuellen Zeichnung durch diese Layer.
        /// </summary>
        public void SaveToDrawing()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary dict = (DBDictionary)tr.GetObject(db.dtGetOrCreateDictionary(tr, DictionaryKey), OpenMode.ForWrite);
                List<string> keys = new List<string>();
                foreach (DBDictionaryEntry entry in dict)
                {
                    keys.Add(entry.Key);
                }
                foreach (string key in keys)
                {
                    dict.Remove(key);
                }
                foreach (T layer in this)
                {
                    Xrecord xrec = layer.ToXrecord();
                    dict.SetAt(layer.Key, xrec);
                    tr.AddNewlyCreatedDBObject(xrec, true);
                }
                tr.Commit();
            }
        }

        internal static List<KeyValuePair<string, Xrecord>> ReadFromDrawing(string dictionaryKey)
        {
            List<KeyValuePair<string, Xrecord>> result = new List<KeyValuePair<string, Xrecord>>();
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary dict = (DBDictionary)tr.GetObject(db.dtGetOrCreateDictionary(tr, dictionaryKey), OpenMode.ForRead);
                foreach (DBDictionaryEntry entry in dict)
                {
                    result.Add(new KeyValuePair<string, Xrecord>(entry.Key, (Xrecord)tr.GetObject(entry.Value, OpenMode.ForRead)));
                }
                tr.Commit();
            }
            return result;
        }
    }

    public class clLeitungLayersCollection : clLayersCollection<clLeitungLayer>
    {
        public const string DictKey = "PXLEITUNGLAYERS";
        protected override string DictionaryKey { get { return DictKey; } }
    }

    public class clBasicLayersCollection : clLayersCollection<clBasicLayer>
    {
        public const string DictKey = "PXBASICLAYERS";
        protected override string DictionaryKey { get { return DictKey; } }
    }
}
