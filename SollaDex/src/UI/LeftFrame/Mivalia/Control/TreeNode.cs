namespace SollaDex.UI.LeftFrame.Mivalia.Control
{
    /// <summary>
    /// 收藏夹节点
    /// </summary>
    public class TreeNode
    {
    }
}
