/*
 * Drives Solution through capture, saving and loading, attached .dat files, rewritten key tokens,
 * rescaling, inner margins, JPEG conversion and click-image copying. Each instance writes under
 * its own Guid folder in the temp path, and the constructor installs the Desktop table so loaded
 * popup rules can be matched. Capture builds every solution the same way, so the tests differ only
 * in DPI rate, image size and later changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using IxreVik.Game.Chess.Connector;
using Xunit;

namespace Tests
{
    public class SolutionTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh folder; SaveToFile
        /// writes into it before it exists.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "solution-tests", Guid.NewGuid().ToString("N"));

        public SolutionTests()
        {
            Desktop.Use();
        }

        static Solution Capture(float dpiRate, int width, int height)
        {
            var bmp = new Bitmap(width, height);
            // The red pixel at (3, 4) marks the image so a reload can be checked pixel by pixel.
            bmp.SetPixel(3, 4, Color.Red);
            var size = new Size(width, height);
            var solution = new Solution();
            // Sizes are given at the capture's scale: outer sizes add a 16x39 frame to the client
            // size, and the board is at (100, 40) with size 320x360.
            solution.SetSolution(dpiRate, bmp, 100, 40, 320, 360, true, false, size + new Size(16, 39), size, "AfxWnd42s",
                size, "AfxWnd42s", size + new Size(16, 39), size, "AfxFrame");
            solution.PopupConfirmButtonPoints.Add(new ConditionClickPoint("AfxWnd42", "对局", 640, 480, 5, 6));
            return solution;
        }

        [Fact]
        public void CaptureBringsTheSizesTo96Dpi()
        {
            // At rate 1.5 the 960x720 client becomes 640x480, the outer 976x759 becomes
            // 650.67x506, rounded to 651x506, and the DPI is 96 x 1.5 = 144.
            var solution = Capture(1.5f, 960, 720);
            Assert.Equal(new Size(640, 480), solution.BoardWindowClientSize);
            Assert.Equal(new Size(651, 506), solution.BoardWindowSize);
            Assert.Equal(new Size(640, 480), solution.TopParentClientSize);
            Assert.Equal(144, solution.SolutionDpi_When_DPI_UNAWARE);
            Assert.Equal(new Point(100, 40), solution.Location);
            Assert.Empty(solution.StartButtonPoints);
        }

        /// <summary>
        /// A name containing "_ScaleToTargetSize" loads with ScaleToTargetSize set, while the .xqsm
        /// name loads with it clear.
        /// </summary>
        [Theory]
        [InlineData("one.xqsm")]
        [InlineData("one_ScaleToTargetSize.dat")]
        public void SaveAndLoadKeepTheSolution(string name)
        {
            var path = Path.Combine(_dir, name);
            Capture(1f, 640, 480).SaveToFile(path);
            var loaded = Solution.LoadFromFile(path);
            Assert.Equal(path, loaded.FilePath);
            Assert.Equal(Color.Red.ToArgb(), loaded.SolutionTotalImage.GetPixel(3, 4).ToArgb());
            Assert.Equal(new Point(100, 40), loaded.Location);
            Assert.Equal(360, loaded.BoardHeight);
            Assert.Equal(new Size(640, 480), loaded.BoardWindowClientSize);
            Assert.Equal(new Size(656, 519), loaded.TopParentSize);
            var rule = Assert.Single(loaded.PopupConfirmButtonPoints);
            Assert.Equal(new Point(5, 6), rule.Point);
            // The reloaded rule still tells the game window from the dialog through the Helper
            // functions.
            Assert.True(rule.Condition.IsMatch(Desktop.Game));
            Assert.False(rule.Condition.IsMatch(Desktop.Dialog));
            Assert.Equal(name.Contains("_ScaleToTargetSize"), loaded.ScaleToTargetSize);
        }

        [Fact]
        public void DatSolutionsInTheFolderNamedAfterTheFileAreAttached()
        {
            var path = Path.Combine(_dir, "main.xqsm");
            Capture(1f, 640, 480).SaveToFile(path);
            // A folder named after the main file, without its extension, holds the solutions to
            // attach, each keyed by its file name without extension.
            Capture(1f, 640, 480).SaveToFile(Path.Combine(_dir, "main", "red.dat"));

            var loaded = Solution.LoadFromFile(path);
            Assert.Equal(new Size(640, 480), loaded.AttachedSolutionDict["red"].BoardWindowClientSize);
            // Loading renames red.dat to red.dat.bak, yet a second load still attaches "red".
            Assert.True(File.Exists(Path.Combine(_dir, "main", "red.dat.bak")));
            Assert.False(File.Exists(Path.Combine(_dir, "main", "red.dat")));
            Assert.True(Solution.LoadFromFile(path).AttachedSolutionDict.ContainsKey("red"));

            // black.dat differs from the others only in its 641-pixel client width, and loading
            // then fails with exactly System.Exception, the type Assert.Throws requires.
            Capture(1f, 641, 480).SaveToFile(Path.Combine(_dir, "main", "black.dat"));
            Assert.Throws<Exception>(() => Solution.LoadFromFile(path));
        }

        /// <summary>
        /// Writes type and assembly names with PublicKeyToken=null replaced by a fixed token; it is
        /// used only to serialize, so BindToType is never reached.
        /// </summary>
        class OldBinder : SerializationBinder
        {
            public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = serializedType.Assembly.FullName.Replace("PublicKeyToken=null", "PublicKeyToken=34b7a6e8bf164a9d");
                typeName = serializedType.FullName.Replace("PublicKeyToken=null", "PublicKeyToken=34b7a6e8bf164a9d");
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new NotSupportedException();
            }
        }

        [Fact]
        public void OldDatFilesLoadThroughMyBinder()
        {
            var path = Path.Combine(_dir, "old.dat");
            Directory.CreateDirectory(_dir);
            using (var fs = new FileStream(path, FileMode.Create))
            {
                new BinaryFormatter { Binder = new OldBinder() }.Serialize(fs, Capture(1f, 640, 480));
            }
            Assert.Contains("PublicKeyToken=34b7a6e8bf164a9d", System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(path)));

            // LoadFromFile still reads the file despite the changed token, popup conditions
            // included.
            var loaded = Solution.LoadFromFile(path);
            Assert.Equal(new Size(640, 480), loaded.BoardWindowClientSize);
            Assert.False(loaded.PopupConfirmButtonPoints[0].Condition.IsMatch(Desktop.Dialog));

            var foreign = Path.Combine(_dir, "foreign.dat");
            using (var fs = new FileStream(foreign, FileMode.Create))
            {
                new BinaryFormatter().Serialize(fs, new Version(1, 0));
            }
            // A file holding a Version rather than a Solution fails with SerializationException.
            Assert.Throws<SerializationException>(() => Solution.LoadFromFile(foreign));
        }

        [Fact]
        public void RescaleToAnotherWindow()
        {
            // The old inner area is 640x480 and the new one is 960x720, a factor of 1.5, so (110,
            // 60) maps to ((110 - 10) x 1.5 + 5, (60 - 20) x 1.5 + 8) = (155, 68).
            var tran = new TotalImageTran(new Size(660, 500), new Margin { left = 10, right = 10, top = 20 },
                new Size(970, 728), new Margin { left = 5, right = 5, top = 8 });
            Assert.Equal(new Point(155, 68), tran.ComputeNewPoint(new Point(110, 60)));
            Assert.Equal(new Point(110, 60), tran.RevertToOldPoint(new Point(155, 68)));

            var solution = Capture(1f, 640, 480);
            solution.Location = new Point(110, 60);
            solution.ScaleForCurrentWindow(tran);
            Assert.Equal(new Point(155, 68), solution.Location);
            // The 40-pixel cells of the 320x360 board scale by 1.5 to 60.
            Assert.Equal(60, solution.CellWidth);
            Assert.Equal(60, solution.CellHeight);
        }

        [Fact]
        public void InnerMarginIsTheSolutionsTheNewWindowsOrEmpty()
        {
            var solution = Capture(1f, 640, 480);
            var margin = new Margin { top = 30 };
            // With the top parent's client size equal to the board window's, the given margin
            // comes back unchanged.
            Assert.Equal(margin, solution.GetInnerMargin(margin));
            Assert.Equal(Margin.Empty, solution.GetInnerMargin(Margin.Empty));
            solution.TopParentClientSize = new Size(640, 510);
            // Once the two client sizes differ, the given margin gives way to Margin.Empty, unless
            // an InnerMargin is stored, which wins.
            Assert.Equal(Margin.Empty, solution.GetInnerMargin(margin));
            solution.InnerMargin = new Margin { left = 2 };
            Assert.Equal(solution.InnerMargin.Value, solution.GetInnerMargin(margin));
        }

        static Bitmap Jpeg()
        {
            // The stream stays open because a GDI+ Bitmap read from a stream needs it for its
            // lifetime; the result's RawFormat is JPEG.
            var stream = new MemoryStream();
            new Bitmap(8, 8).Save(stream, ImageFormat.Jpeg);
            return new Bitmap(stream);
        }

        [Fact]
        public void CompressToJpgConvertsTheImagesOfASpecialSolution()
        {
            var normal = Capture(1f, 64, 48);
            var image = normal.SolutionTotalImage;
            // A solution that is not of Special type is left alone and the call returns false,
            // even with the third argument true.
            Assert.False(Solution.CompressSolutonImageToJpg(normal, 80, true));
            Assert.Same(image, normal.SolutionTotalImage);

            var jpeg = Jpeg();
            var solution = Capture(1f, 64, 48);
            var baseSolution = Capture(1f, 64, 48);
            solution.SolutionType = baseSolution.SolutionType = SolutionType.Special;
            solution.AttachedSolutionDict = new Dictionary<string, Solution> { { "a", Capture(1f, 64, 48) } };
            solution.ClickImages = new List<ClickImage> { new ClickImage { Image = new Bitmap(8, 8) }, new ClickImage { Image = jpeg } };
            solution.BaseSoluton = baseSolution;
            solution.AddtionPositions = new List<AddtionPosition> { new AddtionPosition { TotalImage = new Bitmap(8, 8) } };
            // For a Special solution the main, attached, first click, base and addition-position
            // images all become 24-bit JPEG, while a click image already in JPEG keeps its object.
            Assert.True(Solution.CompressSolutonImageToJpg(solution, 80, false));
            foreach (var converted in new[] { solution.SolutionTotalImage, solution.AttachedSolutionDict["a"].SolutionTotalImage,
                solution.ClickImages[0].Image, baseSolution.SolutionTotalImage, solution.AddtionPositions[0].TotalImage })
            {
                Assert.Equal(PixelFormat.Format24bppRgb, converted.PixelFormat);
                Assert.Equal(ImageFormat.Jpeg.Guid, converted.RawFormat.Guid);
            }
            Assert.Same(jpeg, solution.ClickImages[1].Image);

            var chess = new Solution { SolutionType = SolutionType.Special, ChessImages = new Dictionary<string, Bitmap> { { "K", new Bitmap(8, 8) } } };
            // Chess images are converted only when the third argument is true; with false the
            // chess image stays 32-bit and the call returns false.
            Assert.False(Solution.CompressSolutonImageToJpg(chess, 80, false));
            Assert.Equal(PixelFormat.Format32bppArgb, chess.ChessImages["K"].PixelFormat);
            Assert.True(Solution.CompressSolutonImageToJpg(chess, 80, true));
            Assert.Equal(PixelFormat.Format24bppRgb, chess.ChessImages["K"].PixelFormat);
        }

        [Fact]
        public void ClickImageCopyCopiesTheImage()
        {
            var original = new ClickImage { Image = new Bitmap(8, 8), ClickPosition = new Point(3, 4) };
            var copy = original.Copy();
            // Drawing on the copy leaves the original's pixel at ARGB 0, so Copy duplicates the
            // bitmap, and the click position is copied too.
            copy.Image.SetPixel(0, 0, Color.Red);
            Assert.NotSame(original.Image, copy.Image);
            Assert.Equal(0, original.Image.GetPixel(0, 0).ToArgb());
            Assert.Equal(new Point(3, 4), copy.ClickPosition);
        }
    }
}
