/*
 * Exception whose only content is the caller-supplied message passed to Exception.
 */
using System;

namespace Velnonex.Ordering {
  public class IllegalOrderException : Exception {
    public IllegalOrderException(string msg)
      : base(msg) {
    }
  }
}
