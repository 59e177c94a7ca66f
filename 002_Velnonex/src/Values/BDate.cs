using System;

namespace Velnonex.Values
{
	/// <summary>
	/// 日付。整数形式は yyyymmdd (2024年3月5日なら 20240305)。
	/// </summary>
	public class BDate : BV
	{
		static readonly string[] _dayOfWeek = new string[] { "日", "月", "火", "水", "木", "金", "土" };

		int _value;

		public BDate(int yyyymmdd)
		{
			_value = yyyymmdd;
		}

		public BDate(int year, int month, int day)
		{
			_value = year * 10000 + month * 100 + day;
		}

		public BDate(BDate d)
		{
			_value = d._value;
		}

		public int AsInt()
		{
			return _value;
		}

		public void LetInt(int value)
		{
			_value = value;
		}

		public int Year { get { return _value / 10000; } }
		public int Month { get { return _value / 100 % 100; } }
		public int Day { get { return _value % 100; } }

		public string DayOfWeekString
		{
			get { return _dayOfWeek[(int)ToDateTime().DayOfWeek]; }
		}

		public BDate AddDays(int days)
		{
			return new BDate(DateTimeToInt(ToDateTime().AddDays(days)));
		}

		public DateTime ToDateTime()
		{
			return ToDateTime(_value);
		}

		public static DateTime ToDateTime(int v)
		{
			return new DateTime(v / 10000, v / 100 % 100, v % 100);
		}

		public static int DateTimeToInt(DateTime d)
		{
			return d.Year * 10000 + d.Month * 100 + d.Day;
		}

		/// <summary>
		/// reuse があればそれに値を入れて返し、なければ作る。
		/// </summary>
		public static BDate LetRaw(BDate reuse, int raw)
		{
			if (reuse == null)
				return new BDate(raw);
			reuse._value = raw;
			return reuse;
		}

		public static string FormatYYMMDD(BDate d)
		{
			return string.Format("{0:D2}/{1:D2}/{2:D2}", d.Year % 100, d.Month, d.Day);
		}

		public static string FormatYYYYMMDD(BDate d)
		{
			return string.Format("{0:D4}/{1:D2}/{2:D2}", d.Year, d.Month, d.Day);
		}

		public static string FormatMD(BDate d)
		{
			return string.Format("{0}/{1}", d.Month, d.Day);
		}

		public static string FormatMD(int yyyymmdd)
		{
			return FormatMD(new BDate(yyyymmdd));
		}

		public static string FormatMMDD(BDate d)
		{
			return string.Format("{0:D2}/{1:D2}", d.Month, d.Day);
		}

		public override BT BT
		{
			get { return BT.Date; }
		}

		public override void Let(BV v)
		{
			_value = ((BDate)v)._value;
			LetNil(v);
		}

		public override void Format(BVFormatter f)
		{
			f.Date(this);
		}
	}
}
