/*
 * The environment around the data sources: the current date, connection and account info, and the
 * tick, ita, index and order sources. It also drives the session. The login dialog returns a
 * DialogResult, Logout and EnterToOfflineMode leave the online state, and the stream can be
 * disconnected, resumed or sent heartbeats.
 */
using System.Windows.Forms;

namespace Velnonex.Data {
    public interface IDataSourceEnvironment {
        int CurrentDate { get; }
        bool IsStockCacheFileAvailable { get; }
        IDataSourceConnectionInfo ConnectionInfo { get; }
        IIntraDayDataSource TickDataSource { get; }
        IItaDataSource ItaDataSource { get; }
        ILightIntraDayTradeSource IndexDataSource { get; }
        Velnonex.Ordering.IOrderDataSource OrderDataSource { get; }
        IDataSourceAccountInfo AccountInfo { get; }
        DialogResult ShowLoginDialog(Form parent, string inital_account, string initial_password);
        void Logout();
        void EnterToOfflineMode();

        void DisconnectStream();
        /// <summary>
        /// The result tells whether resuming finished, failed or began asynchronously; message is
        /// passed both in and out.
        /// </summary>
        AsyncOpResult ResumeStream(ref string message);

        void SendStreamHeartBeat();
        void SendWebHeartBeat();
    }

    public interface IDataSourceConnectionInfo {
        int StreamHeartBeatInterval { get; }
        int WebHeartBeatInterval { get; }
        int OrderStatusRefreshSuppressTime { get; }
    }

    public interface IDataSourceAccountInfo {
        bool TokuteiKouzaAvailable { get; set; }
    }

}
