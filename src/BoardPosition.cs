/*
 * Maps 9-column by 10-row board coordinates to pixel positions in a captured board image and
 * builds square stamp rectangles around them. The constructor stores the geometry and allocates a
 * zero-filled table of per-cell offsets, which the pixel methods add to the plain grid position. x
 * grows rightward from _left, while y grows upward, so row 9 sits at _top. Coordinates are
 * mirrored with AdjustByIfSwapSide when the board is seen from the other side, and GetStampRect
 * and GetHalfStampRect do this themselves before computing pixels.
 */
using System;
using System.Drawing;

namespace IxreVik.Game.Chess
{
    public class BoardPosition
    {

        public readonly double _top;
        public readonly double _left;
        public readonly double _cellWidth;
        public readonly double _cellHeight;
        public readonly double _stampWidth;
        /// <summary>
        /// Scales the horizontal skew applied in GetActualXPixel; 0, the value passed by the
        /// five-argument constructor, turns the skew off.
        /// </summary>
        public readonly double _trapezoidRate;
        /// <summary>
        /// Per-cell pixel offsets indexed [x, y]; GetActualXPixel reads only row 0 (column offsets)
        /// and GetActualYPixel reads only column 0 (row offsets).
        /// </summary>
        Point[,] _chessDiffInfo = null;
        public BoardPosition(double left, double top, double cellWidth, double cellHeight, double stampWidth) : this(left, top, cellWidth, cellHeight, stampWidth, 0)
        {
        }

        int _startIndex = 0;//新棋谱版的起始index为0
        public bool ChessDiffInfoHasComputed = false;
        public BoardPosition(double left, double top, double cellWidth, double cellHeight, double stampWidth, double trapezoidRate)
        {
            _left = left;
            _top = top;
            _cellWidth = cellWidth;
            _cellHeight = cellHeight;
            _stampWidth = stampWidth;
            _trapezoidRate = trapezoidRate;
            TryInitChessDiffInfo();
        }
        public Point[,] ChessDiffInfo
        {
            get
            {
                TryInitChessDiffInfo();
                return _chessDiffInfo;
            }
        }
        public void ResetChessDiffInfo()
        {
            _chessDiffInfo = null;
            TryInitChessDiffInfo();
        }
        /// <summary>
        /// Allocates the 9x10 table with every offset at (0,0) only when none exists, so repeated
        /// calls keep offsets already written through ChessDiffInfo.
        /// </summary>
        public void TryInitChessDiffInfo()
        {
            if (_chessDiffInfo == null)
            {
                _chessDiffInfo = new Point[9, 10];
                for (int x = 0; x < 9; x++)
                {
                    for (int y = 0; y < 10; y++)
                    {
                        _chessDiffInfo[x, y] = new Point();
                    }
                }
            }
        }
        /// <summary>
        /// Adds the column offset and a skew that is zero on row 9 and on centre column 4. Example:
        /// rate 0.1, cell width 50, x=0, y=0 gives 0.1*50*(-9)/9*(-4) = 20 extra pixels. x is
        /// rounded to index the offset table, so x outside 0..8 throws IndexOutOfRangeException.
        /// </summary>
        public double GetActualXPixel(double x, double y)
        {
            var pixel = ((x - _startIndex) * _cellWidth + _left);
            pixel += _chessDiffInfo[(int)Math.Round(x), 0].X;
            if (_trapezoidRate != 0)//底边不进行调整
            {
                var pixelAdjust = _trapezoidRate * _cellWidth * (y - 9) / 9 * (x - 4);
                pixel += pixelAdjust;
            }
            return pixel;
        }

        /// <summary>
        /// y=9 lands on _top and y=0 on _top plus nine cell heights, before the row offset from
        /// column 0 of the table is added; y outside 0..9 throws when indexing.
        /// </summary>
        public double GetActualYPixel(double x, double y)
        {
            var pixel = ((9 - (y - _startIndex)) * _cellHeight + _top);//y越大pixel越小
            pixel += _chessDiffInfo[0, (int)Math.Round(y)].Y;
            return pixel;
        }


        /// <summary>
        /// 根据坐标取图片矩形
        /// 数字下标，切换矩阵 位置矩阵
        /// 输出pixel已考虑了swap
        /// 0 -1 -1 4 9 -1 -1 5 0
        /// 一行
        ///  x:0  1   2 3 4 5  6 7 8 
        /// 一列
        /// y:9  8   7 6 5 4  3 2 1 0 
        /// 中文数字
        ///x:一二三四五六七八九
        ///y:十九八七六五四三二一零
        /// </summary>        
        public Rectangle GetStampRect(bool isSwapSide, int x, int y, double rate = 1)
        {
            // Example: stamp width 60 with rate 2 gives a 30-pixel square whose left and top sit
            // 15 pixels before the centre point.
            var stampWidth = _stampWidth / rate;
            AdjustByIfSwapSide(isSwapSide, ref x, ref y);
            double left = GetActualXPixel(x, y) - stampWidth / 2;//如果越界这个时候会抛异常即中止程序
            double top = GetActualYPixel(x, y) - stampWidth / 2;//如果越界这个时候会抛异常即中止程序
            return new Rectangle((int)Math.Round(left), (int)Math.Round(top), (int)Math.Round(stampWidth), (int)Math.Round(stampWidth));
        }

        public Rectangle GetHalfStampRect(bool isSwapSide, int x, int y, double rate = 1)
        {
            // Same centring as GetStampRect but the square is half as wide, so it is shifted by a
            // quarter of the scaled width.
            var stampWidth = _stampWidth / rate;
            BoardPosition.AdjustByIfSwapSide(isSwapSide, ref x, ref y);
            double left = GetActualXPixel(x, y) - stampWidth / 4;//如果越界这个时候会抛异常即中止程序
            double top = GetActualYPixel(x, y) - stampWidth / 4;//如果越界这个时候会抛异常即中止程序
            return new Rectangle((int)Math.Round(left), (int)Math.Round(top), (int)Math.Round(stampWidth / 2), (int)Math.Round(stampWidth / 2));
        }

        //判断是否在9列10行内
        public static bool isInRealBoard(int x, int y)
        {
            return x >= 0 && x < 9 && y >= 0 && y < 10;
        }

        //交换坐标以便适应黑子(或红子)在视觉上方
        public static void AdjustByIfSwapSide(bool swapSide, ref int x, ref int y)
        {
            if (!isInRealBoard(x, y))
            {
                //定位矫正时，为了添加上下左右边界这里要允许线外切图
            }
            else if (swapSide)
            {
                // Maps column 0 to 8 and row 0 to 9, so mirroring twice restores the original
                // cell.
                if (x != -1) x = 8 - x;
                if (y != -1) y = 9 - y;
            }
        }




        //棋局矫正时，暗子的边界的一些特殊处理，比如红方行列为1-10，但是黑方行列为0-9而不是1-10
        public static void AdjustByIfSwapSideDoubleForMaybeRemainDarkChess(bool swapSide, ref double x, ref double y)
        {
            // Trace with swap on: y=8 becomes 1, then 3.5-1 = 2.5; y=2 becomes 7, then 9-(7-5.5) =
            // 7.5. With swap off or y=-1, y is unchanged; x is never changed.
            if (swapSide)
            {
                if (y != -1)
                {
                    y = 9 - y;
                    if (y < 4.5)
                    {
                        //当红/黑方为暗子，黑/红方为明子或暗子时
                        y = 3.5 - y;
                    }
                    else
                    {
                        //黑/方为暗子，红/方为明子或暗子时
                        y = 9 - (y - 5.5);
                    }
                }
            }
        }

    }
}
