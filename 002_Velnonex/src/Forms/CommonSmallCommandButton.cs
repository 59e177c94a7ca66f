namespace Velnonex.Forms {
  /// <summary>
  /// Icon indices in VelnonexIcons.SmallCommandButtons: 0 refresh, 1 and 2 a list button at rest
  /// and hovered, then the data-recording status marks.
  /// </summary>
  public static class CommonSmallCommandButton {
    public const int NoRecording = 3;
    public const int Recording = 4;
  }
}
