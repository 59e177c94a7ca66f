/*
 * Caches daily quotes per stock profile for screening. Each entry comes from a memory-mapped quote
 * database when that is enabled and present, and otherwise from a data loader. Each entry also
 * records whether the whole history was read, so ExtendDataIfPossible can keep doubling the
 * request length until fewer records come back. BuildQuoteBase can refresh every ordinary stock's
 * local files, rebuild the database from them and empty the cache; CheckUpdated and
 * CheckUpdatedForStock tell whether a rebuild is needed. The loader and database open lazily on
 * first use, and Clear releases the database.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using Poderosa;
using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.Screening {
	public class RecentDailyDataCache {
		private class DataTag {
			public Quote quote;
			/// <summary>
			/// True when no older records exist beyond quote, so extending it is pointless.
			/// </summary>
			public bool fully_read;
			public DataTag(Quote q) {
				quote = q;
			}
		}
		/// <summary>
		/// Write target handed to the loader. InitializeStream must run first, because it creates
		/// the ConcreteQuote that AddRecord appends to.
		/// </summary>
		private class SimpleDailyDataProvider : IStaticQuoteWriteStream, IStockPrimaryDataInitializer, IAdaptable {
			private ConcreteQuote _daily;
			private bool _completed;
			private SplitReflection _splitReflected;

			public SimpleDailyDataProvider() {
				_completed = false;
			}
			public ConcreteQuote Result {
				get {
					return _daily;
				}
			}

			#region IStaticQuoteWriteStream member
			public bool IsCompleted {
				get {
					return _completed;
				}
			}
			public SplitReflection SplitReflected {
				get {
					return _splitReflected;
				}
			}
			public void InitializeStream(int record_count_capacity, bool reverse, bool volumeAvailable, SplitReflection split) {
				_daily = new ConcreteQuote(Quote.QuoteUnit.Daily, 1);
				_daily.SetCapacity(record_count_capacity);
				_splitReflected = split;
			}
			public void AddRecord(int date, int open, int high, int low, int close, int volume, int creditlong, int creditshort) {
				_daily.Add(date, open, high, low, close, volume, creditlong, creditshort);
			}

			public void Complete(QuoteDateMap optionalDateMap) {
				_completed = true;
				if(optionalDateMap != null)
					_daily.SetQuoteDateMap(optionalDateMap);
			}
			public void FailLoading(Exception ex) {
				// Rethrows the loader's failure so it surfaces from the Load call in
				// RequestToProvider.
				throw ex;
			}
			#endregion

			#region IAdaptable members
			public IAdaptable GetAdapter(Type adapter) {
				return BUtil.DefaultGetAdapter(this, adapter);
			}
			#endregion
		}

		private Dictionary<AbstractStockProfile, DataTag> _data;
		private IStaticQuoteDataLoader _provider;
		private int _localDataRefreshCount;
		private int _mmfQuoteBuildCount;
		private MMFQuoteBase _mmfQuoteBase;
		private bool _enableMMFQuote;
		private bool _localDataMustUpdated;
		/// <summary>
		/// Suffix for the test database path, raised by AssureMMFQuoteDataBasePathNotFound until no
		/// file exists at that path.
		/// </summary>
		private static int _mmfQuotePathCount;

		public RecentDailyDataCache() {
			_data = new Dictionary<AbstractStockProfile, DataTag>();
			// Defaults to using the memory-mapped database without forcing local updates; the null
			// loader is fetched on first use.
			InitEnv(true, false, null);
		}
		public void InitEnv(bool enable_mmfq, bool localDataMustBeUpdated, IStaticQuoteDataLoader loader) {
			_enableMMFQuote = enable_mmfq;
			_localDataMustUpdated = localDataMustBeUpdated;
			_provider = loader;
		}

		public int DataCount {
			get {
				return _data.Count;
			}
		}
		public int MMFQuoteBuildCount {
			get {
				return _mmfQuoteBuildCount;
			}
		}
		public int LocalDataRefreshCount {
			get {
				return _localDataRefreshCount;
			}
		}
		public MMFQuoteBase MMFQuoteBase {
			get {
				return _mmfQuoteBase;
			}
		}
		public Quote Request(AbstractStockProfile prof) {

			DataTag dt;
			// Cached entries return at once. A null result is never cached, so the next call for
			// that profile tries again.
			if(_data.TryGetValue(prof, out dt))
				return dt.quote;

			AssureProviderAndMMFQuote();


			Quote q = null;
			bool fully_read = false;
			if(_enableMMFQuote && _mmfQuoteBase != null) {
				MMFQuote mmfq;
				// RequestMMFQuote reports whether the stored history is complete; a null quote
				// falls through to the loader.
				fully_read = _mmfQuoteBase.RequestMMFQuote(prof.Code, out mmfq);
				q = mmfq;
			}
			if(q == null) {
				int amount = GetMMFQuoteLengthPerStock();
				q = RequestToProvider(prof, amount);
				if(q == null)
					return null;

				// Fewer records than requested means the loader ran out: asking for 500 and
				// getting 320 marks the entry fully read.
				fully_read = q.Count < amount;
			}

			dt = new DataTag(q);
			dt.fully_read = fully_read;

			_data.Add(prof, dt);

			return q;
		}
		private Quote RequestToProvider(AbstractStockProfile prof, int request_length) {
			SimpleDailyDataProvider sddp = new SimpleDailyDataProvider();
			try {
				// Only a missing file becomes null; any other exception, including one rethrown by
				// FailLoading, propagates.
				_provider.Load(prof.Primary, Quote.QuoteUnit.Daily, request_length, sddp, QuoteLoadOption.AllowComm | QuoteLoadOption.AllowCache);
			} catch(FileNotFoundException) {
				return null;
			}
			ConcreteQuote q = sddp.Result;
			// Splits are applied here only when the loader reports that it has not already
			// reflected them.
			if(sddp.SplitReflected == SplitReflection.NotRefrected && prof.SplitInfo != null && prof.SplitInfo.Length > 0) {
				q = QuoteConverter.ReflectSplit(q, prof.SplitInfo);
			}
			return q;
		}

		public bool CheckUpdated() {
			AssureProviderAndMMFQuote();

			// Every ordinary stock's local data must end on the guessed latest trade date; a
			// single miss reports stale data.
			if(_localDataMustUpdated) {
				foreach(AbstractStockProfile prof in VelnonexRoot.GlobalStockCollection) {
					BasicStockProfile bsp = prof as BasicStockProfile;
					if(bsp != null) {
						int last_date;
						bool f = _provider.GetLatestDateOfLocalData(prof.Primary, Quote.QuoteUnit.Daily, out last_date);
						if(!f)
							return false;
						if(last_date != _provider.GuessLatestTradeDate)
							return false;
					}
				}
			}
			if(_enableMMFQuote) {
				if(_mmfQuoteBase == null)
					return false;

				MMFQuote qb = null;
				// Only the last ordinary stock is sampled: its database entry must end on the same
				// date as its local data.
				AbstractStockProfile prof = VelnonexRoot.GlobalStockCollection.LastBasicStock;
				int last_date;
				bool f = _provider.GetLatestDateOfLocalData(prof.Primary, Quote.QuoteUnit.Daily, out last_date);
				if(!f)
					return false;
				_mmfQuoteBase.RequestMMFQuote(prof.Code, out qb);

				return qb != null && qb.LastCandle.RawTime == last_date;
			}
			return true;
		}

		public bool CheckUpdatedForStock(AbstractStockProfile prof) {
			AssureProviderAndMMFQuote();

			int last_date;
			bool f = _provider.GetLatestDateOfLocalData(prof.Primary, Quote.QuoteUnit.Daily, out last_date);
			if(!f)
				return false;
			if(_localDataMustUpdated) {
				if(last_date != _provider.GuessLatestTradeDate)
					return false;
			}
			if(_enableMMFQuote) {
				if(_mmfQuoteBase == null)
					return false;
				MMFQuote qb;
				_mmfQuoteBase.RequestMMFQuote(prof.Code, out qb);

				return qb != null && qb.LastCandle.RawTime == last_date;
			}
			return true;
		}

		/// <summary>
		/// Requires prof to be cached already, or the indexer throws KeyNotFoundException. Requests
		/// twice the current length: 500 records ask for 1000, and receiving 800 marks the entry
		/// fully read. The caller's quote is replaced with the new object.
		/// </summary>
		public bool ExtendDataIfPossible(AbstractStockProfile prof, ref Quote quote) {
			DataTag dt = _data[prof];
			if(dt.fully_read)
				return false;
			_data.Remove(prof); //quoteが拡大された場合再び取得するしかない

			int org_length = quote.Count;

			Quote q = RequestToProvider(prof, quote.Count * 2);
			dt = new DataTag(q);
			dt.fully_read = q.Count < org_length * 2;
			// The entry was removed first because Dictionary.Add throws on an existing key.
			_data.Add(prof, dt);

			quote = q;
			return true;
		}
		/// <summary>
		/// Marks the quote fully read so ExtendDataIfPossible never replaces it; adding a profile
		/// that is already cached throws ArgumentException.
		/// </summary>
		public void AddDirect(AbstractStockProfile prof, ConcreteQuote q) {
			DataTag dt = new DataTag(q);
			dt.fully_read = true;
			_data.Add(prof, dt);
		}

		public void Clear() {
			_data.Clear();
			if(_mmfQuoteBase != null) {
				// After disposal, the next request reopens the database through
				// AssureProviderAndMMFQuote if its file exists.
				_mmfQuoteBase.Dispose();
				_mmfQuoteBase = null;
			}
		}

		private void AssureProviderAndMMFQuote() {
			if(_provider == null)
				_provider = VelnonexRoot.DateBasedQuoteProvider.GetDataLoader();
			// When the database file is missing, _mmfQuoteBase stays null and requests go to the
			// loader.
			if(_mmfQuoteBase == null && _enableMMFQuote) {
				string quote_path = GetMMFQuoteDataBasePath();
				if(File.Exists(quote_path))
					_mmfQuoteBase = new MMFQuoteBase(quote_path);
			}
		}

		public void BuildQuoteBase(IScreeningProgressNotifier notifier) {

			if(_localDataMustUpdated)
				UpdateLocalData(notifier);

			if(_enableMMFQuote)
				BuildMMFQuoteData(notifier);

			// Cached quotes are dropped so later requests read the refreshed data.
			_data.Clear();
		}
		private void UpdateLocalData(IScreeningProgressNotifier notifier) {
			if(notifier != null)
				notifier.InitProgress("データを更新しています", VelnonexRoot.GlobalStockCollection.Count);

			_localDataRefreshCount++;
			int c = 0;
			foreach(AbstractStockProfile s in VelnonexRoot.GlobalStockCollection) {
				BasicStockProfile bsp = s as BasicStockProfile;
				if(bsp != null) {
					string stdout;
					AsyncOpResult aor = _provider.UpdateLocalData(s.Primary, Quote.QuoteUnit.Daily, false, out stdout);
					// A single failed update aborts the whole pass, with the loader's output as
					// the message.
					if(aor == AsyncOpResult.Failed)
						throw new VelnonexException(stdout);
				}
				// Progress advances for every profile, not only ordinary stocks, matching the
				// total given to InitProgress.
				if(notifier != null)
					notifier.OnProgress(c++);
			}
		}
		private void BuildMMFQuoteData(IScreeningProgressNotifier notifier) {
			if(notifier != null)
				notifier.InitProgress("データベースを構成しています(日足データ更新後最初の実行でのみ必要です)", VelnonexRoot.GlobalStockCollection.Count);

			// The open database is released before the builder writes to the same path.
			if(_mmfQuoteBase != null) {
				_mmfQuoteBase.Dispose();
				_mmfQuoteBase = null;
			}

			_mmfQuoteBuildCount++;
			MMFQuoteBaseBuilder builder = null;
			Stream inputStream = null;
			int c = 0;
			try {
				builder = new MMFQuoteBaseBuilder(GetMMFQuoteDataBasePath(), GetMMFQuoteLengthPerStock());
				foreach(AbstractStockProfile s in VelnonexRoot.GlobalStockCollection) {
					BasicStockProfile bsp = s as BasicStockProfile;
					if(bsp != null) {
						string file = GetDailyDataHomeDir() + bsp.Code;
						// Stocks without a daily file are skipped without advancing progress.
						if(!File.Exists(file))
							continue;

						if(_useDummyStreamForMMFBuilding) {
							inputStream = new MemoryStream(CreateMemoryForDummyStream());
						}
						else {
							inputStream = new FileStream(file, FileMode.Open, FileAccess.Read);
						}
						builder.AppendQuote(bsp, inputStream);
						inputStream.Close();
						// Set to null after closing so the finally block does not close it again.
						inputStream = null;
					}
					if(notifier != null)
						notifier.OnProgress(c++);
				}
			} catch(Exception e) {
				// Build failures are reported rather than thrown, and the builder is still closed
				// in finally.
				RuntimeUtil.ReportException(e);
			} finally {
				if(builder != null)
					builder.Close();
				if(inputStream != null)
					inputStream.Close();
			}
		}


		public static string GetMMFQuoteDataBasePath() {
			if(BUtil.UnderApplication) {
				return ScreeningPlugin.Instance.DailyDataBasePath;
			}
			else {
				// Outside the application, a numbered test path is used, varied by
				// _mmfQuotePathCount.
				return string.Format("C:\\IOPort\\unittest\\unittest_mmfquote{0}", _mmfQuotePathCount);
			}
		}
		public static void AssureMMFQuoteDataBasePathNotFound() {
			while(File.Exists(GetMMFQuoteDataBasePath())) {
				_mmfQuotePathCount++;
			}
		}

		private static string GetDailyDataHomeDir() {
			if(BUtil.UnderApplication) {
				return ScreeningPlugin.Instance.VelnonexEnv.DataHomeDir + @"daily\";
			}
			else {
				// Empty outside the application, so file names are the bare stock code.
				return "";
			}
		}
		private static int GetMMFQuoteLengthPerStock() {
			if(BUtil.UnderApplication) {
				return ScreeningPlugin.Instance.Preferences.MaximumDailyDataLength;
			}
			else {
				// One record per stock outside the application.
				return 1;
			}
		}

		//MMFQuoteBaseBuilderをテストする際、本来作るであろうデータよりでかく作られ動作保障ができないことを発見。よって次回テスト設定値を変えない・実行ファイルを更新しない限り一定のデータを格納した偽ファイルを使用することとする。ファイル読み書きに比べてメモリ読み書きは早いのも利点。
		//ファイルに比べて処理が高速すぎて、measure計測に失敗することがある。その場合は意味のある値が返らない。

		private static bool _useDummyStreamForMMFBuilding = false;
		private static int _dateForDummyStream = 0;
		/// <summary>
		/// Builds a 32-byte buffer whose first four bytes hold _dateForDummyStream in native byte
		/// order and whose other bytes are zero; BuildMMFQuoteData uses it in place of a file when
		/// _useDummyStreamForMMFBuilding is true.
		/// </summary>
		private unsafe byte[] CreateMemoryForDummyStream() {
			byte[] ret = new byte[32];
			fixed(byte* byteary = ret) {
				*(int*)byteary = _dateForDummyStream;
			}
			return ret;
		}
	}

}
