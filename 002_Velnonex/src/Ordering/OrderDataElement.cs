/*
 * Holds one asynchronously loaded value of type T and its load status. Refresh asks the parent
 * provider to set up its data source, does nothing while a load is pending, then calls the
 * supplied delegate. An Async result marks the value Loading until SetResponse stores the data as
 * Complete or, on failure, clears it to Empty.
 */
using System;
using Velnonex.Data;
using Velnonex.Environment;

namespace Velnonex.Ordering {
  public class OrderDataElement<T> : AsyncLoadingDataSourceObjectHostT<T>
    where T : class
  {
    public delegate AsyncOpResult RefreshDelegate(ref string message);

    OrderDataProvider _parent;
    RefreshDelegate _refreshDelegate;

    public OrderDataElement(OrderDataProvider parent, RefreshDelegate refresh) {
      _parent = parent;
      _refreshDelegate = refresh;
    }

    public void Refresh() {

      try {
        _parent.EnsureDataSource();
        if (_status == VelnonexDocumentStatus.Loading)
          return;

        string msg = null;
        // The delegate may fill msg, which is shown only when it reports Failed; any other
        // non-Async result leaves the status as it was.
        AsyncOpResult op = _refreshDelegate(ref msg);
        if (op == AsyncOpResult.Async) {
          InternalSetValueAndStatus(null, VelnonexDocumentStatus.Loading);
        }
        else if (op == AsyncOpResult.Failed) {
          BUtil.ShowWarningMessageBox(msg);
        }

      } catch (Exception ex) {
        Poderosa.RuntimeUtil.ReportException(ex);
      }
    }

    public void SetResponse(DataResponseCode dt, T data, string message) {
      OrderingUtil.AssertCorrectDataResponseCode(dt);

      // Only the result bits decide the outcome; any other flags in dt are ignored here.
      DataResponseCode result = dt & DataResponseCode.ResultMask;

      // A failed response clears the value and warns the user.
      if (result == DataResponseCode.Failed) {
        InternalSetValueAndStatus(null, VelnonexDocumentStatus.Empty);
        BUtil.ShowWarningMessageBox(message);
        return;
      }

      InternalSetValueAndStatus(data, VelnonexDocumentStatus.Complete);
    }

  }

}
