/*
 * Describes tradable instruments and converts their prices between display units and the integer
 * system units used internally. AbstractStockProfile holds the name, code, flag bits and split
 * history, and owns up to two Stock listings that point back to it. Its figure flags choose a
 * decimal scale that drives price conversion and formatting. BasicStockProfile covers ordinary
 * stocks, DerivativeStockProfile covers Nikkei 225 futures identified by a nine-digit code that
 * static helpers encode and decode, and MarketIndex covers indices. Split records adjust older
 * prices through a cumulative ratio.
 */
using System;
using System.Text;
using Poderosa;

using Velnonex.Values;

namespace Velnonex.Data {
	public class SplitInfo {
		private int _date;
		private double _ratio;
		public int Date {
			get {
				return _date;
			}
		}
		public double Ratio {
			get {
				return _ratio;
			}
		}

		public SplitInfo(int date, double ratio) {
			_date = date;
			_ratio = ratio;
		}
		/// <summary>
		/// Parses a colon-separated record and ignores its first field, so "a:100:2" gives date 100
		/// and ratio 2. Fewer than three fields throw IndexOutOfRangeException, and non-numeric
		/// fields throw FormatException.
		/// </summary>
		public SplitInfo(string txt) {
			string[] values = txt.Split(new Char[] { ':'} );
			_date = int.Parse(values[1]);
			_ratio = double.Parse(values[2]);
		}

	}

	/// <summary>
	/// 個別銘柄の情報。原則としてこれ自身を初期化した時点で銘柄が確定する。
	/// </summary>
	public abstract class AbstractStockProfile : IAdaptable {
		protected string _name;
		protected string _alternativeName;
		protected string _code;
		protected int _volumeUnit;
		/// <summary>
		/// Listings set by CreatePrimary/CreateSecondary or by subclass constructors; _secondary
		/// stays null for a single-market profile.
		/// </summary>
		protected Stock _primary;
		protected Stock _secondary;
		/// <summary>
		/// Expected in ascending date order, because CalcSplitRatio scans backwards and stops at
		/// the first split on or before the queried date.
		/// </summary>
		protected SplitInfo[] _splitInfo;
		protected StockProfileFlags _flags;
		public AbstractStockProfile(string name, string code,StockProfileFlags f, int volumeUnit) {
			_name = name;
			_code = code;
			_flags = f;
			_volumeUnit = volumeUnit;
		}
		
		public string Name {
			get {
				return _name;
			}
		}
		public string Code {
			get {
				return _code;
			}
		}
		public Stock Primary {
			get {
				return _primary;
			}
		}
		public Stock Secondary {
			get {
				return _secondary;
			}
		}
		public StockProfileFlags Flags {
			get {
				return _flags;
			}
			set {
				_flags = value;
			}
		}
		public int VolumeUnit {
			get {
				return _volumeUnit;
			}
		}
		public bool IsDerivative {
			get {
				return (_flags & StockProfileFlags.DerivativeMask) != 0;
			}
		}
		public bool IsTransient {
			get {
				return (_flags & StockProfileFlags.Transient) != 0;
			}
		}
		public bool IsHidden {
			get {
				return (_flags & StockProfileFlags.Hidden) != 0;
			}
		}
		public bool IsCurrency {
			get {
				return (_flags & StockProfileFlags.Currency) != 0;
			}
		}
		public string AlternativeName {
			get {
				return _alternativeName;
			}
			set {
				_alternativeName = value;
			}
		}
		public SplitInfo[] SplitInfo {
			get {
				return _splitInfo;
			}
			set {
				_splitInfo = value;
			}
		}
		/// <summary>
		/// ユーザーが入力する文字列の単位をIToken.Valueに変換するのに使う関数
		/// たとえば3500円という入力を3.5と変換する
		/// 逆変換もできる。さもなくば数字の出力に困る
		/// </summary>
		public virtual double PriceScale {
			// Any figure value other than F1, F2 or F4, including no figure bits, gives 1.0, so
			// prices are treated as integers.
			get {
				StockProfileFlags fig = _flags & StockProfileFlags.FigureMask;
				if(fig == StockProfileFlags.F1)
					return 0.1;
				else if(fig == StockProfileFlags.F2)
					return 0.01;
				else if(fig == StockProfileFlags.F4)
					return 0.0001;
				else
					return 1.0;
			}
		}
		public double FXSwapScale {
			get {
				// Only the FXSwapScale2 bit is tested: set gives 0.01 (two decimals), clear gives
				// 1.
				StockProfileFlags fig = _flags & StockProfileFlags.FXSwapScale2;
				if(fig == StockProfileFlags.FXSwapScale2)
					return 0.01;
				else
					return 1;
			}
		}
		public abstract string VolumeUnitString {
			get;
		}
		public abstract int ImplicitPriceFactor {
			get;
		}

