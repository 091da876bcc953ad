using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using ExcelDna.Integration.Excel;
using Xunit;

namespace TellsheetWin.Tests
{
    /// <summary>Each bridge method through ExcelBridge.Invoke, on a fresh Excel stand-in.</summary>
    public class BridgeTests
    {
        private readonly ExcelApplication _excel = ExcelApplication.Start();
        private readonly ExcelBridge _bridge = new ExcelBridge();

        private Worksheet Sheet(string name) => _excel.ActiveWorkbook.Worksheets[name];
        /// <summary>
        /// Worksheets is indexed from 1, so Range(1, Count) lists every sheet in tab order.
        /// </summary>
        private string[] SheetNames => Enumerable.Range(1, _excel.ActiveWorkbook.Worksheets.Count).Select(i => _excel.ActiveWorkbook.Worksheets[i].Name).ToArray();

        private JsonElement Envelope(string method, string args)
        {
            using var doc = JsonDocument.Parse(_bridge.Invoke(method, args));
            // The clone outlives the using block, which disposes the parsed document.
            return doc.RootElement.Clone();
        }

        private string Result(string method, string args = "{}")
        {
            var envelope = Envelope(method, args);
            // On failure the whole envelope is printed, so the bridge's error text is shown.
            Assert.True(envelope.GetProperty("ok").GetBoolean(), envelope.ToString());
            // Raw text keeps the result's JSON exactly as the bridge wrote it, so tests can
            // compare serialisation byte for byte.
            return envelope.GetProperty("result").GetRawText();
        }

        private string Error(string method, string args)
        {
            var envelope = Envelope(method, args);
            Assert.False(envelope.GetProperty("ok").GetBoolean());
            return envelope.GetProperty("error").GetString()!;
        }

        /// <summary>
        /// A two-dimensional array writes one value per cell, row by row, starting at the address's
        /// top-left cell.
        /// </summary>
        private void Fill(string address, object[,] values) => _excel.Range[address].Value2 = values;

        /// <summary>A range's values, row by row.</summary>
        private static object?[] Values(Range range) => ((Array)range.Value2!).Cast<object?>().ToArray();

        /// <summary>
        /// Formulas come back as text, so true reads as "TRUE", 1 as "1", and an empty cell as "".
        /// </summary>
        [Fact]
        public void ReadSelectionGivesValuesAndFormulas()
        {
            Fill("A1:B2", new object[,] { { "a", 1 }, { true, null! } });
            _excel.Range["A1:B2"].Select();

            Assert.Equal("{\"address\":\"$A$1:$B$2\",\"rows\":2,\"cols\":2,\"grid\":[[\"a\",1],[true,null]],\"formulas\":[[\"a\",\"1\"],[\"TRUE\",\"\"]]}",
                Result("readSelection"));
        }

        [Fact]
        public void ReadSelectionColorsGivesFillsAndFontsAsHex()
        {
            // Excel colour integers keep red in the low byte, so 0x0000FF is red and reads back as
            // "#FF0000". 0xFF0000 is blue and reads back as "#0000FF".
            _excel.Range["A1"].Interior.Color = 0x0000FF;
            _excel.Range["B1"].Font.Color = 0xFF0000;
            _excel.Range["A1:B1"].Select();

            // A cell with no fill gives "", while a font that was never set still reads "#000000".
            Assert.Equal("{\"address\":\"$A$1:$B$1\",\"rows\":1,\"cols\":2,\"values\":[[null,null]],\"fills\":[[\"#FF0000\",\"\"]],\"fonts\":[[\"#000000\",\"#0000FF\"]]}",
                Result("readSelectionColors"));
        }

        [Fact]
        public void ReadSelectionMergesListsEachMergeOnceFromItsTopLeft()
        {
            _excel.Range["A1:B1"].Merge();
            _excel.Range["B2:C3"].Merge();
            _excel.Range["D1:E1"].Merge();
            // Offsets are counted from B1 and start at 0. D1:E1 begins at row 0, column 2, and
            // keeps its full 2-column size. B2:C3 begins at row 1, column 0.
            _excel.Range["B1:D3"].Select();

            // A1:B1 begins left of the selection and is left out; D1:E1 runs past its right edge.
            Assert.Equal("[{\"rStart\":0,\"cStart\":2,\"rows\":1,\"cols\":2},{\"rStart\":1,\"cStart\":0,\"rows\":2,\"cols\":2}]",
                JsonDocument.Parse(Result("readSelectionMerges")).RootElement.GetProperty("merges").GetRawText());
        }

