using System.Collections.Generic;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// Prints and exports a chart: the visual itself, or its data for Excel.
    /// </summary>
    public interface IWpfPrintAndExportService
    {
        void Print(object visual);
        void ExportElementToBitmap(object visual);

        /// <summary>
        /// One column per channel, keyed by the column's name.
        /// </summary>
        void ExportToExcel(Dictionary<string, List<IChartDataObject>> chartData);
    }
}
