/*
 * Writes entries through TesterLog, then reads the whole log file back to check their format and
 * numbering. A fresh GUID in each entry lets the test find its own lines among other entries.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace ValleVex.Tests
{
    /// <summary>
    /// Reads the log file that TesterLog writes; the counter is static, so each test reads its
    /// first number from the file.
    /// </summary>
    public class TesterLogTests
    {
        private static readonly string NewLine = Environment.NewLine;

        [Fact]
        public void InfoErrorAndWarningEntriesAreNumberedByOneCounter()
        {
            string marker = Guid.NewGuid().ToString();

            TesterLog.WriteInfoToEventLog(marker);
            TesterLog.WriteErrorToEventLog(marker);
            TesterLog.WriteWarningToEventLog(marker);

            string log = File.ReadAllText(TesterLog.LogFilePath);
            // The captured digits from Info(...) become n, and Error and Warning must follow as
            // n+1 and n+2 on consecutive lines.
            int n = int.Parse(Regex.Match(log, $@"Info\((\d+)\): {marker}").Groups[1].Value);
            Assert.Contains($"Info({n}): {marker}{NewLine}Error({n + 1}): {marker}{NewLine}Warning({n + 2}): {marker}{NewLine}", log);
        }

        [Fact]
        public void WriteExceptionToEventLog_WritesAVisibleHeaderAndTwoLevelsOfInnerExceptionsInOneEntry()
        {
            string marker = Guid.NewGuid().ToString();
            Exception exception = new InvalidOperationException("outer",
                new ArgumentException("inner", new FormatException("innermost", new TimeoutException("too deep"))));

            TesterLog.WriteExceptionToEventLog(exception, "header " + marker);
            // A whitespace-only header adds no header line, so this entry's exception text follows
            // its number directly.
            TesterLog.WriteExceptionToEventLog(exception, " \t");

            string log = File.ReadAllText(TesterLog.LogFilePath);
            int n = int.Parse(Regex.Match(log, $@"Error\((\d+)\): header {marker}").Groups[1].Value);
            // The body is three ToString results, one per line: the outer exception and its next
            // two inner levels. The deepest TimeoutException gets no line of its own.
            string body = $"{exception}{NewLine}{exception.InnerException}{NewLine}{exception.InnerException.InnerException}{NewLine}";
            Assert.Contains($"Error({n}): header {marker}{NewLine}{body}{NewLine}Error({n + 1}): {body}{NewLine}", log);
        }
    }
}
