using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using ProjectArchiveSvc;

namespace AC30Scope
{
    /// <summary>
    /// Prints a chart, saves it as a picture, and writes its data to a CSV file that Excel opens.
    /// Each asks the user first, and does nothing when the user cancels.
    /// </summary>
    class WpfPrintAndExportService : IWpfPrintAndExportService
    {
        public void Print(object visual)
        {
            PrintDialog printDialog = new PrintDialog();
            if (printDialog.ShowDialog() == true)
            {
                printDialog.PrintVisual((Visual)visual, "AC30 Scope");
            }
        }

        /// <summary>
        /// Renders the element at its current size, at 96 dpi, to a PNG or BMP file.
        /// </summary>
        public void ExportElementToBitmap(object visual)
        {
            FrameworkElement element = (FrameworkElement)visual;
            SaveFileDialog saveFileDialog = new SaveFileDialog() { Filter = "PNG image (*.png)|*.png|Bitmap (*.bmp)|*.bmp", FileName = "AC30 Scope" };
            if (saveFileDialog.ShowDialog() != true)
            {
                return;
            }

            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(element.ActualWidth), (int)Math.Ceiling(element.ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            BitmapEncoder encoder = saveFileDialog.FilterIndex == 2 ? (BitmapEncoder)new BmpBitmapEncoder() : new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream stream = File.Create(saveFileDialog.FileName))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// One row per time stamp, in seconds, then one column per channel. Channels of different
        /// drives sample at different times, so a channel's cell is empty at a time it has no sample
        /// of. Numbers use "." whatever the user's locale.
        /// </summary>
        public void ExportToExcel(Dictionary<string, List<IChartDataObject>> chartData)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog() { Filter = "CSV file (*.csv)|*.csv", FileName = "AC30 Scope" };
            if (saveFileDialog.ShowDialog() != true)
            {
                return;
            }

            List<string> names = chartData.Keys.ToList();
            SortedDictionary<TimeSpan, float?[]> rows = new SortedDictionary<TimeSpan, float?[]>();
            for (int column = 0; column < names.Count; column++)
            {
                foreach (IChartDataObject sample in chartData[names[column]])
                {
                    // A gap in a line (NaN) is no sample: it stands at the time of the sample
                    // before it.
                    if (sample.Value.HasValue && float.IsNaN(sample.Value.Value))
                    {
                        continue;
                    }
                    float?[] row;
                    if (!rows.TryGetValue(sample.TimeStamp, out row))
                    {
                        row = new float?[names.Count];
                        rows.Add(sample.TimeStamp, row);
                    }
                    row[column] = sample.Value;
                }
            }

            StringBuilder csv = new StringBuilder("Time (s)");
            foreach (string name in names)
            {
                csv.Append(",\"" + name.Replace("\"", "\"\"") + "\"");
            }
            csv.AppendLine();
            foreach (KeyValuePair<TimeSpan, float?[]> row in rows)
            {
                csv.Append(row.Key.TotalSeconds.ToString(CultureInfo.InvariantCulture));
                foreach (float? value in row.Value)
                {
                    csv.Append("," + (value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty));
                }
                csv.AppendLine();
            }
            File.WriteAllText(saveFileDialog.FileName, csv.ToString(), Encoding.UTF8);
        }
    }
}
