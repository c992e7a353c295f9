/*
 * Map tile image that also holds a System.Drawing Image; Dispose releases both it and the
 * inherited Data stream, nulling each so repeat calls skip them.
 */
using System.Drawing;

namespace SollaDex.GIS.MapManager.MapImage
{
    public class GMapImage : GMap.NET.PureImage
    {
        ///<summary>
        ///图像
        ///</summary>
        public Image Img;


        public override void Dispose()
        {
            if (Img != null)
            {
                Img.Dispose();
                Img = null;
            }

            if (Data != null)
            {
                Data.Dispose();
                Data = null;
            }
        }
    }
}
