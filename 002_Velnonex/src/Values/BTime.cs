using System;

namespace Velnonex.Values
{
	/// <summary>
	/// 時刻。整数形式は (日付インデックス &lt;&lt; 20) + 0時からの秒数。秒数は 24:00 (86400) まで取る。
	/// 日付インデックスは QuoteDateMap の位置を指す。
	/// </summary>
	public class BTime : BV
	{
		public const int DateUnit = 1 << 20;
		public const int MaxAsInt = int.MaxValue;

		int _value;

		public BTime(int raw)
		{
			_value = raw;
		}

		public BTime(BTime t)
		{
			_value = t._value;
		}

		public BTime(int hour, int minute, int second)
		{
			_value = hour * 3600 + minute * 60 + second;
		}

		public int AsInt()
		{
			return _value;
		}

		public int Hour { get { return _value % DateUnit / 3600; } }
		public int Minute { get { return _value % DateUnit / 60 % 60; } }
		public int DateIndex { get { return _value / DateUnit; } }

		public void LetInt(int raw)
		{
			_value = raw;
		}

		/// <summary>
		/// 日付インデックスを取り除いて時刻部分だけを入れる。
		/// </summary>
		public void LetIntWithTearingOffDate(int raw)
		{
			_value = raw % DateUnit;
		}

		public void Let(BTime t)
		{
			_value = t._value;
			LetNil(t);
		}

		public override void Let(BV v)
		{
			Let((BTime)v);
		}

		public static BTime LetRaw(BTime reuse, int raw)
		{
			if (reuse == null)
				return new BTime(raw);
			reuse._value = raw;
			return reuse;
		}

		/// <summary>
		/// 秒を切り捨てて分単位にする。日付インデックスは残る。
		/// </summary>
		public static int AsMinutelyInt(int raw)
		{
			return raw - raw % DateUnit % 60;
		}

		public int AsMinutelyInt()
		{
			return AsMinutelyInt(_value);
		}

		public static string FormatHHMM(BTime t)
		{
			return string.Format("{0:D2}:{1:D2}", t.Hour, t.Minute);
		}

		/// <summary>
		/// "9:30", "09:30:15", "0930", "093015" の形を受け付ける。
		/// </summary>
		public static int ParseToInt(string s)
		{
			s = s.Trim();
			int h, m, sec = 0;
			if (s.IndexOf(':') >= 0) {
				string[] e = s.Split(':');
				h = int.Parse(e[0]);
				m = int.Parse(e[1]);
				if (e.Length > 2)
					sec = int.Parse(e[2]);
			}
			else {
				int v = int.Parse(s);
				if (s.Length > 4) {
					sec = v % 100;
					v /= 100;
				}
				h = v / 100;
				m = v % 100;
			}
			return h * 3600 + m * 60 + sec;
		}

		public static BTime Parse(string s)
		{
			return new BTime(ParseToInt(s));
		}

		public override BT BT
		{
			get { return BT.Time; }
		}

		public override void Format(BVFormatter f)
		{
			f.Time(this);
		}
	}
}
