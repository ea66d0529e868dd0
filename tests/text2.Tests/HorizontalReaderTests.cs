/*
 * Checks the horizontal reader page, which shows a book as a scrolled list that grows part by
 * part. Each test puts a UTF-16 book into the store and drives the list with scroll and jump
 * commands. The text the list showed is then rebuilt with Lines and compared with the book with
 * whitespace removed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace text2.Tests
{
    public class HorizontalReaderTests
    {
        const string Open = "open /HorizontalTxtReader.xaml?BookName_Start=卷.txt";

        /// <summary>The list's lines by their index, as the screens showed them.</summary>
        static SortedDictionary<int, string> Lines(string output)
        {
            var lines = new SortedDictionary<int, string>();
            // Matches list rows across all screens of the output; a later screen's row overwrites
            // an earlier one with the same index, so each index keeps the text it last showed.
            foreach (Match m in Regex.Matches(output, @"^  \[(\d+)\] (.*)$", RegexOptions.Multiline))
            {
                lines[int.Parse(m.Groups[1].Value)] = m.Groups[2].Value;
            }
            return lines;
        }

        [Fact]
        public void TheBookScrollsThroughItsPartsAndReopensOnTheLineReached()
        {
            string text = Books.Novel(70);
            using (var phone = new Phone())
            {
                phone.Put("卷.txt", Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(text)).ToArray());
                // Each scroll near the bottom loads the next part; the screens then show every line once.
                string output = phone.Run(new[] { Open }.Concat(Enumerable.Range(0, 16).Select(i => "scroll BookView " + i * 17)).Concat(new[] { "scroll BookView 140", "back" }).ToArray());
                SortedDictionary<int, string> lines = Lines(output);
                // The keys must run from 0 to Count-1 without a gap, so no row of a loaded part
                // was skipped.
                Assert.Equal(Enumerable.Range(0, lines.Count), lines.Keys);
                // The byte-order mark is dropped so that the concatenated rows can match the book
                // text.
                string shown = string.Concat(lines.Values).Replace("\uFEFF", "");
                Assert.Equal(string.Concat(text.Where(c => !char.IsWhiteSpace(c))), string.Concat(shown.Where(c => !char.IsWhiteSpace(c))));

                string again = phone.Run(Open);
                Assert.Contains("BookView(ListBox): items 21-38 of", again);
                // After reopening, the row left at 140 is at index 20 of the new list, which the
                // list reports as items 21-38.
                Assert.Equal(lines[140], Lines(again)[20]);
            }
        }

        [Fact]
        public void OneHundredInTheJumpBoxShowsTheEndOfTheBookAlone()
        {
            string text = Books.Novel(120);
            using (var phone = new Phone())
            {
                phone.Put("卷.txt", Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(text)).ToArray());
                // screens[4] follows tap 跳转 and screens[5] the scroll back to the list's top.
                string[] screens = Phone.Screens(phone.Run(Open, "hold BookView", "appbar 进度", "type Schudle 100", "tap 跳转", "scroll BookView 0"));
                Assert.EndsWith(Lines(screens[4]).Values.Last(l => l.Trim() != ""), text.TrimEnd());
                // The lines read before the jump are gone, so the list's top is near the end too.
                Assert.DoesNotContain("第0段", Lines(screens[5])[0]);
            }
        }
    }
}
