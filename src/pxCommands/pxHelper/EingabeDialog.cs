using System.Windows.Forms;

namespace pxHelper
{
    /// <summary>
    /// Aufbau der einfachen Eingabedialoge (Projektdaten, Pumpe): je Feld eine Beschriftung und ein
    /// Textfeld, das wie das Feld heißt, darunter OK und Abbrechen.
    /// </summary>
    static class EingabeDialog
    {
        /// <summary>
        /// _felder: Feldname und Beschriftung. Die Textfelder beginnen bei _feldLeft und enden bei 380;
        /// die Beschriftung steht links davon.
        /// </summary>
        internal static void Aufbauen(Form _dialog, string _titel, string[][] _felder, int _feldLeft)
        {
            _dialog.Text = _titel;
            _dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            _dialog.MaximizeBox = false;
            _dialog.MinimizeBox = false;
            _dialog.StartPosition = FormStartPosition.CenterScreen;
            for (int i = 0; i < _felder.Length; i++)
            {
                Label label = new Label();
                label.Text = _felder[i][1];
                label.Left = 12;
                label.Top = 15 + 28 * i;
                label.Width = _feldLeft - 20;
                _dialog.Controls.Add(label);
                TextBox feld = new TextBox();
                feld.Name = _felder[i][0];
                feld.Left = _feldLeft;
                feld.Top = 12 + 28 * i;
                feld.Width = 380 - _feldLeft;
                _dialog.Controls.Add(feld);
            }
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Left = 214;
            ok.Top = 20 + 28 * _felder.Length;
            Button abbruch = new Button();
            abbruch.Text = "Abbrechen";
            abbruch.DialogResult = DialogResult.Cancel;
            abbruch.Left = 300;
            abbruch.Top = ok.Top;
            _dialog.Controls.Add(ok);
            _dialog.Controls.Add(abbruch);
            _dialog.AcceptButton = ok;
            _dialog.CancelButton = abbruch;
            _dialog.ClientSize = new System.Drawing.Size(392, ok.Bottom + 12);
        }
    }
}
