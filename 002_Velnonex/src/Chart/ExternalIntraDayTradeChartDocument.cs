/*
 * Chart document built from an IntraDayTrade passed to the constructor: it stores the trade and
 * its stock and derives the price record once. ReloadQuote does nothing, so the data stays as
 * built.
 */
using Velnonex.Values;
using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Indicator;
using Velnonex.Shikihou;

namespace Velnonex.Chart
{
	/// <summary>
	/// VistaTrader Ⅱの分足ドキュメント。より研究＆シミュレーション向け。
	/// </summary>
	public class ExternalIntraDayTradeChartDocument : IntraDayTradeBasedChartDocument
	{
		public ExternalIntraDayTradeChartDocument(IntraDayTrade q, int scale)
			: base(scale)
		{
			_stock = q.Stock;
			_intraDayTrade = q;
			this.ResetSectionInfo();
		}

		public override void ReloadQuote()
		{
			// do nothing
		}

		public override void ResetSectionInfo()
		{
			base.ResetSectionInfo();
			// At scale 1 the minutely quote is used directly; other scales pass it and _scale to
			// QuoteConverter.ShrinkWithIncompleteCandle.
			_priceRecord = (_scale == 1) ? _intraDayTrade.Minutely :
					QuoteConverter.ShrinkWithIncompleteCandle(_intraDayTrade.Minutely, _scale);
			_documentStatus = VelnonexDocumentStatus.Complete;
		}
	}
}
