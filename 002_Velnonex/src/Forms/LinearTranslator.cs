namespace Velnonex.Forms {
  /// <summary>
  /// y = A * x + B.
  /// </summary>
  public class LinearTranslator : AbstractValueTranslator {
    private double _a;
    private double _b;

    public LinearTranslator(double a, double b) {
      _a = a;
      _b = b;
    }
    public double A {
      get { return _a; }
    }
    public double B {
      get { return _b; }
    }
    public override double Translate(double x) {
      return _a * x + _b;
    }
    public override double Inverse(double y) {
      return (y - _b) / _a;
    }
    /// <summary>
    /// The translator that maps x1 to y1 and x2 to y2.
    /// </summary>
    public static LinearTranslator Solve(double x1, double y1, double x2, double y2) {
      double a = (y2 - y1) / (x2 - x1);
      return new LinearTranslator(a, y1 - a * x1);
    }
  }
}
