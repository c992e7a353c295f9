/*
 * Turns device model, camera series and drone enums into display text, converts capacities between
 * SpaceUnit values, joins lists into comma-separated text, and maps camera directions to numeric
 * codes. The label methods read the global Config.Language on every call and cache nothing, so the
 * same value can give different text after the language changes. The two device model tables are
 * separate switches, so a new DeviceModel member needs a case in both ToName and ToNoteName. An
 * unlisted member makes the model and drone tables throw, while ToNodeName falls back to "None"
 * and ToCode falls back to 3.
 */
using SollaDex.Device;
using System.Collections.Generic;
using System.Linq;


namespace SollaDex
{
    /// <summary>
    /// Being static and non-nested is what lets these methods be called in extension form, such as
    /// model.ToName() or size.CapacityUnitConvert(a, b).
    /// </summary>
    public static class ExpandMethod
    {
        /// <summary>
        /// Display name for a device model. Every member must have a case, because the default
        /// branch throws rather than falling back to the enum name.
        /// </summary>
        public static string ToName(this DeviceModel model)
        {
            // Case order has no effect because every case returns or throws directly. A
            // DeviceModel member added to the enum but left out here still compiles, and it fails
            // only when it is first displayed.
            switch (model)
            {
                // Only ToName lists the PRO V2 models at the top; ToNoteName lists them in another
                // order. The two tables have to be compared member by member, not line by line.
                case DeviceModel.SHARE102SPROV2: { return "SHARE 102S PRO V2"; }
                case DeviceModel.SHARE100MPRO_2023: { return "SHARE 100M PRO-2023"; }
                case DeviceModel.PSDK102SV3: { return "PSDK 102S V3"; }
                case DeviceModel.SHARE102SSDK: { return "SHARE 102S SDK"; }
                case DeviceModel.SHARE100MPRO: { return "SHARE 100M PRO"; }
                // Both tables return "Default" for DEFAULT in every language, so it never reaches
                // the language-dependent throw.
                case DeviceModel.DEFAULT: { return "Default"; }
                case DeviceModel.PSDK101S: { return "PSDK 101S"; }
                case DeviceModel.PSDK102S: { return "PSDK 102S"; }
                case DeviceModel.PSDK103S: { return "PSDK 103S"; }
                case DeviceModel.SHARE: { return "SHARE"; }
                case DeviceModel.SHARE101S: { return "SHARE 101S"; }
                case DeviceModel.SHARE102S: { return "SHARE 102S"; }
                case DeviceModel.SHARE104S_A: { return "SHARE 104S - A"; }
                case DeviceModel.SHARE104S_B: { return "SHARE 104S - B"; }
                case DeviceModel.SHARE102SV3: { return "SHARE 102S V3"; }
                case DeviceModel.SHARE102SPRO: { return "SHARE 102S PRO"; }
                case DeviceModel.SHARE200S: { return "SHARE 200S"; }
                case DeviceModel.SHARE201S: { return "SHARE 201S"; }
                case DeviceModel.SHARE202S: { return "SHARE 202S"; }
                case DeviceModel.SHARE202SPRO: { return "SHARE 202S PRO"; }
                case DeviceModel.SHARE202SPROV2: { return "SHARE 202S PRO V2"; }
                case DeviceModel.TTA202S: { return "TTA 202S"; }
                case DeviceModel.ATL102SV3: { return "ATL 102S V3"; }
                case DeviceModel.SHARE303SPRO: { return "SHARE 303S PRO"; }
                case DeviceModel.SHARE4200: { return "SHARE 4200"; }
                case DeviceModel.SHARE6100: { return "SHARE 6100"; }
                case DeviceModel.SHARE6100X_PORT: { return "SHARE 6100 X-Port"; }
                case DeviceModel.SHARE4500X: { return "SHARE 4500X"; }
                case DeviceModel.SHARE6100X: { return "SHARE 6100X"; }
                case DeviceModel.SHARE6100PLUS: { return "SHARE 6100 PLUS"; }
                case DeviceModel.SHARE6100PRO: { return "SHARE 6100 PRO"; }
                case DeviceModel.SHARE4500SDK: { return "SHARE 4500 SDK"; }
                case DeviceModel.SHARE6100SDK: { return "SHARE 6100 SDK"; }
                case DeviceModel.SHARE2600SDK: { return "SHARE 2600 SDK"; }
                case DeviceModel.QX1PLUS: { return "QX1 PLUS"; }
                case DeviceModel.QX1PRO: { return "QX1 PRO"; }
                case DeviceModel.QX_6100PRO: { return "QX-6100 PRO"; }
                case DeviceModel.QX_20PRO: { return "QX-20 PRO"; }
                case DeviceModel.QX_30PRO: { return "QX-30 PRO"; }
                case DeviceModel.QX_100MPRO: { return "QX-100M PRO"; }
                // Here PSDK102S_O2 gets a dashed suffix, and PSDK102S_V2 below does as well.
                // ToNoteName writes the V2 model without the dash.
                case DeviceModel.PSDK102S_O2: { return "PSDK 102S - O2"; }
                case DeviceModel.PSDK102S_V2: { return "PSDK 102S - V2"; }
                case DeviceModel.SHARELYF2PRO: { return "SHARE LY F2 PRO"; }
                case DeviceModel.SHARELYF3PRO: { return "SHARE LY F3 PRO"; }
                // The dotted version text is written out by hand in each case, not built from the
                // member name, so a new minor-version member needs its own literal.
                case DeviceModel.SHARE202SPROV2_1: { return "SHARE 202S PRO V2.1"; }
                case DeviceModel.SHARE102SPROV2_1: { return "SHARE 102S PRO V2.1"; }
                case DeviceModel.SHARE303SPROV2: { return "SHARE 303S PRO V2"; }
                // This and the following language-dependent cases only handle Chinese and English;
                // any other Config.Language value throws instead of choosing a default.
                case DeviceModel.PSDK102S单卡口: { if (Config.Language == Language.Chinese) { return "PSDK 102S 单卡口"; } else if (Config.Language == Language.English) { return "PSDK 102S Single Port"; } throw new System.Exception("share exception 05190109"); }
                // The single-port case above throws with code 05190109 and this one with 05190119.
                // The same 05190119 code is reused by the LY cases that follow, so that message
                // alone does not show which model failed.
                case DeviceModel.PSDK102S双卡口: { if (Config.Language == Language.Chinese) { return "PSDK 102S 双卡口"; } else if (Config.Language == Language.English) { return "PSDK 102S Double Port"; } throw new System.Exception("share exception 05190119"); }
                // Both languages return the same text here, but the throw for any other language
                // still applies.
                case DeviceModel.SHARELYA1: { if (Config.Language == Language.Chinese) { return "SHARE LY A1"; } else if (Config.Language == Language.English) { return "SHARE LY A1"; } throw new System.Exception("share exception 05190119"); }
                case DeviceModel.SHARELYF2: { if (Config.Language == Language.Chinese) { return "SHARE LY F2"; } else if (Config.Language == Language.English) { return "SHARE LY F2"; } throw new System.Exception("share exception 05190119"); }
                case DeviceModel.SHARELYM1: { if (Config.Language == Language.Chinese) { return "SHARE LY M1"; } else if (Config.Language == Language.English) { return "SHARE LY M1"; } throw new System.Exception("share exception 05190119"); }
                case DeviceModel.SHARE203SPRO: { return "SHARE 203S PRO"; }
                case DeviceModel.SHARE304SPRO: { return "SHARE 304S PRO"; }
                case DeviceModel.SHARE303S: { return "SHARE 303S"; }
                case DeviceModel.SHARE306S: { return "SHARE 306S"; }
                // The returned text is spelled differently from the member name. Searching logs or
                // the UI for the member name will not find this label.
                case DeviceModel.SHAHRE4500M: { return "SHARE 4500M"; }
                // This label is the same fixed text in every language, unlike the LY cases above,
                // which check the language.
                case DeviceModel.矩阵3: { return "矩阵3"; }
                // This throws a plain System.Exception, not a more specific type, so a caller has
                // to catch Exception to recover. ToNoteName's default uses the same message code,
                // so the message does not tell which table failed.
                default: { throw new System.Exception ("share exception 05190078"); }
            }
        }

