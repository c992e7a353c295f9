/*
 * Defines a double-precision point and a tree root. The point can be built from coordinates, from
 * another point or from an IntPoint. The root keeps a flat list of all its nodes beside the child
 * list it inherits from PolyNode.
 */
using System.Collections.Generic;

namespace SollaDex.Util
{
    public struct DoublePoint
    {
        public double X;
        public double Y;
        public DoublePoint(double x = 0, double y = 0) { X = x; Y = y; }
        public DoublePoint(DoublePoint dp) { X = dp.X; Y = dp.Y; }
        public DoublePoint(IntPoint ip) { X = ip.X; Y = ip.Y; }
    };

    //PolyTree & PolyNode classes
    public class PolyTree : PolyNode
    {
        internal List<PolyNode> m_AllPolys = new List<PolyNode>();
        public void Clear()
        {
            // Each entry is nulled before the list is cleared, and the inherited child list is
            // emptied too.
            for (int i = 0; i < m_AllPolys.Count; i++) 
                m_AllPolys[i] = null;
            m_AllPolys.Clear();
            m_Childs.Clear();
        }

        public PolyNode GetFirst()
        {
            if (m_Childs.Count > 0)
                return m_Childs[0];
            else
                return null;
        }

        public int Total
        {
            get
            {
                int result = m_AllPolys.Count;
                //with negative offsets, ignore the hidden 'Outer' polygon ...
                if (result > 0 && this.m_Childs[0] != m_AllPolys[0]) result--;
                return result;
            }
        }
    }

}
