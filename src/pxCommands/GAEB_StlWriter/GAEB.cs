using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GAEB_StlWriter
{
    /// <summary>
    /// Dialog für die Projektdaten der Ausschreibung.
    /// </summary>
    public class ProjektDatenAbfrage : Form
    {
        public ProjektDatenAbfrage() { throw new NotImplementedException("ProjektDatenAbfrage (issue 10)"); }
    }

    /// <summary>
    /// Eine Position der Ausschreibung.
    /// </summary>
    public class GAEB_Item
    {
        public GAEB_Item(List<string> _beschreibung, string _titel, short _menge, int _nr, int _id)
        {
            throw new NotImplementedException("GAEB_Item (issue 10)");
        }
    }

    /// <summary>
    /// Die Positionen der Ausschreibung und ihre Ausgabe als GAEB-Datei.
    /// </summary>
    public class GAEB_Items : List<GAEB_Item>
    {
        public void WriteTo(string _path, string _drawingName)
        {
            throw new NotImplementedException("GAEB_Items.WriteTo (issue 10)");
        }
    }
}
