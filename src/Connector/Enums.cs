using System.ComponentModel;

namespace IxreVik.Game.Chess.Connector
{
    //这个枚举指定了一个方案的游戏类型 象棋 或者 揭棋
    public enum ChessGameType
    {
        [Description("象棋")]
        XiangQi = 0,
        [Description("揭棋")]
        JieQi = 1,
    }
    //这个枚举指定了一个方案的类型 正常 或者 特殊
    public enum SolutionType
    {
        Normal =  0,
        Special = 1,
    }
    //这个枚举指定了当前红方或者黑方是否固定
    public enum LeftRight
    {
        //默认是0 我是红色 I am Red 
        IAmRed = 0, 
        //1 红色在左
        Left = 1,
        //2 红色在右
        Right = 2,
        // 3. 指定Fen局面
        CustomFen = 3,
    }

    /// <summary>
    /// Fail is 0, so a default or unset value means no capture method worked. The working methods
    /// are positive, and the desktop copy is -1.
    /// </summary>
    public enum FetchImageType
    {
        CopyWindowFromDesktop = -1,
        Fail = 0,
        CopyWindow = 1,
        PrintWindow = 2,
        DirectX = 3
    }
}