        /// <summary>
        /// Second naming table for the same models. Some entries differ from ToName, such as the
        /// 104S models without a dash, the trailing space after 303S PRO, and the Chinese series
        /// name for the LY models, so do not merge the two tables without checking where each is
        /// used.
        /// </summary>
        public static string ToNoteName(this DeviceModel model) 
        {
            // This table returns the same text as ToName for most members. The differences are
            // mainly in spacing and dashes and in which members check Config.Language.
            switch (model)
            {
                case DeviceModel.DEFAULT: { return "Default"; }
                case DeviceModel.PSDK101S: { return "PSDK 101S"; }
                case DeviceModel.PSDK102S: { return "PSDK 102S"; }
                case DeviceModel.PSDK103S: { return "PSDK 103S"; }
                case DeviceModel.SHARE102SSDK: { return "SHARE 102S SDK"; }
                case DeviceModel.SHARE100MPRO: { return "SHARE 100M PRO"; }
                case DeviceModel.SHARE100MPRO_2023: { return "SHARE 100M PRO-2023"; }
                case DeviceModel.SHARE: { return "SHARE"; }
                case DeviceModel.SHARE101S: { return "SHARE 101S"; }
                case DeviceModel.SHARE102S: { return "SHARE 102S"; }
                case DeviceModel.SHARE102SV3: { return "SHARE 102S V3"; }
                case DeviceModel.SHARE102SPRO: { return "SHARE 102S PRO"; }
                case DeviceModel.PSDK102SV3: { return "PSDK 102S V3"; }
                case DeviceModel.SHARE102SPROV2: { return "SHARE 102S PRO V2"; }
                case DeviceModel.SHARE200S: { return "SHARE 200S"; }
                case DeviceModel.SHARE104S_A: { return "SHARE 104S A"; }
                case DeviceModel.SHARE104S_B: { return "SHARE 104S B"; }
                case DeviceModel.SHARE201S: { return "SHARE 201S"; }
                case DeviceModel.SHARE202S: { return "SHARE 202S"; }
                case DeviceModel.SHARE202SPRO: { return "SHARE 202S PRO"; }
                case DeviceModel.SHARE202SPROV2: { return "SHARE 202S PRO V2"; }
                case DeviceModel.TTA202S: { return "TTA 202S"; }
                case DeviceModel.ATL102SV3: { return "ATL 102S V3"; }
                // The trailing space is part of the returned string; anything that compares
                // against it must match it exactly.
                case DeviceModel.SHARE303SPRO: { return "SHARE 303S PRO "; }
                case DeviceModel.SHARE4200: { return "SHARE 4200"; }
                case DeviceModel.SHARE6100: { return "SHARE 6100"; }
                case DeviceModel.SHARE6100X_PORT: { return "SHARE 6100 X-Port"; }
                case DeviceModel.SHARE4500X: { return "SHARE 4500X"; }
                case DeviceModel.SHARE6100X: { return "SHARE 6100X"; }
                case DeviceModel.SHARE6100PLUS: { return "SHARE 6100 PLUS"; }
                case DeviceModel.SHARE6100PRO: { return "SHARE 6100 PRO"; }
                case DeviceModel.QX1PLUS: { return "QX1 PLUS"; }
                case DeviceModel.QX1PRO: { return "QX1 PRO"; }
                case DeviceModel.QX_6100PRO: { return "QX-6100 PRO"; }
                case DeviceModel.QX_20PRO: { return "QX-20 PRO"; }
                case DeviceModel.QX_30PRO: { return "QX-30 PRO"; }
                case DeviceModel.QX_100MPRO: { return "QX-100M PRO"; }
                case DeviceModel.SHARE202SPROV2_1: { return "SHARE 202S PRO V2.1"; }
                case DeviceModel.SHARE102SPROV2_1: { return "SHARE 102S PRO V2.1"; }
                case DeviceModel.SHARE303SPROV2: { return "SHARE 303S PRO V2"; }
                case DeviceModel.SHARE203SPRO: { return "SHARE 203S PRO"; }
                case DeviceModel.SHARE304SPRO: { return "SHARE 304S PRO"; }
                // Here PSDK102S_O2 gets a language-specific name, while ToName returns the same
                // fixed text for every language.
                case DeviceModel.PSDK102S_O2: { if (Config.Language == Language.Chinese) { return "PSDK 102S 加高环"; } else if (Config.Language == Language.English) { return "PSDK 102S Heightening SkyPort"; } throw new System.Exception("share exception 09370029"); }
                // Gives "PSDK 102S V2", while ToName gives "PSDK 102S - V2" for the same member.
                case DeviceModel.PSDK102S_V2: { return "PSDK 102S V2"; }
                case DeviceModel.PSDK102S单卡口: { if (Config.Language == Language.Chinese) { return "PSDK 102S 单卡口"; } else if (Config.Language == Language.English) { return "PSDK 102S Single Port"; } throw new System.Exception("share exception 05190109"); }
                case DeviceModel.PSDK102S双卡口: { if (Config.Language == Language.Chinese) { return "PSDK 102S 双卡口"; } else if (Config.Language == Language.English) { return "PSDK 102S Double Port"; } throw new System.Exception("share exception 05190119"); }
                case DeviceModel.SHARE4500SDK: { return "SHARE 4500 SDK"; }
                case DeviceModel.SHARE6100SDK: { return "SHARE 6100 SDK"; }
                case DeviceModel.SHARE2600SDK: { return "SHARE 2600 SDK"; }
                // The F2 PRO and F3 PRO entries keep the Chinese series name in every language.
                // The A1, F2 and M1 entries below switch to "Twin-imagery" when the language is
                // English.
                case DeviceModel.SHARELYF2PRO: { return "SHARE 孪影 F2 PRO"; }
                case DeviceModel.SHARELYF3PRO: { return "SHARE 孪影 F3 PRO"; }
                case DeviceModel.SHARELYA1: { if (Config.Language == Language.Chinese) { return "SHARE 孪影 A1"; } else if (Config.Language == Language.English) { return "SHARE Twin-imagery A1"; } throw new System.Exception("share exception 05190119"); }
                case DeviceModel.SHARELYF2: { if (Config.Language == Language.Chinese) { return "SHARE 孪影 F2"; } else if (Config.Language == Language.English) { return "SHARE Twin-imagery F2"; } throw new System.Exception("share exception 05190119"); }
                case DeviceModel.SHARELYM1: { if (Config.Language == Language.Chinese) { return "SHARE 孪影 M1"; } else if (Config.Language == Language.English) { return "SHARE Twin-imagery M1"; } throw new System.Exception("share exception 05190119"); }
                case DeviceModel.SHARE303S: { return "SHARE 303S"; }
                case DeviceModel.SHARE306S: { return "SHARE 306S"; }
                // Same spelling difference between the member name and its label as in ToName.
                case DeviceModel.SHAHRE4500M: { return "SHARE 4500M"; }
                case DeviceModel.矩阵3: { return "矩阵3"; }
                // The message code matches ToName's default, so a stack trace is needed to see
                // which of the two tables threw.
                default: { throw new System.Exception("share exception 05190078"); }
            }
        }

