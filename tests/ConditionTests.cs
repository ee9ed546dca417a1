/*
 * Tests window conditions against a fixed two-window table: Desktop.Use points the Helper class,
 * title and client-rectangle functions at that table, and the constructor calls it so each test
 * sees the same windows. The cases cover class-prefix and title matching, client size within three
 * pixels, combined conditions that need every part, matching with no handle, and DPI scaling that
 * reaches into a combined condition.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using IxreVik.Game.Chess.Connector;
using Xunit;

namespace Tests
{
    // The windows a caller's Helper functions would find on the desktop.
    static class Desktop
    {
        public static readonly IntPtr Game = (IntPtr)1, Dialog = (IntPtr)2;
        static readonly Dictionary<IntPtr, Tuple<string, string, Size>> Windows = new Dictionary<IntPtr, Tuple<string, string, Size>>
        {
            { Game, Tuple.Create("AfxWnd42s", "对局", new Size(640, 480)) },
            { Dialog, Tuple.Create("Button", "确定", new Size(200, 100)) },
        };

        public static void Use()
        {
            Helper.GetClassName = h => Windows[h].Item1;
            Helper.GetWindowText = h => Windows[h].Item2;
            // The client rectangle sits at (8, 30), so size conditions must compare its size, not
            // its corner.
            Helper.GetWindowClientRectangle = h => new Rectangle(new Point(8, 30), Windows[h].Item3);
        }
    }

    public class ConditionTests
    {
        public ConditionTests()
        {
            Desktop.Use();
        }

        [Fact]
        public void ClassIsAlikeOnItsFirstSevenCharactersAndTitleEqual()
        {
            // Only the first seven characters count: "AfxWnd4Other" matches "AfxWnd42s", but
            // "AfxWnd5" does not.
            Assert.True(new WindowClassAndTitleConditon("AfxWnd4Other", "对局").IsMatch(Desktop.Game));
            Assert.False(new WindowClassAndTitleConditon("AfxWnd5", "对局").IsMatch(Desktop.Game));
            Assert.False(new WindowClassAndTitleConditon("AfxWnd42s", "确定").IsMatch(Desktop.Game));
            // A class shorter than seven characters matches as a prefix, an empty one fails here,
            // and null skips the class test.
            Assert.True(new WindowClassAndTitleConditon("Butt", null).IsMatch(Desktop.Dialog));
            Assert.False(new WindowClassAndTitleConditon("", null).IsMatch(Desktop.Dialog));
            Assert.True(new WindowClassAndTitleConditon(null, "确定").IsMatch(Desktop.Dialog));
            Assert.False(new WindowClassAndTitleConditon(null, "对局").IsMatch(Desktop.Dialog));
            Assert.True(new WindowClassAndTitleConditon(null, null).IsMatch(Desktop.Dialog));
            Assert.True(WindowClassAndTitleConditon.WindowClassLike(null, ""));
        }

        [Fact]
        public void ClientSizeMatchesWithinThreePixels()
        {
            // 643x477 is within three pixels of 640x480 in both directions, while four pixels off
            // in either direction fails.
            Assert.True(new WindowClientSizeConditon(643, 477).IsMatch(Desktop.Game));
            Assert.False(new WindowClientSizeConditon(644, 480).IsMatch(Desktop.Game));
            Assert.False(new WindowClientSizeConditon(640, 484).IsMatch(Desktop.Game));
        }

        [Fact]
        public void CombinedConditionNeedsEveryCondition()
        {
            var condition = new ConditionClickPoint("AfxWnd42", "对局", 640, 480, 5, 6).Condition;
            Assert.True(condition.IsMatch(Desktop.Game));
            Assert.False(condition.IsMatch(Desktop.Dialog));
            // This rule has the game's class and title but the dialog's size, so it fails on the
            // game.
            Assert.False(new ConditionCloseWindow("AfxWnd42", "对局", 200, 100).Condition.IsMatch(Desktop.Game));
            Assert.True(new CombinConditon().IsMatch(Desktop.Dialog));
        }

        [Fact]
        public void WithNoHandleOnlyTheEmptyConditionMatches()
        {
            Assert.True(new ConditionClickPoint(1, 2).Condition.IsMatch());
            // Without a handle, even the null class and title condition fails, though it matched
            // the dialog above; only the empty combined condition holds.
            Assert.False(new WindowClassAndTitleConditon(null, null).IsMatch());
            Assert.False(new WindowClientSizeConditon(640, 480).IsMatch());
            Assert.False(new ConditionCloseWindow("AfxWnd42", "对局", 640, 480).Condition.IsMatch());
        }

        [Fact]
        public void ScaleByDpiScalesTheClientSizesInACombinedCondition()
        {
            // 426 x 1.5 = 639 and 320 x 1.5 = 480, and 639 is within three pixels of 640, so the
            // combined condition matches once ScaleByDpi has scaled this same instance.
            var size = new WindowClientSizeConditon(426, 320);
            var condition = new CombinConditon();
            condition.Add(new WindowClassAndTitleConditon(null, "对局"));
            condition.Add(size);
            Assert.False(condition.IsMatch(Desktop.Game));
            condition.ScaleByDpi(1.5f);
            Assert.Equal(new Size(639, 480), size.ClientSize);
            Assert.True(condition.IsMatch(Desktop.Game));
        }
    }
}
