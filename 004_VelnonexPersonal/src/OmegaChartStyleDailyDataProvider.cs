/*
 * Loads a stock's daily candles from its local file in the daily folder and pushes them into an
 * IStaticQuoteWriteStream. Load runs synchronously, and AsyncLoad queues the same InternalLoad on
 * the thread pool. Each record is eight 32-bit ints (32 bytes). OpenFile picks how many trailing
 * records to read and ReadMain decodes them, so the write stream gets InitializeStream, AddRecord
 * calls and then Complete, or FailLoading on error. The update methods do nothing.
 */
using System;
using System.Threading;
using System.IO;
using Velnonex.Data;
using Velnonex.Values;
using Poderosa;
using Poderosa.Util;

namespace Velnonex.Personal {
	internal class OmegaChartStyleDailyDataProvider : IStaticQuoteDataLoader {

		/// <summary>
		/// Carries one load request's arguments and its opened stream, so the synchronous and
		/// thread-pool paths share InternalLoad.
		/// </summary>
		private class LoadTag {
			public Stock currentStock;
			public Values.Quote.QuoteUnit unit;
			public FileStream stream;
			public QuoteLoadOption loadOption;
			public int max_length;
			public IStaticQuoteWriteStream writeStream;
		}

		public void Load(Stock stock, Values.Quote.QuoteUnit unit, int max_length, IStaticQuoteWriteStream holder, QuoteLoadOption option) {
			LoadTag tag = new LoadTag();
			tag.writeStream = holder;
			tag.currentStock = stock;
			tag.max_length = max_length;
			tag.loadOption = option;
			tag.unit = unit;
			InternalLoad(tag);

		}

		/// <summary>
		/// Any exception from opening or reading goes to FailLoading, and Complete runs only after
		/// a full read. The using block closes the file in both cases.
		/// </summary>
		private void InternalLoad(LoadTag tag) {
			try {
				int candle_count;
				tag.stream = OpenFile(tag.currentStock, tag.unit, tag.max_length, out candle_count);
				using (FileStream stream = tag.stream) {
					BinaryReader reader = new BinaryReader(tag.stream);
					ReadMain(tag, reader, candle_count);
				}
			}
			catch (Exception ex) {
				tag.writeStream.FailLoading(ex);
				return;
			}
			tag.writeStream.Complete(null);
		}


		public AsyncOpResult AsyncLoad(Stock stock, Values.Quote.QuoteUnit unit, int max_length, IStaticQuoteWriteStream holder, QuoteLoadOption option, ref string error) {

			LoadTag tag = new LoadTag();
			tag.writeStream = holder;
			tag.currentStock = stock;
			tag.unit = unit;
			tag.max_length = max_length;
			tag.loadOption = option;

			ThreadPool.QueueUserWorkItem(delegate(object state) {
				LoadTag t = (LoadTag)state;
				try {
					InternalLoad(t);
				}
				catch (Exception ex) {
					t.writeStream.FailLoading(ex);
				}
			}, tag);

			// Returns BEGUN at once; the result arrives later through the write stream, and error
			// is not set.
			return AsyncOpResult.BEGUN;
		}



		/// <summary>
		/// Unless the profile flag is set, a zero-volume row counts as a no-trade day and all four
		/// prices become the previous close. Zero-volume rows before any close has been seen are
		/// dropped and counted. The stream is initialized at the first kept row with record_count
		/// minus that count; 100 records with 2 leading zero-volume rows gives 98.
		/// </summary>
		private void ReadMain(LoadTag tag, BinaryReader reader, int record_count) {
			//２重上場は OmegaChartStyle側で検査して除外することを要求する。
			bool hidden_section_removal = ((tag.currentStock.Profile.Flags & LExprProfileFlags._IGNORE_ADJUST_HIDDEN_SECTON) == 0);
			int date, open, high, low, close, volume;
			int last_close = 0, hidden_adjust_events = 0;
			bool first = false;
			for (int i = 0; i < record_count; i++) {
				date = reader.ReadInt32();
				open = reader.ReadInt32();
				high = reader.ReadInt32();
				low = reader.ReadInt32();
				close = reader.ReadInt32();
				volume = reader.ReadInt32();
				int type = reader.ReadInt32();
				int flags = reader.ReadInt32();

				//2014復活価格
				CheckYobineScale2014(tag,ref open);
				CheckYobineScale2014(tag, ref high);
				CheckYobineScale2014(tag, ref low);
				CheckYobineScale2014(tag, ref close);


				if (volume != 0 || !hidden_section_removal) {
					last_close = close;
				}
				else {
					if (last_close == 0) {
						hidden_adjust_events++;
						continue; //1行目が隠れるケースはありえない
					}
					open = close = high = low = last_close;
				}
				if (!first) {
					tag.writeStream.InitializeStream(record_count - hidden_adjust_events, false, hidden_section_removal, SplitReflection.NONE);
					first = true;
				}
				tag.writeStream.AddRecord(date, open, high, low, close, volume, type, flags);
			}
		}


