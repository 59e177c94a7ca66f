/*
 * Builds a landscape print document for a chart session and either shows it in a print preview
 * dialog or prints it once the user confirms the print dialog. Each document gets its own
 * PrintItem, which copies the on-screen chart's local settings and display position into a
 * separate ChartDrawing in printer mode. That drawing paints one page per PrintPage event, and the
 * document's indicator pens are cleared before each page is painted and again when printing ends.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using Velnonex.Data;
using Velnonex.Drawing;
using Velnonex.Environment;
using Velnonex.Chart;

namespace Velnonex.Chart {
	internal class ChartPrintUtil {
		public static void ShowPrintPreviewDialog(ChartSessionBase session) {
			PrintDocument doc = CreatePrintDocument(session);
			PrintPreviewDialog dialog = new PrintPreviewDialog();
			dialog.Document = doc;
			dialog.ShowDialog();
		}

		public static void PrintDirect(ChartSessionBase session) {
			PrintDialog dialog = new PrintDialog();
			// The document is built before the dialog opens; cancelling the dialog leaves it
			// unprinted.
			dialog.Document = CreatePrintDocument(session); 
			if (dialog.ShowDialog() == DialogResult.OK) {
				dialog.Document.Print();
			}
		}

		private static PrintDocument CreatePrintDocument(ChartSessionBase session) {
			PrintItem item = new PrintItem(session);
			PrintDocument doc = new PrintDocument(); 
			// Both handlers are bound to the same PrintItem, so page painting and end-of-print
			// cleanup share one drawing and one chart document.
			doc.PrintPage += new PrintPageEventHandler(item.OnPrintPage);
			doc.EndPrint += new PrintEventHandler(item.OnEndPrint);
			doc.DefaultPageSettings.Landscape = true;
			doc.DocumentName = VelnonexVersionInfo.APPLICATION_CAPTION + " " + session.Caption; //在 Win32 打印机对话框上显示。备注：全角はバグるので使用しない
			return doc;
		}

		//本当は以下の部分、インジケータのペンがコンテキストを超えて使えない作りのまま暫定ソリューションしてある。よってこの印刷の機能を複数立ち上げると、異常となる。
		private class PrintItem {
			private ChartDocumentBase _document;
			private ChartDrawing _drawing;
		
			public PrintItem(ChartSessionBase session) {
				_document = session.ChartDocument;
				// The printout gets its own ChartDrawing in Printer mode so page scaling happens
				// on that instance. Local settings and display position are then copied from the
				// view, so the page shows the same range the user sees.
				_drawing = new ChartDrawing(null, Velnonex.Environment.VelnonexPlugin.Instance.SansaPlatform, VelnonexRoot.FixedPreferences.Chart.ChartDrawingSettings);
				_drawing.DrawingMode = ChartDrawingMode.Printer;
				_drawing.SetChartDataSource(_document);
				_drawing.ChartLocalSettings.Import(session.ChartView.ChartDrawing.ChartLocalSettings);
				_drawing.DisplayPosition = session.ChartView.ChartDrawing.DisplayPosition;
			}
				
			public void OnEndPrint(object sender, PrintEventArgs args) {
				_document.Indicators.ClearPens();
			}

			public void OnPrintPage(object sender, PrintPageEventArgs args) {
				Graphics g = args.Graphics;
				// Output is always a single page.
				args.HasMorePages = false;

				//Monoのプレビューは横向きでも縦向きのページに描くので、描ける範囲に収める。プリンタでは描ける範囲が空なのでマージンの範囲に描く
				Rectangle drect = args.MarginBounds;
				// Example: margin bounds of 100,100,900x650 and a visible clip of 0,0,850x1100
				// intersect to 100,100,750x650. When the clip is empty, the margin bounds are used
				// unchanged.
				if(!g.VisibleClipBounds.IsEmpty) drect.Intersect(Rectangle.Truncate(g.VisibleClipBounds));
				_drawing.BuildScaleInfoDirect(drect);
				// Pens are cleared after scaling and before painting, so painting creates them
				// against this page's Graphics.
				_document.Indicators.ClearPens(); //Pen is depends to Graphics context. we must create new pen.
				_drawing.Paint(g, drect);
				//銘柄コード、銘柄名、チャートの種類を描いておく
				AbstractStockProfile profile = _document.Stock.Profile;
				// The header is drawn after the chart so it sits on top, inset 8 pixels from the
				// drawn rectangle's top-left corner.
				g.DrawString(String.Format(@"{0} {1} {2}", profile.Code, profile.Name, _document.SourceSchema.description.ParseMandatoryString()),
					_drawing.ChartDrawingSettings.stockInfoFont.F, _drawing.ChartDrawingSettings.defaultPrinterBrush.B, drect.X + 8, drect.Y + 8);
			}

		}
	} //end of class
} //end of namespace
