/*
 * Drives the pxBgToLout command through the host with queued prompt answers and judges its effect
 * from the LIST output. FirstRun builds a drawing with a line, a cylinder and a second layout,
 * arranges for the next dialog's OK to be pressed, and answers the prompts. The facts then match
 * block names, insert points, viewport centres, view directions, scales and frozen layers with
 * regular expressions. Handles picks entity handles out of that listing, so a later run can select
 * a single entity.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PxTests
{
    public class BgLayoutTests
    {
        /// <summary>
        /// Each listing row starts with a newline, two blanks, the hex handle and two blanks; the
        /// pattern after it decides which rows count, and their handles come back joined by spaces,
        /// or "" when none match.
        /// </summary>
        static string Handles(string list, string pattern)
        {
            return string.Join(" ", Regex.Matches(list, "\n  ([0-9A-F]+)  " + pattern).Cast<Match>().Select(m => m.Groups[1].Value));
        }

        static string FirstRun()
        {
            Acad.NewDrawing("LINE 0,0,0 100,0,0", "CYLINDER 0,0,0 10 50", "LAYOUT Blatt2");
            Acad.OnDialog(form => Acad.Press(form, "OK"));
            // The nine view centres asserted below form a 3 by 3 grid of 100x50 cells filling the
            // rectangle from 0,0 to 300,150, and 500,500 is where the block insert lands.
            return Acad.Run("pxBgToLout", "0,0", "300,150", "all", "500,500");
        }

        [Fact]
        public void BgToLoutMakesTheAssemblyBlockAndNineViewsInTheLayout()
        {
            string output = FirstRun();
            string list = Acad.List();
            Assert.Contains("\n  BG_0001  colour 111", list);
            Assert.Matches("INSERT  layer BG_0001  colour BYLAYER  block BG_0001 at \\(500,500,0\\)", list);
            // Exactly two entities, the line and the cylinder's solid, are listed on layer
            // BG_0001.
            Assert.Equal(2, Regex.Matches(list, "\n  [0-9A-F]+  (LINE|3DSOLID)  layer BG_0001 ").Count);
            var views = Regex.Matches(list, "VIEWPORT .* center (\\S+) size 100x50 view direction (\\S+) target \\(500,500,0\\) .* scale ([0-9.]+)").Cast<Match>()
                             .Select(m => m.Groups[1].Value + " " + m.Groups[2].Value + " " + m.Groups[3].Value).ToArray();
            // The order matters: five views along the axes at one scale come first, then four
            // diagonal views at a smaller scale.
            Assert.Equal(new[]
            {
                "(150,75,0) (0,-1,0) 0.9091", "(250,75,0) (-1,0,0) 0.9091", "(50,75,0) (1,0,0) 0.9091",
                "(150,25,0) (0,0,1) 0.9091", "(150,125,0) (0,0,-1) 0.9091",
                "(250,25,0) (1,1,1) 0.5325", "(250,125,0) (-1,1,1) 0.5325", "(50,25,0) (1,-1,1) 0.5325", "(50,125,0) (-1,-1,1) 0.5325"
            }, views);
            // The views lie on the layout that was current when the command started, still current.
            Assert.Contains("\n  Layout1  page setup", list);
            Assert.Matches("\n  Blatt2 \\(current\\) .* viewports 9", list);
            Assert.Contains("[queued] CVPORT \n[queued] 2 ", output);
            Assert.Contains("[queued] BG_0001\\n", output);
        }

        [Fact]
        public void ASecondRunNumbersOnAndUsesTheStoredOffsetWithoutAsking()
        {
            FirstRun();
            // Only the line still on layer 0 is chosen, so the second run selects that one entity
            // instead of all.
            string line = Handles(Acad.List(), "LINE  layer 0 ");
            Acad.Run("pxBgToLout", "400,0", "700,150", line);
            string list = Acad.List();
            // The line's centre (50,0,0) moved by the stored offset (455,500,-25).
            Assert.Matches("INSERT  layer BG_0002  colour BYLAYER  block BG_0002 at \\(505,500,-25\\)", list);
            // Nine listed views freeze the new layer BG_0002, and nine aimed at the new insert
            // point freeze no layer.
            Assert.Equal(9, Regex.Matches(list, "frozen layers \\[BG_0002\\]").Count);
            Assert.Equal(9, Regex.Matches(list, "target \\(505,500,-25\\) .* frozen layers \\[\\]").Count);
        }

        [Fact]
        public void NumberingSkipsNamesUsedByLayersOrBlocks()
        {
            // BG_0001 is taken by a layer and BG_0002 by a block, so the first free number is 3.
            Acad.NewDrawing("LAYER BG_0001", "BLOCK BG_0002", "POINT 0,0", "ENDBLOCK", "LAYER 0", "LINE 0,0,0 10,0,0");
            Acad.OnDialog(form => Acad.Press(form, "OK"));
            Acad.Run("pxBgToLout", "0,0", "300,150", "all", "100,100");
            Assert.Contains("block BG_0003 at", Acad.List());
        }

        [Fact]
        public void ACancelledFirstPointChangesNothing()
        {
            Acad.NewDrawing("LINE 0,0,0 100,0,0");
            string before = Acad.List();
            // An empty answer at the first prompt; the whole listing must match its earlier text.
            Acad.Run("pxBgToLout", "");
            Assert.Equal(before, Acad.List());
        }
    }
}
