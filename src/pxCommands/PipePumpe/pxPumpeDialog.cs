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
                dialog.Text = "Pumpe";
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.MaximizeBox = false;
                dialog.MinimizeBox = false;
                dialog.StartPosition = FormStartPosition.CenterScreen;
                for (int i = 0; i < Felder.Length; i++)
                {
                    Label label = new Label();
                    label.Text = Felder[i][1];
                    label.Left = 12;
                    label.Top = 15 + 28 * i;
                    label.Width = 130;
                    dialog.Controls.Add(label);
                    TextBox feld = new TextBox();
                    feld.Name = Felder[i][0];
                    feld.Left = 150;
                    feld.Top = 12 + 28 * i;
                    feld.Width = 230;
                    dialog.Controls.Add(feld);
                }
                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.Left = 214;
                ok.Top = 20 + 28 * Felder.Length;
                Button abbruch = new Button();
                abbruch.Text = "Abbrechen";
                abbruch.DialogResult = DialogResult.Cancel;
                abbruch.Left = 300;
                abbruch.Top = ok.Top;
                dialog.Controls.Add(ok);
                dialog.Controls.Add(abbruch);
                dialog.AcceptButton = ok;
                dialog.CancelButton = abbruch;
                dialog.ClientSize = new System.Drawing.Size(392, ok.Bottom + 12);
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
