using Xunit;

namespace PxTests
{
    public class HostTests
    {
        [Fact]
        public void BcounterCountsInsertsThroughNestedBlocks()
        {
            Acad.NewDrawing("BLOCK A", "CIRCLE 0,0 1", "ENDBLOCK",
                            "BLOCK B", "INSERT A 0,0", "INSERT A 5,0", "INSERT A 10,0", "ENDBLOCK",
                            "INSERT B 0,0", "INSERT B 0,20", "INSERT A 50,50");
            string output = Acad.Run("BCOUNTER");
            Assert.Contains("\nA: 7", output);
            Assert.Contains("\nB: 2", output);
        }

        [Fact]
        public void PxToStringGivesTheArgumentAsTextAndEmptyWithoutOne()
        {
            Assert.Equal("\"12\"", Acad.Lisp("(pxToString 12)"));
            Assert.Equal("\"\"", Acad.Lisp("(pxToString)"));
            Assert.Equal("\"\"", Acad.Lisp("(pxToString 1 2)"));
        }

        [Fact]
        public void UnknownCommandIsReportedAndListShowsTheDrawing()
        {
            Acad.NewDrawing("LAYER Rohr 3", "LINE 0,0 100,0");
            Assert.Contains("Unknown command \"NOSUCH\"", Acad.Run("NOSUCH"));
            Assert.Matches("LINE  layer Rohr  colour BYLAYER  from \\(0,0,0\\) to \\(100,0,0\\)", Acad.List());
        }
    }
}
