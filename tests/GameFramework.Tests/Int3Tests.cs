/*
 * Checks that an Int3 built from a Vector3 drops each fraction (2.9 to 2, 7.99 to 7) and equals a
 * key built from ints, but not a key with x and z swapped.
 */
using System.Collections.Generic;
using Axiom.Math;
using Xunit;

namespace GameFramework.Tests
{
    public class Int3Tests
    {
        [Fact]
        public void AnInt3FromAVector3TruncatesAndFindsItsDictionaryEntry()
        {
            Int3 cell = new Int3(new Vector3(2.9f, 0.5f, 7.99f));
            Dictionary<Int3, string> cells = new Dictionary<Int3, string> { { new Int3(2, 0, 7), "cell" } };

            Assert.Equal("cell", cells[cell]);
            Assert.False(cells.ContainsKey(new Int3(7, 0, 2)));
        }
    }
}
