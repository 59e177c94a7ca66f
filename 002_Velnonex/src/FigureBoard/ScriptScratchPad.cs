/*
 * A small dialog where a script is typed, evaluated, and its formatted result shown. In realtime
 * mode an evaluation first runs the script with a code collector to find the stocks and indices it
 * reads; if they differ from the current subscription, the old subscriber is removed, a new
 * RTSubscriber is registered, and the result is shown when that subscriber's notifier calls back.
 * In static mode any such data reference is an error and the script is evaluated at once.
 * _waitingSubscribeResult blocks new evaluations between starting a subscription and its first
 * result or failure, and _subscribingStocks records what is subscribed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Velnonex.Values;
using Velnonex.Data;
using Velnonex.Evaluators;
using Velnonex.Screening;
using Velnonex.Plot;
using Velnonex.Environment;

using Poderosa;
using Poderosa.Forms;
using Poderosa.Toolkit;

namespace Velnonex.FigureBoard {
    public class ScriptScratchPad : Form {
        private TextBox _scriptBox;
        private Button _evalButton;
        private TextBox _valueLabel;

        private bool _waitingSubscribeResult; //購読中(評価中)はtrue

        private RTSubscriber _realTimeSubscriber;
        /// <summary>
        /// Receives intraday data for a fixed list of stocks on behalf of the pad; its notifier
        /// runs EvalAndDisplay, and the other callbacks do nothing except pass on a failure.
        /// </summary>
        private class RTSubscriber : IRealTimeDataSubscriber {
            private ScriptScratchPad _parent;
            private Stock[] _stocks;
            private StandAloneEvaluator _evaluator;
            private DataThreadToMainThread _notifier;

            public RTSubscriber(ScriptScratchPad parent, StandAloneEvaluator evaluator, List<Stock> stocks) {
                _parent = parent;
                _evaluator = evaluator;
                // The list is copied to an array, so later changes to the pad's list do not affect
                // this subscriber.
                _stocks = stocks.ToArray();
                _notifier = new DataThreadToMainThread(
                    delegate() {
                        // Reads the _evaluator field when invoked, so an evaluator swapped in by
                        // SetEvaluator is the one used.
                        _parent.EvalAndDisplay(_evaluator);
                    }
                );
            }

            public int ThinningTime {
                get { return 0; }
            }

            public void RealTimeProcess(DataProcessArg arg) {

            }

            public void SetEvaluator(StandAloneEvaluator ev) {
                _evaluator = ev;
            }

            #region IStockBasedDataSubscriber メンバ
            public SubscribeDataKind RequestedDataKind {
                get { return SubscribeDataKind.IntraDay; }
            }
            public void FillTargetStocks(out Stock[] stocks) {
                // A clone is returned so the caller cannot change the stored array.
                stocks = (Stock[])_stocks.Clone();
            }
            void IStockBasedDataSubscriber.NotifyStartReload() {
            }
            public void NotifyPartialSubscribe(Stock stock, SubscribeDataKind kind, AsyncOpResult result) {
            }
            public void SubscribeComplete() {
            }
            public void SubscribeFailed(string reason) {
                _parent.SubscribeFail(reason);
            }

            public DataThreadToMainThread NotifyDelegate {
                get { return _notifier; }
            }
            #endregion
        }

        private enum ModeT {
            Realtime,
            Static
        }

        private ModeT _mode;

        private List<Stock> _subscribingStocks;
        private List<Stock> _subscribingIndices;

        //コードなど実際の値が確定する実行時に名前解決を行う

        public ScriptScratchPad(Form owner) {
            // Realtime mode is enabled for a single edition only and every other edition uses
            // static mode; the default script and the code it names are chosen from the mode and
            // edition.
            _mode = VelnonexVersionInfo.EDITION == VelnonexEditions.HatchukunTX ? ModeT.Realtime : ModeT.Static;
            string target_code = VelnonexVersionInfo.IsFXEdition ? "USDJPY" : "NK225";

            _scriptBox = new TextBox();
            _scriptBox.Multiline = true;
            _scriptBox.AcceptsReturn = true;
            _scriptBox.Text = string.Format(_mode == ModeT.Realtime ? "index(\"{0}\").price()" : "let((q = refbrand(\"{0}\"))\n q.close())", target_code);
            _scriptBox.Font = new System.Drawing.Font("ＭＳ ゴシック", 10, FontStyle.Regular);

            _evalButton = new Button();
            _evalButton.Click += new EventHandler(OnEval);
            _evalButton.Text = "評価(F5)";
            AcceptButton = _evalButton;

            _valueLabel = new TextBox();
            _valueLabel.BorderStyle = BorderStyle.FixedSingle;
            _valueLabel.TextAlign = HorizontalAlignment.Left;
            _valueLabel.ReadOnly = true;

            // Layout for a 300 by 150 client area with 2-pixel gaps: the script box takes the full
            // width minus 4 and the height left above the button, and the value box fills the
            // width to the right of the button.
            int client_width = 300, client_height = 150;

            _scriptBox.Location = new Point(2, 2);
            _scriptBox.Size = new Size(client_width - 4, client_height - 4 - _evalButton.Height);
            _evalButton.Location = new Point(2, _scriptBox.Bottom + 2);
            _valueLabel.Location = new Point(_evalButton.Right + 2, _evalButton.Top);
            _valueLabel.Size = new Size(client_width - _evalButton.Width - 6, _evalButton.Height);

            Text = "スクリプトのテスト";
            ClientSize = new Size(300, 150);

            Velnonex.Forms.FormUtil.AdjustStyleForModelessFixedDialog(this, owner);
            Controls.AddRange(new Control[]{_evalButton, _valueLabel, _scriptBox});

            _subscribingStocks = new List<Stock>();
            _subscribingIndices = new List<Stock>();
            if (ScreeningPlugin.Instance != null) //とこのでインスタンス化タイミングが異なるので、先にコードだけ実行してみる。
                ScreeningExecutorBase.RegisterFunctions();
        }

        protected override void OnFormClosing(FormClosingEventArgs e) {
            base.OnFormClosing(e);
            // A user close is cancelled and the pad is only hidden, so the same instance, its script
            // and any subscription are kept for reuse.
            if (e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                InternalHide();
            }
        }

        /// <summary>
        /// After hiding, focus goes back to the active main window when there is one.
        /// </summary>
        private void InternalHide() {
            Hide();
            IPoderosaMainWindow main_window = VelnonexPlugin.Instance.ActivePoderosaWindow;
            if (main_window != null)
                main_window.AsForm().Activate();
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            // Reached only for closes that were not cancelled, so a merely hidden pad keeps its
            // subscription.
            Unsubscribe();
        }

        protected override bool ProcessDialogKey(Keys keyData) {
            if (keyData == Keys.F5) {//このフォーム上でEnterでEvalするのは邪魔な場合があるので
                OnEval(null, null);
                return true;
            } else
                return base.ProcessDialogKey(keyData);
        }

        private void OnEval(object sender, EventArgs args) {
            try {
                // An evaluation waiting for subscribed data is not interrupted; requests in that
                // time are ignored.
                if (_waitingSubscribeResult)
                    return;

                _valueLabel.Text = ""; //改めて評価する場合は現在の値を消去する。購読要求に失敗した場合もあるし。
                StandAloneEvaluator ev = CreateEvaluator();
                // A script that fails to build has already been reported by CreateEvaluator.
                if (ev == null)
                    return;

                List<Stock> subscribed_list = new List<Stock>();
                if (_mode == ModeT.Realtime) { //リアルタイム実装
                    //購読が必要な銘柄か？
                    CollectSubscribeRequiredStocks(subscribed_list, ev);
                    // The comparison is by position, so the same stocks collected in another order
                    // count as a change and resubscribe. When the subscription is reused, the new
                    // evaluator replaces the old one in the subscriber so later data notifications
                    // evaluate the new script.
                    if (subscribed_list.Count == 0 || StockListEquals(subscribed_list, _subscribingStocks)) { //購読が要らないか、直前の取得結果が同じである
                        if (_realTimeSubscriber != null)
                            _realTimeSubscriber.SetEvaluator(ev);
                        EvalAndDisplay(ev);
                        return;
                    } else {
                        // This exception goes to the catch below as a warning before the old
                        // subscription is touched.
                        if (!VelnonexRoot.DataSourceHost.IsConnected)
                            throw new VelnonexException("データを扱うスクリプトの実行ではログインしている必要があります。");

                        // The old subscriber is removed before _subscribingStocks is replaced,
                        // because Unsubscribe decides from that list.
                        Unsubscribe();
                        _subscribingStocks = subscribed_list; //この時点ではまだ取得結果は来ていないが、登録した時点で取得結果があると思うことにする
                        _valueLabel.Text = "データ取得中...";
                        StartSubscribe(ev);
                        //評価は購読フィニッシュのタイミングを待ってからおこなう
                    }
                } else {
                    // Static mode still runs the collector so a script that reads realtime data is
                    // rejected before evaluation.
                    CollectSubscribeRequiredStocks(subscribed_list, ev);
                    if (subscribed_list.Count > 0)
                        throw new VelnonexException("リアルタイムデータの取得は無効になっています。");
                    EvalAndDisplay(ev);
                }
            } catch (Exception ex) {
                // Build, resolution and connection errors all end here as a warning box; the pad
                // stays open.
                BUtil.ShowWarningMessageBox(ex.Message);
            }
        }

        private StandAloneEvaluator CreateEvaluator() {
            try {
                EvaluatorBuildContext bc = new EvaluatorBuildContext(null);
                // Built directly from the box text with empty local and argument arrays.
                return EvaluatorBuilderFromText.BuildStandAlone(_scriptBox.Text, null, null, LocalVariable.EmptyArray, BV.EmptyArray);
            } catch (Exception ex) {
                BUtil.ShowWarningMessageBox("スクリプトエラーです。\n" + ex.Message);
                return null;
            }
        }

        private void CollectSubscribeRequiredStocks(List<Stock> stocks, StandAloneEvaluator ev) {
            // The script is evaluated once with a collector attached, which gathers the stock and
            // index codes it references; those codes are then resolved against the global stock
            // collection.
            EvalContext ec = new EvalContext();
            EvalSpecial_CodeCollector collector = new EvalSpecial_CodeCollector();
            ec.EvalSpecial_CodeCollector = collector;

            ev.Eval(ec);

            foreach (string code in collector.ResultStocks) {
                AbstractStockProfile prof = VelnonexRoot.GlobalStockCollection.FindExact(code);
                // A stock code must resolve to a basic or derivative profile and an index code to
                // a MarketIndex; otherwise an exception names the code and the whole evaluation is
                // abandoned. The Primary of each is what gets subscribed.
                if (prof == null || !(prof is BasicStockProfile || prof is DerivativeStockProfile))
                    throw new VelnonexException(string.Format("コード {0} は正しくありません", code));
                stocks.Add(prof.Primary);
            }
            foreach (string code in collector.ResultIndex) {
                MarketIndex index = VelnonexRoot.GlobalStockCollection.FindExact(code) as MarketIndex;
                if (index == null)
                    throw new VelnonexException(string.Format("コード {0} は指数のコードではありません", code));
                stocks.Add(index.Primary);
            }
        }

        private void StartSubscribe(StandAloneEvaluator ev) {
            // Set before registration so OnEval ignores further requests until EvalAndDisplay or
            // SubscribeFail clears it.
            _waitingSubscribeResult = true;

            if (_subscribingStocks.Count > 0) {
                _realTimeSubscriber = new RTSubscriber(this, ev, _subscribingStocks);
                VelnonexRoot.DataSubscriberManager.AddRealtimeSubscriber(_realTimeSubscriber, new SubscribeRequest(_subscribingStocks.ToArray(), SubscribeDataKind.IntraDay));
            }
        }
        private void Unsubscribe() {
            // With an empty list no subscriber was registered, so nothing is removed.
            if (_subscribingStocks.Count > 0)
                VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(_realTimeSubscriber);
        }
        private void SubscribeFail(string msg) {
            BUtil.ShowWarningMessageBox(msg);
            _waitingSubscribeResult = false;
            // Clearing the list makes the next evaluation subscribe again instead of matching the
            // failed list.
            _subscribingStocks.Clear();
        }

        private void EvalAndDisplay(StandAloneEvaluator ev) {
            try {
                // Cleared first so that a failing evaluation still lets the next OnEval run.
                _waitingSubscribeResult = false;
                EvalContext ec = new EvalContext();

                // The evaluation date is the one MarketUtil.PrevMarketOpenDate returns for the
                // Japan calendar and today's date.
                ec.CurrentDate = new BDate(MarketUtil.PrevMarketOpenDate(MarketCalendar.Japan, BDate.DateTimeToInt(DateTime.Now)));
                BV curr = ev.Eval(ec);
                BVFormatter formatter = new DefaultBVFormatter();
                curr.Format(formatter);
                _valueLabel.Text = formatter.Result;
            } catch (Exception ex) {
                // Evaluation errors are reported rather than shown, and the value box keeps its
                // previous text.
                RuntimeUtil.ReportException(ex);
            }
        }

        private static bool StockListEquals(List<Stock> c1, List<Stock> c2) {
            // Lists of different length differ; otherwise each position is compared with !=.
            if (c1.Count != c2.Count)
                return false;
            for (int i = 0; i < c1.Count; i++) {
                if (c1[i] != c2[i])
                    return false;
            }
            return true;
        }
    }
}
