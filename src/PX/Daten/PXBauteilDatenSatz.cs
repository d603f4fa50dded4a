/*
 * Holds the data of one pipe component, fills it from one line of a component file, and derives
 * the block name and block attribute values from it by reflection over property attributes. The
 * constructor takes the short code and the MKL as arguments. It then splits the rest of the line
 * on tabs and spaces, rejoins quoted runs, and assigns the columns in a fixed order to properties,
 * parsing numbers where the property is a double. GetBlockName joins the BlockName-marked
 * properties in position order. GetAttributValues pairs each UseForAttribut-marked property with a
 * name from mInitialize._regObject. The layer helpers put entities on the stored layers, or on
 * layer "0" when none is set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;

using AcObjectExtensions;

using pxCommands.ToolMain;

using LayerHandling;

namespace PX.Daten
{
    /// <summary>
    /// Basisklasse für den Datensatz eines Bauteils.
    /// Dieser Datensatz muss drei Anforderungen erfüllen:
    /// 1. Die Werte des Datensatzes müssen in einem Block abgelegt werden, so dass die 
    /// Datensätze bei einem Aktualisieren der Zeichnung nicht verloren gehen.
    /// 2. Die Werte des Datensatzes sind Bestandteil der Stueckliste.
    /// 3. Die Werte des Datensatzes sind Bestandteil des Rohrleitungsbauplans.
    /// 
    /// Zu Bestimmung des Blocknames können Eigenschaften mit dem Attribut BlockNameAttribute() verwendet werden. Die Reihenfolge der Eigenschaften
    /// wird mit BlockNameAttribute(int x) geregelt. 
    /// </summary>
    public abstract class PXBauteilDatenSatz : pxCommands.acMain.acMain
    {
        //Bezeichner für die Eigenschaft Kurzzeichen im Attribut des BPK
        [BlockName(1)]
        [LispParameterPosition(1)]
        public string Kurzzeichen { get; set; }

        //Bezeichner für die Eigenschaft MKL im Attribut des BPK
        [BlockName(0)]
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.AttributPos)]
        public string MKL { get; set; }

        //Texten, Symbolen, Abkürzungen, Symbolkennzeichen - Benennung
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.Benennung)]
        public string Benennung { get; set; }

        //Nennweite a
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.AttributDN1)]
        [LispParameterPosition(2)]
        [Filter(0, "\nNennweite des Bogens mit Muffen?", true)]
        [BlockName(2)]
        public double DN1 { get; set; }

        //Nennweite e
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.AttributDN2)]
        public double DN2 { get; set; }

        //Wanddicke a
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.Attributs1)]
        public double s1 { get; set; }

        //Außendurchmesser a
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.AttributDA1)]
        public double DA1 { get; set; }

        //Außendurchmesser e
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.AttributDA2)]
        public double DA2 { get; set; }

        //Werkstoffnorm
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.Norm)]
        public string Norm { get; set; }

        //Mass Länge1
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.AttributLänge1)]
        public double Länge1 { get; set; }

        //Druckstufen
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.AttributPN)]
        public string PN { get; set; }

        //Firmenzeichen
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.AttributHersteller)]
        public string Hersteller { get; set; }

        //Werkstoffkurzname
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.AttributWerkStoff)]
        public string Werkstoff { get; set; }

        //Bestellnummer
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.AttributBestellNr)]
        public string BestellNr { get; set; }

        //Gewicht
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.AttributGewicht)]
        public double Gewicht { get; set; }

        //Wanddicke e
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.Attributs2)]
        public double s2 { get; set; }

        //Länge2
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.AttributLänge2)]
        public double Länge2 { get; set; }

        //Freie Eigenschaften
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.AttributFrei1)]
        public string Frei1 { get; set; }
        /// <summary>
        /// These properties carry no attributes, so GetBlockName and GetAttributValues ignore them.
        /// The constructor fills c, d3 and e from columns 16 to 18, while Frei2 to Frei9 are never
        /// set here and stay null.
        /// </summary>
        public double c { get; set; }
        public double d3 { get; set; }
        public double e { get; set; }
        public string Frei2 { get; set; }
        public string Frei3 { get; set; }
        public string Frei4 { get; set; }
        public string Frei5 { get; set; }
        public string Frei6 { get; set; }
        public string Frei7 { get; set; }
        public string Frei8 { get; set; }
        public string Frei9 { get; set; }

        /// <summary>
        /// Bestimmt, ob der Datensatz mit gültigen Werten gefüllt wurde.
        /// Der Wert wird genutzt zum Löschen der Bauteile, mit fehlerhaften Werten.
        /// </summary>
        bool _IsValid;
        /// <summary>
        /// False by default, and stays false when the trimmed line is empty because the constructor
        /// returns early. Otherwise the constructor sets it true before assigning columns and back
        /// to false only when a column cannot be mapped to a property.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return _IsValid;
            }

            set
            {
                _IsValid = value;
            }
        }

        //Vektorenrichtung des bestimmenden Linien
        [Vector(Vector.VectorFor.LineLine_X)]
        public Vector3d LineLine_X { get; set; }
        [Vector(Vector.VectorFor.LineLine_Y)]
        public Vector3d LineLine_Y { get; set; }
        [Vector(Vector.VectorFor.LineLine_Z)]
        public Vector3d LineLine_Z { get; set; }

        //Vektorenrichtung des Bauteils
        [Vector(Vector.VectorFor.Line_X)]
        public Vector3d Line_X { get; set; }
        [Vector(Vector.VectorFor.Line_Y)]
        public Vector3d Line_Y { get; set; }
        [Vector(Vector.VectorFor.Line_Z)]
        public Vector3d Line_Z { get; set; }

        //Vektorenrichtung des Blocks
        [Vector(Vector.VectorFor.Block_X)]
        public Vector3d Block_X { get; set; }
        [Vector(Vector.VectorFor.Block_Y)]
        public Vector3d Block_Y { get; set; }
        [Vector(Vector.VectorFor.Block_Z)]
        public Vector3d Block_Z { get; set; }

        //Position des Bauteils im koordinatensystem der bestimmenden Linien
        [Position(Position.PositionFor.LineLinePosition)]
        public Point3d LineLinePosition { get; set; }

        //Position der Basispunktes
        [Position(Position.PositionFor.BasePoint)]
        public Point3d BasePoint { get; set; }

        //Layer
        clBasicLayer _ISOLinien;
        /// <summary>
        /// The four layer properties start null until assigned; with a null layer, SetBasicLayer
        /// puts the entity on layer "0" and leaves its color alone.
        /// </summary>
        public clBasicLayer ISOLinien
        {
            get
            {
                return _ISOLinien;
            }

            set
            {
                _ISOLinien = value;
            }
        }
        clBasicLayer _Hilfspunkte;
        public clBasicLayer Hilfspunkte
        {
            get
            {
                return _Hilfspunkte;
            }
            set
            {
                _Hilfspunkte = value;
            }
        }
        clBasicLayer _3DGeometrie;
        public clBasicLayer Geometrie3D
        {
            get
            {
                return this._3DGeometrie;
            }
            set
            {
                _3DGeometrie = value;
            }
        }
        clBasicLayer _ISOKreise;
        public clBasicLayer ISOKreise
        {
            get
            {
                return this._ISOKreise;
            }
            set
            {
                _ISOKreise = value;
            }
        }

        /// <summary>
        /// Initialisiert einen Datensatz
        /// </summary>
        /// <param name="_kz">Übergabeparameter Kurzzeichen</param>
        /// <param name="_mkl">Übergabeparameter MKL</param>
        /// <param name="_zeile">Übergabeparameter aus PXDaten PXBauteiledatei</param>
        public PXBauteilDatenSatz(string _kz, string _mkl, string _zeile)
        {
            //Dem neuen Datensatz wird der Kürzel und die Bedeutung der Mechanik übergeben.
            this.Kurzzeichen = _kz;
            // Short code and MKL come from the arguments, not from the line, so the first column
            // of the line is Benennung.
            this.MKL = _mkl;

            //Der String wird von den Undefinierten Zeichen `()' bereingt
            _zeile = _zeile.Trim('(', ')', ' ', '\'');

            //Wenn der String leer ist, dann wird die Prozedur beendet.
            if (_zeile.Length == 0)
                return;

            char[] trimChars = { '"' };
            // Tabs and spaces both separate columns, and RemoveEmptyEntries drops runs of
            // separators, so repeated spaces inside a quoted text shrink to one space when it is
            // rejoined.
            string[] sepChars = { "\t" , " " };

            // Maps column index to property name; this order fixes the column layout of a line.
            // Example: "\"Bogen 90\" 100 0 4" sets Benennung to "Bogen 90", DN1 to 100, DN2 to 0
            // and s1 to 4.
            Dictionary<int, string> daten = new Dictionary<int, string>();

            daten.Add(0, "Benennung");
            daten.Add(1, "DN1");
            daten.Add(2, "DN2");
            daten.Add(3, "s1");
            daten.Add(4, "DA1");
            daten.Add(5, "DA2");
            daten.Add(6, "Norm");

            daten.Add(7, "Länge1");
            daten.Add(8, "PN");

            daten.Add(9, "Hersteller");
            daten.Add(10, "Werkstoff");
            daten.Add(11, "BestellNr");

            daten.Add(12, "Gewicht");
            daten.Add(13, "s2");
            daten.Add(14, "Länge2");

            //Die freien Spalten werden momentan für Strings vorgesehen.            
            daten.Add(15, "Frei1");
            // Columns 16 to 18 go to c, d3 and e, so Frei2 to Frei9 have no column index.
            daten.Add(16, "c");
            daten.Add(17, "d3");
            daten.Add(18, "e");

            // Index into daten, advanced once per entry whether or not the assignment worked, so
            // one bad column does not shift the following ones.
            int currentpos = 0;

            //Die Spalten werden in Array `InfoArray' abgelegt.
            string[] InfoArray = _zeile.Split(sepChars, StringSplitOptions.RemoveEmptyEntries);


            List<string> result = new List<string>();

            bool started = false;
            string token = "";

            // A piece that opens a quote without closing it starts token, and following pieces are
            // appended with one space until a piece ending in a quote closes it. A self-contained
            // quoted piece is added without quotes, and anything else is added as is. A run whose
            // closing quote never comes is not added to result.
            foreach (string item in InfoArray)
            { 
                if (item.StartsWith("\"") && !item.EndsWith("\""))
                {
                    token = item;
                    started = true;
                }
                else
                    if (item.StartsWith("\"") && item.EndsWith("\""))
                    {
                        // A lone quote character both starts and ends with a quote, so it lands
                        // here and adds an empty string.
                        result.Add(item.Trim(trimChars));
                    }
                    else
                        if (started && !item.EndsWith("\""))
                        {
                            token = token + " " + item;
                        }
                        else
                            if (started && item.EndsWith("\""))
                            {
                                token = token + " " + item;
                                started = false;
                                // Trim removes quotes only at both ends of the joined token;
                                // quotes inside it stay.
                                result.Add(token.Trim(trimChars)); token = "";
                            }
                            else
                            {
                                result.Add(item);
                            }
            }

            //Die Strings werden in Zahlen umgewandelt, wo möglich.
            _IsValid = true;
            // With more than 19 entries, daten has no key for the index, so the lookup throws and
            // IsValid turns false. With fewer entries, the remaining properties keep their
            // defaults.
            foreach (string block in result)
            {
                try
                {
                    
                    // Looks the property up on this base type, so only properties declared here
                    // are assigned, even on a derived instance.
                    PropertyInfo prop = typeof(PXBauteilDatenSatz).GetProperty(daten[currentpos]);
                    object value = null;
                    if (prop.PropertyType == typeof(string))
                    {
                        value = block;
                    }
                    if (prop.PropertyType == typeof(double))
                    {
                        try
                        {
                            value = Convert.ToDouble(block);
                        }
                        catch
                        {
                            value = 0.0;
                        }
                    }
                    try
                    {
                        // Exceptions from SetValue are swallowed, so they leave IsValid unchanged
                        // as well.
                        prop.SetValue(this,value,null);
                    }
                    catch { }                    
                }
                catch
                {
                    _IsValid = false;
                }
                currentpos++;
            }
        }

        /// <summary>
        /// Each derived component returns the entities that make up its drawing.
        /// </summary>
        public abstract List<Entity> Draw();

        /// <summary>
        /// Bestimmt den Blocknamen aufgrund der Eigenschaften und der Sortierung.
        /// </summary>
        /// <returns>Block-Name</returns>
        public string GetBlockName()
        {
            string result = "";

            // Keyed by BlockName position; two properties with the same position make Add throw
            // ArgumentException.
            Dictionary<int, PropertyInfo> properties = new Dictionary<int,PropertyInfo>();
            foreach (PropertyInfo propertyinfo in this.GetType().GetProperties())
            {
                object[] objs= propertyinfo.GetCustomAttributes(true);
                if (objs.Length > 0)
                {
                    foreach (Object obj in objs)
                    {
                        // Exact type comparison, so attributes derived from BlockNameAttribute are
                        // not counted.
                        if (obj.GetType() == typeof(BlockNameAttribute))
                        {

                            int x = ((BlockNameAttribute)obj).Position;
                            properties.Add(x, propertyinfo);
                        } 
                    }
                }
            }

            {
                int i =0;

                // Walks positions upward from 0 and removes each one it finds, so gaps in the
                // numbering are skipped. The loop ends only once every stored position has been
                // reached, which needs all positions to be non-negative.
                while (properties.Count>0)
                {
                    if (properties.ContainsKey(i)) {
                        PropertyInfo _pi = properties[i];
                        object _value = _pi.GetValue(this,null);
                        // A null value, such as an unset string, adds nothing, but its position is
                        // still removed. Example with MKL "A", Kurzzeichen "B" and DN1 100: result
                        // grows to "_A_B_100".
                        if (_value != null)
                        {
                            result = result + "_" + _value.ToString();
                        } properties.Remove(i);
                    }
                    i++;
                }
                // Drops the leading underscore, giving "A_B_100". If nothing was appended, result
                // is empty and Substring(1) throws ArgumentOutOfRangeException.
                return result.Substring(1);
            }
        }

        /// <summary>
        /// Liefert den Attributnamen für das UseFor-Attribut.
        /// </summary>
        /// <param name="_UseForAttribute">Attribut</param>
        /// <returns>AttributName</returns>
        public string GetAttributName(UseForAttributAttribute _UseForAttribute)
        {
            // The name lookup is handed to mInitialize._regObject; GetAttributValues treats a null
            // answer as no attribute for that property.
            return (mInitialize._regObject.GetAttributNameValue(_UseForAttribute));
        }

        /// <summary>
        /// Liefert ein Dictionary mit den Eigenschaften für die Block-Attribute
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetAttributValues()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            // Scans the properties of the runtime type, so derived classes can add their own
            // UseForAttribut properties.
            foreach (PropertyInfo propertyinfo in this.GetType().GetProperties())
            {
                object[] objs = propertyinfo.GetCustomAttributes(true);
                if (objs.Length > 0)
                {
                    foreach (Object obj in objs)
                    {
                        if (obj.GetType() == typeof(UseForAttributAttribute))
                        {
                            string key = GetAttributName( (UseForAttributAttribute) obj);
                            // Null names are skipped. For a duplicate name only the first property
                            // returned by reflection is kept, and reflection gives no fixed order.
                            // Convert.ToString turns a null string into an empty one and formats
                            // doubles with the current culture.
                            if ( key != null)
                                if (!result.ContainsKey((key)))
                                    result.Add(key, Convert.ToString(propertyinfo.GetValue(this, null)));
                        }
                    }
                }
            }

            return (result);
        }

        /// <summary>
        /// The four helpers route one entity type each to its layer property through SetBasicLayer.
        /// </summary>
        public void SetLayerHilfspunkt(DBPoint _dbp)
        {
            SetBasicLayer(_dbp, this.Hilfspunkte);
        }
        public void SetLayerIsoKreise(Circle _Circle)
        {
            SetBasicLayer(_Circle, this.ISOKreise);
        }
        public void SetLayerIsoLine(Line _line)
        {
            SetBasicLayer(_line, this.ISOLinien);
        }
        public void SetLayer3DGeometrie(Solid3d _Solid)
        {
            SetBasicLayer(_Solid, this.Geometrie3D);
        }
        public void SetBasicLayer(Entity _ent,clBasicLayer _bl)
        {
            // Without a layer the entity goes to the standard layer "0" and keeps its color;
            // otherwise both the layer name and the converted layer color are applied.
            if (_bl == null)
                _ent.Layer = "0";
            else
            {
            _ent.Layer = _bl.LayerName;
             _ent.Color = _Color.dtConvertToAcColor(_bl.Color);
            }

        }
    }
}
