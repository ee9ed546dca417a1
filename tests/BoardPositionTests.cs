/*
 * Checks where BoardPosition puts square stamps around grid crossings: counted from the
 * bottom-left for side false and from the top-right for side true, narrowed by a trapezoid factor,
 * moved by ChessDiffInfo and throwing off the board.
 */
using System;
using System.Drawing;
using IxreVik.Game.Chess;
using Xunit;

namespace Tests
{
    public class BoardPositionTests
    {
        [Fact]
        public void StampRectsFollowTheSideTheTrapezoidAndTheChessDiff()
        {
            var position = new BoardPosition(100, 40, 40, 40, 30);
            // Side false (0, 0) is the crossing (100, 400), and taking off half of the 30-pixel
            // stamp gives (85, 385).
            Assert.Equal(new Rectangle(85, 385, 30, 30), position.GetStampRect(false, 0, 0));
            Assert.Equal(new Rectangle(405, 25, 30, 30), position.GetStampRect(true, 0, 0));
            Assert.Equal(new Rectangle(92, 392, 15, 15), position.GetHalfStampRect(false, 0, 0));
            Assert.Equal(new Rectangle(412, 32, 15, 15), position.GetHalfStampRect(true, 0, 0));
            Assert.Equal(new Rectangle(96, 396, 8, 8), position.GetHalfStampRect(false, 0, 0, 2));

            var trapezoid = new BoardPosition(100, 40, 40, 40, 30, 0.1);
            // Factor 0.1 moves the bottom-row stamp 16 pixels right, while the top-row stamp below
            // is unchanged.
            Assert.Equal(new Rectangle(101, 385, 30, 30), trapezoid.GetStampRect(false, 0, 0));
            Assert.Equal(new Rectangle(405, 25, 30, 30), trapezoid.GetStampRect(true, 0, 0));

            position.ChessDiffInfo[2, 0] = new Point(3, 0);
            position.ChessDiffInfo[0, 5] = new Point(0, -2);
            // (2, 5) is the crossing (180, 200); the stored offsets move its stamp from (165, 185)
            // by 3 right and 2 up, and (true, 6, 4) mirrors onto the same crossing.
            Assert.Equal(new Rectangle(168, 183, 30, 30), position.GetStampRect(false, 2, 5));
            Assert.Equal(new Rectangle(168, 183, 30, 30), position.GetStampRect(true, 6, 4));
        }

        [Fact]
        public void APointOffTheBoardThrows()
        {
            var position = new BoardPosition(100, 40, 40, 40, 30);
            Assert.Throws<IndexOutOfRangeException>(() => position.GetStampRect(true, 9, 0));
            Assert.Throws<IndexOutOfRangeException>(() => position.GetHalfStampRect(false, 0, 10));
        }
    }
}
