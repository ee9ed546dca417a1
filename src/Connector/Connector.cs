/*
 * Defines window conditions and the click or close actions they guard. Conditions form a tree:
 * BaseCondition matches anything, CombinConditon requires every child to match, and the window
 * conditions test the handle passed as the first IsMatch argument through the Helper delegates,
 * which must be assigned first. ScaleByDpi pushes a rate down the tree to resize stored client
 * sizes. ConditionClickPoint and ConditionCloseWindow pair a condition with a point or a close
 * request, and ClickImage pairs a bitmap and its location with a click position and a dialog
 * condition.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace IxreVik.Game.Chess.Connector
{
    [Serializable]
    public class ClickImage
    {
        public Point ImageLeftTop { get; set; }

        public Bitmap Image { get; set; }

        public Point ClickPosition { get; set; }

        public int MaxDiff { get; set; }
        public CombinConditon DialogConditon { get; set; }
        public bool RelativeToTopWindow { get; set; }

        /// <summary>
        /// MemberwiseClone copies references, so the Bitmap is cloned separately to give the copy
        /// its own image, while DialogConditon stays shared by both. A null Image throws
        /// NullReferenceException here.
        /// </summary>
        public ClickImage Copy()
        {
            var item = this.MemberwiseClone() as ClickImage;
            item.Image = item.Image.Clone() as Bitmap;
            return item;
        }
    }
    [Serializable]
    public class BaseCondition
    {
        public virtual bool IsMatch(params object[] paramObs)
        {
            return true;
        }

        public virtual void ScaleByDpi(float dpiScale_ImagePixel_ConvertTo_UI_Rate)
        {            
        }
    }

    [Serializable]
    public class CombinConditon : BaseCondition
    {
        /// <summary>
        /// Children are tested and scaled in insertion order.
        /// </summary>
        List<BaseCondition> _conditions = new List<BaseCondition>();

        public void Add(BaseCondition condition)
        {
            _conditions.Add(condition);
        }

        public override void ScaleByDpi(float dpiScale_ImagePixel_ConvertTo_UI_Rate)
        {
            foreach(var item in _conditions)
            {
                item.ScaleByDpi(dpiScale_ImagePixel_ConvertTo_UI_Rate);
            }
        }

        /// <summary>
        /// Logical AND that stops at the first failing child; an empty combination matches.
        /// </summary>
        public override bool IsMatch(params object[] paramObs)
        {
            foreach (var item in _conditions)
            {
                if (!item.IsMatch(paramObs))
                {
                    return false;
                }
            }
            return true;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("CombinConditon class:\n");
            foreach (var item in _conditions)
            {
                sb.Append(item.ToString() + "\n");
            }

            return sb.ToString();
        }
    }

    public class Helper
    {
        /// <summary>
        /// The window conditions call these hooks without null checks, so their IsMatch throws
        /// NullReferenceException until the hooks are assigned.
        /// </summary>
        public static Func<IntPtr, string> GetClassName;
        public static Func<IntPtr, string> GetWindowText;
        public static Func<IntPtr, Rectangle> GetWindowClientRectangle;      
    }


    [Serializable]
    public class WindowClassAndTitleConditon : BaseCondition
    {        
        public string Class { get; set; }

        public string Title { get; set; }

        public WindowClassAndTitleConditon() { }

        public WindowClassAndTitleConditon(string @class , string title)
        {
            Class = @class;
            Title = title;
        }

        /// <summary>
        /// 窗口类名相似度匹配
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool WindowClassLike(string a, string b)
        {

            //长度不同时保证a长,比较前7个字符
            if (string.IsNullOrEmpty(a))
            {
                return string.IsNullOrEmpty(b);
            }
            else
            {
                if (string.IsNullOrEmpty(b))
                {
                    return false;
                }
                else
                {
                    // Only the first seven characters of the shorter string are compared with the
                    // longer one: "ABCDEFGHIJ" and "ABCDEFGXY" match on "ABCDEFG", and "ABC"
                    // matches "ABCDEF". Two null or empty strings match; one empty string does
                    // not.
                    if (a.Length < b.Length)
                    {
                        var tmp = a;
                        a = b;
                        b = tmp;
                    }
                    var len = Math.Min(7, b.Length);
                    return a.Substring(0, len) == b.Substring(0, len);
                }
            }
        }

        /// <summary>
        /// paramObs[0] must be a boxed IntPtr window handle; with no arguments the condition fails.
        /// A null Class or Title drops that part of the test; the title must match exactly, the
        /// class only through WindowClassLike.
        /// </summary>
        public override bool IsMatch(params object[] paramObs)
        {
            bool isMatch;
            if (paramObs.Length <= 0)
            {
                isMatch = false;
            }
            else
            {
                var windowHandle = (IntPtr)paramObs[0];
                var windowClassStr = Helper.GetClassName(windowHandle);
                var windowTitleStr = Helper.GetWindowText(windowHandle);

                //没有条件限制
                if (Class == null && Title == null)
                {
                    isMatch = true;
                }
                else if (Class == null)//窗口名相等
                {
                    isMatch = windowTitleStr == Title;
                }
                else if (Title == null)//窗口类相似
                {
                    isMatch = WindowClassLike(windowClassStr, Class);
                }
                else//两个条件合取
                {
                    isMatch = WindowClassLike(windowClassStr, Class) && windowTitleStr == Title;
                }
            }

            return isMatch;
        }

        public override string ToString()
        {
            return "WindowClassAndTitleConditon class:" + Class + " Title:" + Title;
        }
    }

    [Serializable]
    public class WindowClientSizeConditon : BaseCondition
    {
        public Size ClientSize{get;set;}

        public WindowClientSizeConditon()
        {

        }
        public WindowClientSizeConditon(int sizeX, int sizeY)
        {
            ClientSize = new Size(sizeX, sizeY);
        }        
        /// <summary>
        /// Each dimension is scaled and rounded, e.g. 800x600 at rate 1.25 becomes 1000x750.
        /// </summary>
        public static Size SizeToRate(Size size, double totalRate)
        {
            return new Size((int)Math.Round(size.Width * totalRate), (int)Math.Round(size.Height * totalRate));
        }
        public static Point PointToRate(Point point, double totalRate)
        {
            return new Point((int)Math.Round(point.X * totalRate), (int)Math.Round(point.Y * totalRate));
        }

        /// <summary>
        /// Overwrites ClientSize, so calling this twice applies the rate twice.
        /// </summary>
        public override void ScaleByDpi(float dpiScale_ImagePixel_ConvertTo_UI_Rate)
        {
            ClientSize = SizeToRate(ClientSize, dpiScale_ImagePixel_ConvertTo_UI_Rate);             
        }

        /// <summary>
        /// Compares the stored size with the client rectangle size of the handle in paramObs[0]; no
        /// arguments means no match.
        /// </summary>
        public override bool IsMatch(params object[] paramObs)
        {
                        
            if (paramObs.Length > 0)
            {
                var handle = (IntPtr)paramObs[0];                
                var totalRect = Helper.GetWindowClientRectangle(handle);
                return Solution.SizeSimilar(ClientSize, totalRect.Size);
            }
            else
            {
                return false;
            }                      
        }
        public override string ToString()
        {
            return "WindowClientSizeConditon.FormSize:" + ClientSize.ToString();
        }
    }

    [Serializable]
    public class ConditionClickPoint
    {
        public ConditionClickPoint(BaseCondition condition, Point point)
        {
            Condition = condition;
            Point = point;
        }
        /// <summary>
        /// Constructors taking no condition use BaseCondition, which always matches; the
        /// six-argument form requires both the class/title test and the size test to pass.
        /// </summary>
        public ConditionClickPoint(Point point)
        {
            Condition = new BaseCondition();
            Point = point;
        }
        public ConditionClickPoint(int x, int y)
        {
            Condition = new BaseCondition();
            Point = new Point(x, y);
        }

        public ConditionClickPoint(string @class, string title, int pointX, int pointY)
        {
            Condition = new WindowClassAndTitleConditon(@class, title);
            Point = new Point(pointX, pointY);
        }
        public ConditionClickPoint(int sizeX, int sizeY, int pointX, int pointY)
        {
            Condition = new WindowClientSizeConditon(sizeX, sizeY);
            Point = new Point(pointX, pointY);
        }
        public ConditionClickPoint(string @class, string title, int sizeX, int sizeY, int pointX, int pointY)
        {
            var condition1 = new WindowClassAndTitleConditon(@class, title);
            var condition2 = new WindowClientSizeConditon(sizeX, sizeY);
            var condition = new CombinConditon();
            condition.Add(condition1);
            condition.Add(condition2);
            Condition = condition;
            Point = new Point(pointX, pointY);
        }
        private int _interDelayMillisecond;

        public BaseCondition Condition { get; set; }        
        public Point Point { get; set; }

        public bool ForceRealClick { get; set; }
        public bool ExecuteOnlyWhenINoKing { get; set; }

        public override string ToString()
        {
            // A null Condition prints as an empty string rather than throwing.
            return "Condition:" + Condition?.ToString() + " Point:" + Point.ToString();
        }

        /// <summary>
        /// Reads below 50 are raised to 50 and stored back, e.g. setting 20 and then reading gives
        /// 50; the setter itself accepts any value.
        /// </summary>
        public int InterDelayMillisecond
        {
            get
            {
                if (_interDelayMillisecond < 50) _interDelayMillisecond = 50;
                return _interDelayMillisecond;
            }

            set
            {
                _interDelayMillisecond = value;
            }
        }
    }

    [Serializable]
    public class ConditionCloseWindow
    {
        public ConditionCloseWindow(BaseCondition condition)
        {
            Condition = condition;
        }
        /// <summary>
        /// With no arguments the close request matches any window, since BaseCondition always
        /// returns true.
        /// </summary>
        public ConditionCloseWindow()
        {
            Condition = new BaseCondition();
        }

        public ConditionCloseWindow(int sizeX, int sizeY)
        {            
            Condition = new WindowClientSizeConditon(sizeX, sizeY);
        }
        public ConditionCloseWindow(string @class, string title)
        {
            Condition = new WindowClassAndTitleConditon(@class, title);
        }
        public ConditionCloseWindow(string @class, string title, int sizeX, int sizeY)
        {
            var condition1 = new WindowClassAndTitleConditon(@class, title);
            var condition2 = new WindowClientSizeConditon(sizeX, sizeY);
            var condition = new CombinConditon();
            condition.Add(condition1);
            condition.Add(condition2);
            Condition = condition;
        }

        public BaseCondition Condition { get; set; }
        public bool ExecuteOnlyWhenINoKing { get; set; }

        public override string ToString()
        {
            return "Condition:" + Condition?.ToString();
        }
    }
}