        [Fact]
        public void UnmergeRangeSplitsTheMerge()
        {
            _excel.Range["A1:B2"].Merge();
            // Another sheet is added, so the sheet-qualified address has to reach Sheet1 through
            // its name.
            _excel.ActiveWorkbook.Worksheets.Add();

            // Naming only A1, the top-left cell, is enough to split the whole A1:B2 merge.
            Assert.Equal("null", Result("unmergeRange", "{\"address\":\"'Sheet1'!A1\"}"));
            Assert.Equal(false, Sheet("Sheet1").Range["A1:B2"].MergeCells);
        }

        [Fact]
        public void ReadAllSheetsSkipsEmptySheets()
        {
            // Sheet1's grid starts at B2, its first filled cell, not at A1. Sheet2 stays empty and
            // is left out.
            Fill("B2:C2", new object[,] { { "x", 2 } });
            _excel.ActiveWorkbook.Worksheets.Add(After: Sheet("Sheet1"));
            _excel.ActiveWorkbook.Worksheets.Add(After: Sheet("Sheet2")).Range["A1"].Value2 = "only";

            Assert.Equal("[{\"name\":\"Sheet1\",\"grid\":[[\"x\",2]]},{\"name\":\"Sheet3\",\"grid\":[[\"only\"]]}]", Result("readAllSheets"));
        }

        [Fact]
        public void ReadRangeGivesTheFirstRowAndColumn()
        {
            Fill("C5:D6", new object[,] { { 1, 2 }, { 3, 4 } });

            // startRow and startCol count from 1, so C5 gives row 5 and column 3.
            Assert.Equal("{\"address\":\"$C$5:$D$6\",\"startRow\":5,\"startCol\":3,\"grid\":[[1,2],[3,4]]}",
                Result("readRange", "{\"address\":\"Sheet1!C5:D6\"}"));
        }

        [Fact]
        public void ErrorCellsReadAsTheirErrorText()
        {
            // Each ErrorWrapper cell is expected to read as the error text in the assertion below,
            // not as a number.
            _excel.Range["A1"].Value2 = new ErrorWrapper(unchecked((int)0x800A07D7));
            _excel.Range["B1"].Value2 = new ErrorWrapper(unchecked((int)0x800A07FA));

            Assert.Equal("[[\"#DIV/0!\",\"#N/A\"]]",
                JsonDocument.Parse(Result("readRange", "{\"address\":\"A1:B1\"}")).RootElement.GetProperty("grid").GetRawText());
        }

        [Fact]
        public void WriteResultClearsTheSourceAndWritesTheNextGridWithItsFormat()
        {
            // The source is 3×2 and the next grid is 1×2. All six source cells are cleared, and
            // the new grid is written from A1.
            Fill("A1:B3", new object[,] { { 1, 2 }, { 3, 4 }, { 5, 6 } });

            Result("writeResult", "{\"source\":{\"address\":\"Sheet1!A1:B3\"},\"next\":[[7,\"x\"]],\"numberFormat\":\"0.00\"}");

            // Numbers are written back and read as doubles, so 7 becomes 7.0.
            Assert.Equal(new object?[] { 7.0, "x", null, null, null, null }, Values(Sheet("Sheet1").Range["A1:B3"]));
            Assert.Equal("0.00", Sheet("Sheet1").Range["B1"].NumberFormat);
            // The number format covers only the written grid. B1 gets it, and A2, which was
            // cleared but not written, stays General.
            Assert.Equal("General", Sheet("Sheet1").Range["A2"].NumberFormat);
        }

        [Fact]
        public void RestoreRangeWritesTheSavedGridBack()
        {
            Fill("A1:C3", new object[,] { { 1, 2, 3 }, { 4, 5, 6 }, { 7, 8, 9 } });

            // The saved 2×1 grid covers A1 and A2. Every other cell of A1:C3 is cleared.
            Result("restoreRange", "{\"address\":\"A1:C3\",\"grid\":[[\"x\"],[\"y\"]]}");

            Assert.Equal(new object?[] { "x", null, null, "y", null, null, null, null, null }, Values(_excel.Range["A1:C3"]));
        }

