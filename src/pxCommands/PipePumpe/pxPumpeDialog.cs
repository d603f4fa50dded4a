using System.Collections;
using System.Windows.Forms;

namespace PipePumpe
{
    /// <summary>
    /// Dialog für die Daten einer Pumpe.
    /// </summary>
    public static class pxPumpeDialog
    {
        /// <summary>Feldname und Beschriftung der Eingabefelder.</summary>
        static readonly string[][] Felder =
        {
            new[] { "BENENNUNG", "Benennung" }, new[] { "HERSTELLER", "Hersteller" }, new[] { "TYP", "Typ" },
            new[] { "DN1", "DN" }, new[] { "FOERDERHOEHE", "Förderhöhe [m]" },
            new[] { "FOERDERSTROM", "Förderstrom [m³/h]" }, new[] { "LEISTUNG", "Leistung [kW]" }
        };

        /// <summary>
        /// Zeigt den Dialog; mit OK die Eingaben (Feldname, Text), mit Abbrechen null.
        /// </summary>
        public static Hashtable PumpeDoit()
        {
            using (Form dialog = new Form())
            {
                pxHelper.EingabeDialog.Aufbauen(dialog, "Pumpe", Felder, 150);
                if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dialog) != DialogResult.OK)
                {
                    return null;
                }
                Hashtable daten = new Hashtable();
                foreach (string[] feld in Felder)
                {
                    daten[feld[0]] = dialog.Controls[feld[0]].Text.Trim();
                }
                return daten;
            }
        }
    }
}
