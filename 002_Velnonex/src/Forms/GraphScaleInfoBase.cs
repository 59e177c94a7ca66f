namespace Velnonex.Forms {
  /// <summary>
  /// Scale state of a graph. While the graph's data animation runs, the scale moves from its
  /// previous values to the current ones.
  /// </summary>
  public abstract class GraphScaleInfoBase : GraphDataBase {
    private ViewContentGraphics _graph;

    protected GraphScaleInfoBase(ViewContentGraphics graph) {
      _graph = graph;
    }
    public ViewContentGraphics Graph {
      get { return _graph; }
    }
    public virtual bool IsScaleMoving {
      get { return _graph.DataAnimationTimer.IsActive(); }
    }
  }
}