        /// <summary>
        /// Label for a camera series tree node. Chinese gives Chinese text and every other language
        /// gives English; unlike the model tables, unknown members return "None" instead of
        /// throwing.
        /// </summary>
        public static string ToNodeName(this CameraSeries cameraSeries)
        {
            // The language is read once per call. Every non-Chinese language, English included,
            // maps to 1, so this method never throws on an unexpected language.
            int lan = Config.Language == Language.Chinese ? 0 : 1;

            // Each case returns from both branches, which C# needs because a case section must not
            // fall through to the next one.
            switch (cameraSeries)
            {
                case CameraSeries.HalfFrame5Lens:
                    if (lan == 0)
                    {
                        return "半画幅五镜头";
                    }
                    else
                    {
                        return "Half-frame Five-lens";
                    }
                case CameraSeries.SingleCamera:
                    if (lan == 0)
                    {
                        return "全画幅单镜头";
                    }
                    else
                    {
                        return "Full-frame Single Lens";
                    }
                case CameraSeries.FullFrame5Lens:
                    if (lan == 0)
                    {
                        return "全画幅五镜头";
                    }
                    else
                    {
                        return "Full-frame Five-lens";
                    }
                case CameraSeries.OldModel:
                    if (lan == 0)
                    {
                        return "老机型";
                    }
                    else
                    {
                        return "Old Camera Models";
                    }
                // The same "PSDK 102S" prefix is used in both languages; only the lens-count
                // suffix is translated.
                case CameraSeries.BrirerelPsdk5Lens:
                    if (lan == 0)
                    {
                        return "PSDK 102S五镜头";
                    }
                    else
                    {
                        return "PSDK 102S Five-lens";
                    }
                case CameraSeries.ShareLuanYing:
                    if (lan == 0)
                    {
                        return "SHARE 孪影 系列";
                    }
                    else
                    {
                        return "SHARE Twin-imagery Series";
                    }
                case CameraSeries.SingleCameraWithPTZ:
                    if (lan == 0)
                    {
                        return "云台版单镜头";
                    }
                    else
                    {
                        return "Gimbal Single Lens";
                    }
                
                // This branch is also reached by any integer cast to CameraSeries that matches no
                // member, and it returns "None" in every language.
                default:
                    return "None";
            }
        }

