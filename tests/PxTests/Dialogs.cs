using System;
using System.Linq;
using System.Windows.Forms;

namespace PxTests
{
    /// <summary>
    /// Answers the next modal dialog the way a user would: once it is open, fills its fields
    /// (control name = text) and presses OK (the accept button) or Cancel.
    /// </summary>
    public static class Dialogs
    {
        public static void Answer(bool ok, params string[] fields)
        {
            EventHandler idle = null;
            idle = (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null) return;
                Application.Idle -= idle;
                foreach (string field in fields)
                {
                    string[] nv = field.Split(new[] { '=' }, 2);
                    form.Controls.Find(nv[0], true).Single().Text = nv[1];
                }
                (ok ? form.AcceptButton : form.CancelButton).PerformClick();
            };
            Application.Idle += idle;
        }
    }
}
