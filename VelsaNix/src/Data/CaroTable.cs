using System;
using System.Drawing;

namespace VelsaNix.Data
{
    /// <summary>
    /// The caro (five in a row) board of a VelsanixCaroPage: a 20x20 playable grid kept with a
    /// 2-cell margin on each side, so board cell (x, y) is iCaroTable[x + 2, y + 2] and 0 means
    /// empty, 1 = X (player 1, red), 2 = O (player 2, blue). The picture is 23 cells wide and high,
    /// offset by the start point, and every drawing method keeps a clean copy in bmpTemp.
    /// </summary>
    public class CaroTable
    {
        #region Constants
        /// <summary>Playable cells per side.</summary>
        public const int BOARD_SIZE = 20;
        /// <summary>Empty cells around the playable grid in the array and in the picture.</summary>
        public const int MARGIN = 2;
        /// <summary>Cells per side of the picture.</summary>
        public const int PICTURE_CELLS = 23;
        /// <summary>Marks in a row that win.</summary>
        public const int WIN_COUNT = 5;
        #endregion

        #region Fields
        public int[,] iCaroTable = new int[BOARD_SIZE + 2 * MARGIN, BOARD_SIZE + 2 * MARGIN];
        /// <summary>Spectator mode: moves are drawn but not judged; the server ends the game.</summary>
        public bool bIsView = false;
        /// <summary>Five in a row was reached.</summary>
        public bool isFinish = false;
        /// <summary>First cell of the winning line, in array coordinates.</summary>
        public Point pStartWin = Point.Empty;
        /// <summary>Direction of the winning line.</summary>
        public int windx = 0;
        public int windy = 0;
        /// <summary>The board picture without the page's cursor.</summary>
        public Bitmap bmpTemp = null;

        private int m_iCellSize;
        private int m_iStartX;
        private int m_iStartY;
        private Image m_imgBackground;
        #endregion

        #region Drawing
        /// <summary>
        /// Starts an empty board and returns its picture. The background, when given, is drawn under
        /// the grid.
        /// </summary>
        public Image InitCaroTable(int cellSize, int startX, int startY, Image background)
        {
            m_iCellSize = cellSize;
            m_iStartX = startX;
            m_iStartY = startY;
            m_imgBackground = background;
            Array.Clear(iCaroTable, 0, iCaroTable.Length);
            isFinish = false;
            return Redraw();
        }

        /// <summary>
        /// Loads a whole board sent by the server to a viewer. The layout is the program's own
        /// choice, shared with the server stand-in (stubs/VelsanixServer/Server.Caro.cs): 400 bytes,
        /// row by row, byte [y * 20 + x] = 0 empty, 1 X, 2 O.
        /// </summary>
        public Image setTableCaroState(byte[] board)
        {
            Array.Clear(iCaroTable, 0, iCaroTable.Length);
            for (int i = 0; i < board.Length && i < BOARD_SIZE * BOARD_SIZE; i++)
                iCaroTable[i % BOARD_SIZE + MARGIN, i / BOARD_SIZE + MARGIN] = board[i];
            return Redraw();
        }

        /// <summary>
        /// Puts the mark of type (1 X, 2 O) on board cell (x, y), draws it and, unless in view mode,
        /// looks for five in a row through that cell.
        /// </summary>
        public Image PlayerHit(int type, int x, int y, string nick)
        {
            int ax = x + MARGIN;
            int ay = y + MARGIN;
            iCaroTable[ax, ay] = type;
            using (Graphics g = Graphics.FromImage(bmpTemp))
            {
                DrawMark(g, ax, ay, type);
                if (!bIsView && CheckWin(ax, ay))
                    DrawWinLine(g);
            }
            return bmpTemp;
        }

        /// <summary>
        /// The cell under a point of the picture, in array coordinates (board cell + 2).
        /// </summary>
        public Point CellAt(int px, int py)
        {
            return new Point((px - m_iStartX) / m_iCellSize, (py - m_iStartY) / m_iCellSize);
        }

