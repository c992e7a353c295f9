/*
 * Wraps a CopyRtkLevel value for display: under the Chinese setting ToString maps each of the four
 * known levels to a Chinese label, and under any other language it returns the enum member name.
 */
namespace SollaDex
{
    public class CopyRtkLevelModel
    {
        public CopyRtkLevelModel(CopyRtkLevel level)
        {
            Value = level;
        }

        public CopyRtkLevel Value { get; set; }

        public override string ToString()
        {
            if (Config.Language == Language.Chinese)
            {
                switch (Value)
                {
                    case CopyRtkLevel.CopyAll:
                        return "拷贝所有照片";
                    case CopyRtkLevel.CopyOnlySingleFloatAndFix:
                        return "仅拷贝有定位的照片";
                    case CopyRtkLevel.CopyOnlyFloatAndFix:
                        return "仅拷贝浮点解和固定解照片";
                    case CopyRtkLevel.CopyOnlyFix:
                        return "仅拷贝固定解照片";
                    default:
                        // This is reached only under the Chinese setting with a level outside the
                        // four cases, so adding a level needs a new label here.
                        throw new System.NotImplementedException();
                }
            }
            else
            {
                return Value.ToString();
            }
        }
    }
}
