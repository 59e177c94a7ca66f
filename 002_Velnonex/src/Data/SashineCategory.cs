namespace Velnonex.Data {
    /// <summary>
    /// サシネチャート演出を分類した列挙型です
    /// </summary>
    public enum SashinePriceMotion{
        None,

        Tick,
    }

    public enum SashinePriceEffect {
        None,
        Active,
        FadeIn,
        FadeOut
    }

    public enum SashineAction {
        Move,  //対象：何もない板部分　前の板の残来ある場合はスクロールイン演出　それ以外はフェードイン演出
        ScrollIn, //前の板情報を消去するためのスクロールイン演出
        ScrollOut, //前の板情報から移動するためのスクロールアウト演出

        FadeIn,  //対象：何もない時間帯に板情報
        FadeOut, //対象：板情報から何もない時間帯
    }

    /// <summary>
    /// 下部情報パネルに表示する用途
    /// </summary>
    public enum SashineRemark {
        None,
       Yorimae,
       TokuKehai,
       Hike,
       Chuu
    }
}
