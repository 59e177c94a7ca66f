/*
 * Pairs a stock with the chart document and gradient image built for it; CreateImage renders the
 * newest bars so they end at the image's far edge, and Dispose releases the image.
 */
using Velnonex.Chart;
using Velnonex.Data;
using Velnonex.Drawing;
using Velnonex.Values;

namespace Velnonex.GradientChart {
    //GradientChartのArrayに載せるとき、インデックス保持が面倒なのをラップするだけのクラス
    class GradientChartDocumentItem {
        private Stock _stock;
        private ChartDocumentBase _chartDocument;
        private GradientChartImage _image;

        public GradientChartDocumentItem(Stock stock) {
            _stock = stock;
        }
        public Stock Stock {
            get {
                return _stock;
            }
        }
        public GradientChartImage ChartImage {
            get {
                return _image;
            }
        }
        public ChartDocumentBase ChartDocument {
            get {
                return _chartDocument;
            }
        }
        public void CreateImage(ChartDocumentBase doc, int image_width, int image_height) {
            _chartDocument = doc;
            _image = new GradientChartImage(doc, 1, doc.SourceQuote.Unit, image_width, image_height);
            // With 500 display bars and width 300, drawing starts at bar 200 and UpdateAll gets 0
            // and 300. With only 120 bars, it starts at bar 0 and gets 180 and 120, so the shorter
            // data lands at the far end.
            if (doc.SectionInfo.GetDisplayLength() >= image_width) {
                //通常フロー
                CHARTPOSITION pos = doc.SectionInfo.GetChartPosition(doc.SectionInfo.GetDisplayLength() - image_width);
                _image.UpdateAll(pos, 0, image_width);
            }
            else {
                //このケースはレアケース、データが足りないとき
                int off = doc.SectionInfo.GetDisplayLength();
                CHARTPOSITION pos = doc.SectionInfo.GetChartPosition(0);
                _image.UpdateAll(pos, image_width - off, off);
            }
        }
        public void Dispose() {
            // Nulling the field makes repeated calls harmless and leaves ChartImage returning
            // null.
            if (_image != null) _image.Dispose();
            _image = null;
        }
    }

}
