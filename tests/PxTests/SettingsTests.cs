/*
 * Checks the settings list that SOLSAREN-GET-REGDATA returns and the console output of the licence
 * check when no licence exists.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Host;
using Xunit;

namespace PxTests
{
    public class SettingsTests
    {
        [Fact]
        public void GetRegDataIsOneWellFormedListOfTheShippedSettings()
        {
            string printed = Acad.Lisp("(SOLSAREN-GET-REGDATA)");
            // Reading it back as Lisp fails on an unbalanced list.
            var sections = (List<object>)LispReader.Read(printed);
            // The sections must appear in this order, each as a list whose first element is the
            // section name.
            Assert.Equal(new[] { "MKL", "CUI", "PARTS", "BMPPLOTT", "LEITUNG", "ATTRIBUTE", "LAYER_OBJEKT", "LAYER_LEITUNG", "MKLDATEN" },
                         sections.Select(s => ((List<object>)s)[0]));
            // LEITUNG maps the numbers "01" to "05" to the same colours that the pipeline layer
            // defaults use.
            Assert.Contains("(\"LEITUNG\" (\"01\" . \"1\") (\"02\" . \"5\") (\"03\" . \"3\") (\"04\" . \"30\") (\"05\" . \"36\"))", printed);
            Assert.Contains("(\"LAYER_LEITUNG\" (\"PREFIX\" . \"LTG-\"))", printed);
            Assert.Contains("(\"DN\" . \"DN1\")", printed);
        }

        [Fact]
        public void CheckLicenceRefusesWithoutALicenceAndReturnsNil()
        {
            // The licence check shows a box that must be closed with OK before the command can
            // finish.
            Acad.OnDialog(form => Acad.Press(form, "OK"));
            string output = Acad.Run("(SOLSAREN-CHECK-LICENCE)");
            Assert.Contains("\n2014 - LIZENZ-Check:", output);
            Assert.Contains("\n... (1) keine Lizenz gefunden. Checke Testphase:", output);
            // After both checks fail, the function returns nil.
            Assert.Contains("\n... (2) Keine (Test)Lizenz gefunden! Programm wird nicht gestartet.\nnil", output);
        }
    }
}
