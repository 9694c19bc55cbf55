using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TimeClockServiceManager.CSV
{
    /// <summary>
    /// Writes a CsvFile: the header line, then a line per record. A field holding a comma, a quote
    /// or a line break is quoted, its quotes doubled. Disposing closes the stream.
    /// </summary>
    internal class CsvWriter : IDisposable
    {
        private static readonly char[] _Special = { ',', '"', '\r', '\n' };
        private StreamWriter _Writer;

        public void WriteCsv(CsvFile csvFile, Stream stream, Encoding encoding)
        {
            _Writer = new StreamWriter(stream, encoding);
            WriteLine(csvFile.Headers);
            foreach (var record in csvFile.Records)
            {
                WriteLine(record.Fields);
            }

            _Writer.Flush();
        }

        public void Dispose()
        {
            _Writer?.Dispose();
        }

        private void WriteLine(IEnumerable<string> fields)
        {
            _Writer.WriteLine(string.Join(",", fields.Select(Quote)));
        }

        private static string Quote(string field)
        {
            return field.IndexOfAny(_Special) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
