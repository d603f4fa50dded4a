/*
 * Reads per-version settings from the local machine registry, one subkey per section below the
 * settings key and the version. Every property goes through Value, which opens the key afresh on
 * each access, so nothing is cached and each read costs one registry open. A missing version,
 * subkey or value yields the fallback: empty text for Text and 0 for Number. RegLayers gathers the
 * numbered line layers 00 to 19, MKLausReg reads a two-level table from MKLDATEN, and
 * GetAttributNameValue maps an attribute purpose to the tag configured in ATTRIBUTE.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using PX.Daten;

namespace PipeOptions.pxRegistry
{
    /// <summary>
    /// Eine Leitungsebene aus den Einstellungen: Nummer, ARGB-Farbe, Name und Beschreibung.
    /// </summary>
    public class PX_RegLayer
    {
        /// <summary>
        /// Values are set only here, so the private setters keep a layer read-only for its users;
        /// Color is an ARGB value, not a colour index.
        /// </summary>
        public PX_RegLayer(int nummer, int color, string name, string description)
        {
            Nummer = nummer;
            Color = color;
            Name = name;
            Description = description;
        }
        public int Nummer { get; private set; }
        public int Color { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
    }

    /// <summary>
    /// Liest die Einstellungen einer Version aus HKEY_LOCAL_MACHINE\Software\Firma\Anwendung\Version.
    /// Die Unterschlüssel entsprechen den Abschnitten von SOLSAREN-GET-REGDATA; fehlende Werte sind leer.
    /// </summary>
    public class PX_RegistryRead
    {
        readonly string _version;

        public PX_RegistryRead(string version)
        {
            _version = version;
        }

        /// <summary>
        /// Wert aus dem Unterschlüssel der Version; "" bzw. der Vorgabewert, wenn er fehlt.
        /// </summary>
        object Value(string section, string name, object fallback)
        {
            // A null version makes every lookup return its fallback without touching the registry.
            if (_version == null)
            {
                return fallback;
            }
            // OpenSubKey gives null when any part of the path is missing, and the next line turns
            // that into the fallback.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(pxHelper.PipeHelperClass.SettingsKey + @"\" + _version + @"\" + section))
            {
                object value = key == null ? null : key.GetValue(name);
                // A value that exists is returned in its registry type, for example a DWORD as int
                // and a string value as string.
                if (value == null)
                {
                    return fallback;
                }
                return value;
            }
        }
        /// <summary>
        /// Converts whatever type the value has into text, so a DWORD 5 becomes "5".
        /// </summary>
        string Text(string section, string name) { return Convert.ToString(Value(section, name, "")); }
        /// <summary>
        /// A string value must hold a whole number: "12" gives 12, but text such as "abc" makes
        /// Convert.ToInt32 throw FormatException.
        /// </summary>
        int Number(string section, string name) { return Convert.ToInt32(Value(section, name, 0)); }

        /// <summary>
        /// File and menu settings from the MKL and CUI sections; each getter costs one registry
        /// read.
        /// </summary>
        public string MKL_FILE { get { return Text("MKL", "FILE"); } }
        public string MKL_LISP { get { return Text("MKL", "LISP"); } }
        public string CUI_TYP { get { return Text("CUI", "TYP"); } }
        public string CUI_LOCAL { get { return Text("CUI", "LOCAL"); } }
        public string CUI_NETWORK { get { return Text("CUI", "NETWORK"); } }
        /// <summary>
        /// The parts settings, start column and start row included, come back as text even when
        /// they hold numbers.
        /// </summary>
        public string PARTS_BAUTEILE { get { return Text("PARTS", "BAUTEILE"); } }
        public string PARTS_ATTSATZ { get { return Text("PARTS", "ATTSATZ"); } }
        public string PARTS_STLBLOCK { get { return Text("PARTS", "STLBLOCK"); } }
        public string PARTS_STLTITLE { get { return Text("PARTS", "STLTITLE"); } }
        public string PARTS_STLXLSVORLAGE { get { return Text("PARTS", "STLXLSVORLAGE"); } }
        public string STARTSPALTE { get { return Text("PARTS", "STARTSPALTE"); } }
        public string STARTZEILE { get { return Text("PARTS", "STARTZEILE"); } }
        public string BMPPLOTT { get { return Text("BMPPLOTT", "PATH"); } }

        /// <summary>
        /// Tag names from the ATTRIBUTE section; GetAttributNameValue chooses among these.
        /// </summary>
        public string BENENNUNG { get { return Text("ATTRIBUTE", "BENENNUNG"); } }
        public string LAENGE { get { return Text("ATTRIBUTE", "LAENGE"); } }
        public string LTGNR { get { return Text("ATTRIBUTE", "LTGNR"); } }
        public string DN1 { get { return Text("ATTRIBUTE", "DN1"); } }
        public string DN2 { get { return Text("ATTRIBUTE", "DN2"); } }
        public string PN { get { return Text("ATTRIBUTE", "PN"); } }
        public string NORM { get { return Text("ATTRIBUTE", "NORM"); } }
        public string WERKSTOFF { get { return Text("ATTRIBUTE", "WERKSTOFF"); } }
        public string MKL { get { return Text("ATTRIBUTE", "MKL"); } }
        public string S1 { get { return Text("ATTRIBUTE", "S1"); } }
        public string S2 { get { return Text("ATTRIBUTE", "S2"); } }
        public string DA1 { get { return Text("ATTRIBUTE", "DA1"); } }
        public string DA2 { get { return Text("ATTRIBUTE", "DA2"); } }
        public string HERSTELLER { get { return Text("ATTRIBUTE", "HERSTELLER"); } }
        public string BESTELLNR { get { return Text("ATTRIBUTE", "BESTELLNR"); } }
        public string GEWICHT { get { return Text("ATTRIBUTE", "GEWICHT"); } }
        public string FREI1 { get { return Text("ATTRIBUTE", "FREI1"); } }

        /// <summary>
        /// Layer names for object types from LAYER_OBJEKT; a missing entry yields empty text, not a
        /// default layer name.
        /// </summary>
        public string INSERT_LAYER { get { return Text("LAYER_OBJEKT", "INSERT_LAYER"); } }
        public string MITTE_LAYER { get { return Text("LAYER_OBJEKT", "MITTE_LAYER"); } }
        public string LINE_LAYER { get { return Text("LAYER_OBJEKT", "LINE_LAYER"); } }
        /// <summary>
        /// The registry name starts with a digit, which a C# identifier cannot, hence D3_LAYER
        /// reads 3D_LAYER.
        /// </summary>
        public string D3_LAYER { get { return Text("LAYER_OBJEKT", "3D_LAYER"); } }
        public string CIRCLE_LAYER { get { return Text("LAYER_OBJEKT", "CIRCLE_LAYER"); } }
        public string POINT_LAYER { get { return Text("LAYER_OBJEKT", "POINT_LAYER"); } }
        /// <summary>
        /// The matching colours are read through Number, so a missing colour reads as 0.
        /// </summary>
        public int ColINSERT { get { return Number("LAYER_OBJEKT", "INSERT_COLOR"); } }
        public int ColMITTE { get { return Number("LAYER_OBJEKT", "MITTE_COLOR"); } }
        public int ColLINE { get { return Number("LAYER_OBJEKT", "LINE_COLOR"); } }
        public int Col3D { get { return Number("LAYER_OBJEKT", "3D_COLOR"); } }
        public int ColCIRCLE { get { return Number("LAYER_OBJEKT", "CIRCLE_COLOR"); } }
        public int ColHelpPoint { get { return Number("LAYER_OBJEKT", "POINT_COLOR"); } }

        /// <summary>
        /// clLayerManagement.cmdGetLayer puts this prefix before the two-digit number when the
        /// settings have no name for a line layer, e.g. prefix plus "07" for number 7.
        /// </summary>
        public string PREFIX { get { return Text("LAYER_LEITUNG", "PREFIX"); } }

        /// <summary>
        /// The number is padded to two digits, so layer 7 reads COL07, NAME07 and DESCR07 from
        /// LTGLAYER.
        /// </summary>
        int LayerColor(int nr) { return Number("LTGLAYER", "COL" + nr.ToString("00")); }
        string LayerName(int nr) { return Text("LTGLAYER", "NAME" + nr.ToString("00")); }
        string LayerDescription(int nr) { return Text("LTGLAYER", "DESCR" + nr.ToString("00")); }

        // Die Leitungsebenen 00..19; LispFunctions.CheckOrSetLayerVorgaben findet sie per Reflection.
        public int COL00 { get { return LayerColor(0); } }
        public int COL01 { get { return LayerColor(1); } }
        public int COL02 { get { return LayerColor(2); } }
        public int COL03 { get { return LayerColor(3); } }
        public int COL04 { get { return LayerColor(4); } }
        public int COL05 { get { return LayerColor(5); } }
        public int COL06 { get { return LayerColor(6); } }
        public int COL07 { get { return LayerColor(7); } }
        public int COL08 { get { return LayerColor(8); } }
        public int COL09 { get { return LayerColor(9); } }
        public int COL10 { get { return LayerColor(10); } }
        public int COL11 { get { return LayerColor(11); } }
        public int COL12 { get { return LayerColor(12); } }
        public int COL13 { get { return LayerColor(13); } }
        public int COL14 { get { return LayerColor(14); } }
        public int COL15 { get { return LayerColor(15); } }
        public int COL16 { get { return LayerColor(16); } }
        public int COL17 { get { return LayerColor(17); } }
        public int COL18 { get { return LayerColor(18); } }
        public int COL19 { get { return LayerColor(19); } }
        /// <summary>
        /// Names of the line layers 00 to 19; an empty name is what RegLayers treats as an unused
        /// number.
        /// </summary>
        public string LTGLAYNAME00 { get { return LayerName(0); } }
        public string LTGLAYNAME01 { get { return LayerName(1); } }
        public string LTGLAYNAME02 { get { return LayerName(2); } }
        public string LTGLAYNAME03 { get { return LayerName(3); } }
        public string LTGLAYNAME04 { get { return LayerName(4); } }
        public string LTGLAYNAME05 { get { return LayerName(5); } }
        public string LTGLAYNAME06 { get { return LayerName(6); } }
        public string LTGLAYNAME07 { get { return LayerName(7); } }
        public string LTGLAYNAME08 { get { return LayerName(8); } }
        public string LTGLAYNAME09 { get { return LayerName(9); } }
        public string LTGLAYNAME10 { get { return LayerName(10); } }
        public string LTGLAYNAME11 { get { return LayerName(11); } }
        public string LTGLAYNAME12 { get { return LayerName(12); } }
        public string LTGLAYNAME13 { get { return LayerName(13); } }
        public string LTGLAYNAME14 { get { return LayerName(14); } }
        public string LTGLAYNAME15 { get { return LayerName(15); } }
        public string LTGLAYNAME16 { get { return LayerName(16); } }
        public string LTGLAYNAME17 { get { return LayerName(17); } }
        public string LTGLAYNAME18 { get { return LayerName(18); } }
        public string LTGLAYNAME19 { get { return LayerName(19); } }
        /// <summary>
        /// Descriptions of the line layers; a missing one reads as empty text.
        /// </summary>
        public string LTGLAYDESCR00 { get { return LayerDescription(0); } }
        public string LTGLAYDESCR01 { get { return LayerDescription(1); } }
        public string LTGLAYDESCR02 { get { return LayerDescription(2); } }
        public string LTGLAYDESCR03 { get { return LayerDescription(3); } }
        public string LTGLAYDESCR04 { get { return LayerDescription(4); } }
        public string LTGLAYDESCR05 { get { return LayerDescription(5); } }
        public string LTGLAYDESCR06 { get { return LayerDescription(6); } }
        public string LTGLAYDESCR07 { get { return LayerDescription(7); } }
        public string LTGLAYDESCR08 { get { return LayerDescription(8); } }
        public string LTGLAYDESCR09 { get { return LayerDescription(9); } }
        public string LTGLAYDESCR10 { get { return LayerDescription(10); } }
        public string LTGLAYDESCR11 { get { return LayerDescription(11); } }
        public string LTGLAYDESCR12 { get { return LayerDescription(12); } }
        public string LTGLAYDESCR13 { get { return LayerDescription(13); } }
        public string LTGLAYDESCR14 { get { return LayerDescription(14); } }
        public string LTGLAYDESCR15 { get { return LayerDescription(15); } }
        public string LTGLAYDESCR16 { get { return LayerDescription(16); } }
        public string LTGLAYDESCR17 { get { return LayerDescription(17); } }
        public string LTGLAYDESCR18 { get { return LayerDescription(18); } }
        public string LTGLAYDESCR19 { get { return LayerDescription(19); } }

        /// <summary>
        /// Die Leitungsebenen mit Namen, in der Reihenfolge ihrer Nummern.
        /// </summary>
        public List<PX_RegLayer> RegLayers
        {
            get
            {
                List<PX_RegLayer> layers = new List<PX_RegLayer>();
                // Numbers 0 to 19, the same range as the NAME00 to NAME19 properties.
                for (int i = 0; i < 20; i++)
                {
                    // A number without a name is skipped, so with names only for 0, 2 and 5 the
                    // list has three entries, and each keeps its registry number rather than its
                    // list position.
                    if (LayerName(i) != "")
                    {
                        // LayerName is read once more here, and colour and description each cost
                        // another registry open.
                        layers.Add(new PX_RegLayer(i, LayerColor(i), LayerName(i), LayerDescription(i)));
                    }
                }
                return layers;
            }
        }

        /// <summary>
        /// MKL-Name - (Feld - Text) aus dem Unterschlüssel MKLDATEN.
        /// </summary>
        public Hashtable MKLausReg
        {
            get
            {
                Hashtable result = new Hashtable();
                // No version means no registry access and an empty table.
                if (_version == null)
                {
                    return result;
                }
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(pxHelper.PipeHelperClass.SettingsKey + @"\" + _version + @"\MKLDATEN"))
                {
                    // A missing MKLDATEN subkey also gives an empty table.
                    if (key == null)
                    {
                        return result;
                    }
                    // Each subkey name is one MKL entry whose values become a field table, so
                    // result[mkl][field] yields the text.
                    foreach (string mkl in key.GetSubKeyNames())
                    {
                        Hashtable fields = new Hashtable();
                        using (RegistryKey sub = key.OpenSubKey(mkl))
                        {
                            // The unnamed default value, if it is set, appears here under the
                            // empty name.
                            foreach (string name in sub.GetValueNames())
                            {
                                // Every value is stored as text; a DWORD field holding 3 becomes
                                // "3".
                                fields[name] = Convert.ToString(sub.GetValue(name));
                            }
                        }
                        // Hashtable keys compare case-sensitively, unlike registry names, so
                        // callers must use the subkey's exact spelling.
                        result[mkl] = fields;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Attribut-Tag für ein UseForAttribut aus den ATTRIBUTE-Einstellungen; null, wo es keinen gibt.
        /// </summary>
        public string GetAttributNameValue(UseForAttributAttribute _UseForAttribute)
        {
            string tag;
            // Each attribute purpose maps to one ATTRIBUTE property, and only the chosen case
            // reads the registry.
            switch (_UseForAttribute.Name)
            {
                // The position attribute uses the tag stored under MKL.
                case UseForAttributAttribute.UseForAttributName.AttributPos:
                    tag = MKL;
                    break;
                case UseForAttributAttribute.UseForAttributName.Benennung:
                    tag = BENENNUNG;
                    break;
                case UseForAttributAttribute.UseForAttributName.AttributDN1:
                    tag = DN1;
                    break;
                case UseForAttributAttribute.UseForAttributName.AttributDN2:
                    tag = DN2;
                    break;
                case UseForAttributAttribute.UseForAttributName.Attributs1:
                    tag = S1;
                    break;
                case UseForAttributAttribute.UseForAttributName.Attributs2:
                    tag = S2;
                    break;
                case UseForAttributAttribute.UseForAttributName.AttributDA1:
                    tag = DA1;
                    break;
                case UseForAttributAttribute.UseForAttributName.AttributDA2:
                    tag = DA2;
                    break;
                case UseForAttributAttribute.UseForAttributName.Norm:
                    tag = NORM;
                    break;
                // The length attribute reads the LAENGE entry.
                case UseForAttributAttribute.UseForAttributName.AttributLänge1:
                    tag = LAENGE;
                    break;
                case UseForAttributAttribute.UseForAttributName.AttributPN:
                    tag = PN;
                    break;
                case UseForAttributAttribute.UseForAttributName.AttributHersteller:
                    tag = HERSTELLER;
                    break;
                case UseForAttributAttribute.UseForAttributName.AttributWerkStoff:
                    tag = WERKSTOFF;
                    break;
                case UseForAttributAttribute.UseForAttributName.AttributBestellNr:
                    tag = BESTELLNR;
                    break;
                case UseForAttributAttribute.UseForAttributName.AttributGewicht:
                    tag = GEWICHT;
                    break;
                case UseForAttributAttribute.UseForAttributName.AttributFrei1:
                    tag = FREI1;
                    break;
                // Purposes without a mapping fall to the empty tag.
                default:
                    tag = "";
                    break;
            }
            // An empty tag, whether the purpose is unmapped or the setting is missing, is returned
            // as null, so callers only need to test for null; a configured tag is returned as
            // stored.
            return tag == "" ? null : tag;
        }
    }
}
