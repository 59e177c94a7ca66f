/*
 * The flags pair a result bit, masked by ResultMask 0x0003, with a sync bit, masked by
 * SyncTypeMask 0x000C. For example, Succeeded|AsyncResponse is 0x0009.
 */
using System;

namespace Velnonex.Data {
    /// <summary>
    /// 上位層とデータソースの通信応答結果を表します。
    /// </summary>
    [Flags]
    public enum DataResponseCode {   
        Succeeded = 0x0001,
        Failed = 0x0002,
        ResultMask = 0x0003,

        SyncResponse        = 0x0004,
        AsyncResponse       = 0x0008,
        /// <summary>
        /// 0x000C, the same value as SyncTypeMask.
        /// </summary>
        DataSourceRequiresRefresh = SyncResponse | AsyncResponse, //再ログインが必要
        SyncTypeMask        = SyncResponse | AsyncResponse,
    }
}
