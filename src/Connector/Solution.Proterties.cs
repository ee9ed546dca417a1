/*
 * Describes a saved board-recognition setup, its files and its coordinate conversions. Solution
 * holds where the board sits inside a captured window image, the window and parent sizes,
 * recognition thresholds, popup-click rules and the reference bitmaps, all normalised to 96 DPI by
 * SetSolution. SaveToFile and LoadFromFile choose BinaryFormatter for ".dat" paths and BSON for
 * any other extension, using the class maps and Bitmap serializer that the static constructor
 * registers. On load, ".dat" files in a sibling folder are merged into AttachedSolutionDict and
 * the main file is saved again. When used against a window of another size, TotalImageTran maps
 * between the stored image space and the new one, and ScaleForCurrentWindow applies it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Conventions;
using System.Drawing.Imaging;
using System.Linq;
using MongoDB.Bson.Serialization.Serializers;

namespace IxreVik.Game.Chess.Connector
{
    //这个类表示一个方案
    [Serializable]
    public class Solution
    {
       /// <summary>
       /// Set by LoadFromFile to the path it read and never persisted, so a solution built in
       /// memory keeps it null, and GetIsSmartSolution then reports it as smart.
       /// </summary>
       [NonSerialized]
        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        public string FilePath;

        /// <summary>
        /// Runs once, before the first use of Solution, so every BSON read or write already has the
        /// class maps and the Bitmap serializer. The convention applies to every type (t =&gt;
        /// true) and skips elements with no matching member, so files holding extra fields still
        /// load.
        /// </summary>
        static Solution()
        {
            var pack = new ConventionPack();
            pack.Add(new IgnoreExtraElementsConvention(true));
            ConventionRegistry.Register("MyConventions", pack, t => true);

            BsonClassMap.RegisterClassMap<Solution>(cm =>
                {
                    cm.AutoMap();
                });
            BsonClassMap.RegisterClassMap<BaseCondition>(cm =>
            {
                cm.AutoMap();
            });
            BsonClassMap.RegisterClassMap<CombinConditon>(cm =>
            {
                cm.AutoMap();
                // AutoMap is followed by an explicit mapping of the _conditions member, so it is
                // written and read together with the automatically mapped members.
                cm.MapField("_conditions");
            });
            BsonClassMap.RegisterClassMap<WindowClassAndTitleConditon>(cm =>
            {
                cm.AutoMap();
            });
            BsonClassMap.RegisterClassMap<WindowClientSizeConditon>(cm =>
            {
                cm.AutoMap();
            });
            // Without this registration BSON could not store the Bitmap-typed members, such as
            // SolutionTotalImage, ChessImages and ClickImage images.
            BsonSerializer.RegisterSerializer(typeof(Bitmap), new BitmapSerializer());
        }
        public bool IsSmartSolution;
        /// <summary>
        /// True when the flag is set or when FilePath is null or empty, which is the case for any
        /// solution that LoadFromFile did not produce.
        /// </summary>
        public bool GetIsSmartSolution()
        {
            return this.IsSmartSolution || string.IsNullOrEmpty(FilePath);
        }


        public static readonly int _defaultStampWidth = 30;

        [NonSerialized]
        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        public BoardPosition tempBoardPosition;

        [NonSerialized]
        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        public string call001Resonse;

        [NonSerialized]
        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        public Func<string, string> callabcFunc;

        /// <summary>
        /// Forwards to callabcFunc, which is not persisted and must be assigned after creation or
        /// loading before this is called.
        /// </summary>
        public string callabc(string abc)
        {
            return this.callabcFunc(abc);
        }

        /// <summary>
        /// Remembers the last transform passed to ScaleForCurrentWindow, so that later code can map
        /// points back with RevertToOldPoint.
        /// </summary>
        [NonSerialized]
        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        public TotalImageTran totalImageTran;

        /// <summary>
        /// Keyed by the file name without extension of each attached ".dat" file that LoadFromFile
        /// merged in.
        /// </summary>
        public Dictionary<string, Solution> AttachedSolutionDict { get; set; }


        public static readonly int CurrentFormateVersion = 7;
        public int FormateVersion { get; set; }

        /// <summary>
        /// Top-left corner of the board inside the captured client image, in whole pixels; Left and
        /// Top expose it as doubles for the scaling code.
        /// </summary>
        public System.Drawing.Point Location { get; set; }
        public double Left { get { return this.Location.X; } }
        public double Top { get { return this.Location.Y; } }

        /// <summary>
        /// A Xiangqi board has 9 files and 10 ranks, giving 8 column gaps and 9 row gaps; for
        /// example a BoardWidth of 400 gives a CellWidth of 50.
        /// </summary>
        public double CellWidth { get { return BoardWidth / 8; } }
        public double CellHeight { get { return BoardHeight / 9; } }
        public double BoardWidth { get; set; }
        public double BoardHeight { get; set; }

        /// <summary>
        /// Zero means it was never set; the SolutionDpi_When_DPI_UNAWARE getter then writes 96 into
        /// it and returns that.
        /// </summary>
        public int _solutionDpi_When_DPI_UNAWARE = 0;

        [NonSerialized]
        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        public bool IsCustomFenLackChess;
        public Margin? InnerMargin { get; set; }
         /// <summary>
         /// A stored InnerMargin always wins. Otherwise the new window's margin is used only if it
         /// is not all zero and the stored top-parent client height equals the stored board-window
         /// client height. In every other case the result is Margin.Empty.
         /// </summary>
         public Margin GetInnerMargin(Margin newWindowInnerMargin)
         {
             if (this.InnerMargin != null)
             {
                 return this.InnerMargin.Value;
             }
             if (!newWindowInnerMargin.Equals(Margin.Empty))
             {
                 if (this.TopParentClientSize.Height == this.BoardWindowClientSize.Height)
                 {
                     return newWindowInnerMargin;
                 }
             }
             return Margin.Empty;
         }

        public bool? CanUseCopyWindow { get; set; }
        public bool CanUsePrintWindow { get; set; }
        public Size BoardWindowSize { get; set; }
        private Size TotalImageSize { get; set; }
        /// <summary>
        /// Stored under the private TotalImageSize property and exposed under this name, so both
        /// names refer to the same value.
        /// </summary>
        public Size BoardWindowClientSize { get { return this.TotalImageSize; } set { this.TotalImageSize = value; } }
        public string WindowClassName { get; set; }
        public Size TopParentClientSize { get; set; }
        public Size ParentClientSize { get; set; }
        public string ParentWindowClassName { get; set; }
        public Size TopParentSize { get; set; }
        public int SolutionDpi_When_DPI_UNAWARE
        {
            get
            {
                if (this._solutionDpi_When_DPI_UNAWARE == 0) this._solutionDpi_When_DPI_UNAWARE = 96;
                return this._solutionDpi_When_DPI_UNAWARE;
            }
        }
        public string TopParentWindowClassName { get; set; }
        public ChessGameType ChessGameType { get; set; }
        public SolutionType SolutionType { get; set; }
        public decimal MouseEventDelayRate { get; set; }

        #region 系统参数
        public bool AntiDetect { get; set; }
        public int AntiDetectRank { get; set; }
        public bool UseRealMouseSimulator { get; set; }
        public bool ForceTopmostPF { get; set; }
        public bool UseDragAndDrop { get; set; }
        #endregion

        #region 共同参数
        /// <summary>
        /// Static, so one value is shared by every Solution instance, and ChessWidthForDark only
        /// reads it.
        /// </summary>
        public static int ChessWidthForDark_static { get; set; } = 16;
        public int MaxColorDiff { get; set; }
        public bool InvertColor { get; set; }
        public int StampWidth { get; set; }
        public double? StampWidthPercent { get; set; }
        public int ChessWidthForDark { get { return ChessWidthForDark_static; } }
        /// <summary>
        /// 最小相似度, 例如: 0.97f
        /// </summary>
        public float TMSimilarityThreshold { get; set; }
        public int MinTotalScore { get; set; }
        public float BMMinMatchRate { get; set; }
        public float BMSimilarityThreshold { get; set; }
        public int BMBlockSize { get; set; }
        public int BMSearchRadius { get; set; }
        public double TrapezoidRate { get; set; }
        public double? ImageDiffPercent { get; set; }
        public int ImageDiffForTM { get; set; }
        /// <summary>
        /// Each dimension is multiplied and then rounded to the nearest integer; for example
        /// 1000x800 at rate 0.8 gives 800x640.
        /// </summary>
        public static Size SizeToRate(Size size, double rateX, double rateY)
        {
            return new Size((int)Math.Round(size.Width * rateX), (int)Math.Round(size.Height * rateY));
        }
        public static Size SizeToRate(Size size, double rate)
        {
            return new Size((int)Math.Round(size.Width * rate), (int)Math.Round(size.Height * rate));
        }
        public static SizeF SizeToRate(SizeF size, double rate)
        {
            return new SizeF((float)(size.Width * rate), (float)(size.Height * rate));
        }
        public static Point PointToRate(Point point, double rateX, double rateY)
        {
            return new Point((int)Math.Round(point.X * rateX), (int)Math.Round(point.Y * rateY));
        }
        public static Point PointToRate(Point point, double rate)
        {
            return new Point((int)Math.Round(point.X * rate), (int)Math.Round(point.Y * rate));
        }
        public static PointF PointToRate(PointF point, double rate)
        {
            return new PointF((float)(point.X * rate), (float)(point.Y * rate));
        }

        /// <summary>
        /// Scales the location and the size by the same rate, so a rectangle at (10,20) of size
        /// 100x50 at rate 2 becomes (20,40) of size 200x100.
        /// </summary>
        public static Rectangle RectangleToRate(Rectangle rect, double rate)
        {
            return new Rectangle(PointToRate(rect.Location, rate), SizeToRate(rect.Size, rate));
        }
        public static RectangleF RectangleToRate(RectangleF rect, double rate)
        {
            return new RectangleF(PointToRate(rect.Location, rate), SizeToRate(rect.Size, rate));
        }
        /// <summary>
        /// Must be called before the stored location and board size are used against a window whose
        /// client image differs in size or margins. It mutates this instance, so calling it twice
        /// compounds the scaling. Only Location, BoardWidth and BoardHeight change; the stored
        /// window sizes keep their old values.
        /// </summary>
        public void ScaleForCurrentWindow(TotalImageTran totalImageTran)
        {
            this.totalImageTran = totalImageTran;
            //对当前solution进行等比缩放, 等比缩放参数来自于 坐标 或者窗口大小
            double xOld = this.Left;
            double yOld = this.Top;

            //将两种 SolutionTotalImageClient 之间的定位 坐标转换一下.
            int xNew = totalImageTran.ComputeNewX(xOld);
            int yNew = totalImageTran.ComputeNewY(yOld);
            this.Location = new Point(xNew, yNew);

            // Board size has no margin offset, so it is scaled by the inner-area ratios alone,
            // while the location also shifts by the margins.
            this.BoardWidth = this.BoardWidth * totalImageTran.ScaleX;
            this.BoardHeight = this.BoardHeight * totalImageTran.ScaleY;
        }
        public int SCDGeometricalThreshold { get; set; }

        #endregion

        public int SCDDifferenceThreshold { get; set; }
        public bool ScaleToTargetSize { get; set; }
        #region 【非常】重要

        public bool? ReserveKing { get; set; }
        public Bitmap SolutionTotalImage { get; set; }

        /// <summary>
        /// key是大写字母
        /// </summary>
        public Dictionary<string, Bitmap> ChessImages { get; set; }

        #region 自动点掉弹窗

        public bool AutoClosePopup { get; set; }
        public List<ConditionClickPoint> PopupConfirmButtonPoints { get; set; }
        public List<ConditionCloseWindow> PopupConfirmCloseWindow { get; set; }
        public List<ConditionClickPoint> StartButtonPoints { get; set; }

        /// <summary>
        /// 目前主要用于 PlayBack
        /// </summary>
        public List<ClickImage> ClickImages { get; set; }

        #endregion

        public LeftRight LeftRight { get; set; }
        public string CustomFen { get; set; }
        public string FullFenOfSolutionImage { get; set; }
        public string BaseSolutonFileName { get; set; }

        /// <summary>
        /// 目前只能用于 Monitor Branch
        /// </summary>
        public Solution BaseSoluton { get; set; }

        public bool NeedScaleChessInBaseSolution { get; set; }

        /// <summary>
        /// Kept as a public nullable field so that it is persisted, and a missing value reads as
        /// true through the property below.
        /// </summary>
        public bool? _NeedComputeChessDiffByKing;
        /// <summary>
        /// 目前只能用于 播放 Branch
        /// </summary>
        public bool NeedComputeChessDiffByKing
        {
            get
            {
                if (this._NeedComputeChessDiffByKing == null) this._NeedComputeChessDiffByKing = true;
                return this._NeedComputeChessDiffByKing.Value;
            }
            set
            {
                this._NeedComputeChessDiffByKing = value;
            }
        }

        public List<AddtionPosition> AddtionPositions { get; set; }

        #endregion

        /// <summary>
        /// The window sizes passed in are in image pixels and are divided by the DPI rate, so they
        /// are stored as at 96 DPI; the location and board size are stored as given. With a rate of
        /// 1.25, a 1000x800 client size is stored as 800x640 and the recorded DPI becomes 120.
        /// </summary>
        public void SetSolution(
            float DpiScale_ImagePixel_ConvertTo_UI_Rate,
            Bitmap bmpClient,
            double left,
            double top,
            double boardWidth,
            double boardHeight,
            bool canUseCopyWindow,
            bool canUsePrintWindow,
            Size boardWindowSize,
            Size totalClientSize,
            string windowClassName,
            Size parentClientSize,
            string parentWindowClassName,
            Size topParentSize,
            Size topParentClientSize,
            string topParentWindowClassName
            )
        {
            this.SolutionTotalImage = bmpClient;
            this.Location = new Point((int)Math.Round(left), (int)Math.Round(top));
            this.BoardWidth = boardWidth;
            this.BoardHeight = boardHeight;
            this.CanUseCopyWindow = canUseCopyWindow;
            this.CanUsePrintWindow = canUsePrintWindow;
            this.BoardWindowSize = boardWindowSize;
            this.BoardWindowClientSize = totalClientSize;
            this.WindowClassName = windowClassName;
            this.ParentClientSize = parentClientSize;
            this.ParentWindowClassName = parentWindowClassName;
            this.TopParentSize = topParentSize;
            this.TopParentClientSize = topParentClientSize;
            this.TopParentWindowClassName = topParentWindowClassName;
            //经过转换可以 转成 标准模式 96dpi
            this.BoardWindowSize = Solution.SizeToRate(this.BoardWindowSize, 1f / DpiScale_ImagePixel_ConvertTo_UI_Rate);
            this.BoardWindowClientSize = Solution.SizeToRate(this.BoardWindowClientSize, 1f / DpiScale_ImagePixel_ConvertTo_UI_Rate);
            this.ParentClientSize = Solution.SizeToRate(this.ParentClientSize, 1f / DpiScale_ImagePixel_ConvertTo_UI_Rate);
            this.TopParentSize = Solution.SizeToRate(this.TopParentSize, 1f / DpiScale_ImagePixel_ConvertTo_UI_Rate);
            this.TopParentClientSize = Solution.SizeToRate(this.TopParentClientSize, 1f / DpiScale_ImagePixel_ConvertTo_UI_Rate);
            // Records the capture DPI, for example 1.5 gives 144, so that
            // SolutionDpi_When_DPI_UNAWARE can report it later.
            this._solutionDpi_When_DPI_UNAWARE = (int)Math.Round(DpiScale_ImagePixel_ConvertTo_UI_Rate * 96);

            // Replaces any existing popup and start-button rules with empty lists.
            this.PopupConfirmButtonPoints = new List<ConditionClickPoint>();
            this.PopupConfirmCloseWindow = new List<ConditionCloseWindow>();
            this.StartButtonPoints = new List<ConditionClickPoint>();
        }

        /// <summary>
        /// By De Morgan the first clause is true when the type is Special, drag-and-drop is on, or
        /// the real mouse simulator is on. The result is also true when ReserveKing is true or the
        /// installed UI culture has an LCID other than 2052. So a Normal solution using neither
        /// mouse option, with ReserveKing null or false, on an LCID 2052 system returns false.
        /// </summary>
        public bool NeedRigister()
        {
            return !(this.SolutionType != SolutionType.Special && this.UseDragAndDrop == false && this.UseRealMouseSimulator == false) ||
                this.ReserveKing == true || 
                CultureInfo.InstalledUICulture.LCID != 2052;//中国专用
        }

        /// <summary>
        /// The directory is created when it is missing, and an existing file is overwritten. The
        /// extension chooses the format: ".dat" in any letter case uses BinaryFormatter, and every
        /// other extension uses BSON.
        /// </summary>
        public void SaveToFile(string filePath)
        {
            string dir = Path.GetDirectoryName(filePath);
            if (Directory.Exists(dir) == false)
            {
                Directory.CreateDirectory(dir);
            }
            // Clears the per-piece images on the live object whenever a total image exists, so
            // they are neither saved nor available afterwards. The per-piece images of attached
            // solutions are cleared in every case.
            if (this.SolutionTotalImage != null)
            {
                this.ChessImages?.Clear();
            }
            if (this.AttachedSolutionDict != null)
            {
                foreach (var item in this.AttachedSolutionDict.Values)
                {
                    item.ChessImages?.Clear();
                }
            }
            if (filePath.EndsWith(".dat", StringComparison.InvariantCultureIgnoreCase))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    // The formatter comes from MyBinder, so loading through LoadFromFile must use
                    // the same helper for type binding to match.
                    BinaryFormatter formatter = MyBinder.GetBinaryFormatter();
                    formatter.Serialize(fs, this);
                }
            }
            else
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                using (var writer = new BsonBinaryWriter(fs))
                {
                    var context = BsonSerializationContext.CreateRoot(writer);
                    var s = BsonSerializer.LookupSerializer<Solution>();
                    s.Serialize(context, this);
                }
            }
        }
        /// <summary>
        /// 可以接受四个级别的路径 如 "Target/起风/repo_落/001.xqsm"
        /// </summary>
        /// <returns></returns>
        public static Solution LoadFromFile(string filePath)
        {
            // ".dat" is read with BinaryFormatter, and any other extension is read as one BSON
            // document through the serializer registered by the static constructor.
            Solution solution = null;
            if (filePath.EndsWith(".dat", StringComparison.InvariantCultureIgnoreCase))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open))
                {
                    BinaryFormatter formatter = MyBinder.GetBinaryFormatter();
                    solution = formatter.Deserialize(fs) as Solution;
                }
            }
            else
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open))
                using (BsonBinaryReader reader = new BsonBinaryReader(fs))
                {
                    var s = BsonSerializer.LookupSerializer<Solution>();
                    var context = BsonDeserializationContext.CreateRoot(reader);
                    solution = s.Deserialize(context);
                }
            }
            solution.FilePath = filePath;
            // The match ignores letter case because both sides are lowered, so
            // "001_scaletotargetsize.xqsm" also turns the flag on.
            if (Path.GetFileNameWithoutExtension(solution.FilePath).ToLower().EndsWith("_ScaleToTargetSize".ToLower()))
            {
                solution.ScaleToTargetSize = true;
            }
            //扫描所有附属的方案
            System.IO.DirectoryInfo dirInfo = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(solution.FilePath)));
            if (dirInfo.Exists)
            {
                if (solution.AttachedSolutionDict == null)
                {
                    solution.AttachedSolutionDict = new Dictionary<string, Solution>();
                }
                FileInfo[] attachedFiles = dirInfo.GetFiles("*.dat");
                if (attachedFiles.Length > 0)
                {
                    foreach (FileInfo item in attachedFiles)
                    {
                        // Each attachment is loaded through this same method, so its own sibling
                        // folder is scanned and merged too.
                        Solution attachedSolution = Solution.LoadFromFile(item.FullName);
                        // Any attachment whose client size differs from the main solution's stops
                        // the whole load with an exception, before the merged file is saved or any
                        // attachment is renamed.
                        if (attachedSolution.BoardWindowClientSize != solution.BoardWindowClientSize)
                        {
                            throw new Exception("方案窗口大小必须一致");
                        }
                        solution.AttachedSolutionDict[Path.GetFileNameWithoutExtension(item.FullName)] = attachedSolution;
                    }
                    //进行第一次的转换.
                    solution.SaveToFile(filePath);
                    //合并保存之后才把附属方案改名为.bak
                    foreach (FileInfo item in attachedFiles)
                    {
                        // Once renamed, the files no longer end in ".dat", so a later load does
                        // not merge them again.
                        System.IO.File.Move(item.FullName, item.FullName + ".bak");
                    }
                }
            }

            return solution;
        }

        /// <summary>
        /// 设置行棋方.
        /// </summary>
        public virtual void BeforeInitSolution()
        {
            throw new NotImplementedException("BeforeInitSolution 方法只能在子类中被执行.");
        }

        public virtual void InitSolution()
        {
            throw new NotImplementedException("InitSolution 方法只能在子类中被执行.");
        }

        /// <summary>
        /// 压缩solution总图和子solution总图 采用jpg格式
        /// <para>为了兼容老版本Solution, 压缩操作会保留原图像格式</para>
        /// </summary>
        /// <param name="solution"></param>
        /// <param name="qualityLevel">图像质量等级 0~100</param>
        public static bool CompressSolutonImageToJpg(Solution solution, long qualityLevel, bool forceForTest)
        {
            bool success = false;
            if (solution.SolutionType == SolutionType.Normal)
            {
                return success;
            }

            if (solution.SolutionTotalImage != null)
            {
                solution.SolutionTotalImage = ChangeBmpRawFormatToJpg(solution.SolutionTotalImage, qualityLevel);

                if (solution.AttachedSolutionDict != null)
                {
                    foreach (var item in solution.AttachedSolutionDict)
                    {
                        item.Value.SolutionTotalImage = ChangeBmpRawFormatToJpg(item.Value.SolutionTotalImage, qualityLevel);
                    }
                }
                if (solution.ClickImages != null)//仅仅针对播放方案
                {
                    foreach (var item in solution.ClickImages)
                    {
                        item.Image = ChangeBmpRawFormatToJpg(item.Image, qualityLevel);
                    }
                }
                if (solution.BaseSoluton != null)
                {
                    CompressSolutonImageToJpg(solution.BaseSoluton, qualityLevel, forceForTest);
                }
                if (solution.AddtionPositions != null)
                {
                    foreach (var item in solution.AddtionPositions)
                    {
                        item.TotalImage = ChangeBmpRawFormatToJpg(item.TotalImage, qualityLevel);
                    }
                }

                success = true;
            }
            else if (forceForTest)
            {
                if (solution.ChessImages != null)
                {
                    // The keys are copied to an array first, because assigning through the indexer
                    // while enumerating the key collection itself would throw.
                    foreach (var key in solution.ChessImages.Keys.ToArray())
                    {
                        solution.ChessImages[key] = ChangeBmpRawFormatToJpg(solution.ChessImages[key], qualityLevel);
                    }
                }
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Linear search of the installed GDI+ encoders by format GUID; returns null when none
        /// matches.
        /// </summary>
        internal static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Input that is already JPEG is returned unchanged, and a warning is written, so the
        /// quality level is not applied again.
        /// </summary>
        private static Bitmap ChangeBmpRawFormatToJpg(Bitmap bmpOld, long qualityLevel)
        {
            if (bmpOld.RawFormat.Guid == ImageFormat.Jpeg.Guid)
            {
                Console.Error.WriteLine("原始solution的图片是 Jpeg格式的, 应当是已经转换过的, 因此这里不再转换, 注意: 图像质量等级没有改变. 请使用为压缩的PNG或者BMP格式图片的solution进行压缩");
                return bmpOld;
            }
            var encoder = GetEncoder(ImageFormat.Jpeg);
            //对图像存储类型 采用高质量格式
            System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;
            EncoderParameters myEncoderParameters = new EncoderParameters(1);
            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, qualityLevel);
            myEncoderParameters.Param[0] = myEncoderParameter;
            // The stream is left open because a GDI+ Bitmap built from a stream needs that stream
            // for as long as the bitmap lives.
            var memStream = new MemoryStream();
            bmpOld.Save(memStream, encoder, myEncoderParameters);
            //解码出的jpg已是24位RGB, 不再Clone, 以保留Jpeg格式, 保存时才会按jpg压缩
            return new Bitmap(memStream);
        }

        /// <summary>
        /// Each dimension may differ by at most 3 pixels, inclusive: 800x600 and 803x597 are
        /// similar, while 804x600 is not.
        /// </summary>
        public static bool SizeSimilar(Size a, Size b)
        {
            if (Math.Abs(a.Width - b.Width) > 3)
            {
                return false;
            }
            else if (Math.Abs(a.Height - b.Height) > 3)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// An extra board capture with its own total image, location and size;
    /// CompressSolutonImageToJpg re-encodes its image together with the main one.
    /// </summary>
    [Serializable]
    public class AddtionPosition
    {
        public Bitmap TotalImage { get; set; }

        public System.Drawing.Point Location { get; set; }

        public double BoardWidth { get; set; }

        public double BoardHeight { get; set; }
    }

    /// <summary>
    /// 本结构包含图像转换的 从老的方案空间到新的方案空间的转换
    /// </summary>
    public struct TotalImageTran
    {
        public Margin oldMargin { get; private set; }
        public SizeD oldTotalSize { get; private set; }
        public Margin newMargin { get; private set; }
        public SizeD newTotalSize { get; private set; }
        public double ScaleX { get; private set; }
        public double ScaleY { get; private set; }

        /// <summary>
        /// Each scale factor compares the inner area, which is the total size minus both margins.
        /// With an old width of 800 and margins 10/10, and a new width of 1600 and margins 20/20,
        /// ScaleX is 1560/780 = 2.
        /// </summary>
        public TotalImageTran(SizeD oldTotalSize, Margin oldMargin, SizeD newTotalSize, Margin newMargin)
        {
            this.oldMargin = oldMargin;
            this.oldTotalSize = oldTotalSize;
            this.newMargin = newMargin;
            this.newTotalSize = newTotalSize;
            this.ScaleX = (newTotalSize.Width - newMargin.left - newMargin.right) / (oldTotalSize.Width - oldMargin.left - oldMargin.right);
            this.ScaleY = (newTotalSize.Height - newMargin.top - newMargin.bottom) / (oldTotalSize.Height - oldMargin.top - oldMargin.bottom);
        }

        /// <summary>
        /// Removes the old left margin, scales, then adds the new one; with the example above, x =
        /// 110 maps to (110 - 10) * 2 + 20 = 220.
        /// </summary>
        public int ComputeNewX(double x)
        {
            double xNew = (x - this.oldMargin.left) * this.ScaleX + this.newMargin.left;
            return (int)Math.Round(xNew);
        }
        public int ComputeNewY(double y)
        {
            double yNew = (y - this.oldMargin.top) * this.ScaleY + this.newMargin.top;
            return (int)Math.Round(yNew);
        }
        public Point ComputeNewPoint(Point p)
        {
            int xNew = ComputeNewX(p.X);
            int yNew = ComputeNewY(p.Y);
            return new Point(xNew, yNew);
        }

        /// <summary>
        /// Inverse of ComputeNewX up to rounding; 220 maps back to (220 - 20) / 2 + 10 = 110.
        /// </summary>
        public int RevertToOldX(double x)
        {
            double xOld = (x - this.newMargin.left) / this.ScaleX + this.oldMargin.left;
            return (int)Math.Round(xOld);
        }
        public int RevertToOldY(double y)
        {
            double yOld = (y - this.newMargin.top) / this.ScaleY + this.oldMargin.top;
            return (int)Math.Round(yOld);
        }
        public Point RevertToOldPoint(Point p)
        {
            int xOld = RevertToOldX(p.X);
            int yOld = RevertToOldY(p.Y);
            return new Point(xOld, yOld);
        }
    }

    /// <summary>
    /// The implicit conversions let a Size or SizeF be passed wherever TotalImageTran expects a
    /// SizeD.
    /// </summary>
    public struct SizeD
    {
        public double Width;
        public double Height;
        public static implicit operator SizeD(Size p)
        {
            return new SizeD { Width = p.Width, Height = p.Height };
        }
        public static implicit operator SizeD(SizeF p)
        {
            return new SizeD { Width = p.Width, Height = p.Height };
        }
    }

    [Serializable]
    public struct Margin
    {
        public double left, right, top, bottom;
        /// <summary>
        /// Two margins are equal only when all four sides match exactly, which is how
        /// GetInnerMargin detects Margin.Empty.
        /// </summary>
        public override bool Equals(object obj)
        {
            Margin a = (Margin)obj;
            if (a.top != this.top) return false;
            if (a.bottom != this.bottom) return false;
            if (a.left != this.left) return false;
            if (a.right != this.right) return false;
            return true;
        }

        /// <summary>
        /// All four sides are zero.
        /// </summary>
        public static Margin Empty = new Margin { };
    }

    /// <summary>
    /// Stores a bitmap as a single BSON binary value holding the image encoded in its own
    /// RawFormat, so images already converted to JPEG stay JPEG in the file. A null bitmap is
    /// written as BSON null.
    /// </summary>
    public class BitmapSerializer : ClassSerializerBase<Bitmap>
    {
        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, Bitmap value)
        {
            if (value == null)
            {
                context.Writer.WriteNull();
            }
            else
            {
                using (var ms = new System.IO.MemoryStream())
                {
                    value.Save(ms, value.RawFormat);
                    byte[] imgBytes = ms.ToArray();
                    context.Writer.WriteBinaryData(new BsonBinaryData(imgBytes));
                }
            }
        }

        public override Bitmap Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            if (context.Reader.CurrentBsonType == BsonType.Null)
            {
                context.Reader.ReadNull();
                return null;
            }
            else
            {
                // The memory stream is not disposed, because the returned Bitmap still reads from
                // it.
                byte[] dataBytes = context.Reader.ReadBinaryData().AsByteArray;
                return new Bitmap(new MemoryStream(dataBytes));
            }
        }
    }


    /// <summary>
    /// A serializable holder for the index of the solution in current use.
    /// </summary>
    [Serializable]
    public class SolutionDebugInfo
    {
        public int CurrentSolutionIndex;
    }
}
