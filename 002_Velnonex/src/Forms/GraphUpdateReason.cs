using System;

namespace Velnonex.Forms {
  /// <summary>
  /// Why a graph's scale is rebuilt; reasons are OR-ed together until the rebuild clears them.
  /// </summary>
  [Flags]
  public enum GraphUpdateReason {
    None = 0,
    Direct = 1,
    Data = 2
  }
}