        /// <summary>
        /// Display name for a drone model; unknown members throw. The Q30 case falls back to
        /// English for any non-Chinese language, while its siblings throw on languages other than
        /// Chinese and English.
        /// </summary>
        public static string ToName(this DroneModel model)
        {
            // As with the device tables, case order has no effect. A member missing here throws
            // only when that drone is first displayed.
            switch (model)
            {
                case DroneModel.DEFAULT: { return "Default"; }
                case DroneModel.OTHER: { return "Other"; }
                // DJIM300RTK gives the label with the BRIREREL prefix, and M300RTK below gives the
                // label without it. The two stay distinguishable in a list.
                case DroneModel.DJIM300RTK: { return "BRIREREL M300 RTK"; }
                case DroneModel.M350RTK: { return "M350 RTK"; }
                case DroneModel.DJIM600: { return "BRIREREL M600"; }
                case DroneModel.ZT3VS: { return "ZT 3VS"; }
                case DroneModel.ZERO21V: { return "ZERO 21V"; }
                case DroneModel.AHEADX: { return "AheadX"; }
                case DroneModel.M300RTK: { return "M300 RTK"; }
                case DroneModel.ATLH850RTK: { return "ATL H850 RTK"; }
                case DroneModel.RAEFLY_VT260: { return "Raefly-VT260"; }
                case DroneModel.RAEFLY_VT240: { return "Raefly-VT240"; }
                case DroneModel.北方天途_VTL_SP_12_E36: { return "北方天途-VTL-SP-12-E36"; }
                case DroneModel.千巡翼Q10: { if (Config.Language == Language.Chinese) { return "千巡翼 Q10"; } else if (Config.Language == Language.English) { return "Mivalia Q10"; } throw new System.Exception("share exception 09380039"); }
                case DroneModel.千巡翼Q30: { if (Config.Language == Language.Chinese) { return "千巡翼 Q30"; } else { return "Mivalia Q30"; } }
                case DroneModel.千巡翼X4: { if (Config.Language == Language.Chinese) { return "千巡翼 X4"; } else if (Config.Language == Language.English) { return "Mivalia X4"; } throw new System.Exception("share exception 09380039"); }
                // Returns the same text in every language.
                case DroneModel.千巡翼X4_PPK: { return "千巡翼 X4 - PPK"; } 
                case DroneModel.千巡翼X5: { if (Config.Language == Language.Chinese) { return "千巡翼 X5"; } else if (Config.Language == Language.English) { return "Mivalia X5"; } throw new System.Exception("share exception 09380039"); }
                case DroneModel.千巡翼X8: { if (Config.Language == Language.Chinese) { return "千巡翼 X8"; } else if (Config.Language == Language.English) { return "Mivalia X8"; } throw new System.Exception("share exception 09380039"); }
                case DroneModel.千巡翼Q20: { if (Config.Language == Language.Chinese) { return "千巡翼 Q20"; } else if (Config.Language == Language.English) { return "Mivalia Q20"; } throw new System.Exception("share exception 09380039"); }
                // This case throws code 09370029 for an unsupported language, while its sibling
                // M210 and M300 cases throw 09380039.
                case DroneModel.DJIM210单云台: { if (Config.Language == Language.Chinese) { return "BRIREREL M210 单云台"; } else if (Config.Language == Language.English) { return "BRIREREL M210 Single Port"; } throw new System.Exception("share exception 09370029"); }
                case DroneModel.DJIM210双云台: { if (Config.Language == Language.Chinese) { return "BRIREREL M210 双云台"; } else if (Config.Language == Language.English) { return "BRIREREL M210 Double Port"; } throw new System.Exception("share exception 09380039"); }
                case DroneModel.DJIM300双云台: { if (Config.Language == Language.Chinese) { return "BRIREREL M300 双云台"; } else if (Config.Language == Language.English) { return "BRIREREL M300 Double Port"; } throw new System.Exception("share exception 09380039"); }
                case DroneModel.DJIM300: { return "BRIREREL M300"; }
                case DroneModel.M300双云台: { if (Config.Language == Language.Chinese) { return "M300 双云台"; } else if (Config.Language == Language.English) { return "M300 Double Port"; } throw new System.Exception("share exception 09380039"); }
                // Unknown and NotUsed return fixed English text whatever the language is.
                case DroneModel.Unknown: { return "Unknown"; }
                case DroneModel.NotUsed: { return "Not Used"; }
                // A drone member without a case ends up here, with a code different from the
                // device tables' 05190078.
                default: { throw new System.Exception("share exception 05190026"); }
            }
        }

