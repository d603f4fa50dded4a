/*
 * Checks that pxToString returns a single argument as a Lisp string, and returns an empty string
 * when given no argument or two arguments.
 */
using Xunit;

namespace PxTests
{
    public class HostTests
    {
        [Fact]
        public void PxToStringGivesTheArgumentAsTextAndEmptyWithoutOne()
        {
            Assert.Equal("\"12\"", Acad.Lisp("(pxToString 12)"));
            Assert.Equal("\"\"", Acad.Lisp("(pxToString)"));
            Assert.Equal("\"\"", Acad.Lisp("(pxToString 1 2)"));
        }
    }
}