		/// <summary>
		/// Divides by PriceScale, so with F2 a real price of 12.34 becomes 1234; without figure
		/// bits the value passes through unchanged.
		/// </summary>
		public double ToSystemPriceD(double value) {
			StockProfileFlags fig = _flags & StockProfileFlags.FigureMask;
			if(fig == 0)
				return value;
			else
				return value / PriceScale;
		}
		/// <summary>
		/// Inverse of ToSystemPriceD: with F2, 1234 becomes 12.34.
		/// </summary>
		public double ToRealPriceD(double value) {
			StockProfileFlags fig = _flags & StockProfileFlags.FigureMask;
			if(fig == 0)
				return value;
			else
				return value * PriceScale;
		}
		public abstract string CodeForDataSource();

		/// <summary>
		/// Numeric format specifier matching the figure flags, for values already in real units.
		/// </summary>
		public string PriceFormatString {
			get {
				StockProfileFlags fig = _flags & StockProfileFlags.FigureMask;
				if(fig == StockProfileFlags.F1)
					return "F1";
				else if(fig == StockProfileFlags.F2)
					return "F2";
				else if(fig == StockProfileFlags.F4)
					return "F4";
				else
					return "F0";
			}
		}
		/// <summary>
		/// Takes a price in system units and scales it before formatting: with F1, 35000 becomes
		/// "3500.0".
		/// </summary>
		public string FormatPriceD(double price) {
			StockProfileFlags fig = _flags & StockProfileFlags.FigureMask;
			if(fig == StockProfileFlags.F1) {
				double f = price * 0.1;
				return f.ToString("F1");
			}
			else if(fig == StockProfileFlags.F2) {
				double f = price * 0.01;
				return f.ToString("F2");
			}
			else if(fig == StockProfileFlags.F4) {
				double f = price * 0.0001;
				return f.ToString("F4");
			}
			else
				return price.ToString("F0");
		}
		/// <summary>
		/// Formats with integer division and remainder instead of floating point: with F2, 12345
		/// becomes "123.45" and 5 becomes "0.05".
		/// </summary>
		public string FormatPrice(int price) {
			StockProfileFlags fig = _flags & StockProfileFlags.FigureMask;
			if(fig == StockProfileFlags.F1) {
				return String.Format("{0}.{1:D1}", price / 10, price % 10);
			}
			else if(fig == StockProfileFlags.F2) {
				return String.Format("{0}.{1:D2}", price / 100, price % 100);
			}
			else if(fig == StockProfileFlags.F4) {
				return String.Format("{0}.{1:D4}", price / 10000, price % 10000);
			}
			else
				return price.ToString();
		}
		/// <summary>
		/// 外為スワップデータをフォーマット
		/// </summary>
		public string FormatSwap(int point) {
			// The sign is taken before Math.Abs so the magnitude formats without a minus. With
			// FXSwapScale2, -1234 gives "-12.34" and 0 gives "+0.00"; without it, -1234 gives
			// "-1234".
			StockProfileFlags fig = _flags & StockProfileFlags.FXSwapScale2;
			string sign = point >= 0 ? "+" : "-";
			point = Math.Abs(point);
			if(fig == StockProfileFlags.FXSwapScale2) {
				return String.Concat(sign, point / 100, ".", ((int)point % 100).ToString("D2"));
			}
			else {
				return String.Concat(sign, point);
			}
		}

