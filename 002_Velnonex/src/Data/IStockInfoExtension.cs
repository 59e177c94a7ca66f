/*
 * An extension that gives an image for each stock profile and a captioned tree of stock profile
 * lists.
 */
using System.Collections.Generic;
using Poderosa;
using System.Drawing;
using System.Windows.Forms;

namespace Velnonex.Data {
    public interface IStockInfoExtension : IAdaptable {
        Image GetStockImage(AbstractStockProfile prof);
        System.Collections.Generic.List<StockProfileListWithCaption> GetStockProfileTree();
    }
}
