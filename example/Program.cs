// A caller's part, in short. On Windows the caller points the Helper functions at the
// desktop's window functions; here the table Windows below stands in for the desktop.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using IxreVik.Game.Chess;
using IxreVik.Game.Chess.Connector;

namespace Example
{
    class Program
    {
        // handle -> (class, title, client size): the stand-in for the Windows desktop
        static readonly Dictionary<IntPtr, Tuple<string, string, Size>> Windows = new Dictionary<IntPtr, Tuple<string, string, Size>>
        {
            { (IntPtr)1, Tuple.Create("AfxWnd42s", "对局", new Size(640, 480)) },
            { (IntPtr)2, Tuple.Create("Button", "确定", new Size(200, 100)) },
        };

        static void Main()
        {
            // Conditions read window facts only through these Helper functions, so they are set
            // first; an unknown handle throws KeyNotFoundException from the dictionary.
            Helper.GetClassName = h => Windows[h].Item1;
            Helper.GetWindowText = h => Windows[h].Item2;
            Helper.GetWindowClientRectangle = h => new Rectangle(Point.Empty, Windows[h].Item3);

            var board = new Bitmap(640, 480);
            using (var g = Graphics.FromImage(board))
            {
                g.Clear(Color.BurlyWood);
                // Ten horizontal lines (y 40 to 400) and nine vertical ones (x 100 to 420), 40
                // pixels apart, form the 320x360 grid at (100, 40) that is passed to SetSolution.
                for (int i = 0; i < 10; i++)
                {
                    g.DrawLine(Pens.Black, 100, 40 + i * 40, 420, 40 + i * 40);
                }
                for (int i = 0; i < 9; i++)
                {
                    g.DrawLine(Pens.Black, 100 + i * 40, 40, 100 + i * 40, 400);
                }
            }

            var solution = new Solution();
            // Rate 1 keeps the sizes as given; the first pair of sizes is the board window's outer
            // and client size and the last pair is the top parent's, each outer size adding a
            // 16x39 frame.
            solution.SetSolution(1f, board, 100, 40, 320, 360, true, true, new Size(656, 519), new Size(640, 480), "AfxWnd42s",
                new Size(640, 480), "AfxWnd42s", new Size(656, 519), new Size(640, 480), "AfxFrame");
            solution.PopupConfirmButtonPoints.Add(new ConditionClickPoint("AfxWnd42", "对局", 640, 480, 5, 6));

            var dir = Path.Combine(Path.GetTempPath(), "solution-example");
            foreach (var name in new[] { "one.xqsm", "one.dat" })
            {
                var path = Path.Combine(dir, name);
                solution.SaveToFile(path);
                var loaded = Solution.LoadFromFile(path);
                Console.WriteLine(name + ": location " + loaded.Location + ", board " + loaded.BoardWidth + "x" + loaded.BoardHeight
                    + ", image " + loaded.SolutionTotalImage.Size + ", rule " + loaded.PopupConfirmButtonPoints[0].Condition.ToString().Replace("\n", " "));
                // Each pass saves what the previous pass loaded, so the .dat file is written from
                // the reloaded .xqsm solution.
                solution = loaded;
            }

            // Empty margins map the 640x480 client onto 960x720, a factor of 1.5, so the corner
            // (100, 40) becomes (150, 60) and the 40-pixel cells become 60.
            solution.ScaleForCurrentWindow(new TotalImageTran(solution.BoardWindowClientSize, Margin.Empty, new Size(960, 720), Margin.Empty));
            Console.WriteLine("rescaled to 960x720: location " + solution.Location + ", cell " + solution.CellWidth + "x" + solution.CellHeight);

            var position = new BoardPosition(solution.Left, solution.Top, solution.CellWidth, solution.CellHeight, Solution._defaultStampWidth);
            // On side false, point (4, 0) is counted from the bottom-left crossing, so its stamp
            // is centered on (150 + 4 * 60, 60 + 9 * 60) = (390, 600).
            Console.WriteLine("stamp of the piece at (4, 0): " + position.GetStampRect(false, 4, 0));

            var rule = solution.PopupConfirmButtonPoints[0];
            foreach (var window in Windows)
            {
                // Window 2's class and title both differ from the rule's, so only window 1 can
                // print a click point.
                Console.WriteLine("popup rule on " + window.Value.Item1 + " \"" + window.Value.Item2 + "\": " + (rule.Condition.IsMatch(window.Key) ? "click " + rule.Point : "no match"));
            }
        }
    }
}