        /// <summary>
        /// Works by multiplying by the source unit's integer value and dividing by the target's, so
        /// each SpaceUnit value must be its size in a shared base unit. For example, if units are
        /// valued 1024 and 1048576, then 2048 at the first becomes 2048 * 1024 / 1048576 = 2 at the
        /// second. A unit whose value is zero as the target gives infinity or NaN.
        /// </summary>
        public static double CapacityUnitConvert(this double d, SpaceUnit originUnit, SpaceUnit destUnit)
        {
            // The enum is cast to int, so the unit sizes must fit in an int for this arithmetic to
            // hold.
            var originVal = (int)originUnit;
            var destVal = (int)destUnit;
            // The multiply happens before the divide, and it runs in floating point because d is a
            // double. For example, 3 at a unit valued 1024 to a unit valued 1048576 gives 3072 /
            // 1048576 ≈ 0.0029, not 0. When both units are the same, d comes back unchanged, up to
            // rounding.
            return d * originVal / destVal;
        }

        /// <summary>
        /// Converting to double before the multiply keeps large byte counts from overflowing a
        /// long.
        /// </summary>
        public static double CapacityUnitConvert(this long l, SpaceUnit originUnit, SpaceUnit destUnit)
        {
            // Values above 2^53 lose their lowest digits in the cast to double, so very large
            // counts convert only approximately.
            return ((double)l).CapacityUnitConvert(originUnit, destUnit);
        }

