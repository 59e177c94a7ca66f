/*
 * Defines the shared download-then-write flow for daily price updates. A subclass implements
 * DownloadData to fill _data with one SimpleCandle array per stock code, where slot i matches
 * _targetDates[i], using GetCandleArray and HandleDownloadError. Start then calls WriteData, which
 * appends new 32-byte records to each code's file in the daily folder. When enabled, WriteData
 * also feeds an MMF quote builder, and it reports progress through IProcessHost.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using Velnonex.Data;
using Velnonex.Values;
using Poderosa;
using Velnonex.Screening;

namespace Velnonex.Personal {
	internal abstract class DailyDataUpdateProcess {
		public interface IProcessHost {
			void OnDownloadStart(string msg);
			void OnImportData(int stock_count, int max_count);
		}

		public enum ErrorCodeT {
			Unknown,
			Login,
			Network
		}

		protected Dictionary<string, SimpleCandle[]> _data;

		protected string _account;
		protected string _password;
		protected int[] _targetDates;

		protected ErrorCodeT _errorCode;
		protected string _errorMessage;

		protected IProcessHost _host;
	
		abstract protected bool DownloadData();
	
		public DailyDataUpdateProcess(IProcessHost host, string account, string password, int[] dates) {
			_host = host;
			_targetDates=dates;

			_account = account;
			_password = password;

			_data = new Dictionary<string, SimpleCandle[]>();
		}

		public ErrorCodeT ErrorCode {
			get {
				return _errorCode;
			}
		}

		public string ErrorMessage {
			get {
				return _errorMessage;
			}
		}

		public bool Start() {
		
			//データをサーバーからダウンロードする
			if (!DownloadData()) {
				return false;
			}
		
			//Streamに書き出し
			_host.OnDownloadStart(""); //updateメッセージは次に行く
			WriteData();

			return true;
		
		}

		/// <summary>
		/// Classifies the error by searching the message text for status codes: 401 or 403 becomes
		/// Login, 404 becomes Network with a guidance message, and anything else becomes Network
		/// with the raw message.
		/// </summary>
		protected void HandleDownloadError(WebException ex) {
			if (ex.Message.IndexOf("401")!=-1 || ex.Message.IndexOf("403")!=-1) {
				_errorCode = ErrorCodeT.Login;
				_errorMessage = "認証エラーです";
			}
			else if (ex.Message.IndexOf("404")!=-1) {
				_errorCode = ErrorCodeT.Network;
				_errorMessage = "データが取得できません。\nデータが入手可能な時間帯であるかどうか、PCの日付設定が正しいか等を確認してください。";
			}
			else {
				_errorCode = ErrorCodeT.Network;
				_errorMessage = ex.Message;
			}
		}

		/// <summary>
		/// Creates one array per code on first use, sized to the number of target dates; slots
		/// never filled stay null and WriteData skips them.
		/// </summary>
		protected SimpleCandle[] GetCandleArray(string code) {
			SimpleCandle[] c;
			if (!_data.TryGetValue(code, out c)) {
				c = new SimpleCandle[_targetDates.Length];
				_data.Add(code, c);
			}
			return c;
		}

		/// <summary>
		/// "abc" becomes "abc.txt", and "abc.txt" is returned unchanged.
		/// </summary>
		protected static string ReformatTextFile(string fn) {
			if (fn.EndsWith(".txt")) {
				return fn;
			}
			else {
				return fn + ".txt";
			}
		}


		private void WriteData() {
			Dictionary<string,SimpleCandle[]>.Enumerator e= _data.GetEnumerator();

			int total = _data.Count;
			int current=0;
			// Clearing the cache first means screening holds no daily file open while the files
			// are rewritten.
			ScreeningPlugin.Instance.DailyDataCache.Clear(); //スクリーニングのキャッシュが開いているデータベースを先に閉じる
			MMFQuoteBaseBuilder mmf_builder =  ScreeningPlugin.Instance.Preferences.MMFQuoteAutoUpdate? 
				new MMFQuoteBaseBuilder(ScreeningPlugin.Instance.DailyDataBasePath, ScreeningPlugin.Instance.Preferences.MaximumDailyDataLength ) : null;

			while (e.MoveNext()) {
				string code = e.Current.Key;
				SimpleCandle[] clist = e.Current.Value;
				int latestDate;
				FileStream s = OpenDailyDataStream(code, out latestDate);
				for (int i = 0; i < clist.Length; i++) {
					SimpleCandle c = clist[i];
					if (c != null) {
						// If the file ends at date D, only candles dated after D are written, so
						// rerunning over overlapping dates adds no duplicate rows.
						if (latestDate == -1 || c.date > latestDate) {
							s.Write(c.rawdata, 0, c.rawdata.Length);
						}
					}
				}
				BasicStockProfile stock = VelnonexRoot.GlobalStockCollection.FindExact(code) as BasicStockProfile;

				//MMF_QuoteBaseの作成
				if (stock!=null && mmf_builder!=null) {
					// AppendQuote gets the stream after this code's records are written and before
					// it is closed.
					mmf_builder.AppendQuote(stock,s);
				}
				s.Close();
				
				_host.OnImportData(current++, total);

			} //end of while

			//後始末
			if (mmf_builder!=null) {
				mmf_builder.Close();
			}
		}

		/// <summary>
		/// For an existing file it reads the first int of the last 32-byte record as latest_date,
		/// which leaves the position at the end for appending. A file shorter than 32 bytes makes
		/// the seek throw IOException; latest_date is then -1 and the stream is rewound to the
		/// start. A missing file is created and also gives -1.
		/// </summary>
		private FileStream OpenDailyDataStream(string code, out int latest_date) {
			string fn = Path.Combine(PersonalPlugin.Instance.VelnonexEnvironment.DataHomeDir, "daily", code);
			if (File.Exists(fn)) {
				FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.ReadWrite);
				try {
					fs.Seek(-32, SeekOrigin.End);
				}
				catch(System.IO.IOException) {
					latest_date = -1;
					fs.Seek(0, SeekOrigin.Begin);
					return fs;
				}
				unsafe {
					byte[] data = new byte[32];
					fs.Read(data, 0, data.Length);
					fixed (byte* p = data) {
						latest_date = *((int*)p); 
					}
				} //unsafe
				return fs;
			}
			else {
				latest_date = -1;
				return new FileStream(fn, FileMode.Create, FileAccess.ReadWrite); //計算用の作成にはReadが必要なんだなあ
			}
		}
	}
}
