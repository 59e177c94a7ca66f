namespace Velnonex.Forms {
  /// <summary>
  /// Maps a value to a pixel position (Translate) and back (Inverse).
  /// </summary>
  public abstract class AbstractValueTranslator {
    public abstract double Translate(double value);
    public abstract double Inverse(double pos);
  }
}
