/*
 * Ties one gradient chart document and view to a quote unit. The constructor builds the content
 * and the document, then reads the unit's stock and reference lists from the plugin preferences
 * and starts the document's subscription. That last call must come after the rest, because it uses
 * both the unit and the document. Later, preference reloads or SetCurrentStocks unsubscribe the
 * document and subscribe it again, and termination unsubscribes and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Velnonex.Chart;
using static Velnonex.Chart.CurrencySetEditor;
using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Values;

namespace Velnonex.GradientChart {

    class GradientChartSession : VelnonexSessionBase {
        private Quote.QuoteUnit _unit;
        private GradientChartViewContent _gradContent;
        private GradientChartDocument _gradDocument;

        public GradientChartSession(Quote.QuoteUnit unit) {
            _unit = unit;
            _icon = VelnonexRoot.CommonIcons.SmallSessions.GetBitmap(0);
            _gradContent = new GradientChartViewContent(this);
            _gradDocument = new GradientChartDocument(this);
            InitContent(_gradContent, new PoderosaChartDocument(this));
            CreateAndStartSubscribe();
        }

        public GradientChartDocument Document {
            get {
                return _gradDocument;
            }
        }
        public GradientChartViewContent ViewContent {
            get {
                return _gradContent;
            }
        }
        public Quote.QuoteUnit QuoteUnit {
            get {
                return _unit;
            }
        }

        /// <summary>
        /// The unit's name, such as Hourly, is written as the session argument; the plugin's
        /// CreateSession maps Hourly back to hourly and anything else to daily.
        /// </summary>
        public override void FormatSessionArgument(StringBuilder bld) {
            bld.Append(_unit.ToString());
        }


        public override void InternalTerminate() {
            base.InternalTerminate();
            VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(_gradDocument);
            _gradDocument.Dispose();
        }

        private void CreateAndStartSubscribe() {
            System.Collections.Generic.List<Stock> list = new System.Collections.Generic.List<Stock>(); //サイトにプリセットされた通貨ペアが入る
            System.Collections.Generic.List<ReferenceStockTag> reference_list = new System.Collections.Generic.List<ReferenceStockTag>(); //サイトにプリセットされた参照用の通貨ペアが入る
            GradientChartPreference p = GradientChartPlugin.Instance.Preferences;
            string ref_param, param;
            switch (_unit) {
                case Quote.QuoteUnit.Daily:
                    _caption = "階調型 日足チャート";
                    ref_param = p.FXDailyReferenceList;
                    param = p.FXDailyList;
                    break;
                case Quote.QuoteUnit.Hourly:
                    _caption = "階調型 時間足チャート";
                    ref_param = p.FXHourlyReferenceList;
                    param = p.FXHourlyList;
                    break;
                default:
                    throw new VelnonexException("unexpected quote unit");
            }

            // Entries pair up as code then colour, so a list A,c1,B,c2 gives two reference tags.
            // Empty entries are dropped, so the default empty string gives none.
            string[] values = ref_param.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < values.Length; i += 2) {
                reference_list.Add(new ReferenceStockTag(FindStock(values[i]), Velnonex.Drawing.DrawingUtil.ParseColor(values[i + 1])));
            }

            // Empty entries are dropped, so a trailing or doubled comma adds no stock.
            string[] stock_names = param.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string code in stock_names) {
                list.Add(FindStock(code));
            }

            _gradDocument.StartSubscribe(list, reference_list);
        }
        private Stock FindStock(string code) {
            return VelnonexRoot.GlobalStockCollection.FindExact(code).Primary;
        }

        public override void ReloadPreference(Poderosa.IAdaptable arg) {
            ChartPreferenceUpdateInfo i = (ChartPreferenceUpdateInfo)arg.GetAdapter(typeof(ChartPreferenceUpdateInfo));
            // Nothing happens unless the update info is present and covers all indicators.
            if (i == null || !i.UpdatedAllIndicators) return;

            this._gradContent.ReloadPreference();

            //plugin単独のPreferenceの値を見て、必要であれば再ロードする
            FigureBoard.FXFigureBoardPreference p = FigureBoard.FXFigureBoardPlugin.Instance.Preferences;
            // Only a document that has finished loading is rebuilt, and only when the image width
            // or pivot in the figure board preferences differs from what it was built with. A
            // rebuild rereads the preference lists.
            if (_gradDocument.DocumentStatus == VelnonexDocumentStatus.Available) {
                if (_gradDocument.ImageWidth != p.ImageWidth || _gradDocument.RelativeChartPivot != p.RelativeChartPivot) {
                    VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(_gradDocument);
                    _gradDocument.Dispose();
                    CreateAndStartSubscribe();
                }
            }
        }

        /// <summary>
        /// Subscribes to the given lists instead of the preference lists; the caller's stocks list
        /// may gain reference stocks.
        /// </summary>
        public void SetCurrentStocks(List<Stock> stocks, List<ReferenceStockTag> refrences) {
            VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(_gradDocument);
            _gradDocument.StartSubscribe(stocks, refrences);
        }
    }
}
