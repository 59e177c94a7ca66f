/*
 * Selects whether a chart is drawn for the screen or for a printer.
 */
namespace Velnonex.Chart {
    public enum ChartDrawingMode {
        Display,
        Printer
    }
}
