namespace Brarevan {
    /// <summary>
    /// Which point of the text the x given to DrawStringUtil names.
    /// </summary>
    public enum LRAlign {
        Left,
        Center,
        Right
    }
    /// <summary>
    /// Which corner of the text the point given to DrawStringUtil.OnCorner names.
    /// </summary>
    public enum Corners {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
