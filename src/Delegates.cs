/*
 * Declares the delegate types that pages use as event types, such as the menu and bookmark events
 * of EpubMemu_Pop. It also declares the EEncoding enum, whose explicit int values let an encoding
 * be stored or compared as a number.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace text2
{
    public delegate void BkGround(Image bit);

    internal enum EEncoding : int
    {
        Unicode = 0,
        Utf8 = 1,
        Gbk = 2,
        BigUnicode = 3,
    }

    public delegate void FontColor(Color c1);
    public delegate void FontSize(double ifont);
    public delegate void GoOutStory();
    public delegate void Light(double li);
    public delegate void LineHeightEvery(double Dline);
    public delegate void Message(string msg);
    /// <summary>
    /// Schedule and Schedule2 have the same signature and differ only in n1's default, 1 here and 0
    /// in Schedule2.
    /// </summary>
    public delegate void Schedule(double l1, int n1 = 1);
    public delegate void Schedule2(double l1, int n1 = 0);
    public delegate void SchedulePercent(double l1);
    public delegate void ShowDialog(bool isShow);
    public delegate void ShowInfo(string value, double d1);
    public delegate void ShowTotal(string value);
    public delegate void StatusHandel(int status);
    public delegate void Underline(bool b1);
    public delegate void delete_booksign(int n1);
    public delegate void menu_reader(int n1);
    internal delegate void set_Text();
    public delegate void sine_reader(int n1);
}
