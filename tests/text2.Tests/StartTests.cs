/*
 * Checks that a session with no commands starts on the home page and shows its three panorama
 * sections, the transfer and 书友 buttons and the background picker, and that it ends with the
 * shell's closing line.
 */
using Xunit;

namespace text2.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheAppStartsThroughAppAndTheManifestOnTheHomePage()
        {
            using (var phone = new Phone())
            {
                string output = phone.Run();
                Assert.StartsWith("== /Menu_Page.xaml", output);
                foreach (string shown in new[] { "(PanoramaItem): 本地书籍", "(PanoramaItem): 阅读历史", "(PanoramaItem): 设置", "ipconect(Button): 传书", "(Button): 书友", "lister(ListPicker): 阅读背景" })
                {
                    Assert.Contains(shown, output);
                }
                Assert.EndsWith("The app has closed.\n", output);
            }
        }
    }
}
