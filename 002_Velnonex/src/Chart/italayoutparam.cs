/*
 * Computes the x offsets and left or right alignment of the board's columns for one layout style
 * and side. The style is copied from the settings when the object is made, so later changes to the
 * settings do not apply unless `LayoutStyle` is set. Legacy mirrors ask and bid around the price
 * column. Plain uses one x per column for both sides, while the other styles give the bid side its
 * own remark and volume offsets.
 */
using Velnonex.Values;
using Brarevan;
using Brarevan.LocationOperation;

namespace Velnonex.Chart
{
    //board描画のレイアウトパラメータ

    /// <summary>
    /// ItaLayoutParamクラスは、ボード描画のレイアウトを管理するクラスです。
    /// </summary>
    public class ItaLayoutParam
    {
        ItaGraphicsSettings.LayoutStyle _layoutStyle;

        private ItaGraphicsSettings _s;

        public ItaLayoutParam(ItaGraphicsSettings s)
        {
            _s = s;
            _layoutStyle = s.layoutStyle;
        }

        public ItaGraphicsSettings.LayoutStyle LayoutStyle
        {
            get
            {
                return _layoutStyle;
            }
            set
            {
                _layoutStyle = value;
            }
        }

        public int totalWidth
        {
            get
            {
                switch (_layoutStyle)
                {
                    case ItaGraphicsSettings.LayoutStyle.Legacy:
                        // With the defaults (price 60, remark 15, volume 60, diff 80), Legacy is
                        // 60 + 75*2 = 210 and the other styles are 215.
                        return _s.priceAreaWidth.V + (_s.remarkAreaWidth.V + _s.volumeAreaWidth.V) * 2;
                    default:
                        return _s.priceAreaWidth.V + _s.remarkAreaWidth.V + _s.volumeAreaWidth.V + _s.diffAreaWidth.V;
                }
            }
        }

        public int PriceAreaX(AskBid ab)
        {
            // Returns the center of the price column for both sides. With the defaults Legacy
            // gives 75 + 30 = 105 and the other styles give 30.
            return (_layoutStyle == ItaGraphicsSettings.LayoutStyle.Legacy ? _s.remarkAreaWidth.V + _s.volumeAreaWidth.V : 0) + _s.priceAreaWidth.V / 2;
        }

        public int RemarkAreaX(AskBid ab)
        {
            switch (_layoutStyle)
            {
                case ItaGraphicsSettings.LayoutStyle.Legacy:
                    // With the defaults Legacy puts the bid remark at 135 and the ask remark at
                    // 75; the ask side is right-aligned.
                    if (ab != AskBid.Ask) return _s.volumeAreaWidth.V + _s.remarkAreaWidth.V + _s.priceAreaWidth.V;
                    else return _s.volumeAreaWidth.V + _s.remarkAreaWidth.V;
                case ItaGraphicsSettings.LayoutStyle.Plain:
                    return _s.priceAreaWidth.V;
                default:
                    // In FixPricetoLeft and None, the bid remark sits one diff width further
                    // right: 140 against 60.
                    if (ab != AskBid.Ask) return _s.priceAreaWidth.V + _s.diffAreaWidth.V;
                    else return _s.priceAreaWidth.V;
            }
        }

        public LRAlign RemarkAreaAlign(AskBid ab)
        {
            return (_layoutStyle == ItaGraphicsSettings.LayoutStyle.Legacy && ab == AskBid.Ask) ? LRAlign.Right : LRAlign.Left;
        }

        public int VolumeAreaX(AskBid ab)
        {
            switch (_layoutStyle)
            {
                case ItaGraphicsSettings.LayoutStyle.Legacy:
                    // With the defaults Legacy gives bid 150 and ask 60; Plain 75; the default
                    // case bid 155 and ask 75.
                    if (ab != AskBid.Ask) return _s.volumeAreaWidth.V + _s.remarkAreaWidth.V + _s.priceAreaWidth.V + _s.remarkAreaWidth.V;
                    else return _s.volumeAreaWidth.V;
                case ItaGraphicsSettings.LayoutStyle.Plain:
                    return _s.priceAreaWidth.V + _s.remarkAreaWidth.V;
                default:
                    if (ab != AskBid.Ask) return _s.priceAreaWidth.V + _s.diffAreaWidth.V + _s.remarkAreaWidth.V;
                    else return _s.priceAreaWidth.V + _s.remarkAreaWidth.V;
            }
        }

        public LRAlign VolumeAreaAlign(AskBid ab)
        {
            return (_layoutStyle == ItaGraphicsSettings.LayoutStyle.Legacy && ab == AskBid.Ask) ? LRAlign.Right : LRAlign.Left;
        }

        public int VolumeDiffAreaX(AskBid ab)
        {
            switch (_layoutStyle)
            {
                case ItaGraphicsSettings.LayoutStyle.Legacy:
                    // Legacy swaps sides here: the bid diff is at 75, the ask diff at 135.
                    if (ab != AskBid.Ask) return _s.volumeAreaWidth.V + _s.remarkAreaWidth.V;
                    else return _s.volumeAreaWidth.V + _s.remarkAreaWidth.V + _s.priceAreaWidth.V;
                case ItaGraphicsSettings.LayoutStyle.Plain:
                    return _s.priceAreaWidth.V + _s.remarkAreaWidth.V + _s.volumeAreaWidth.V;
                default:
                    if (ab != AskBid.Ask) return _s.priceAreaWidth.V + _s.diffAreaWidth.V;
                    else return _s.priceAreaWidth.V + _s.remarkAreaWidth.V + _s.volumeAreaWidth.V;
            }
        }

        public LRAlign VolumeDiffAreaAlign(AskBid ab)
        {
            switch (_layoutStyle)
            {
                case ItaGraphicsSettings.LayoutStyle.Plain:
                    return LRAlign.Left;
                default:
                    // Every style but Plain right-aligns the bid diff and left-aligns the ask
                    // diff.
                    return ab == AskBid.Ask ? LRAlign.Left : LRAlign.Right;
            }
        }
    }
}
