/*
 * Loads historical quotes into a write stream. The loader reports the latest local date for a
 * stock and unit, and updates local data, returning an error message. It loads synchronously or
 * asynchronously into an IStaticQuoteWriteStream with a max_length and QuoteLoadOption flags. The
 * stream is initialized with a capacity, order and split state, takes AddRecord calls, and is
 * finished with Complete.
 */
using System;
using Poderosa;

using Velnonex.Values;
using System.Windows.Forms;
using Velnonex.Environment;

namespace Velnonex.Data {
    /// <summary>
    /// Load states, from Initial and ReloadRequired through Preparing to OK or Error.
    /// </summary>
    public enum PrimaryDataStatus {
        Initial,
        ReloadRequired,

        Preparing,
        OK,
        Error
    }

    public interface IStaticQuoteDataLoader : IPrimaryStreamDataBase, IAdaptable {  //内部的にはStockに依存しているが、すべての銘柄を知らない
        int GuessLatestTradeDate { get; }
        bool GetLatestDateOfLocalData(Stock stock, Quote.QuoteUnit unit, out int date);
        AsyncOpResult UpdateLocalData(Stock stock, Quote.QuoteUnit unit, bool reload_required, out string errorMsg);
        void Load(Stock stock, Quote.QuoteUnit unit, int max_length, IStaticQuoteWriteStream holder, QuoteLoadOption option);
        AsyncOpResult AsyncLoad(Stock stock, Quote.QuoteUnit unit, int max_length, IStaticQuoteWriteStream holder, QuoteLoadOption option, ref string error);
    }

    /// <summary>
    /// Flags can be combined; for example, 0x03 allows both communication and cache.
    /// </summary>
    [Flags]
    public enum QuoteLoadOption {
        None              = 0x00,
        AllowComm         = 0x01,
        AllowCache        = 0x02,
    }

    public interface IStaticQuoteWriteStream : IStockPrimaryDataInitializer, IAdaptable {
        void InitializeStream(int record_count_capacity, bool reverse, bool volumeAvailable, SplitReflection split_reflection);
        /// <summary>
        /// Each of the last two parameters carries one of the two meanings in its name.
        /// </summary>
        void AddRecord(int date, int open, int high, int low, int close, int volume, int creditlong_or_spread, int creditshort_or_swap);
        void Complete(QuoteDateMap optionalDateMap);
    }
}
