/*
 * Provides a custom WPF message box, chooses and loads the application's language resources at
 * startup, and adds a few process helpers. The App constructor picks a locale ID and merges the
 * matching language ResourceDictionary into the application resources. W_Msgbox then looks up its
 * message and button texts in those resources, splits the message into lines at '@', sizes itself
 * by measuring the lines with GDI+, and stores the clicked button in messageBoxResult. If no
 * language file can be loaded, App shows the box through ShowErrorLang with fixed English text and
 * ends the process. Class_APP checks a server reply and can send a command to a Windows service,
 * pumps pending dispatcher work, and forces a restart.
 */
namespace SylaZo {
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    
    
    /// <summary>
    /// W_Msgbox
    /// </summary>
    public partial class W_Msgbox : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Starts as Cancel, so closing the window without one of the mapped clicks (for example
        /// with Alt+F4) reports Cancel.
        /// </summary>
        internal MessageBoxResult messageBoxResult = MessageBoxResult.Cancel;
        /// <summary>
        /// Set before ButtonControl runs, because it decides both which buttons are visible and how
        /// each click is turned into a result.
        /// </summary>
        internal Enum_MsgBoxType MsgBoxType = Enum_MsgBoxType.OK;
        
        /// <summary>
        /// Runs after layout, so ActualWidth and ActualHeight already include the width set by
        /// ParseUISize. The window is centred on the primary screen's maximized area, not on the
        /// owner window.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            double WorkAreaWidth = System.Windows.SystemParameters.MaximizedPrimaryScreenWidth;
            double WorkAreaHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
            Left = WorkAreaWidth / 2 - this.ActualWidth / 2;
            Top = WorkAreaHeight / 2 - this.ActualHeight / 2;
        }
        
        /// <summary>
        /// DragMove needs the left mouse button to be down, so this handler must stay wired to a
        /// mouse-down event of the title thumb.
        /// </summary>
        private void ThumbTop_Move(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            DragMove();
        }
        