        [Fact]
        public void WriteToNewSheetAddsALastSheetAndActivatesIt()
        {
            // Sheet2 goes in front of Sheet1, so the test can tell "last" from "after the active
            // sheet".
            _excel.ActiveWorkbook.Worksheets.Add(Before: Sheet("Sheet1"));

            // The result is the name the new sheet was given.
            Assert.Equal("\"Q1 report\"", Result("writeToNewSheet", "{\"baseName\":\"Q1 report\",\"next\":[[\"=A1\",2]],\"numberFormat\":\"0%\"}"));

            Assert.Equal(new[] { "Sheet2", "Sheet1", "Q1 report" }, SheetNames);
            Assert.Equal("Q1 report", _excel.ActiveSheet.Name);
            // "=A1" is stored in Value2 as given, so it reads back as that text.
            Assert.Equal(new object?[] { "=A1", 2.0 }, Values(_excel.Range["A1:B1"]));
            Assert.Equal("0%", _excel.Range["B1"].NumberFormat);
        }

        [Fact]
        public void WriteGroupsToSheetsAddsOneSheetPerGroupInOrder()
        {
            // The groups become sheets in the order given, after the existing ones. The first
            // group's sheet ends up active.
            Assert.Equal("[\"North\",\"South\"]",
                Result("writeGroupsToSheets", "{\"groups\":[{\"name\":\"North\",\"grid\":[[1]]},{\"name\":\"South\",\"grid\":[[\"a\",\"b\"],[\"c\",\"d\"]]}]}"));

            Assert.Equal(new[] { "Sheet1", "North", "South" }, SheetNames);
            Assert.Equal("North", _excel.ActiveSheet.Name);
            Assert.Equal(1.0, Sheet("North").Range["A1"].Value2);
            Assert.Equal(new object?[] { "a", "b", "c", "d" }, Values(Sheet("South").Range["A1:B2"]));
        }

        [Fact]
        public void WriteTableOfContentsAddsALinkedFirstSheet()
        {
            // Each link carries its own index, name and sheet reference.
            Assert.Equal("\"Contents\"", Result("writeTableOfContents",
                "{\"title\":\"Workbook\",\"baseName\":\"Contents\",\"links\":[{\"index\":1,\"name\":\"Sheet1\",\"ref\":\"'Sheet1'!A1\"},{\"index\":2,\"name\":\"Data\",\"ref\":\"'Data'!A1\"}]}"));

            var toc = _excel.ActiveSheet;
            Assert.Equal(new[] { "Contents", "Sheet1" }, SheetNames);
            // A1 holds the title and B1 is empty. Row 2 has the "#" and "Sheet" headers, and the
            // links start at row 3, one per row.
            Assert.Equal(new object?[] { "Workbook", null, "#", "Sheet", 1.0, "Sheet1", 2.0, "Data" }, Values(toc.Range["A1:B4"]));
            Assert.True(toc.Range["A1"].Font.Bold);
            Assert.Equal(14, toc.Range["A1"].Font.Size);
            Assert.True(toc.Range["B2"].Font.Bold);
            Assert.Equal(2, toc.Hyperlinks.Count);
            // The second link sits on its sheet-name cell, B4, and jumps to the reference it was
            // given.
            Assert.Equal(("$B$4", "'Data'!A1", "Go to Data"), (toc.Hyperlinks[2].Anchor, toc.Hyperlinks[2].SubAddress, toc.Hyperlinks[2].ScreenTip));
            Assert.Equal(40, toc.Columns[2].ColumnWidth);
        }

