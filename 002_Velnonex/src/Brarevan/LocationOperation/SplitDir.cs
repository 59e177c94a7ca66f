namespace Brarevan.LocationOperation {
    /// <summary>
    /// Side of a rectangle that a cut or a split takes. TOP and VERT are other spellings of Top.
    /// </summary>
    public enum SplitDir {
        Top,
        Bottom,
        Left,
        Right,
        TOP = Top,
        VERT = Top
    }
    /// <summary>
    /// RightBottom is another spelling of BottomRight.
    /// </summary>
    public enum RectCorner {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        RightBottom = BottomRight
    }
}
