/*
 * A reader's settings page that shows one group of controls at a time in a shared canvas and hands
 * each change to subscribers through events: background image, font colour, font size, line
 * height, underline, brightness, a progress percent or a chapter index. The constructor restores
 * saved values from IsolatedStorageSettings: per-book progress under App.sBookName and shared
 * settings under "SettingALLBook". Theme, ScheduleJump, Schedule, FontSizeAndSOon and LineHeigh
 * each clear the canvas and add their own controls. The public fields ver and Ep change behaviour:
 * ver links font colour to the chosen background, and Ep adds the chapter controls to the progress
 * group.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
namespace text2
{
    public partial class Setting : PhoneApplicationPage
    {
        public int menuCout { get; set; }

        /// <summary>
        /// Raised with the progress slider's percent and 1 when the slider is released.
        /// </summary>
        public event Schedule ScheduleOne;
        /// <summary>
        /// Raised with a typed percent that is already checked to lie in 0 to 100.
        /// </summary>
        public event SchedulePercent ScheduleOne1;
        public event Underline u1;

        public event FontColor f1;
        public event LineHeightEvery line_h;
        public event BkGround bk;
        public event FontSize font;
        public event GoOutStory go;
        public event Light lig_t;
        public event menu_reader menu_reader;
        /// <summary>
        /// SettingStates runs after InitializeComponent because it writes to the named controls,
        /// and the canvas then starts on the background group, as Theme does.
        /// </summary>
        public Setting()
        {

            InitializeComponent();
            SettingStates();
            canvas.Children.Clear();
            canvas.Children.Add(BK);
            canvas.Children.Add(Bkgrd);




        }
        /// <summary>
        /// n1 is a chapter count, and the slider is zero-based, so 20 chapters give a range of 0 to
        /// 19.
        /// </summary>
        public void All_menu_cout(int n1)
        {
            ALltext.Maximum = n1-1;
            ALltext.Minimum = 0;

            slider1.Maximum = 98;
        }


        private void radioButton1_Click(object sender, RoutedEventArgs e)
        {

        }

        private void slider1_MouseMove(object sender, MouseEventArgs e)
        {
           
        }

        /// <summary>
        /// Line height is sent only when the drag ends; line_MouseMove_1 updates just the label
        /// while dragging.
        /// </summary>
        private void slider2_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (line == null)
                return;

            line_h(line.Value);
        }

        /// <summary>
        /// The background thumbnail currently marked as chosen; null until the first pick.
        /// </summary>
        Image i1 = null;

        /// <summary>
        /// Restores the previous thumbnail to full opacity, dims the new one to 0.2 and passes it
        /// to bk. When ver is set, a matching font colour follows.
        /// </summary>
        private void ImageChoose(object sender, GestureEventArgs e)
        {

            if (i1 != null)
            {
                i1.Opacity = 1;
            }
            i1 = sender as Image;
            i1.Opacity = 0.2;
            bk(i1);

            // The names are compared one by one. A name not listed here leaves the font colour
            // unchanged, so the background changes alone.
            if (ver)
            {
                if (i1.Name == "b1")
                {
                    f1(Color.FromArgb(255, 0x00, 0x33, 0x33));

                }
                if (i1.Name == "bg1")
                {
                    f1(Color.FromArgb(255, 0x99, 0x33, 0x66));

                }
                if (i1.Name == "bg3")
                {
                    f1(Color.FromArgb(255, 0x99, 0xcc, 0xff));
                }
                if (i1.Name == "bg4")
                {
                    f1(Colors.Black);

                }
                if (i1.Name == "bg5")
                {
                    f1(Color.FromArgb(255, 0x66, 0x66, 0x66));

                }
                if (i1.Name == "bg6")
                {
                    f1(Color.FromArgb(255, 0xfd, 0xf4, 0xdb));

                }
                if (i1.Name == "bg7")
                {
                    f1(Colors.White);

                }
            }

        }



        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// Shared settings for every book; replaced by the stored copy when one exists.
        /// </summary>
        SettingStates setS =new SettingStates();
        public bool ver = true;
        /// <summary>
        /// Reading progress for the current book, looked up by its name.
        /// </summary>
        SaveSchedult currSt = new SaveSchedult();

        public void Theme()
        {
            canvas.Children.Clear();
            canvas.Children.Add(BK);
            canvas.Children.Add(Bkgrd);
        }
        public void ScheduleJump()
        {
            canvas.Children.Clear();
            canvas.Children.Add(button1);
            canvas.Children.Add(Schudle);
        }

        /// <summary>
        /// The chapter slider and its labels join the percent slider only when Ep is set.
        /// </summary>
        public void Schedule()
        {
            canvas.Children.Clear();
            canvas.Children.Add(slider1);
            canvas.Children.Add(text_Slider);

            if (Ep)
            {
                canvas.Children.Add(ALltex_textBLock);
                canvas.Children.Add(ALltext);
                canvas.Children.Add(Text_ALL);
                canvas.Children.Add(Text_Part);

            }
            canvas.Children.Add(SC);
        }
        public void FontSizeAndSOon()
        {
            canvas.Children.Clear();
            canvas.Children.Add(FontSizeScrollw);
            canvas.Children.Add(FS);
            canvas.Children.Add(checkBox1);
        }
        /// <summary>
        /// Line height and brightness share this one group.
        /// </summary>
        public void LineHeigh()
        {
            canvas.Children.Clear();
            canvas.Children.Add(line);
            canvas.Children.Add(LH);
            canvas.Children.Add(text_line);

            canvas.Children.Add( text_light);
            canvas.Children.Add(light);
            canvas.Children.Add(light_static_text);
            canvas.Children.Add(text_lineheight);
        }

        /// <summary>
        /// 设置保存下的静态变量
        /// </summary>
        public void SettingStates()
        {
            // With no book name the method returns at once, so neither the book's progress nor the
            // shared settings are restored.
            if (App.sBookName == null)
            {
                return;
            }
            if (settings.Contains(App.sBookName))
            {
                currSt = (SaveSchedult)settings[App.sBookName];

                // A zero file size would divide by zero. Position 2500 in a 10000-byte file gives
                // 25 on the slider.
                if (currSt.filesize!=0)
                {
                    double d1 = ((double)currSt.iPosition * 100) / currSt.filesize;
                    slider1.Value = d1;
                    text_Slider.Text = currSt.SSchedule;
                }


            }

            //共通封装要取出的变量
            if (settings.Contains("SettingALLBook"))
            {

                setS = (SettingStates)settings["SettingALLBook"];
            

                // A size of 0 means none was saved. The button whose label parses to the saved
                // size is checked. radioButton11 is not tested, so a size matching only its label
                // checks no button.
                if (setS.FontSize != 0)
                {
                    base.FontSize = setS.FontSize;

                    if (setS.FontSize == double.Parse(radioButton6.Content.ToString()))
                    {

                        radioButton6.IsChecked = true;

                    }
                    if (setS.FontSize == double.Parse(radioButton7.Content.ToString()))
                    {

                        radioButton7.IsChecked = true;

                    }
                    if (setS.FontSize == double.Parse(radioButton8.Content.ToString()))
                    {

                        radioButton8.IsChecked = true;

                    }
                    if (setS.FontSize == double.Parse(radioButton9.Content.ToString()))
                    {

                        radioButton9.IsChecked = true;

                    }
                    if (setS.FontSize == double.Parse(radioButton10.Content.ToString()))
                    {

                        radioButton10.IsChecked = true;

                    }
                    if (setS.FontSize == double.Parse(radioButton12.Content.ToString()))
                    {

                        radioButton12.IsChecked = true;

                    }
                }

                // 0 means unsaved; a saved 32 shows as "32.00".
                if (setS.lineH != 0)
                {
                    line.Value = setS.lineH;
                    text_line.Text = setS.lineH.ToString("0.00");
                }
                if (setS.Underline)
                {
                    checkBox1.IsChecked = true;
                }

                // Brightness is applied even when the stored value is 0.
                light.Value = setS.Dlight;
            }
        }

        private void FontSizeChoose(object sender, RoutedEventArgs e)
        {
            // SettingStates checks the saved size's button while the page is built, before a reader
            // has subscribed to font; the reader has that size already.
            if (font == null)
            {
                return;
            }
            // Stays 0 if no listed button is checked, which makes the line-height minimum 10.
            double d1 = 0;

            // Every checked button raises font with its own label value, and the last one checked
            // decides d1.
            if (radioButton6.IsChecked == true)
            {

                font(d1 = double.Parse(radioButton6.Content.ToString()));
            }

            if (radioButton7.IsChecked == true)
            {

                font(d1 = double.Parse(radioButton7.Content.ToString()));
            }

            if (radioButton8.IsChecked == true)
            {

                font(d1 = double.Parse(radioButton8.Content.ToString()));
            }

            if (radioButton9.IsChecked == true)
            {

                font(d1 = double.Parse(radioButton9.Content.ToString()));
            }
            if (radioButton10.IsChecked == true)
            {

                font(d1 = double.Parse(radioButton10.Content.ToString()));
            }
            if (radioButton12.IsChecked == true)
            {

                font(d1 = double.Parse(radioButton12.Content.ToString()));
            }
            if (radioButton11.IsChecked == true)
            {

                font(d1 = double.Parse(radioButton11.Content.ToString()));

            }
            // Keeps line height above the font size. A size of 20 gives 20 + 4 + 10 = 34.
            line.Minimum = d1+d1/5d+10d;
        }

   
        private void Goout_Completed(object sender, EventArgs e)
        {
            go();
        }

        private void line_MouseMove(object sender, MouseEventArgs e)
        {

        }

        private void Underline_Click(object sender, RoutedEventArgs e)
        {


            bool s1;
            // IsChecked is nullable, so an indeterminate box counts as off.
            if (checkBox1.IsChecked == true)
            {
                s1 = true;
            }
            else
            {
                s1 = false;
            }

            u1(s1);
        }

        /// <summary>
        /// Set to choose chapter mode: it shows the chapter controls in Schedule and selects the
        /// first branch in ScheduleCompleted.
        /// </summary>
        public bool Ep = false;

        /// <summary>
        /// Handled stops the press from going on to parent elements. Both branches send the slider
        /// percent with n1 as 1.
        /// </summary>
        private void ScheduleCompleted(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            double d1 = 0;
            int n1 = 1;
            if (Ep)
            {
                //按章节计算
                d1 = slider1.Value;
            }
            else
            {
                //按文件大小计算
                d1 = slider1.Value;
                n1 = 1;
            }
            if (ScheduleOne != null)
                ScheduleOne(d1, n1);
        }

        /// <summary>
        /// The slider value is cut to an int before it is sent, so 3.7 selects index 3.
        /// </summary>
        private void ALltext_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            e.Handled = true;
            if (ALltext == null)
                return;
            int d1 = (int)ALltext.Value;
            menu_reader(d1);
        }

        private void line_MouseMove_1(object sender, MouseEventArgs e)
        {
            if (line == null)
                return;

            text_line.Text = line.Value.ToString("0.00");
        }

        /// <summary>
        /// 42.5 shows as "42.50%".
        /// </summary>
        private void slider1_MouseMove_1(object sender, MouseEventArgs e)
        {
            if (slider1 == null)
                return;

            text_Slider.Text = slider1.Value.ToString("0.00")+"%";
        }

        //跳转按钮
        private void button1_Click_1(object sender, RoutedEventArgs e)
        {
            #region
            try
            {
                // An empty box shows a prompt before any parse is tried.
                if (Schudle.Text == "")
                {
                    MessageBox.Show("请输入一个具体的数值");
                    return;
                }
                // Text that does not parse throws here and is caught below, which shows a message
                // instead of jumping.
                double d1 = double.Parse(Schudle.Text);

              
                // Values above 100 or below 0 are rejected here.
                if (d1 > 100 || d1 < 0)
                {
                    MessageBox.Show("对不起 您输入的数值 超过了100  ，无法计算应该跳转的位置 ，请您输入0---100以内的数字");
                    return;
                }

                // An exception thrown by the handler also lands in the catch below and shows the
                // same message.
                ScheduleOne1(d1);
            }
            catch
            {
                MessageBox.Show("额···这是什么东西 ");
            } 
            #endregion

        }

        /// <summary>
        /// Shows the zero-based index that menu_reader will receive when the drag ends.
        /// </summary>
        private void ALltext_MouseMove(object sender, MouseEventArgs e)
        {
            int d1 = (int)ALltext.Value;
            ALltex_textBLock.Text = "目录的第"+d1+"条";
            
        }

        private void light_MouseMove(object sender, MouseEventArgs e)
        {
            #region
            // The label shows ten times the slider value, so 0.5 reads as 5.00. lig_t fires on
            // every move, not only when the drag ends.
            text_light.Text = "亮度" + (light.Value * 10).ToString("0.00");
            lig_t(light.Value);
            #endregion
        }
    }
}
