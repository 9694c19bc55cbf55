/*
 * Turns a set of user backups into CSV. It first checks that there is at least one user, then asks
 * for a target file through a save dialog. It builds an in-memory CsvFile with one header list and
 * one CsvRecord per user, and passes it to CsvWriter with the stream the dialog opens. Nothing is
 * written if the dialog is cancelled or closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using TimeClockServiceManager.Model;

namespace TimeClockServiceManager.CSV
{
    internal class CsvFile
    {
        public readonly List<string> Headers = new List<string>();
        public readonly List<CsvRecord> Records = new List<CsvRecord>();
    }

    internal class CsvRecord
    {
        public readonly List<string> Fields = new List<string>();
    }

    public class CsvWorker
    {
        /// <summary>
        /// Split on commas to form the seven headers, so the order of fields added in Export must
        /// follow this order.
        /// </summary>
        public const string HEADER = "User ID,Name,Access Level,Password,Card Number,Face,Fingerprints";
   
        public void Export(IEnumerable<UserBackup> users)
        {
            // Null and empty inputs both throw before any dialog appears; Count() walks the
            // sequence once more before the loop below.
            if (users == null || users.Count() == 0)
            {
                throw new Exception("There are no users to export");
            }
            var dialog = new SaveFileDialog
            {
                DefaultExt = "csv",
                Filter = "CSV Files (*.csv)|*.csv|All files (*.*)|*.*",
                FilterIndex = 1,
            };
            var result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true goes on; false and
            // null both end the method without writing.
            if (result != null && result == true)
            {
                var csvFile = new CsvFile();
                csvFile.Headers.AddRange(HEADER.Split(','));
                foreach (var user in users)
                {
                    var record = new CsvRecord();
                    record.Fields.Add(user.UserID.ToString());
                    // Null text values become empty fields, so every record has seven fields; a
                    // user without a card, for example, gives an empty fifth column.
                    record.Fields.Add(user.UserName ?? "");
                    record.Fields.Add(user.Privilege.ToString());
                    record.Fields.Add((user.Password?.ToString()) ?? "");
                    record.Fields.Add((user.CardNumber?.ToString()) ?? "");
                    record.Fields.Add(user.Face ?? "");
                    record.Fields.Add(user.Fingerprints ?? "");
                    csvFile.Records.Add(record);
                }

                using (var writer = new CsvWriter())
                {
                    // UTF-8 without a byte order mark: names outside ASCII keep their characters,
                    // and a file of ASCII text alone is the same as before.
                    writer.WriteCsv(csvFile, dialog.OpenFile(), new UTF8Encoding(false));
                }
            }
        }
    }
}
