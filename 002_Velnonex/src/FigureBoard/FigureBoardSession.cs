/*
 * Keeps one board session per schema: a command looks the schema up in a static map and either
 * resumes the existing session or creates and registers a new one. Creating a session builds the
 * document's items and evaluators from the schema, opens a form wired to the content's paint and
 * resize handling, and starts the document's subscription. Closing the form stops the
 * subscription, saves the window bounds and drops the form, while the session stays in the map, so
 * a later Resume opens a fresh form at the saved bounds over the same document.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Poderosa;
using Poderosa.Commands;
using Velnonex.Forms;
using Velnonex.Values;
using Velnonex.Data;
using Velnonex.Evaluators;
using Velnonex.Environment;

namespace Velnonex.FigureBoard {
    //あるスキーマからはひとつのセッションが存在しうる

    public class FigureBoardSession {
        /// <summary>
        /// Entries are never removed here, so a closed session is kept and reused for its schema.
        /// </summary>
        private static Dictionary<FigureBoardSchema, FigureBoardSession> _sessionMap = new Dictionary<FigureBoardSchema, FigureBoardSession>();

        private class OpenOrActivateSessionCommand : PoderosaCommandImpl {
            private FigureBoardSchema _schema;
            public OpenOrActivateSessionCommand(FigureBoardSchema s) {
                _schema = s;
            }
            public override CommandResult InternalExecute(Poderosa.Commands.ICommandTarget target, params Poderosa.IAdaptable[] args) {
                FigureBoardSessionCreateParam prm = new FigureBoardSessionCreateParam(_schema);
                FigureBoardSession session;
                if (_sessionMap.TryGetValue(_schema, out session)) {
                    // Resume does nothing while the session's form is still open.
                    session.Resume();
                } else {
                    session = new FigureBoardSession(prm);
                    _sessionMap.Add(_schema, session);
                }
                return CommandResult.Succeeded;
            }
        }

        public static IPoderosaCommand CreateOpenOrActivateSessionCommand(ExtensionKitItem item) {
            return new OpenOrActivateSessionCommand((FigureBoardSchema)item);
        }

        private string _caption;
        private FigureBoardContent _content;
        private FigureBoardDocument _document;
        private Rectangle _formRect; //Resume時に復帰するための位置など
        private Form _form;

        public FigureBoardSession(FigureBoardSessionCreateParam p) {
            // The content is created first but only stores the session; the document must be
            // filled by Create before ShowForm, since Attach lays items out from the document's
            // item count.
            _content = new FigureBoardContent(this);
            _document = new FigureBoardDocument(this);
            FigureBoardSchema sc = (FigureBoardSchema)p.Schema;
            Create(sc, p);
            ShowForm();
            InternalStart();
        }

        public FigureBoardDocument Document {
            get { return _document; }
        }
        public FigureBoardContent ViewContent {
            get { return _content; }
        }
        private void InternalStart() {
            _document.StartSubscribe();
        }
        private void InternalTerminate() {
            VelnonexRoot.DataSubscriberManager.RemovePeriodicalSubscriber(_document);
            _document.Terminate();
        }

        public void Resume() {
            if (_form == null) {
                ShowForm();
                InternalStart();
            }
        }

        //以下はセッション生成関連。同様の責務であればスキーマ解釈の箇所は同様のものを使用することが出来る
        private void Create(FigureBoardSchema schema, FigureBoardSessionCreateParam param) {
            _caption = schema.description.Value;

            EvaluatorBuildContext bc = new EvaluatorBuildContext(schema);

            foreach (FigureBoardItemSchema fi_schem in schema.item) {
                // Each item gets its position in the document as index, a name that must be
                // present, a main evaluator and an optional sub evaluator.
                FigureBoardItem fi_item = new FigureBoardItem(_document, _document.ItemCount, fi_schem.name.ParseMandatoryString(),
                    EvaluatorBuilderFromText.Build(fi_schem.expression, bc), CreateSubEvaluator(fi_schem, bc));
                _document.AddItem(fi_item);
            }
            // The interval defaults to 60 when the schema gives none.
            _document.Interval = schema.interval.ParseOptionalInt(60);
            _document.CompleteCreation();
        }

        private IEvaluator CreateSubEvaluator(FigureBoardItemSchema item_schema, EvaluatorBuildContext bc) {
            string sub_expr = item_schema.subExpression.ParseOptionalString("");
            // An empty or missing sub expression yields null, meaning the item has no sub value.
            return sub_expr.Length > 0 ? EvaluatorBuilderFromText.Build(item_schema.subExpression, bc) : null;
        }

        #region Showing Form
        private void ShowForm() {
            _form = new VelnonexDefaultForm();
            FormUtil.AdjustStyleForModelessSizableDialog(_form, VelnonexPlugin.Instance.MainWindow); //auto ownerは機能していなかった
            // _formRect is empty until the first close, so the first form opens with a 200 by 250
            // client area and later ones at the saved bounds.
            if (_formRect.IsEmpty)
                _form.ClientSize = new Size(200, 250);
            else
                _form.DesktopBounds = _formRect;
            _form.Text = _caption;
            _form.BackColor = VelnonexRoot.FixedPreferences.Chart.DefaultBackColor;
            _form.Paint += delegate(object sender, PaintEventArgs a) { _content.OnPaint(a); };
            _form.Resize += delegate(object sender, EventArgs a) { _content.OnResize(); };
            _form.FormClosed += new FormClosedEventHandler(OnClosed);
            // Attach runs before Show so the layout exists for the first paint.
            _content.Attach(_form);
            _form.Show();
        }

        private void OnClosed(object sender, FormClosedEventArgs a) {
            try {
                // The subscription is stopped first; the bounds are saved before _form is cleared,
                // and a null _form is what lets Resume reopen.
                InternalTerminate();
                _formRect = _form == null ? System.Drawing.Rectangle.Empty : _form.DesktopBounds;
                _form = null;
            } catch (Exception ex) {
                RuntimeUtil.ReportException(ex);
            }
        }
        #endregion


    }
}