        [Fact]
        public void InsertBarcodesNextToPlacesEachPictureCentredInTheResizedNextColumn()
        {
            string image = Convert.ToBase64String(new byte[] { 1, 2, 3 });

            // The call returns the count of pictures placed, here 2.
            Assert.Equal("2", Result("insertBarcodesNextTo", "{\"address\":\"A1:A2\",\"wPt\":40,\"hPt\":20,\"rowHeightPt\":30,\"colWidthPt\":60,\"items\":["
                + $"{{\"row\":0,\"col\":0,\"base64\":\"{image}\"}},{{\"row\":1,\"col\":0,\"base64\":\"{image}\"}}]}}"));

            var shapes = _excel.ActiveSheet.Shapes;
            Assert.Equal(new byte[] { 1, 2, 3 }, shapes[1].Image);
            // Each picture goes in the column to the right of its cell. That column is set to 60
            // points, and the 40-point picture is centred, so Left is B's left edge plus (60 − 40)
            // / 2 = 10.
            Assert.Equal(58, shapes[1].Left, 6);
            // Rows are set to 30 points, so the 20-point picture starts (30 − 20) / 2 = 5 points
            // down. The second row's picture sits at 30 + 5 = 35.
            Assert.Equal(5, shapes[1].Top, 6);
            Assert.Equal((40.0, 20.0), (shapes[1].Width, shapes[1].Height));
            Assert.Equal(35, shapes[2].Top, 6);
            Assert.Equal(60, _excel.Range["B1"].Width, 6);
            Assert.Equal(30.0, _excel.Range["A2"].RowHeight);
        }

        [Fact]
        public void ListSheetsGivesTheVisibleSheetsInTabOrder()
        {
            var sheets = _excel.ActiveWorkbook.Worksheets;
            // The tab order becomes Sheet2, Sheet1, Sheet3, Sheet4.
            sheets.Add(Before: Sheet("Sheet1"));
            sheets.Add(After: Sheet("Sheet1"));
            sheets.Add(After: Sheet("Sheet3"));
            Sheet("Sheet1").Activate();
            // Visible 0 hides Sheet3 and 2 hides Sheet4 more deeply. Neither appears in the list.
            Sheet("Sheet3").Visible = 0;
            Sheet("Sheet4").Visible = 2;

            Assert.Equal("[\"Sheet2\",\"Sheet1\"]", Result("listSheets"));
        }

        [Fact]
        public void DeleteSheetRemovesTheNamedSheetWithAlertsRestored()
        {
            _excel.ActiveWorkbook.Worksheets.Add();

            Assert.Equal("null", Result("deleteSheet", "{\"name\":\"Sheet2\"}"));

            Assert.Equal(new[] { "Sheet1" }, SheetNames);
            // The bridge turns alerts off to delete without a prompt. This checks that it turns
            // them back on.
            Assert.True(_excel.DisplayAlerts);
        }

        [Fact]
        public void BackupActiveSheetCopiesItAfterItself()
        {
            _excel.ActiveWorkbook.Worksheets.Add(After: Sheet("Sheet1"));
            Sheet("Sheet1").Activate();
            _excel.Range["A1"].Value2 = "keep";

            Assert.Equal("\"Sheet1 (backup)\"", Result("backupActiveSheet"));

            // The copy is placed right after the sheet it was made from and named "<name>
            // (backup)".
            Assert.Equal(new[] { "Sheet1", "Sheet1 (backup)", "Sheet2" }, SheetNames);
            Assert.Equal("keep", _excel.ActiveSheet.Range["A1"].Value2);
        }

        [Fact]
        public void WriteLedgerKeepsItsRowsOnAVeryHiddenSheetThatReadLedgerReads()
        {
            Assert.Equal("null", Result("writeLedger", "{\"rows\":[\"Q1\",\"Q2\",\" \",\"Q3\"]}"));
            // The second write replaces the first one's rows instead of adding to them.
            Result("writeLedger", "{\"rows\":[\"North\",\"South\"]}");

            Assert.Equal("[\"North\",\"South\"]", Result("readLedger"));
            // The ledger sheet has Visible 2. The active sheet does not change, and listSheets
            // does not show it.
            Assert.Equal(2, Sheet("__tellsheet_ledger").Visible);
            Assert.Equal("Sheet1", _excel.ActiveSheet.Name);
            Assert.Equal("[\"Sheet1\"]", Result("listSheets"));
        }

        [Fact]
        public void LicenseBackupRoundTripsThroughTheRegistry()
        {
            Result("saveLicenseBackup", "{\"licenseKey\":\"K-1\",\"licenseInstanceId\":\"I-1\",\"installId\":\"install-1\",\"proUnlocked\":true}");

            // All four saved fields come back unchanged.
            Assert.Equal("{\"licenseKey\":\"K-1\",\"licenseInstanceId\":\"I-1\",\"installId\":\"install-1\",\"proUnlocked\":true}", Result("loadLicenseBackup"));
        }

