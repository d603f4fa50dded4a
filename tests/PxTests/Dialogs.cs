using System;
using System.Linq;
using System.Windows.Forms;

namespace PxTests
{
    /// <summary>
    /// Answers the modal WinForms dialogs (message boxes, forms) the code opens: while the action
    /// runs, each modal form that shows is handed to answer, which must close it.
    /// </summary>
    public static class Dialogs
    {
        public static void Answer(Action action, Action<Form> answer)
        {
            EventHandler idle = (s, e) =>
            {
                Form open = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal);
                if (open != null) answer(open);
            };
            Application.Idle += idle;
            try { action(); }
            finally { Application.Idle -= idle; }
        }

        /// <summary>Clicks the button with that text on the form.</summary>
        public static void Click(Form form, string button)
        {
            form.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
        }
    }
}