		/// <summary>
		/// Multiplies the ratios of splits dated after date but on or before basis; splits later
		/// than basis are skipped, and the backward scan breaks at the first split not after date.
		/// Example: with splits at 100 (ratio 2) and 200 (ratio 1.5) and basis 250, date 150 gives
		/// 1.5, date 50 gives 3 and date 200 gives 1. A null split list always gives 1.
		/// </summary>
		public double CalcSplitRatio(int date, int basis) {
			if(_splitInfo == null)
				return 1.0;

			double ret = 1;
			for(int i = _splitInfo.Length - 1;i >= 0; i--) {
				SplitInfo si = _splitInfo[i];
				if(si.Date <= basis) {
					if(date >= si.Date) //分割後データは入っていない
						break;
					else
						ret *= si.Ratio;
				}
				else
					continue;
			}
			return ret;
		}
		/// <summary>
		/// Exact-date lookup; returns null when there is no split list or no split matches.
		/// </summary>
		public SplitInfo FindSplitInfo(int date) {
			if(_splitInfo == null)
				return null;
			for(int i = _splitInfo.Length - 1;i >= 0; i--) {
				SplitInfo si = _splitInfo[i];
				if(si.Date == date) {
					return si;
				}
			}
			return null;
		}
		/// <summary>
		/// Returns the highest-indexed split whose date lies in the half-open range [start, end),
		/// or null.
		/// </summary>
		public SplitInfo FindSplitInfo(int start, int end) {
			if(_splitInfo == null)
				return null;
			for(int i = _splitInfo.Length - 1;i >= 0; i--) {
				SplitInfo si = _splitInfo[i];
				if(start <= si.Date && si.Date < end) {
					return si;
				}
			}
			return null;
		}
		/// <summary>
		/// Requires _primary to be set. The primary market comes first, and the secondary's market
		/// is added only when a secondary exists.
		/// </summary>
		public StockExchange[] GetStockExhcnageArray() {
			if(_secondary == null)
				return new StockExchange[]{_primary.Market};
			else
				return new StockExchange[]{_primary.Market, _secondary.Market};
		}
		/// <summary>
		/// The primary is checked first, so if both listings share a market the primary wins;
		/// returns null when neither matches.
		/// </summary>
		public Stock MatchMarket(StockExchange ex) {
			if(_primary.Market == ex)
				return _primary;
			else if(_secondary != null && _secondary.Market == ex)
				return _secondary;
			else 
				return null;
		}
		/// <summary>
		/// Replaces any existing primary listing; the new Stock refers back to this profile.
		/// </summary>
		public Stock CreatePrimary(StockExchange exch, StockExchangeSubType subtype, StockFlags flags) {
			_primary = new Stock(this, exch, subtype, flags);
			return _primary;
		}
		public Stock CreateSecondary(StockExchange exch, StockExchangeSubType subtype, StockFlags flags) {
			_secondary = new Stock(this, exch, subtype, flags);
			return _secondary;
		}

		/// <summary>
		/// Unlike CreatePrimary/CreateSecondary, the returned Stock is not stored in the profile.
		/// </summary>
		protected Stock CreateStock(StockExchange exch, StockExchangeSubType subtype, StockFlags flags) {
			Stock s = new Stock(this, exch, subtype, flags);
			return s;
		}

