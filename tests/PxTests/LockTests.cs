/*
 * Checks that pxLockDrawing packs the pipeline entities of model space into one MInsert of an
 * anonymous block, and that pxUnlockDrawing restores them. Drawing builds two pipeline lines, an
 * insert of block P on the pipeline layer, and an insert plus a line on layer Sonst. Block cuts
 * one block's entity lines out of the Acad.List text, so listings from before, during and after
 * the lock can be compared.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PxTests
{
    public class LockTests
    {
        static void Drawing()
        {
            Acad.NewDrawing();
            Acad.Lisp("(pxSelectLeitung 1)");
            Acad.Run("LINE 0,0 100,0");
            Acad.Run("LINE 100,0 100,100");
            Acad.Run("BLOCK P");
            Acad.Run("CIRCLE 0,0 5");
            Acad.Run("ENDBLOCK");
            Acad.Run("INSERT P 50,50");
            Acad.Run("LAYER Sonst");
            Acad.Run("INSERT P 200,0");
            Acad.Run("LINE 0,0 -50,-50");
        }

        static string[] Block(string list, string name)
        {
            // A section ends at the next "\nBlock " or, for the last block, at "\nLayouts:".
            // Searching from index 1 skips the section's own header.
            string part = list.Substring(list.IndexOf("\nBlock " + name));
            part = part.Substring(1, (part.IndexOf("\nBlock ", 1) < 0 ? part.IndexOf("\nLayouts:") : part.IndexOf("\nBlock ", 1)) - 1);
            // The header line is dropped, and the leading hexadecimal handle is stripped, so
            // recreated entities compare equal despite new handles.
            return part.Split('\n').Skip(1).Select(l => Regex.Replace(l.Trim(), "^[0-9A-F]+  ", "")).ToArray();
        }

        static void Lock(string answer, string button)
        {
            // A null button means no message box is expected, so no handler is queued.
            if (button != null)
                Acad.OnDialog(form => Acad.Press(form, button));
            Acad.Run("pxLockDrawing", answer);
        }

        [Fact]
        public void LockMovesPipelineEntitiesIntoAnMInsertAndUnlockBringsThemBack()
        {
            Drawing();
            string before = Acad.List();
            Lock("Ja", "Yes");
            string locked = Acad.List();
            string[] ms = Block(locked, "*Model_Space");
            // Only the Sonst insert, the Sonst line and the MInsert remain in model space.
            Assert.Equal(3, ms.Length);
            Assert.Contains("INSERT  layer Sonst  colour BYLAYER  block P at (200,0,0) rotation 0 normal (0,0,1)", ms);
            Assert.Contains("LINE  layer Sonst  colour BYLAYER  from (0,0,0) to (-50,-50,0)", ms);
            Assert.Matches("INSERT  layer Sonst  colour BYLAYER  block \\*X\\d+ at \\(0,0,0\\).* 2 row\\(s\\) x 2 column\\(s\\)", ms.Single(l => l.Contains("row(s)")));
            // The pipeline insert of P points at P's anonymous copy, kept inside the MInsert's block.
            string copy = Regex.Match(locked, "INSERT  layer LTG-Vorlauf  colour BYLAYER  block (\\*X\\d+) at \\(50,50,0\\)").Groups[1].Value;
            // Both P and its anonymous copy must still hold exactly P's original entities.
            Assert.Equal(Block(before, "P"), Block(locked, copy));
            Assert.Equal(Block(before, "P"), Block(locked, "P"));

            Acad.Run("pxUnlockDrawing");
            string unlocked = Acad.List();
            // Both sides are sorted, so unlocking may add the entities back in any order.
            Assert.Equal(Block(before, "*Model_Space").OrderBy(l => l), Block(unlocked, "*Model_Space").OrderBy(l => l));
            Assert.Equal(Block(before, "P"), Block(unlocked, "P"));
            // Once the two layout blocks are removed from the text, no anonymous block may remain.
            Assert.DoesNotContain("\nBlock *", unlocked.Replace("\nBlock *Model_Space", "").Replace("\nBlock *Paper_Space", ""));
        }

        [Fact]
        public void LockChangesNothingOnNeinCancelOrTheBoxesNo()
        {
            Drawing();
            string before = Acad.List();
            // The answers Nein and *cancel* to the prompt, and Ja followed by No in the box, must
            // each leave the listing unchanged.
            Lock("Nein", null);
            Lock("*cancel*", null);
            Lock("Ja", "No");
            Assert.Equal(before, Acad.List());
        }
    }
}
