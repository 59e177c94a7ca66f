namespace Velnonex.Chart {
    /// <summary>
    /// スティッキーリーフ型の汎用ニュースにおいて、水平位置を決定する方法を表す列挙型
    /// </summary>
    public enum StickyLeafHAlignment {
        Left, //足位置をベースに右側に配置する
        Center, //足位置をベースに左右に幅を持って中寄せする
        Right, //足位置をベースに左側に配置する
    }
}
