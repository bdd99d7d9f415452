/*
 * Reads size totals keyed by integer id for one file group from that group's database and returns
 * them as entries, while its own single file size is reported as zero.
 */
namespace FileSizeProviders {
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using FolderCaching;
    using RalviRio;
    using Database;
    using Logging;
    
    public class FileGroupSizeProvider : SearchIndexCollection {
        public FileGroupSizeProvider(FileGroup filegroup)
            : base(filegroup) {
        }

        public override long GetFileSize() {
            return 0L;
        }

        public override IEnumerable<SizeEntry<int, long>> GetSizes() {
            List<SizeEntry<int, long>> sizes = new List<SizeEntry<int, long>>();
            try {
                // The transaction is created with false and committed only after all rows are
                // read; if anything throws, the catch logs with the group's name and the entries
                // gathered so far are still returned.
                using (DatabaseTransaction transaction = this.FileGroup.CreateTransaction(false)) {
                    using (DbCommand command = transaction.CreateCommand()) {
                        command.CommandText = @"";
                        using (DbDataReader reader = command.ExecuteReader()) {
                            while (reader.Read()) {
                                int result = 0;
                                string idText = Convert.ToString(reader[0]);
                                // A null second column makes Convert.ToInt64 throw, which ends
                                // reading and lands in the catch.
                                long num2 = Convert.ToInt64(reader[1]);
                                // Rows whose first column does not parse as an int are skipped;
                                // for example a row of "42" and 1024 yields Key 42, Value 1024.
                                if (int.TryParse(idText, out result)) {
                                    sizes.Add(new SizeEntry<int, long> { Key = result, Value = num2 });
                                }
                            }
                        }
                    }
                    transaction.Commit();
                }
            } catch (Exception ex) {
                Log.Error(@"" + this.FileGroup.Name + @"", ex);
            }
            return sizes;
        }
    }
}