		//2006-10-26以降の2014年以降復活前の値段を変換する
		private void CheckYobineScale2014(LoadTag tag,ref int price) {
			if (tag.currentStock.Profile is MarketIndex) {
				return;
			}
			if ((price & int.MinValue) == 0) {
				price *= 10;
			}
			else {
				price = price & int.MaxValue;
			}
		}

		/// <summary>
		/// max_length 0 reads the whole file; otherwise it seeks back to the last max_length
		/// records, or to the whole file if it is shorter. For a 3200-byte file with max_length 50,
		/// readsize is 1600 and 50 records are read.
		/// </summary>
		private FileStream OpenFile(Stock stock, Values.Quote.QuoteUnit unit, int max_length, out int candle_count) {
			string fn = GetFileName(stock);
			FileStream s = new FileStream(fn, FileMode.Open);
			if (max_length == 0) {
				candle_count = (int)s.Length / 32;
			}
			else {
				int readsize = Math.Min(max_length * 32, (int)s.Length);
				s.Seek(-readsize, SeekOrigin.End);
				candle_count = readsize / 32;
			}
			return s;
		}

		/// <summary>
		/// A missing file throws FileNotFoundException with the code, name and path, which
		/// InternalLoad passes to FailLoading.
		/// </summary>
		private string GetFileName(Stock stock) {
			string rootdir = PersonalPlugin.Instance.VelnonexEnvironment.DataHomeDir + "daily"; //velnonex配下のdailyだから
			string filename = Path.Combine(rootdir, stock.Profile.CodeForDataSource());
			if (!File.Exists(filename)) {
				throw new FileNotFoundException(String.Format("{0} {1} の日足データが {2} に見つかりません", stock.Profile.Code, stock.Profile.Name, filename));
			}
			return filename;
		}

		public IAdaptable GetAdapter(Type adapter) {
			return PersonalPlugin.Instance.PoderosaWorld.AdapterManager.GetAdapter(this, adapter);
		}

		#region IPrimaryDataProvider
		public void Prepare(IPrimaryStreamDataHostBase site) {

		}

		public void Terminate() {

		}

		/// <summary>
		/// Always reports COMPLETED without touching any data.
		/// </summary>
		public AsyncOpResult UpdateLocalData(Stock stock, Values.Quote.QuoteUnit unit, bool reload_required, out string msg) {
			msg = null; //不要はず
			return AsyncOpResult.COMPLETED; //ダウンロードはWelizaでやるので...
		}

		/// <summary>
		/// Velnonex自体は自分でデータを更新しないためwelizaで行う。
		/// </summary>
		unsafe public bool GetLatestDateOfLocalData(Stock stock, Values.Quote.QuoteUnit unit, out int result) {
			// Reads the first int of the last 32-byte record as the latest date. It returns false
			// for a missing file, a file under 32 bytes or any read error, leaving result at 0.
			result = 0;
			string fn;
			try {
				fn = GetFileName(stock);
			}
			catch (FileNotFoundException) {
				return false;
			}
			if (!File.Exists(fn)) {
				return false;
			}
			FileStream f = new FileStream(fn, FileMode.Open, FileAccess.Read);
			try {
				if (f.Length < 32) {
					return false;
				}
				f.Seek(-32, SeekOrigin.End);
				byte[] data = new byte[32];
				f.Read(data, 0, data.Length);
				fixed (byte* p = data) {
					result = *(int*)p;
					return true;
				}
			}
			catch (Exception) {
				return false;
			}
			finally {
				f.Close();
			}
		}

		//私の環境だけかもしれないが日足データの最新日がまだリリースされていない日足データについてはnullを返すAPIはないようだ。
		public int GuessLatestTradeDate {
			// Starts from the previous day before 19:00, then steps back over non-business days;
			// on a Monday at 10:00 it starts at Sunday and returns Friday if Friday is a business
			// day.
			get { //祝日はわからんなあ。。。
				DateTime now = DateTime.Today; //日足更新はその日の夕方じゃないとだめだから、まずは　当日をとり、
				if (DateTime.Now.Hour < 19) { 
					now = now.AddDays(-1); //19時以前だったら1日前に戻してその後判定
				}
			
				while (!MarketUtil.IsMarketOpenDate(MarketCalendar.TSE, now)) { //土日の場合は前に戻す
					now = now.AddDays(-1);
				}
						
				return BDate.DateTimeToInt(now);
			}
		}

		#endregion	
	}
}
