using System.Collections.Generic;

namespace JpgTool
{
    /// <summary>
    /// Json ڵ̳Ľӿ
    /// </summary>
    public interface IJpgNode
    {
        /// <summary>
        /// ڵ㱣ᵽ jpg λ
        /// </summary>
        int Position { get; }

        /// <summary>
        /// ڵݳ
        /// </summary>
        int Length { get; }

        /// <summary>
        /// ڵǩ
        /// </summary>
        string Tag { get; }

        /// <summary>
        /// ڵ
        /// </summary>
        IJpgNode Parent { get; }

        /// <summary>
        /// ӽڵ
        /// </summary>
        List<IJpgNode> Children { get; }

        /// <summary>
        /// jpgָλãֽݽ
        /// </summary>
        /// <param name="bytes">ֽ</param>
        /// <param name="index">ʼȡλ</param>
        void ParseBytes(byte[] bytes, int index);

        /// <summary>
        /// ǰڵֵתֽ
        /// </summary>
        /// <returns>ֽ</returns>
        byte[] ToBytes();
    }
}
