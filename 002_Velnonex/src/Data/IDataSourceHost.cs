/*
 * The host side a data source reports to. It starts login or offline mode and receives the
 * completion of an asynchronous login and of a stream resume. It also takes notifications of time,
 * trades, messages and order status, and looks up stock profiles by code. NotifyMessageAction says
 * whether a message is shown only, disconnects the stream or forces a quit.
 */
using Poderosa;
using Velnonex.Values;

namespace Velnonex.Data {
    public interface IDataSourceHost : IAdaptable {
        void BeginLogin(string account, string password);
        void EnterToOfflineMode();

        void CompleteAsyncLogin(AsyncOpResult result, int timestamp, string message);
        void CompleteResumeStream(AsyncOpResult result, string message);

        void NotifyCurrentTime(int time);
        void NotifyTrade(string orderCode, OrderStatusCodeCategory category, bool completed, int time, int price, int volume);
        void NotifyMessage(string message, NotifyMessageAction action);
        void UpdateOrderStatus(string orderCode, OrderStatusCodeCategory category, OrderStatusEvent eventcode);

        AbstractStockProfile FindStockProfile(string code);
        DerivativeStockProfile FindDerivativeStockProfile(string code, bool includes_hidden);
    }

    public enum NotifyMessageAction {
        MessageOnly,
        DisconnectStream,
        ForceQuit
    }

   
}
