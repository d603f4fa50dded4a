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
            using (Form dialog = new Form { Text = "Pumpe", FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen })
            {
                for (int i = 0; i < Felder.Length; i++)
                {
                    dialog.Controls.Add(new Label { Text = Felder[i][1], Left = 12, Top = 15 + 28 * i, Width = 130 });
                    dialog.Controls.Add(new TextBox { Name = Felder[i][0], Left = 150, Top = 12 + 28 * i, Width = 230 });
                }
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 214, Top = 20 + 28 * Felder.Length };
                Button abbruch = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Left = 300, Top = ok.Top };
                dialog.Controls.Add(ok);
                dialog.Controls.Add(abbruch);
                dialog.AcceptButton = ok;
                dialog.CancelButton = abbruch;
                dialog.ClientSize = new System.Drawing.Size(392, ok.Bottom + 12);
                if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dialog) != DialogResult.OK)
                    return null;
                Hashtable daten = new Hashtable();
                foreach (string[] feld in Felder)
                    daten[feld[0]] = dialog.Controls[feld[0]].Text.Trim();
                return daten;
            }
        }
    }
}