        /// <summary>
        /// Joins the items with commas and no spaces, for example [1,2,3] gives "1,2,3". A null or
        /// empty list gives an empty string, and null elements come out empty.
        /// </summary>
        public static string ToListString<T>(this List<T> lst)
        {
            // Starting from an empty string is what a null or empty list returns, because the
            // block below is then skipped.
            var res = "";
            if (lst != null && lst.Count > 0)
            {
                // The first item is written with no leading comma and every later item adds one
                // before itself. For example, a one-item list [7] gives just "7".
                res = lst.First().ToString();
                // Skip(1).ToList() builds a separate list to iterate, so the caller's list is not
                // changed. Each later item goes through string interpolation, which calls its
                // ToString.
                lst.Skip(1).ToList().ForEach(x => { res += $",{ x}"; });
            }
            // The result has no trailing comma and no spaces, so splitting it on ',' gives back
            // one piece for each item.
            return res;
        }

        /// <summary>
        /// Numeric code for each camera direction, Front=1 through Left=5. Any unlisted direction
        /// maps to 3, the same code as Down.
        /// </summary>
        public static int ToCode(this CameraDirection direction)
        {
            // The codes follow the order Front, Right, Down, Back, Left, and not the order of the
            // enum's declaration.
            switch (direction)
            {
                case CameraDirection.Front:
                    return 1;
                case CameraDirection.Right:
                    return 2;
                case CameraDirection.Down:
                    return 3;
                case CameraDirection.Back:
                    return 4;
                case CameraDirection.Left:
                    return 5;
                default:
                    // A caller that receives 3 cannot tell Down apart from any direction this
                    // switch does not list.
                    return 3;
            }
        }
    }
}
