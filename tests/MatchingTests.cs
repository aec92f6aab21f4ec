using Xunit;

namespace Мозайкер.Tests
{
    public class MatchingTests
    {
        [Fact]
        public void KuhnMunkresFindsTheLargestTotalWhereGreedyDoesNot()
        {
            // Row 0 taking its best column 0 would leave 1 for row 1 (total 11); 9 + 9 is better.
            int[] result = OptimalAssignmentSolver.KuhnMunkres(new int[,] { { 10, 9 }, { 9, 1 } });

            Assert.Equal(new[] { 1, 0 }, result);
        }

        [Fact]
        public void KuhnMunkresOfAnEmptyMatrixIsEmpty()
        {
            Assert.Empty(OptimalAssignmentSolver.KuhnMunkres(new int[0, 0]));
        }

        [Fact]
        public void FindAccordanceGivesEachPhotoTheTileWithTheLeastTotalDifference()
        {
            // Rows are photos, columns tiles. Photo 0 alone is closest to tile 0, but the least
            // total is photo 0 -> tile 1, photo 1 -> tile 2, photo 2 -> tile 0.
            float[,] difference =
            {
                { 2, 3, 20 },
                { 20, 20, 3 },
                { 3, 10, 20 },
            };

            var accordance = BuilderAccordance.FindAccordance(difference, 3, 3);

            Assert.Equal(1, accordance[0]);
            Assert.Equal(2, accordance[1]);
            Assert.Equal(0, accordance[2]);
        }

        [Fact]
        public void FindAccordanceKeepsAnExactColourMatch()
        {
            // Photo 0 is exactly the colour of tile 0; with photo 1 on tile 1 the total is 4,
            // against 10 the other way round.
            var accordance = BuilderAccordance.FindAccordance(new float[,] { { 0, 5 }, { 5, 4 } }, 2, 2);

            Assert.Equal(0, accordance[0]);
            Assert.Equal(1, accordance[1]);
        }
    }
}
