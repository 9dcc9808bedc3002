/*
 * Tests MathLib's seeded Random, its integer vector Vector2di and its Math helpers; with no using
 * System here, Random and Math resolve to MathLib's types.
 */
using MathLib;
using Xunit;

namespace Heroes.Tests
{
    public class MathLibTests
    {
        [Fact]
        public void RandomReplaysFromItsSeedAndFromACopiedState()
        {
            var a = new Random(42);
            var b = new Random(42);
            for (int i = 0; i < 20; i++)
                Assert.Equal(a.Next(1000), b.Next(1000));

            var clone = new Random();
            // LoadFrom copies a's current state into the clone, so both draw the same next value.
            clone.LoadFrom(a);
            Assert.Equal(a.Next(0.5f, 0.9f), clone.Next(0.5f, 0.9f));
            Assert.NotEqual(new Random(1).Next(1000000), new Random(2).Next(1000000));
        }

        [Fact]
        public void RandomStaysInItsRanges()
        {
            var rnd = new Random(7);
            for (int i = 0; i < 1000; i++)
            {
                // Next(3, 7) must give 3 through 6, with the upper bound excluded.
                int die = rnd.Next(3, 7);
                Assert.InRange(die, 3, 6);
                Assert.InRange(rnd.Next(2), 0, 1);
                Assert.InRange(rnd.Next(2f, 6f), 2f, 6f);
                // Probability 0 must never pass and 1 must always pass, on each of the 1000
                // rounds.
                Assert.False(rnd.EvalProb(0m));
                Assert.True(rnd.EvalProb(1m));
            }
        }

        [Fact]
        public void VectorLengthIsRoundedToThePrecision()
        {
            // LengthD rounds to the given step: sqrt(9 + 16) = 5.00, and (1,1) gives sqrt 2 ≈
            // 1.414, rounded to 1.41.
            Assert.Equal(5.00m, new Vector2di(3, 4).LengthD(0.01m));
            Assert.Equal(1.41m, (new Vector2di(2, 3) - new Vector2di(1, 2)).LengthD(0.01m));
            Assert.Equal(new Vector2di(1, 3), new Vector2di(0, 1) + new Vector2di(1, 2));
        }

        [Fact]
        public void ClampLerpAndRound()
        {
            Assert.Equal(2, Math.Clamp(5, 0, 2));
            Assert.Equal(0f, Math.Clamp(-1f, 0f, 1f));
            // Lerp(10, 20, 0.5) = 10 + (20 − 10) · 0.5 = 15.
            Assert.Equal(15, Math.Lerp(10, 20, 0.5f));
            Assert.Equal(20, Math.Lerp(10, 20, 1f));
            Assert.Equal(3, Math.RoundToInt(2.6));
        }
    }
}
