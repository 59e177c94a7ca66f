/*
 * Holds the items of a figure board, finds which stock and index codes their evaluators reference,
 * and keeps their values current by periodic re-evaluation. CompleteCreation must run after every
 * item is added and before StartSubscribe, DocumentStatus or Terminate, because it creates the
 * realtime subscriber those members dereference. It evaluates each item once in a collecting
 * context to gather codes, then resolves the codes to stocks for a nested subscriber that tracks
 * load status. Once subscribed, the periodical callback runs UpdateValues, which re-evaluates each
 * item against one shared context.
 */
using System.Collections.Generic;
using System.Linq;
using Velnonex;
using Velnonex.Data;
using Velnonex.FigureBoard;
using Velnonex.Environment;
using Velnonex.Values;

namespace Velnonex.FigureBoard
{
	public class FigureBoardDocument : IPeriodicalDataSubscriber
	{
		FigureBoardSession _session;
		/// <summary>
		/// This context is shared by every UpdateValues pass, while CompleteCreation builds its own
		/// context for code collection.
		/// </summary>
		EvalContext _evalContext;
		/// <summary>
		/// UpdateValues overwrites this object in place through LetInt, so the reference returned
		/// by LastUpdateTime stays the same.
		/// </summary>
		BTime _lastUpdateTime;
		List<Stock> _subscribingIndices;
		RealtimeSubscriber _realtimeSubscriber;
		List<FigureBoardItem> _items;
		int _interval;
		
		public FigureBoardDocument(FigureBoardSession sess)
		{
			_session = sess;
			_items = new List<FigureBoardItem>();
			_evalContext = new EvalContext();
			_subscribingIndices = new List<Stock>();
			_lastUpdateTime = new BTime(0);
		}

		public void AddItem(FigureBoardItem item)
		{
			_items.Add(item);
		}

		public int ItemCount { get { return _items.Count; } }
		public EvalContext EvalContext { get { return _evalContext; } }
		public FigureBoardItem ItemAt(int index)
		{
			return _items[index];
		}

		public int Interval { get { return _interval; } set { _interval = value; } }

		public VelnonexDocumentStatus DocumentStatus
		{
			get
			{
				// An empty subscriber means no realtime data is needed, so the document counts as
				// complete at once.
				if (!_realtimeSubscriber.IsEmpty)
					return _realtimeSubscriber.DocumentStatus;
				else
					return VelnonexDocumentStatus.Complete;
			}
		}

		public void CompleteCreation()
		{
			EvalContext context = new EvalContext();
			EvalSpecial_CodeCollector collector = new EvalSpecial_CodeCollector();
			context.EvalSpecial_CodeCollector = collector;
			// With the collector attached, evaluation records the codes each evaluator references,
			// and the results are discarded.
			foreach (FigureBoardItem fit in _items)
			{
				fit.Evaluator.Eval(context);
				if (fit.SubEvaluator != null)
					fit.SubEvaluator.Eval(context);
			}

			{
				List<Stock> subscribingStocks = new List<Stock>();
				foreach (string c in collector.ResultStocks)
				{
					AbstractStockProfile prof =
						VelnonexRoot.GlobalStockCollection.FindExact(c);
					// A code that is unknown, or that is not a basic or derivative stock profile,
					// aborts creation with an exception.
					if (prof == null ||
						(!(prof is BasicStockProfile) && !(prof is DerivativeStockProfile)))
					{
						throw new VelnonexException(string.Format("コード {0} は株式/先物のコードではありません", c));
					}
					subscribingStocks.Add(prof.Primary);
				}
				foreach (string c in collector.ResultIndex)
				{
					MarketIndex prof = VelnonexRoot.GlobalStockCollection.FindExact(c) as MarketIndex;
					if (prof == null)
					{
						throw new VelnonexException(string.Format("コード {0} は指数のコードではありません", c));
					}
					subscribingStocks.Add(prof.Primary);
				}
				// The subscriber is built even when no codes were found, so later members test
				// IsEmpty rather than null.
				_realtimeSubscriber = new RealtimeSubscriber(this, subscribingStocks.ToArray());
			}
		}
		public void StartSubscribe()
		{
			// Only a non-empty subscriber is registered for realtime data, but the periodical
			// subscription is added in either case.
			if (!_realtimeSubscriber.IsEmpty)
			{
				VelnonexRoot.DataSubscriberManager.AddRealtimeSubscriber(
					_realtimeSubscriber, _realtimeSubscriber.CreateSubscribeRequest());
			}
			VelnonexRoot.DataSubscriberManager.AddPeriodicalSubscriber(this);
		}

		public BTime LastUpdateTime { get { return _lastUpdateTime; } }

		int IPeriodicalDataSubscriber.IntervalSec 
		{ 
			get { return _interval; } 
		}
		DataThreadToMainThread IDataSubscriber.NotifyDelegate 
		{ 
			get { return _session.ViewContent.UpdateNotifyDelegate; }
		}

		void IPeriodicalDataSubscriber.PeriodicalProcess(DataProcessArg args)
		{
			UpdateValues(args.LocalTime);
		}
		public void UpdateValues()
		{
			UpdateValues(VelnonexRoot.TimeManager.Current);
		}
		public void UpdateValues(BTime current)
		{
			_lastUpdateTime.LetInt(current.AsInt());

			foreach (FigureBoardItem item in _items)
			{
				BV subv = null;
				// subv stays null for items without a sub-evaluator.
				if (item.SubEvaluator != null)
					BV.Let(ref subv, item.SubEvaluator.Eval(_evalContext));
				BV mv = item.Evaluator.Eval(_evalContext);
				item.SetCurrentValue(mv, subv);
			}
		}
		public void Terminate()
		{
			if (!_realtimeSubscriber.IsEmpty)
				VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(_realtimeSubscriber);
			VelnonexRoot.DataSubscriberManager.RemovePeriodicalSubscriber(this);
		}

		private class RealtimeSubscriber : VelnonexDocumentBase, IRealTimeDataSubscriber, IStockBasedDataSubscriber
		{
			private Stock[] _stocks;
			private FigureBoardDocument _document;

			public RealtimeSubscriber(FigureBoardDocument doc, Stock[] stocks)
			{
				_stocks = stocks;
				_documentStatus = VelnonexDocumentStatus.Loading;
				_notifyDelegate = null;
				_document = doc;
			}

			public bool IsEmpty { get { return _stocks.Length == 0; } }

			public int ThinningTime { get { return 500; } }

			public void RealTimeProcess(DataProcessArg arg)
			{
			}
			public SubscribeRequest CreateSubscribeRequest()
			{
				return new SubscribeRequest(_stocks, SubscribeDataKind.IntraDay);
			}
			void IStockBasedDataSubscriber.NotifyPartialSubscribe(Stock stock, SubscribeDataKind kind, AsyncOpResult result)
			{
			}
			void IStockBasedDataSubscriber.NotifyStartReload()
			{
			}
			/// <summary>
			/// Marks loading as finished, then invokes the owning document's notify delegate, which
			/// it takes from the session's view content.
			/// </summary>
			public void SubscribeComplete()
			{
				_documentStatus = VelnonexDocumentStatus.Complete;
				IDataSubscriber d = _document;
				d.NotifyDelegate.Invoke();
			}
			public void SubscribeFailed(string reason)
			{
				DefaultSubscribeFailed(reason);
			}
		}
	}
}
