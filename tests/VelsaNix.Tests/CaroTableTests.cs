using System.Drawing;
using VelsaNix.Data;
using Xunit;

namespace VelsaNix.Tests
{
    /// <summary>The caro board's five-in-a-row rule and its tap-to-cell mapping.</summary>
    public class CaroTableTests
    {
        private static CaroTable NewTable()
        {
            CaroTable table = new CaroTable();
            table.InitCaroTable(12, 0, 0, null);
            return table;
        }

        /// <summary>Plays five marks from (x, y) along (dx, dy), the last one in the middle of the line.</summary>
        private static CaroTable PlayLine(int x, int y, int dx, int dy)
        {
            CaroTable table = NewTable();
            foreach (int i in new[] { 0, 1, 3, 4, 2 })
                table.PlayerHit(1, x + i * dx, y + i * dy, "alice");
            return table;
        }

        [Theory]
        [InlineData(3, 7, 1, 0)]     // row
        [InlineData(6, 2, 0, 1)]     // column
        [InlineData(4, 4, 1, 1)]     // diagonal
        [InlineData(2, 12, 1, -1)]   // other diagonal
        public void FiveInARowWinsInEachDirection(int x, int y, int dx, int dy)
        {
            CaroTable table = PlayLine(x, y, dx, dy);

            Assert.True(table.isFinish);
            // The start is in array coordinates (cell + 2); the page sends it minus 2.
            Assert.Equal(new Point(x + 2, y + 2), table.pStartWin);
            Assert.Equal(dx, table.windx);
            Assert.Equal(dy, table.windy);
        }

        [Fact]
        public void FiveAtTheEdgesWin()
        {
            Assert.True(PlayLine(15, 19, 1, 0).isFinish);   // bottom right row
            Assert.True(PlayLine(0, 0, 0, 1).isFinish);     // left column from the top
            CaroTable corner = PlayLine(0, 19, 1, -1);      // bottom left corner upwards
            Assert.True(corner.isFinish);
            Assert.Equal(new Point(2, 21), corner.pStartWin);
        }

        [Fact]
        public void FourOrABrokenLineDoNotWin()
        {
            CaroTable table = NewTable();
            for (int i = 0; i < 4; i++)
                table.PlayerHit(1, 5 + i, 5, "alice");
            Assert.False(table.isFinish);

            table.PlayerHit(1, 10, 5, "alice");   // gap at 9
            table.PlayerHit(2, 9, 5, "bob");
            Assert.False(table.isFinish);
            Assert.Equal(2, table.iCaroTable[9 + 2, 5 + 2]);
        }

        [Fact]
        public void CellUnderAPointCountsTheStartOffset()
        {
            CaroTable table = new CaroTable();
            table.InitCaroTable(12, 30, 6, null);

            Assert.Equal(new Point(2, 2), table.CellAt(30 + 24, 6 + 24));
            Assert.Equal(new Point(12, 3), table.CellAt(30 + 150, 6 + 47));
        }

        [Fact]
        public void BoardFromServerIsReadRowByRow()
        {
            CaroTable table = NewTable();
            byte[] board = new byte[400];
            board[3 * 20 + 7] = 1;
            board[19 * 20 + 0] = 2;

            table.setTableCaroState(board);

            Assert.Equal(1, table.iCaroTable[7 + 2, 3 + 2]);
            Assert.Equal(2, table.iCaroTable[0 + 2, 19 + 2]);
            Assert.Equal(0, table.iCaroTable[3 + 2, 7 + 2]);
        }
    }
}