        [Fact]
        public void UnknownMethodsAndMalformedJsonComeBackAsErrors()
        {
            Assert.Equal("Unknown Excel bridge method 'formatDisk'.", Error("formatDisk", "{}"));
            // A cut-off JSON body and an address that does not parse come back as "ok": false with
            // some message. They do not throw.
            Assert.NotEmpty(Error("readRange", "{\"address\":"));
            Assert.NotEmpty(Error("readRange", "{\"address\":\"not an address\"}"));
        }

        [Fact]
        public void NonArrayGridsGroupsAndRowsWriteNothing()
        {
            Fill("A1", new object[,] { { "old" } });

            // A grid that is not an array still clears the target but writes nothing.
            Assert.Equal("null", Result("restoreRange", "{\"address\":\"A1\",\"grid\":\"x\"}"));
            Assert.Equal("[]", Result("writeGroupsToSheets", "{\"groups\":{}}"));
            Result("writeLedger", "{\"rows\":[\"a\"]}");
            // A null row list leaves the ledger sheet in place with no rows. It is placed before
            // Sheet1.
            Result("writeLedger", "{\"rows\":null}");

            Assert.Null(_excel.Range["A1"].Value2);
            Assert.Equal(new[] { "__tellsheet_ledger", "Sheet1" }, SheetNames);
            Assert.Equal("[]", Result("readLedger"));
        }

        [Fact]
        public void NewSheetNamesAreSanitizedAndMadeUnique()
        {
            // The space lets "a/b" and "A?B" clash with this name once they are sanitised.
            _excel.ActiveSheet.Name = "a b";
            string longName = new string('x', 40);

            // "a/b" becomes "a b", which is taken, so the bridge adds " 2".
            Assert.Equal("\"a b 2\"", Result("writeToNewSheet", "{\"baseName\":\"a/b\"}"));
            // "A?B" becomes "A B". That clashes, ignoring case, with "a b" and "a b 2", so it gets
            // " 3". "[]" has nothing left after sanitising, so it falls back to "Sheet".
            Assert.Equal("[\"A B 3\",\"Sheet\"]", Result("writeGroupsToSheets", "{\"groups\":[{\"name\":\"A?B\"},{\"name\":\"[]\"}]}"));
            // Names are cut to 31 characters.
            Assert.Equal($"\"{longName.Substring(0, 31)}\"", Result("writeToNewSheet", $"{{\"baseName\":\"{longName}\"}}"));
            // When a suffix is needed, the base is cut further so the result still fits: 29 + " 2"
            // = 31.
            Assert.Equal($"\"{longName.Substring(0, 29)} 2\"", Result("writeTableOfContents", $"{{\"baseName\":\"{longName}\"}}"));
        }

        [Fact]
        public void NewSheetNamesThatDifferOnlyInCaseAreMadeUnique()
        {
            _excel.ActiveSheet.Name = "Data";

            // "DATA" clashes with "Data" even though the case differs.
            Assert.Equal("\"DATA 2\"", Result("writeToNewSheet", "{\"baseName\":\"DATA\"}"));
            Assert.Equal("\"data 3\"", Result("writeTableOfContents", "{\"baseName\":\"data\"}"));
            _excel.ActiveWorkbook.Worksheets.Add().Name = "data (backup)";
            Sheet("Data").Activate();
            // The backup name "Data (backup)" clashes with "data (backup)", so the bridge adds "
            // 2".
            Assert.Equal("\"Data (backup) 2\"", Result("backupActiveSheet"));
        }

        [Fact]
        public void DeleteSheetOfAnUnknownNameDeletesNothing()
        {
            // The lower-case "sheet1" does not delete Sheet1, yet the call still succeeds with
            // null.
            Assert.Equal("null", Result("deleteSheet", "{\"name\":\"sheet1\"}"));
            Assert.Equal(new[] { "Sheet1" }, SheetNames);
        }

        [Fact]
        public void ReadLedgerWithNoLedgerIsEmpty()
        {
            Assert.Equal("[]", Result("readLedger"));
        }

        [Fact]
        public void LoadLicenseBackupWithNoInstallIdIsNull()
        {
            Result("saveLicenseBackup", "{\"licenseKey\":\"K-2\",\"proUnlocked\":true}");

            // Without an installId, the saved backup loads as null.
            Assert.Equal("null", Result("loadLicenseBackup"));
        }
    }
}
