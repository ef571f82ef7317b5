using System.Collections.Generic;
using System.IO;
using LINQtoCSV;

namespace SelveNia.Services.Data.Csv
{
    /// <summary>
    /// Simple parsing helper library to simplify reading CSV files resillient to the supposedly common mistakes employed by manufacturers.
    /// </summary>
    public static class CsvReader
    {
        /// <summary>
        /// This state is shared by all callers. A call that runs at the same time can replace the
        /// settings between initialising them and reading the file.
        /// </summary>
        private static CsvFileDescription _inputFileDescription;
        private static CsvContext _csvContext;

        /// <summary>
        /// Read CSV lines to Enumerable Object List
        /// </summary>
        /// <typeparam name="TEntity">Classtype</typeparam>
        /// <param name="pathToCsv">Path to file</param>
        /// <param name="seperatorChar">Separatorchar one of ';' or ','</param>
        /// <param name="firstLineHasColumnNames"></param>
        /// <returns>List of TEntity Objects</returns>
        public static IEnumerable<TEntity> ReadCsv<TEntity>(string pathToCsv, char seperatorChar = ',', bool firstLineHasColumnNames = false) where TEntity : class, new()
        {
            // Settings are rebuilt on every call, so the separator and header choice from an
            // earlier call never carry over.
            InitializeCsvParser(seperatorChar, firstLineHasColumnNames);

            // LINQtoCSV reads lazily, so the file is parsed while the result is enumerated, not
            // when this call returns.
            return _csvContext.Read<TEntity>(pathToCsv, _inputFileDescription);
        }

        /// <summary>
        /// Wrapper for <see cref="ReadCsv{TEntity}"/>
        /// </summary>
        /// <typeparam name="TEntity">The entity type to pass along.</typeparam>
        /// <param name="streamToCsv">Already opened StreamReader to read the supposed csv</param>
        /// <param name="seperatorChar">Separatorchar one of ';' or ','</param>
        /// <param name="firstLineHasColumnNames">Is first line with column names?</param>
        /// <returns>List of TEntity Objects</returns>
        public static IEnumerable<TEntity> ReadCsv<TEntity>(StreamReader streamToCsv, char seperatorChar = ',', bool firstLineHasColumnNames = false) where TEntity : class, new()
        {
            InitializeCsvParser(seperatorChar, firstLineHasColumnNames);

            // The caller owns the reader and must keep it open until the result has been
            // enumerated.
            return _csvContext.Read<TEntity>(streamToCsv, _inputFileDescription);
        }

        /// <summary>
        /// Setup the static CsvParser with the correct seperatorChar and checks if the first line of given file should be ignored.
        /// </summary>
        /// <param name="seperatorChar">Defines the CSV file's seperator char.</param>
        /// <param name="firstLineHasColumnNames">True if the first row represents column names.</param>
        private static void InitializeCsvParser(char seperatorChar, bool firstLineHasColumnNames)
        {
            _inputFileDescription = GetFileDescription(seperatorChar, firstLineHasColumnNames);
            _csvContext = new CsvContext();
        }

        /// <summary>
        /// Setup the needed <see cref="CsvFileDescription" />: seperatorChar, firstLineHasColumnNames, EnforceCsvColumnAttribute.
        /// </summary>
        /// <param name="seperatorChar">Defines the CSV file's seperator char.</param>
        /// <param name="firstLineHasColumnNames">True if the first row represents column names.</param>
        /// <returns></returns>
        private static CsvFileDescription GetFileDescription(char seperatorChar, bool firstLineHasColumnNames)
        {
            // Without a header row, columns can only be mapped through CsvColumn attributes, so
            // the attribute is enforced only in that case.
            return new CsvFileDescription { SeparatorChar = seperatorChar, FirstLineHasColumnNames = firstLineHasColumnNames, EnforceCsvColumnAttribute = !firstLineHasColumnNames };
        }
    }
}