		#region IAdaptable members
		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}
		#endregion
	}

	public class BasicStockProfile : AbstractStockProfile {
		private MarketSectors _sector;

		/// <summary>
		/// Primary Stockのみ
		/// </summary>
		public BasicStockProfile(string name, string code, StockProfileFlags f, int volumeUnit) : base(name, code, f, volumeUnit) {
		}
		public override string VolumeUnitString {
			get {
				// Currencies get an empty unit label and other stocks get 株.
				return IsCurrency ? "" : "株";
			}
		}
		public override int ImplicitPriceFactor {
			get {
				return 1;
			}
		}
		public override string CodeForDataSource() {
			return _code;
		}

		public MarketSectors Sector {
			get {
				return _sector;
			}
			set {
				_sector = value;
			}
		}
		
		/// <summary>
		/// Builds a hidden, transient profile with volume unit 1 and a primary listing on the given
		/// exchange with no subtype, so Primary is usable at once.
		/// </summary>
		public static BasicStockProfile CreateTransient(string code, string name, StockExchange ex) {
			BasicStockProfile prof = new BasicStockProfile(name, code, StockProfileFlags.Hidden | StockProfileFlags.Transient, 1);
			prof.CreatePrimary(ex, StockExchangeSubType.None, StockFlags.None);
			return prof;
		}
	}

	/// <summary>
	/// 先物の種類を識別する。
	/// 将来的にオプションを追加しても良いがstock.VolumeUnitStringが変化する他、デマンドチャートの判定を変更する必要がある
	/// </summary>
	public class DerivativeStockProfile : AbstractStockProfile {
		public enum BrandT {
			NikkeiFuture = 0,
			NikkeiFutureMini = 1,
			/// <summary>
			/// Alias of NikkeiFuture; both compare equal.
			/// </summary>
			Large = NikkeiFuture
		}
		private BrandT _brand;
		private EveningSessionAware _eveningSession;
		/// <summary>
		/// GetYearMonth reads characters 2 to 4 of this code, and GetBrandT reads its last two
		/// characters.
		/// </summary>
		private string _nineDigitCode;
		private bool _concatinatedFuture;

		internal DerivativeStockProfile(string name, string code, string ninecode, BrandT br, 
			StockExchange exch, StockProfileFlags flags, EveningSessionAware evening) 
			: this(name, code, ninecode, br, exch, flags, evening, StockFlags.None) {
		}
		/// <summary>
		/// Creates the primary listing here, so derivative profiles never need CreatePrimary; the
		/// volume unit is fixed at 1.
		/// </summary>
		internal DerivativeStockProfile(string name, string code, string ninecode, BrandT br, 
			StockExchange exch, StockProfileFlags flags, EveningSessionAware evening, 
			StockFlags stockFlags)
			: base(name, code, flags, 1) {
			_nineDigitCode = ninecode;
			_eveningSession = evening;
			_brand = br;
			_volumeUnit = 1;
			_primary = new Stock(this, exch, StockExchangeSubType.None, stockFlags);
		}

		public BrandT Brand {
			get {
				return _brand;
			}
		}
		public EveningSessionAware EveningSessionAware {
			get {
				return _eveningSession;
			}
		}
		public bool ConcatinatedFuture {
			get {
				return _concatinatedFuture;
			}
		}

		public override string VolumeUnitString {
			get {
				return "枚";
			}
		}
		public override int ImplicitPriceFactor {
			get {
				// 1000 for the large contract and 100 for the mini.
				return (_brand == BrandT.NikkeiFuture) ? 1000 : 100;
			}
		}
		public override string CodeForDataSource() {
			return _nineDigitCode;
		}

		/// <summary>
		/// True when this contract's year-month is strictly later than p's. Years are compared
		/// first and months only when years match, so equal months give false.
		/// </summary>
		public bool IsPrecedingTo(DerivativeStockProfile p) {
			int year, month;
			GetYearMonth(_nineDigitCode, out year, out month);
			int p_year, p_month;
			GetYearMonth(p._nineDigitCode, out p_year, out p_month);
			return year != p_year ? year > p_year : month > p_month;
		}
		public void GetYearMonth(out int year, out int month) {
			GetYearMonth(_nineDigitCode, out year, out month);
		}

		
		public bool IsGengetsuCombined {
			get {
				// Matches the codes that CreateConcatinatedElements assigns.
				return _code=="NFX" || _code=="NMX";
			}
		}
		/// <summary>
		/// Builds a short code from the brand, the two-digit year and the month: nine-digit code
		/// "163030018" gives "NF0803".
		/// </summary>
		public static string FormatCode(string ninecode, EveningSessionAware evening) {
			BrandT br = GetBrandT(ninecode);
            System.Text.StringBuilder b = new System.Text.StringBuilder();
			b.Append((br == BrandT.NikkeiFuture) ? "NF" : "NM");
			int year, month;
			GetYearMonth(ninecode, out year, out month);
			b.Append((year - 2000).ToString("D2"));
			b.Append(month.ToString("D2"));
			return b.ToString();
		}
		public static string FormatName(string ninecode, EveningSessionAware evening) {
			int year;
			int month;
			GetYearMonth(ninecode, out year, out month);
			BrandT br = GetBrandT(ninecode);
			// For the same example the name reads 日経225先物08年03月限; mini contracts use mini in place
			// of 先物.
			return string.Format("日経225{0}{1:D2}年{2:D2}月限", (br == BrandT.NikkeiFuture) ? "先物" : "mini", year - 2000, month);
		}
		/// <summary>
		/// Character 2 is a single year digit offset from 2005, and characters 3-4 are the month,
		/// so "163030018" gives 2008 and 3. Decoded years fall in 2005-2014, and a code shorter
		/// than five characters throws IndexOutOfRangeException.
		/// </summary>
		public static void GetYearMonth(string ninecode, out int year, out int month) {
			year = ninecode[2] - '0' + 2005;
			month = (ninecode[3] - '0') * 10 + (ninecode[4] - '0');
		}
		public static BrandT GetBrandT(string ninecode) {
			// Codes ending in 19 are mini contracts, and any other ending is the large contract,
			// matching the suffixes FormatNineCode writes.
			return ninecode.EndsWith("19") ? BrandT.NikkeiFutureMini : BrandT.NikkeiFuture;
		}

		/// <summary>
		/// Inverse of GetYearMonth: a four-digit year is cut to two digits, then (year + 5) mod 10
		/// becomes the year digit. Example: large brand, 2008, month 3 gives "16" + "3" + "03" +
		/// "00" + "18" = "163030018".
		/// </summary>
		public static string FormatNineCode(BrandT brand, int year, int month) {
			if(year > 2000) year -= 2000;
			return string.Format("16{0}{1:D2}00{2}", (year + 5) % 10, month, (brand == BrandT.NikkeiFuture) ? "18" : "19");
		}
		/// <summary>
		/// Creates three profiles for one contract. Index 0 is Combined with Preference evening
		/// handling, and indices 1 and 2 are Hidden with Daytime and Default. When invalid is true,
		/// all three are hidden.
		/// </summary>
		public static DerivativeStockProfile[] CreateElements(string ninecode, BrandT br, StockExchange exch, bool invalid) {
			DerivativeStockProfile[] ret = new DerivativeStockProfile[3];
			StockProfileFlags flags = StockProfileFlags.Future;
			if(invalid)
				flags |= StockProfileFlags.Hidden;
			EveningSessionAware e1 = EveningSessionAware.Preference;
			EveningSessionAware e2 = EveningSessionAware.Daytime;
			EveningSessionAware e3 = EveningSessionAware.Default;
			
			ret[0] = new DerivativeStockProfile(FormatName(ninecode, e1), FormatCode(ninecode, e1), ninecode, br, exch, flags | StockProfileFlags.Combined, e1);
			ret[1] = new DerivativeStockProfile(FormatName(ninecode, e2), FormatCode(ninecode, e2), ninecode, br, exch, flags | StockProfileFlags.Hidden, e2);
			ret[2] = new DerivativeStockProfile(FormatName(ninecode, e3), FormatCode(ninecode, e3), ninecode, br, exch, flags | StockProfileFlags.Hidden, e3);
			return ret;
		}
		/// <summary>
		/// Single-profile variant with Default evening handling and no Combined bit.
		/// </summary>
		public static DerivativeStockProfile CreateElement(string ninecode, BrandT br, StockExchange exch, bool invalid) {
			StockProfileFlags flags = StockProfileFlags.Future;
			if(invalid)
				flags |= StockProfileFlags.Hidden;
			EveningSessionAware e3 = EveningSessionAware.Default;
			DerivativeStockProfile prof = new DerivativeStockProfile(FormatName(ninecode, e3), FormatCode(ninecode, e3), ninecode, br, exch, flags, e3);
			return prof;
		}

		/// <summary>
		/// Has an empty nine-digit code, so GetYearMonth and IsPrecedingTo must not be called on
		/// it; ConcatinatedFuture is set only here.
		/// </summary>
		public static DerivativeStockProfile CreateConcatinatedElements(BrandT br) {
			StockProfileFlags flags = StockProfileFlags.Future;

			bool x = br == BrandT.NikkeiFuture;
			DerivativeStockProfile ret = new DerivativeStockProfile(x ? "日経225先物(限月合成)" : "日経225先物ミニ(限月合成)", 
				x ? "NFX" : "NMX", "", br, StockExchange.O, flags | StockProfileFlags.Combined, EveningSessionAware.Preference);
			ret._concatinatedFuture = true;

			return ret;
		}
		/// <summary>
		/// The primary listing carries StockFlags.Obsolete, so its IsObsolete is true, and the
		/// profile is hidden.
		/// </summary>
		public static DerivativeStockProfile CreateClosedFuture(BrandT br, int y, int m, EveningSessionAware evening) {
			string ninecode = FormatNineCode(br, y, m);
			DerivativeStockProfile ret = new DerivativeStockProfile(FormatName(ninecode, evening), FormatCode(ninecode, evening), ninecode, br, StockExchange.O, StockProfileFlags.Future | StockProfileFlags.Hidden, evening, StockFlags.Obsolete);
			return ret;
		}

		public static DerivativeStockProfile CreateTransient(string ninecode) {
			BrandT br = GetBrandT(ninecode);
			// The name uses Preference and the code uses Default; the brand comes from the code's
			// suffix.
			DerivativeStockProfile ret = new DerivativeStockProfile(FormatName(ninecode, EveningSessionAware.Preference), FormatCode(ninecode, EveningSessionAware.Default), ninecode, br, StockExchange.O, StockProfileFlags.Future | StockProfileFlags.Hidden | StockProfileFlags.Transient, EveningSessionAware.Preference);
			return ret;
		}
	}

	/// <summary>
	/// 指数の映像を判定する
	/// </summary>
	public class MarketIndex : AbstractStockProfile {
		public enum Builtins {
			/// <summary>
			/// END marks the last built-in, and Custom shares None's value, so a custom index and
			/// None compare equal.
			/// </summary>
			None, NK225, NK300, NK500, NKJQ, TOPIX, T2INDEX, MOTHERS, TREIT, TLARGE, TMID, TSMALL, HCSTANDARD, HCGROWTH, HERCULES, JASDAQ, END = JASDAQ, Custom = None
		}
		private string _dataSourceCode;
		private Builtins _enumCode;
		/// <summary>
		/// Built-in indices use F2 so prices carry two decimals, and the enum name becomes the
		/// code. The base receives volume unit 0, which is then set to 1.
		/// </summary>
		public MarketIndex(string name, Builtins code, string dataSourceCode) : 
			base(name, code.ToString(), StockProfileFlags.F2 | StockProfileFlags.IgnoreVolume, 0) {
			_dataSourceCode = dataSourceCode;
			_enumCode = code;
			_primary = new Stock(this, StockExchange.B, StockExchangeSubType.None, StockFlags.None);
			_volumeUnit = 1;
		}
		/// <summary>
		/// Custom indices have no figure bits, so their prices are treated as integers, and
		/// EnumCode is None.
		/// </summary>
		public MarketIndex(string name, string code, string dataSourceCode) : 
			base(name, code, StockProfileFlags.IgnoreVolume, 0) {
			_dataSourceCode = dataSourceCode;
			_enumCode = Builtins.None;
			_primary = new Stock(this, StockExchange.B, StockExchangeSubType.None, StockFlags.None);
			_volumeUnit = 1;
		}

		public string DataSourceCode {
			get {
				return _dataSourceCode;
			}
		}
		public Builtins EnumCode {
			get {
				return _enumCode;
			}
		}


		public override string VolumeUnitString {
			get {
				return "";
			}
		}
		public override int ImplicitPriceFactor {
			get {
				return 1;
			}
		}
		public override string CodeForDataSource() {
			return _dataSourceCode;
		}
	}
	/// <summary>
	/// A listing of a profile on one exchange; the profile holds it as Primary or Secondary, and
	/// the Stock refers back to it.
	/// </summary>
	public class Stock : IAdaptable {
		private AbstractStockProfile _profile;
		private StockExchange _market;
		private StockExchangeSubType _subtype;
		private StockFlags _flags;
		/// <summary>
		/// Set independently of the Obsolete flag; stays 0 until assigned.
		/// </summary>
		private int _obsoleteDate;
		internal Stock(AbstractStockProfile prof, StockExchange exch, StockExchangeSubType subtype, StockFlags flags) {
			_profile = prof;
			_market = exch;
			_subtype = subtype;
			_flags = flags;
		}

		public AbstractStockProfile Profile {
			get {
				return _profile;
			}
		}
		public StockExchange Market {
			get {
				return _market;
			}
		}
		public StockExchangeSubType MarketSubType {
			get {
				return _subtype;
			}
		}
		public StockFlags StockFlags {
			get {
				return _flags;
			}
		}
		/// <summary>
		/// Delegates to the owning profile.
		/// </summary>
		public int VolumeUnit {
			get {
				return _profile.VolumeUnit;
			}
		}


		public bool IsObsolete {
			get {
				return (_flags & Velnonex.Data.StockFlags.Obsolete) != 0;
			}
		}
		public int ObsoleteDate {
			get {
				return _obsoleteDate;
			}
			set {
				_obsoleteDate = value;
			}
		}

		#region IAdaptable members
		public IAdaptable GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this, adapter);
		}
		#endregion
	}

}
