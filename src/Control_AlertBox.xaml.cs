/*
 * Shows an alert panel with up to two caption lines, an optional percentage progress bar and an
 * optional button. ShowAlertBox fills these parts, then measures both captions in 12pt Arial
 * through DetectStringWidth and rounds the wider one to a caption width of 200, 300 or 400. It
 * derives the frame width and height from that caption width and from which parts are shown.
 * Clicking the button only sets the shared Class_DataCenter.Transmission flag to false.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SylaZo
{
    public partial class UC_AlertBox : UserControl
    {
        public UC_AlertBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears the shared Transmission flag; this handler does nothing else.
        /// </summary>
        private void Button_Content_Click(object sender, RoutedEventArgs e)
        {
            Class_DataCenter.Transmission = false;
        }

        /// <summary>
        /// Detect String Width By Font
        /// </summary>
        internal double DetectStringWidth(string In_FontFamily, int In_FontSize, string In_String)
        {
            // Measures on a Graphics taken from a temporary WinForms control, with the size in
            // points. Any exception, such as a failed font creation, yields 0, which ShowAlertBox
            // then sizes as a short caption at the 200 minimum.
            try
            {
                using System.Windows.Forms.Control control = new System.Windows.Forms.Control();
                using System.Drawing.Graphics graphics = control.CreateGraphics();
                using System.Drawing.Font font = new System.Drawing.Font(In_FontFamily, In_FontSize);
                System.Drawing.SizeF sizeF = graphics.MeasureString(In_String, font);
                return sizeF.Width;
            }
            catch { }
            return 0;
        }

        internal void ShowAlertBox(string Caption1, string Caption2, int ProgressBarValue1, string ButtonText)
        {
            #region Detect Label Length
            double Label_Width1 = DetectStringWidth("Arial", 12, Caption1);
            double Label_Width2 = DetectStringWidth("Arial", 12, Caption2);
            #endregion

            // AlertBox_Height starts at 0 and gets 30 from the button block before the base height
            // is added, so the button's room is counted first.
            double LabelWidth = 0, Caption_Width = 0, AlertBox_FrameWidth = 0, AlertBox_Height = 0;

            #region Setting Label
            Label_Caption1.Content = Caption1;
            Label_Caption2.Content = Caption2;
            if (string.IsNullOrEmpty(Caption2))
                StackPanel_Line2.Visibility = Visibility.Collapsed;
            else
                StackPanel_Line2.Visibility = Visibility.Visible;
            #endregion

            #region Setting ProgressBar
            // A value outside 0–100, such as -1, hides the bar, and the same range test later
            // decides whether 150 is added to the frame width.
            if (ProgressBarValue1 >= 0 && ProgressBarValue1 <= 100)
            {
                Canvas_ProgressBar.Visibility = Visibility.Visible;

                ProgressBar1.Value = ProgressBarValue1;
                Label_ProgressBar1.Content = ProgressBarValue1.ToString() + "%";
            }
            else
                Canvas_ProgressBar.Visibility = Visibility.Collapsed;
            #endregion

            #region Setting Button
            if (string.IsNullOrEmpty(ButtonText))
                Button_Content.Visibility = Visibility.Collapsed;
            else
            {
                // The button text is not assigned to Content here; it reaches the button only
                // through this one-row table with column ButtonText_Context, set as its
                // DataContext.
                DataTable dt = new DataTable();
                dt.Columns.Add("ButtonText_Context", typeof(string));
                dt.Rows.Add(ButtonText);

                Button_Content.DataContext = dt;
                Button_Content.Visibility = Visibility.Visible;

                AlertBox_Height = 30;
            }
            #endregion

            #region Calculated the width of the label
            // When the second caption is empty its measured width is ignored, so only the first
            // caption decides the size.
            if (string.IsNullOrEmpty(Caption2))
                LabelWidth = Label_Width1;
            else
                LabelWidth = (Label_Width1 > Label_Width2) ? Label_Width1 : Label_Width2;
            #endregion

            #region Calaulate the Width of Caption and AlrtBox
            // Rounds up to the next hundred and clamps the result to the range 200–400. For
            // example, 250.3 gives (250 / 100) * 100 + 100 = 300, exactly 300 stays 300, 150 gives
            // 200 and 520 gives 400.
            if (LabelWidth < 200)
                Caption_Width = 200;
            else if (LabelWidth >= 200 && LabelWidth <= 400)
            {
                if ((LabelWidth % 100) == 0)
                    Caption_Width = (Convert.ToInt32(LabelWidth) / 100) * 100;
                else
                    Caption_Width = ((int)LabelWidth / 100) * 100 + 100;
            }
            else
                Caption_Width = 400;
            #endregion

            #region Calculated the Width of Window Height
            // Both branches add 152 to the width; only the base height differs, 142 or 160. For
            // example, one caption, a button and a bar give a width of 200 + 152 + 150 = 502 and a
            // height of 30 + 142 = 172.
            if (string.IsNullOrEmpty(Caption2))
            {
                AlertBox_FrameWidth = Caption_Width + 142 + 10;
                AlertBox_Height = AlertBox_Height + 142;
            }
            else
            {
                AlertBox_FrameWidth = Caption_Width + 142 + 10;
                AlertBox_Height = AlertBox_Height + 160;
            }

            // Room for the progress bar, only when it is shown.
            if (ProgressBarValue1 >= 0 && ProgressBarValue1 <= 100)
            {
                AlertBox_FrameWidth = AlertBox_FrameWidth + 150;
            }
            #endregion

            // The width is only reapplied when it has changed; the height follows the second
            // caption and the button on every call.
            if (StackPanel_Main.Width != AlertBox_FrameWidth)
            {
                // The possible frame widths (352, 452, 552 without the bar, and 502, 602, 702 with
                // it) are all distinct. So an unchanged frame width also means Caption_Width is
                // unchanged, and skipping this block leaves Label_Caption2 correctly sized.
                StackPanel_Main.Width = AlertBox_FrameWidth;
                Label_Caption2.Width = Caption_Width;

                Grid_MainWidth.Width = new GridLength(AlertBox_FrameWidth);
            }
            Grid_MainHeight.Height = new GridLength(AlertBox_Height);
        }
    }
}