        private Image Redraw()
        {
            int size = PICTURE_CELLS * m_iCellSize;
            if (bmpTemp != null)
                bmpTemp.Dispose();
            bmpTemp = new Bitmap(size + 2 * m_iStartX, size + 2 * m_iStartY);
            using (Graphics g = Graphics.FromImage(bmpTemp))
            {
                g.Clear(Color.White);
                if (m_imgBackground != null)
                    g.DrawImage(m_imgBackground, new Rectangle(m_iStartX, m_iStartY, size, size));
                using (Pen pen = new Pen(Color.LightGray))
                {
                    int first = MARGIN * m_iCellSize;
                    int last = (MARGIN + BOARD_SIZE) * m_iCellSize;
                    for (int i = MARGIN; i <= MARGIN + BOARD_SIZE; i++)
                    {
                        int p = i * m_iCellSize;
                        g.DrawLine(pen, m_iStartX + p, m_iStartY + first, m_iStartX + p, m_iStartY + last);
                        g.DrawLine(pen, m_iStartX + first, m_iStartY + p, m_iStartX + last, m_iStartY + p);
                    }
                }
                for (int x = MARGIN; x < MARGIN + BOARD_SIZE; x++)
                    for (int y = MARGIN; y < MARGIN + BOARD_SIZE; y++)
                        if (iCaroTable[x, y] != 0)
                            DrawMark(g, x, y, iCaroTable[x, y]);
                if (isFinish)
                    DrawWinLine(g);
            }
            return bmpTemp;
        }

        private void DrawMark(Graphics g, int ax, int ay, int type)
        {
            int pad = Math.Max(2, m_iCellSize / 5);
            Rectangle r = new Rectangle(m_iStartX + ax * m_iCellSize + pad, m_iStartY + ay * m_iCellSize + pad,
                m_iCellSize - 2 * pad, m_iCellSize - 2 * pad);
            using (Pen pen = new Pen(type == 1 ? Color.Red : Color.Blue, 2))
            {
                if (type == 1)
                {
                    g.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
                    g.DrawLine(pen, r.Left, r.Bottom, r.Right, r.Top);
                }
                else
                    g.DrawEllipse(pen, r);
            }
        }

        private void DrawWinLine(Graphics g)
        {
            int half = m_iCellSize / 2;
            int endX = pStartWin.X + windx * (WIN_COUNT - 1);
            int endY = pStartWin.Y + windy * (WIN_COUNT - 1);
            using (Pen pen = new Pen(Color.Green, 2))
                g.DrawLine(pen, m_iStartX + pStartWin.X * m_iCellSize + half, m_iStartY + pStartWin.Y * m_iCellSize + half,
                    m_iStartX + endX * m_iCellSize + half, m_iStartY + endY * m_iCellSize + half);
        }
        #endregion

        #region Rules
        /// <summary>
        /// Looks along the four lines through (ax, ay) for WIN_COUNT equal marks. On success sets
        /// isFinish, pStartWin (the first cell of the line) and windx, windy (its direction).
        /// The margin cells are always 0, so the walk stops at the edges.
        /// </summary>
        private bool CheckWin(int ax, int ay)
        {
            int type = iCaroTable[ax, ay];
            int[,] dirs = { { 1, 0 }, { 0, 1 }, { 1, 1 }, { 1, -1 } };
            for (int d = 0; d < 4; d++)
            {
                int dx = dirs[d, 0];
                int dy = dirs[d, 1];
                int sx = ax, sy = ay;
                while (IsType(sx - dx, sy - dy, type))
                {
                    sx -= dx;
                    sy -= dy;
                }
                int count = 1;
                while (IsType(sx + count * dx, sy + count * dy, type))
                    count++;
                if (count >= WIN_COUNT)
                {
                    isFinish = true;
                    pStartWin = new Point(sx, sy);
                    windx = dx;
                    windy = dy;
                    return true;
                }
            }
            return false;
        }

        private bool IsType(int ax, int ay, int type)
        {
            return ax >= 0 && ay >= 0 && ax < iCaroTable.GetLength(0) && ay < iCaroTable.GetLength(1)
                && iCaroTable[ax, ay] == type;
        }
        #endregion
    }
}