        private void Button_Left_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Left is shown only for OKCancel and YesNo, where it means OK or Yes. In OK mode it
            // is collapsed, and a click would leave the result unchanged.
            switch (MsgBoxType)
            {
                case Enum_MsgBoxType.OKCancel:
                    messageBoxResult = MessageBoxResult.OK;
                    break;
                case Enum_MsgBoxType.YesNo:
                    messageBoxResult = MessageBoxResult.Yes;
                    break;
            }
            this.Close();
        }
        
        private void Button_Middle_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The middle button is visible only in OK mode, which is the only case that sets a
            // result here.
            switch (MsgBoxType)
            {
                case Enum_MsgBoxType.OK:
                    messageBoxResult = MessageBoxResult.OK;
                    break;
            }
            this.Close();
        }
        
        private void Button_Right_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The right button is the negative choice, Cancel or No. The window closes even when
            // no case matches.
            switch (MsgBoxType)
            {
                case Enum_MsgBoxType.OKCancel:
                    messageBoxResult = MessageBoxResult.Cancel;
                    break;
                case Enum_MsgBoxType.YesNo:
                    messageBoxResult = MessageBoxResult.No;
                    break;
            }
            this.Close();
        }
        
        /// <summary>
        /// W_Msgbox constructor
        /// </summary>
        internal W_Msgbox()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// ShowErrorLang method
        /// </summary>
        internal void ShowErrorLang()
        {
            // The literal English text is used because this runs when no language dictionary could
            // be loaded, so resource lookups would find nothing.
            Label_Title.Content = Class_DataCenter.DisplayName;
            TextBlock ele = new TextBlock();
            ele.Style = ResourceToStyle("TextBlock_Message");
            ele.Text = "Multilanguage file cannot be loaded.";
            ele.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            StackPanel_Content.Children.Add(ele);
            MsgBoxType = Enum_MsgBoxType.OK;
            // Only the middle text matters in OK mode, so the other two texts are left empty.
            ButtonControl("", "OK", "");
            ParseUISize(DetectStringArea("Arial", 12, new string[]{ele.Text}));
            // Shows the box modally, so the caller (App) waits until the user closes it before
            // exiting.
            ShowDialog();
        }
        
        /// <summary>
        /// MsgBox constructor
        /// </summary>
        internal W_Msgbox(Enum_MsgBoxType In_MsgBoxType, string Message, string Button_LeftText, string Button_MiddleText, string Button_RightText = "") {
            InitializeComponent();
            this.MsgBoxType = In_MsgBoxType;
            Label_Title.Content = Class_DataCenter.DisplayName;
            // Each '@' starts a new line. For example, a resource text "Saved.@Restart now?" gives
            // two TextBlocks, and both are measured for width.
            string[] messageArray = ResourceToString(Message).Split('@');
            foreach (string line in messageArray)
            {
                TextBlock ele = new TextBlock();
                ele.Style = ResourceToStyle("TextBlock_Message");
                ele.Text = line;
                ele.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                StackPanel_Content.Children.Add(ele);
            }
            ButtonControl(ResourceToString(Button_LeftText), ResourceToString(Button_MiddleText), ResourceToString(Button_RightText));
            // The measured lines come from the resource text itself, so widths match what is
            // shown.
            ParseUISize(DetectStringArea("Arial", 12, messageArray));
        }
        
        /// <summary>
        /// MsgBox constructor
        /// </summary>
        internal W_Msgbox(Enum_MsgBoxType In_MsgBoxType, string Message, string Replace_Source, string Replace_Target, string Button_LeftText, string Button_MiddleText, string Button_RightText) {
            InitializeComponent();
            this.MsgBoxType = In_MsgBoxType;
            Label_Title.Content = Class_DataCenter.DisplayName;
            string[] messageArray = ResourceToString(Message).Split('@');
            for (int i = 0; i < messageArray.Length; i++)
            {
                TextBlock ele = new TextBlock();
                // FindResource throws if the style is missing, whereas ResourceToStyle would
                // return null.
                ele.Style = (System.Windows.Style)this.FindResource("TextBlock_Message");
                // The replaced text is written back into messageArray so that DetectStringArea
                // measures the final text rather than the placeholder.
                messageArray[i] = messageArray[i].Replace(Replace_Source, Replace_Target);
                ele.Text = messageArray[i];
                ele.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                StackPanel_Content.Children.Add(ele);
            }
            ButtonControl(ResourceToString(Button_LeftText), ResourceToString(Button_MiddleText), ResourceToString(Button_RightText));
            ParseUISize(DetectStringArea("Arial", 12, messageArray));
        }
        
        /// <summary>
        /// MsgBox constructor
        /// </summary>
        internal W_Msgbox(Enum_MsgBoxType In_MsgBoxType, string Message, string Replace_Source, string Replace_Target, string Button_LeftText, string Replace_LeftTextSource, string Replace_LeftTextTarget, string Button_MiddleText, string Button_RightText) {
            InitializeComponent();
            this.MsgBoxType = In_MsgBoxType;
            Label_Title.Content = Class_DataCenter.DisplayName;
            string[] messageArray = ResourceToString(Message).Split('@');
            for (int i = 0; i < messageArray.Length; i++)
            {
                TextBlock ele = new TextBlock();
                ele.Style = (System.Windows.Style)this.FindResource("TextBlock_Message");
                messageArray[i] = messageArray[i].Replace(Replace_Source, Replace_Target);
                ele.Text = messageArray[i];
                ele.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                StackPanel_Content.Children.Add(ele);
            }
            ButtonControl(ResourceToString(Button_LeftText).Replace(Replace_LeftTextSource, Replace_LeftTextTarget), ResourceToString(Button_MiddleText), ResourceToString(Button_RightText));
            ParseUISize(DetectStringArea("Arial", 12, messageArray));
        }
        
        /// <summary>
        /// The three strings follow button position (left, middle, right). YesNo and OKCancel set
        /// the same layout and differ only in the results the click handlers map to.
        /// </summary>
        private void ButtonControl(string In_String1, string In_String2, string In_String3) {
            switch (MsgBoxType)
            {
                case Enum_MsgBoxType.OK:
                    Button_Left.Visibility = Visibility.Collapsed;
                    Button_Middle.Visibility = Visibility.Visible;
                    Button_Middle.Content = In_String2;
                    Button_Right.Visibility = Visibility.Collapsed;
                    break;
                case Enum_MsgBoxType.YesNo:
                    Button_Left.Visibility = Visibility.Visible;
                    Button_Left.Content = In_String1;
                    Button_Middle.Visibility = Visibility.Collapsed;
                    Button_Right.Visibility = Visibility.Visible;
                    Button_Right.Content = In_String3;
                    break;
                case Enum_MsgBoxType.OKCancel:
                    Button_Left.Visibility = Visibility.Visible;
                    Button_Left.Content = In_String1;
                    Button_Middle.Visibility = Visibility.Collapsed;
                    Button_Right.Visibility = Visibility.Visible;
                    Button_Right.Content = In_String3;
                    break;
            }
        }
        
        /// <summary>
        /// Turns the widest measured line into one of three fixed widths. Because measuring wraps
        /// at 480 points, the widest value plus 20 is at most about 500. Examples: a widest line of
        /// 200 gives 220, which becomes 350; 330 gives 350, and 3.5 &gt; 3 makes it 400; 450 gives
        /// 470, which becomes 500. A null or empty input leaves the XAML sizes unchanged.
        /// </summary>
        private void ParseUISize(TextSize[] In_TextSize) {
            if (In_TextSize != null && In_TextSize.Length > 0)
            {
                double maxWidth = 0;
                foreach (TextSize textsize in In_TextSize)
                {
                    if (textsize.Width > maxWidth)
                    {
                        maxWidth = textsize.Width;
                    }
                }
                maxWidth = maxWidth + 20;
                if (maxWidth / 100 > 5)
                {
                    maxWidth = 500;
                }
                else if (maxWidth / 100 > 4)
                {
                    maxWidth = 500;
                }
                else if (maxWidth / 100 > 3)
                {
                    maxWidth = 400;
                }
                else
                {
                    maxWidth = 350;
                }
                // Setting MaxWidth on each message TextBlock makes long lines wrap inside the
                // chosen width, assuming the style allows wrapping.
                foreach (UIElement ele in StackPanel_Content.Children)
                {
                    if (ele != null && ele is TextBlock)
                    {
                        (ele as TextBlock).MaxWidth = maxWidth;
                    }
                }
                StackPanel_Frame.Width = maxWidth;
                Grid_Main_Msgbox.Width = maxWidth;
                ThumbTop.Width = maxWidth;
                // The thumb covers the title label, so dragging anywhere on the title bar moves
                // the window.
                ThumbTop.Height = Label_Title.Height;
                Label_Title.Width = maxWidth;
            }
        }
        
        /// <summary>
        /// Measures each string in points using a temporary WinForms control's Graphics and a GDI+
        /// font, wrapping at 480 points. The result has one entry per input string, in the same
        /// order. It returns null for null or empty input, or if anything fails, such as a font or
        /// graphics error.
        /// </summary>
        internal TextSize[] DetectStringArea(string In_FontFamily, int In_FontSize, string[] In_String) {
            if (In_String != null && In_String.Length > 0)
            {
                try
                {
                    TextSize[] textsizes = new TextSize[In_String.Length];
                    using System.Windows.Forms.Control ct = new System.Windows.Forms.Control();
                    using System.Drawing.Graphics g = ct.CreateGraphics();
                    using System.Drawing.Font font = new System.Drawing.Font(In_FontFamily, In_FontSize);
                    // Points are used so the widths compare directly with ParseUISize's
                    // thresholds. The font size is also given in points.
                    g.PageUnit = System.Drawing.GraphicsUnit.Point;
                    for (int i = 0; i < In_String.Length; i++)
                    {
                        System.Drawing.SizeF size = g.MeasureString(In_String[i], font, 480);
                        textsizes[i] = new TextSize();
                        textsizes[i].Width = size.Width;
                        textsizes[i].Height = size.Height;
                    }
                    return textsizes;
                }
                catch
                {
                }
            }
            return null;
        }
        
        /// <summary>
        /// A value type; a new entry starts with zero Width and Height until the loop fills it.
        /// </summary>
        internal struct TextSize {
            public double Width { get; set; }
            public double Height { get; set; }
        }
        
        /// <summary>
        /// The numeric values follow declaration order; nothing shown here depends on them.
        /// </summary>
        internal enum Enum_MsgBoxType
        {
            OK = 0,
            YesNo = 1,
            OKCancel = 2,
        }
        
        /// <summary>
        /// ResourceToString method
        /// </summary>
        internal string ResourceToString(string ResourcesName)
        {
            // TryFindResource searches this window, then the application resources, so a key in
            // the merged language dictionary is found. A missing key returns null instead of
            // throwing.
            if (this.TryFindResource(ResourcesName) != null)
            {
                return this.TryFindResource(ResourcesName).ToString();
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// ResourceToStyle method
        /// </summary>
        internal Style ResourceToStyle(string ResourcesName)
        {
            // The cast throws if the key exists but holds something other than a Style.
            if (this.TryFindResource(ResourcesName) != null)
            {
                return (Style)this.TryFindResource(ResourcesName);
            }
            else
            {
                return null;
            }
        }
    }
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application {
        
        /// <summary>
        /// GetSystemDefaultLCID method
        /// </summary>
        [DllImport("kernel32.dll", CharSet=CharSet.Auto)]
        private static extern ushort GetSystemDefaultLCID();
        
        /// <summary>
        /// Zero means "not yet determined"; Load_ResourceDictionary tries several sources until it
        /// gets a non-zero value.
        /// </summary>
        private int LCID = 0;
        
        private ResourceDictionary resourceDictionary = null;
        
        public App()
        {
            // Runs in the constructor so the language strings are merged before any window looks
            // them up.
            Load_ResourceDictionary();
        }
        
        /// <summary>
        /// GetMultiString method
        /// </summary>
        internal string GetMultiString(string MultiID)
        {
            try
            {
                return Application.Current.FindResource(MultiID).ToString();
            }
            catch
            {
                return "";
            }
        }
        
        /// <summary>
        /// Load_ResourceDictionary method
        /// </summary>
        private void Load_ResourceDictionary()
        {
            try
            {
                // The stored registry value takes priority. If reading or converting it throws,
                // LCID stays 0 and the next source is tried.
                LCID = Convert.ToInt32(QUABEVEL.Class_Registry.GetKeyValue("", "LCID"));
            }
            catch
            { }
            try
            {
                if (LCID == 0)
                    LCID = GetSystemDefaultLCID();
            }
            catch
            { }
            if (LCID == 0)
                LCID = 3082;
            try
            {
                // The file name is the locale ID, for example "/Resources/MultiLang/" + 1033 +
                // ".xaml". Clearing before adding keeps exactly one language dictionary merged.
                resourceDictionary = (ResourceDictionary)Application.LoadComponent(new Uri("/Resources/MultiLang/" + LCID + ".xaml", UriKind.RelativeOrAbsolute));
                Application.Current.Resources.MergedDictionaries.Clear();
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
            catch
            {
                try
                {
                    // If the chosen locale has no file, the 1033 file is tried before giving up.
                    resourceDictionary = (ResourceDictionary)Application.LoadComponent(new Uri("/Resources/MultiLang/1033.xaml", UriKind.RelativeOrAbsolute));
                    Application.Current.Resources.MergedDictionaries.Clear();
                    Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                }
                catch
                {
                    // No language strings exist at this point, so the box uses its built-in
                    // English text. Exit code 0 follows after the user closes it.
                    new W_Msgbox().ShowErrorLang();
                    Environment.Exit(0);
                }
            }
        }
    }
    
    public static class Class_APP {
        
        /// <summary>
        /// Returns true only when the second SayHello reply equals "Wellcome". Any exception,
        /// including a null reply or a missing service, returns false.
        /// </summary>
        internal static async Task<bool> DetectServerStatus() {
            try
            {
                String msg = await Class_WebClient.SayHello();
                // On an unexpected first reply, custom command 201 is sent to the SYLAZO_SERVICE
                // Windows service. There is a one-second pause before the second check.
                if (!msg.Equals("Wellcome"))
                {
                    using System.ServiceProcess.ServiceController svcCtr = new System.ServiceProcess.ServiceController("SYLAZO_SERVICE");
                    svcCtr.ExecuteCommand(201);
                    // Thread.Sleep blocks the calling thread for the second, unlike an awaited
                    // delay.
                    Thread.Sleep(1000);
                }
                // The server is asked again even when the first reply was already correct.
                msg = await Class_WebClient.SayHello();
                if (msg.Equals("Wellcome"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Pushes a nested dispatcher frame and queues an operation at Normal priority that ends
        /// it. Work already queued at that priority or higher runs before this returns, so the UI
        /// can update in the middle of a long operation.
        /// </summary>
        internal static void Do()
        {
            var frm = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(
              DispatcherPriority.Normal,
              new DispatcherOperationCallback(delegate(object f)
              {
                  ((DispatcherFrame)f).Continue = false;
                  return null;
              }),
            frm);
            // PushFrame blocks here until the queued callback sets Continue to false.
            Dispatcher.PushFrame(frm);
        }
        
        internal static void Reboot() {
            // shutdown -r restarts the machine, -f forces running applications to close, and -t 0
            // removes the delay.
            QUABEVEL.Class_CallExternal.Process_ExecuteInfo("shutdown.exe", "-r -f -t 0", true, false);
        }
    }
}
