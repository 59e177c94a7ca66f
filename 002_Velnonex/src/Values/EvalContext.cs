namespace Velnonex.Values
{
	/// <summary>
	/// ひとつの評価の実行時状態。
	/// </summary>
	public class EvalContext
	{
		BV _contextValue;
		EvalStack _stack;
		StockRef _currentStock;
		BTime _currentTime;
		BDate _currentDate;
		AskBid _askBidMode = AskBid.Mid;
		FXCandle _fxCandle;
		bool _underBacktest;
		EvalSpecial_CodeCollector _codeCollector;

		public EvalContext()
		{
		}

		/// <summary>
		/// quote を this とするコンテキスト。
		/// </summary>
		public EvalContext(Quote q)
		{
			_contextValue = q;
		}

		/// <summary>
		/// this の値。null なら this はない。
		/// </summary>
		public BV ContextValue
		{
			get { return _contextValue; }
			set { _contextValue = value; }
		}

		public EvalStack Stack
		{
			get { return _stack; }
			set { _stack = value; }
		}

		public StockRef CurrentStock
		{
			get { return _currentStock; }
			set { _currentStock = value; }
		}

		public BTime CurrentTime
		{
			get { return _currentTime; }
			set { _currentTime = value; }
		}

		public BDate CurrentDate
		{
			get { return _currentDate; }
			set { _currentDate = value; }
		}

		public AskBid AskBidMode
		{
			get { return _askBidMode; }
			set { _askBidMode = value; }
		}

		/// <summary>
		/// 売買の価格を出すための作業用の足。使うたびに上書きされる。
		/// </summary>
		public FXCandle FXCandle
		{
			get
			{
				if (_fxCandle == null)
					_fxCandle = new FXCandle();
				return _fxCandle;
			}
		}

		public bool UnderBacktest
		{
			get { return _underBacktest; }
			set { _underBacktest = value; }
		}

		public EvalSpecial_CodeCollector EvalSpecial_CodeCollector
		{
			get { return _codeCollector; }
			set { _codeCollector = value; }
		}
	}
}
