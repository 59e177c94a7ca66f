namespace Velnonex.Chart {
    /// <summary>
    /// スティッキーリーフ型の汎用ニュースにおいて、垂直位置を決定する方法を表す列挙型
    /// </summary>
    public enum StickyLeafVAlignment {
        Top,  //足位置をベースに上の位置に配置する
        Bottom, //足位置をベースに下の位置に配置する
        Auto  //ローソク足のサイン系に綺麗に表示。 高値寄り＝上、安値寄り＝下
    }
}
