/*
 * Shows a modal prompt with a translated caption and description, collects one line of text, and
 * reports whether the user confirmed it. The constructor builds both text blocks, measures their
 * strings with GDI+ through DetectStringArea and passes the sizes to ParseUISize, which snaps the
 * dialog to one of three widths. The key, paste and context-menu handlers keep a set of symbol
 * characters out of the text box, and OK stays disabled until the box holds text. Callers read
 * messageBoxResult and InputData after the window closes; only the OK handler sets the result to
 * OK and copies the text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SylaZo
{
    /// <summary>
    /// W_InputBox.xaml 的互動邏輯
    /// </summary>
    public partial class W_InputBox : Window
    {
        /// <summary>
        /// Starts as Cancel, so any way of closing other than the OK button reports Cancel to the
        /// caller.
        /// </summary>
        internal MessageBoxResult messageBoxResult = MessageBoxResult.Cancel;
        /// <summary>
        /// Stays empty unless OK is clicked; it then holds the text box contents at that moment.
        /// </summary>
        internal string InputData = "";
        /// <summary>
        /// Size of one measured string in points, filled by DetectStringArea; ParseUISize reads
        /// only Width.
        /// </summary>
        public struct TextSize
        {
            public double Width { get; set; }
            public double Height { get; set; }
        }

        /// <summary>
        /// Caption and Description are keys passed through LoadMultiLang, not literal text. Both
        /// blocks are added to StackPanel_Content before measuring, and their sizes come back in
        /// the same order.
        /// </summary>
        internal W_InputBox(string Caption, string Description)
        {
            InitializeComponent();
            Label_Title.Content = Class_DataCenter.DisplayName;

            TextBlock Caption_TextBlock = new TextBlock();
            Caption_TextBlock.Style = (Style)FindResource("TextBlock_Message");
            Caption_TextBlock.Text = Class_DataCenter.LoadMultiLang(Caption);
            Caption_TextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
            StackPanel_Content.Children.Add(Caption_TextBlock);

            TextBlock Description_TextBlock = new TextBlock();
            Description_TextBlock.Style = (Style)FindResource("TextBlock_Message");
            Description_TextBlock.Text = Class_DataCenter.LoadMultiLang(Description);
            Description_TextBlock.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
            StackPanel_Content.Children.Add(Description_TextBlock);

            ParseUISize(DetectStringArea("Arial", 12, new string[] { Caption_TextBlock.Text, Description_TextBlock.Text })); //If the string data is too long, it needs to widen or renew the user interface.
        }

        //When window loaded show at screen center position.
        //視窗的初始化讀取時要將視窗顯示位置調整到中分
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualWidth and ActualHeight are only known after layout, which is why centering
            // happens here and not in the constructor; the window is centered on the primary
            // screen's maximized area.
            Double ScreenWidth = SystemParameters.MaximizedPrimaryScreenWidth;
            Double ScreenHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            this.Left = ScreenWidth / 2 - this.ActualWidth / 2;
            this.Top = ScreenHeight / 2 - this.ActualHeight / 2;
        }

        //Thumb move u.i.
        //移動標題列
        private void ThumbTop_Move(object sender, MouseButtonEventArgs e)
        {
            // Hands the drag to the window so it follows the mouse until the button is released.
            DragMove();
            return;
        }

        //When click the Cancel button to do something.
        //當點擊取消按鈕時 要做的動作
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            messageBoxResult = MessageBoxResult.Cancel;
            this.Close();
        }

        //When click the OK button to do something.
        //當點擊確認按鈕時 要做的動作
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            messageBoxResult = MessageBoxResult.OK;
            InputData = TextBox_InputData.Text;
            this.Close();
        }

        //檢查鍵盤輸入字元，除錯網址非法字元
        private void TextBox_InputData_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Setting Handled stops the key before the TextBox turns it into a character. Shifted
            // keys are matched only when Shift is the sole modifier, so a combination such as
            // Ctrl+Shift+3 is not caught; the trailing false lets every condition line end with
            // ||.
            if (Key.Oem5.Equals(e.Key) || //\ Symbol
                Key.Oem2.Equals(e.Key) || /// Symbol
                Key.Divide.Equals(e.Key) || ///
                                        (Key.Oem1.Equals(e.Key) && ModifierKeys.Shift.Equals(Keyboard.Modifiers)) || //:
                                        (Key.D8.Equals(e.Key) && ModifierKeys.Shift.Equals(Keyboard.Modifiers)) || //*
                                        Key.Multiply.Equals(e.Key) || //*
                                        (Key.Oem7.Equals(e.Key) && ModifierKeys.Shift.Equals(Keyboard.Modifiers)) || //"
                                        (Key.OemComma.Equals(e.Key) && ModifierKeys.Shift.Equals(Keyboard.Modifiers)) || //<
                                        (Key.OemPeriod.Equals(e.Key) || Key.Decimal.Equals(e.Key) || Key.OemPlus.Equals(e.Key) || Key.Add.Equals(e.Key)) || //. > = +
                                        (Key.D3.Equals(e.Key) && ModifierKeys.Shift.Equals(Keyboard.Modifiers)) || //#
                                        (Key.D7.Equals(e.Key) && ModifierKeys.Shift.Equals(Keyboard.Modifiers)) || //&
                                        (Key.D4.Equals(e.Key) && ModifierKeys.Shift.Equals(Keyboard.Modifiers)) || //$
                                        false)
                e.Handled = true;
            return;
        }

        //禁止右鍵選單
        private void TextBox_InputData_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the release as handled keeps the text box's context menu from opening.
            e.Handled = true;
            return;
        }

        //禁止貼上
        private void TextBox_InputData_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Only Paste is stopped, because pasted text would bypass the key filter; Copy, Cut
            // and other commands run normally.
            if (e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
                return;
            }
            return;
        }

        //有輸入內容時才可按確認
        private void TextBox_InputData_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any character, a space included, counts as content and enables OK; clearing the box
            // disables it again.
            if (TextBox_InputData.Text.Length > 0)
                Button_OK.IsEnabled = true;
            else
                Button_OK.IsEnabled = false;
            return;
        }

        //測量字串寬度及行距
        internal TextSize[] DetectStringArea(string In_FontFamily, int In_FontSize, string[] In_String)
        {
            // Null or empty input, and any exception while measuring, both return null, which
            // ParseUISize treats as no resize.
            if (In_String != null && In_String.Length > 0) //Check the text value.
            {
                try
                {
                    // Entries line up by index with In_String.
                    TextSize[] Result_TextSize = new TextSize[In_String.Length];
                    //Calculate all string measurements
                    using System.Windows.Forms.Control c = new System.Windows.Forms.Control();
                    using System.Drawing.Graphics g = c.CreateGraphics();
                    using System.Drawing.Font font = new System.Drawing.Font(In_FontFamily, In_FontSize);
                    // The WinForms control exists only to supply a GDI+ Graphics; setting PageUnit
                    // to Point makes MeasureString report its sizes in points.
                    g.PageUnit = System.Drawing.GraphicsUnit.Point;
                    for (int a = 0; a < In_String.Length; a++)
                    {
                        // The 480 layout width makes long strings wrap, so Width stays at or near
                        // 480 at most while Height grows with the number of lines.
                        System.Drawing.SizeF grfMetric = g.MeasureString(In_String[a], font, 480);
                        Result_TextSize[a] = new TextSize();
                        Result_TextSize[a].Width = grfMetric.Width;
                        Result_TextSize[a].Height = grfMetric.Height;
                    }
                    return Result_TextSize;
                }
                catch { }
            }
            return null;
        }

        //根據字串長度伸縮顯示區域大小，但高度不可伸縮，伸縮後會影響bubble動畫
        private void ParseUISize(TextSize[] In_TextSize)
        {
            // A null array from a failed measurement leaves the sizes set in XAML.
            if (In_TextSize != null && In_TextSize.Length > 0)
            {
                double MaxWidth = 0;
                //Find out the largest width.
                foreach (TextSize ts in In_TextSize)
                {
                    if (ts.Width > MaxWidth)
                        MaxWidth = ts.Width;
                }
                // Adds 20 of margin, then snaps the result to 350, 420 or 520: a widest string of
                // 250 gives 270 and so 350, 330 gives 350 and so 420, and 480 gives 500 and so
                // 520.
                MaxWidth = MaxWidth + 20;
                if (MaxWidth / 100 > 5)
                    MaxWidth = 520;
                else if (MaxWidth / 100 > 4)
                    MaxWidth = 520;
                else if (MaxWidth / 100 > 3)
                    MaxWidth = 420;
                else
                    MaxWidth = 350;
                //Change the width of all UI data for same value.
                foreach (var item in this.StackPanel_Frame.Children)
                {
                    // Only TextBlock children of StackPanel_Frame get the limit; other children
                    // keep their own width.
                    if (item != null && item is TextBlock)
                        (item as TextBlock).MaxWidth = MaxWidth;
                }
                // The content panel, grid, text box, drag area and title all take the same width
                // so they line up; the drag area also takes the title label's height.
                StackPanel_Content.Width = MaxWidth;
                Grid_Main_InputBox.Width = MaxWidth;
                TextBox_InputData.MaxWidth = MaxWidth;
                ThumbTop.Width = MaxWidth;
                ThumbTop.Height = Label_Title.Height;
                Label_Title.Width = MaxWidth;
            }
        }
    }
}
