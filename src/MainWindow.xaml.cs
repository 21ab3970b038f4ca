/*
 * A WPF main window that lives in the system tray, asks for confirmation before quitting, restores
 * itself on a custom window message and drives a soft access point panel. Window_Loaded calls
 * Load, which builds the tray icon and starts a thread that keeps clearing a shared click
 * stopwatch. The handlers share state through static members of Class_DataCenter, such as the
 * information window, the SoftAP flags and the adapter list. The two SoftAP handlers clear
 * SoftAP_UI_Switch on entry and set it again on the paths that run to the end.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using QUABEVEL;

namespace SylaZo;

public partial class MainWindow : Window
{
	/// <summary>
	/// Filled in by Window_SourceInitialized, once the Win32 handle exists, so that WndProc can be
	/// hooked to it.
	/// </summary>
	private IntPtr hwnd = IntPtr.Zero;

	private ContextMenuStrip contextMenuStrip = null;

	private NotifyIcon notifyIcon = null;

	public MainWindow()
	{
		InitializeComponent();
	}

	/// <summary>
	/// An exception in any step is logged at level 1 and the remaining steps are skipped; for
	/// example, a failed icon load leaves the mouse thread unstarted.
	/// </summary>
	internal void Load()
	{
		try
		{
			Init_notifyIcon();
			Class_DataCenter.LoginStatus = false;
			// A thread created this way is a foreground thread, and Timer_Mouse never returns, so
			// the process ends only through Environment.Exit.
			Class_DataCenter.Thread_Timer_Mouse = new Thread(new ThreadStart(Timer_Mouse));
			Class_DataCenter.Thread_Timer_Mouse.Start();
		}
		catch (Exception ex)
		{
			Class_Debug.WriteLog(1, ex.ToString());
		}
	}

	/// <summary>
	/// The tray menu has a single Exit item, which goes through the same confirmation dialog as the
	/// close button.
	/// </summary>
	private void Init_notifyIcon()
	{
		ToolStripMenuItem exitItem = new ToolStripMenuItem("Exit", null, new EventHandler(CloseAPP));
		contextMenuStrip = new ContextMenuStrip();
		contextMenuStrip.Items.Add(exitItem);
		notifyIcon = new NotifyIcon();
		notifyIcon.Text = Class_DataCenter.DisplayName;
		Stream iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Images/SylaZo.ico")).Stream;
		notifyIcon.Icon = new System.Drawing.Icon(iconStream);
		notifyIcon.Visible = true;
		notifyIcon.ContextMenuStrip = contextMenuStrip;
		notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(notifyIcon_MouseDoubleClick);
	}

	private void CloseAPP(object sender, EventArgs e)
	{
		CloseAPP();
	}

	/// <summary>
	/// The process exits with no confirmation. The tray icon is disposed first so that it is
	/// removed from the notification area before Environment.Exit ends every thread.
	/// </summary>
	private void Window_Closing(object sender, CancelEventArgs e)
	{
		if (notifyIcon != null)
		{
			notifyIcon.Dispose();
		}
		Environment.Exit(0);
	}

	/// <summary>
	/// Only a Yes answer in the modal dialog ends the process. CancelAsync only requests
	/// cancellation, and Exit follows at once without waiting for the worker.
	/// </summary>
	private void CloseAPP()
	{
		W_Msgbox msgbox = new W_Msgbox(W_Msgbox.Enum_MsgBoxType.YesNo, "M_Alert_ExitAPP", "M_Msgbox_Yes", "", "M_Msgbox_No");
		msgbox.ShowDialog();
		if (msgbox.messageBoxResult == MessageBoxResult.Yes)
		{
			if (Class_DataCenter.backgroundWorker != null && Class_DataCenter.backgroundWorker.IsBusy)
			{
				Class_DataCenter.backgroundWorker.CancelAsync();
			}
			if (notifyIcon != null)
			{
				notifyIcon.Dispose();
			}
			Environment.Exit(0);
		}
	}

	/// <summary>
	/// FindResource throws when the key is missing, and the empty catch turns that into an empty
	/// string. A null or empty key also gives an empty string.
	/// </summary>
	internal string LoadMultiLang(string MultiKey)
	{
		if (!string.IsNullOrEmpty(MultiKey))
		{
			try
			{
				if (FindResource(MultiKey) == null)
				{
					return "";
				}
				return FindResource(MultiKey).ToString();
			}
			catch
			{
			}
		}
		return "";
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		WindowStartupLocation = WindowStartupLocation.CenterScreen;
		Load();
	}

	private void Window_SourceInitialized(object sender, EventArgs e)
	{
		// The handle exists by SourceInitialized, so the hook added here sees every message the
		// window receives.
		hwnd = new WindowInteropHelper(this).Handle;
		HwndSource.FromHwnd(hwnd).AddHook(new HwndSourceHook(WndProc));
	}

	/// <summary>
	/// On WM_SHOWAPP the window is restored and made visible, with Class_APP.Do called before and
	/// after. Handled stays false and zero is returned, so every message still gets its default
	/// processing.
	/// </summary>
	private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
	{
		if (msg == Class_DataCenter.WM_SHOWAPP)
		{
			WindowState = WindowState.Normal;
			Class_APP.Do();
			Visibility = Visibility.Visible;
			Class_APP.Do();
		}
		return IntPtr.Zero;
	}

	/// <summary>
	/// Only a left double click restores the window. The information window is reopened only if
	/// Button_Information_Click set Information_Status.
	/// </summary>
	private void notifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		if (e.Button == MouseButtons.Left)
		{
			Visibility = Visibility.Visible;
			if (WindowState == WindowState.Minimized)
			{
				WindowState = WindowState.Normal;
			}
			if (Class_DataCenter.Information_Status)
			{
				Class_DataCenter.W_Information.Show();
				Class_DataCenter.W_Information.Topmost = true;
			}
		}
	}

	private void ThumbTop_Move(object sender, MouseButtonEventArgs e)
	{
		DragMove();
	}

	/// <summary>
	/// Minimizing hides the information window. Any other state shows it again only when
	/// Information_Status is set.
	/// </summary>
	private void Window_StateChanged(object sender, EventArgs e)
	{
		if (WindowState == WindowState.Minimized)
		{
			Class_DataCenter.W_Information.Hide();
		}
		else if (Class_DataCenter.Information_Status)
		{
			Class_DataCenter.W_Information.Show();
			Class_DataCenter.W_Information.Topmost = true;
		}
	}

	private void Button_Information_Click(object sender, RoutedEventArgs e)
	{
		Class_DataCenter.Information_Status = true;
		Class_DataCenter.W_Information.Show();
	}

	/// <summary>
	/// The window is hidden rather than minimized, so Window_StateChanged does not run; that is why
	/// the information window is hidden here directly.
	/// </summary>
	private void Button_Min_Click(object sender, RoutedEventArgs e)
	{
		Class_DataCenter.W_Information.Hide();
		Visibility = Visibility.Hidden;
		notifyIcon.Visible = true;
	}

	private void Button_Close_Click(object sender, RoutedEventArgs e)
	{
		CloseAPP();
	}

	private void RadioButton_FileTransfer_Click(object sender, RoutedEventArgs e)
	{
		Canvas_Sub.Children.Clear();
		Canvas_Sub.Children.Add(Class_DataCenter.UC_FileTransfer_Transfer);
		// Page index 0 marks the file transfer page as the current one.
		Class_DataCenter.SelectPage = 0;
	}

	private void Button_SoftAP_QA_Click(object sender, RoutedEventArgs e)
	{
		TextBlock_QA.Text = Class_DataCenter.LoadMultiLang("M_Prompt_SoftAP_PPPOE");
		Grid_QA.Visibility = Visibility.Visible;
	}

	private void Button_Close_QA_Click(object sender, RoutedEventArgs e)
	{
		Grid_QA.Visibility = Visibility.Hidden;
	}

	/// <summary>
	/// When the SoftAP is on, ResetToDefault turns it off. Otherwise the adapters are loaded into
	/// the combo box and, if a hosted network can be read, the remembered SSID and password are
	/// tried on the remembered adapter. Success fills the fields and keeps the panel closed; any
	/// other outcome opens the panel for manual setup.
	/// </summary>
	private async void Button_SoftAP_Switch_Click(object sender, RoutedEventArgs e)
	{
		Class_DataCenter.SoftAP_UI_Switch = false;
		if (Class_DataCenter.SoftAP_Status)
		{
			Class_DataCenter.ShowSoftAP = false;
			await Class_SoftAP.ResetToDefault();
			Class_DataCenter.SoftAP_Status = false;
		}
		else
		{
			if (!Class_SoftAP.Detect_WirelessDevice())
			{
				return;
			}
			if (await Class_SoftAP.GetFormDeviceInfo())
			{
				Class_DataCenter.UC_SoftAP.ComboBox_SoftAP_Form.Items.Clear();
				foreach (Class_DataCenter.LanDeviceInfo device in Class_DataCenter.List_LanDeviceInfo)
				{
					Class_DataCenter.UC_SoftAP.ComboBox_SoftAP_Form.Items.Add(device.DeviceName);
				}
				if (Class_DataCenter.UC_SoftAP.ComboBox_SoftAP_Form.Items.Count > 0)
				{
					Class_DataCenter.UC_SoftAP.ComboBox_SoftAP_Form.SelectedIndex = 0;
				}
			}
			else
			{
				Class_DataCenter.SoftAP_UI_Switch = true;
				new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_Error_LoadDeviceInfo", "", "M_Msgbox_OK", "").ShowDialog();
				return;
			}
			if (await Class_SoftAP.ReadHostednetwork())
			{
				// When the remembered adapter GUID is no longer in the list, Find returns null, no
				// item is selected and the branch below opens the panel.
				Class_DataCenter.LanDeviceInfo recordDevice = Class_DataCenter.List_LanDeviceInfo.Find(x => x.DeviceGUID.Equals(Class_DataCenter.recordDeviceInfo.DeviceGUID));
				Class_DataCenter.UC_SoftAP.ComboBox_SoftAP_Form.SelectedValue = recordDevice?.DeviceName;
				int selectedIndex = Class_DataCenter.UC_SoftAP.ComboBox_SoftAP_Form.SelectedIndex;
				if (selectedIndex > -1)
				{
					// Combo items were added in List_LanDeviceInfo order, so the selected index
					// points straight back into the list. For example, index 2 is the third
					// adapter.
					string deviceGUID = Class_DataCenter.List_LanDeviceInfo[selectedIndex].DeviceGUID;
					string deviceName = Class_DataCenter.List_LanDeviceInfo[selectedIndex].DeviceName;
					string deviceType = Class_DataCenter.List_LanDeviceInfo[selectedIndex].DeviceType;
					string ssid = Class_DataCenter.recordDeviceInfo.SSID;
					string password = Class_DataCenter.recordDeviceInfo.PW;
					// The PPPoE flag is true only when the device type is exactly "PPPOE".
					if (await Class_SoftAP.SoftAP_Process(deviceGUID, ssid, password, deviceType.Equals("PPPOE"), deviceName))
					{
						Class_DataCenter.UC_SoftAP.TextBox_SoftAP_SSID.Text = ssid;
						Class_DataCenter.UC_SoftAP.TextBox_SoftAP_PW.Text = password;
						Class_DataCenter.SoftAP_Status = true;
						Class_DataCenter.ShowSoftAP = false;
						Class_DataCenter.SoftAP_UI_Switch = true;
						return;
					}
					Class_DataCenter.ShowSoftAP = true;
				}
				else
				{
					Class_DataCenter.ShowSoftAP = true;
					if (Class_DataCenter.UC_SoftAP.ComboBox_SoftAP_Form.Items.Count > 0)
					{
						Class_DataCenter.UC_SoftAP.ComboBox_SoftAP_Form.SelectedIndex = 0;
					}
				}
			}
			else
			{
				Class_DataCenter.ShowSoftAP = true;
			}
		}
		Class_DataCenter.SoftAP_UI_Switch = true;
	}

	/// <summary>
	/// Toggles the SoftAP panel. When it opens, the adapter list is refreshed and the remembered
	/// settings are filled in. If GetFormDeviceInfo fails here, the combo box keeps its old items
	/// and no error is shown.
	/// </summary>
	private async void Button_SoftAP_Slide_Click(object sender, RoutedEventArgs e)
	{
		Class_DataCenter.SoftAP_UI_Switch = false;
		if (Class_DataCenter.ShowSoftAP)
		{
			Class_DataCenter.ShowSoftAP = false;
		}
		else
		{
			if (!Class_SoftAP.Detect_WirelessDevice())
			{
				return;
			}
			if (await Class_SoftAP.GetFormDeviceInfo())
			{
				Class_DataCenter.UC_SoftAP.ComboBox_SoftAP_Form.Items.Clear();
				foreach (Class_DataCenter.LanDeviceInfo device in Class_DataCenter.List_LanDeviceInfo)
				{
					Class_DataCenter.UC_SoftAP.ComboBox_SoftAP_Form.Items.Add(device.DeviceName);
				}
			}
			if (await Class_SoftAP.ReadHostednetwork())
			{
				// Same lookup as the switch handler: a remembered GUID missing from the list selects
				// nothing, and the fields are left empty.
				Class_DataCenter.LanDeviceInfo recordDevice = Class_DataCenter.List_LanDeviceInfo.Find(x => x.DeviceGUID.Equals(Class_DataCenter.recordDeviceInfo.DeviceGUID));
				Class_DataCenter.UC_SoftAP.ComboBox_SoftAP_Form.SelectedValue = recordDevice?.DeviceName;
				int selectedIndex = Class_DataCenter.UC_SoftAP.ComboBox_SoftAP_Form.SelectedIndex;
				if (selectedIndex > -1)
				{
					Class_DataCenter.UC_SoftAP.TextBox_SoftAP_SSID.Text = Class_DataCenter.recordDeviceInfo.SSID;
					Class_DataCenter.UC_SoftAP.TextBox_SoftAP_PW.Text = Class_DataCenter.recordDeviceInfo.PW;
				}
			}
			Class_DataCenter.ShowSoftAP = true;
		}
		Class_DataCenter.SoftAP_UI_Switch = true;
	}

	/// <summary>
	/// Checks every 250 ms and stops and zeroes Stopwatch_Click once more than 200 ms have passed.
	/// For example, if the stopwatch starts at 0, a check at 100 ms leaves it running and the check
	/// at 350 ms resets it.
	/// </summary>
	private void Timer_Mouse()
	{
		while (true)
		{
			if (Class_DataCenter.Stopwatch_Click.ElapsedMilliseconds > 200)
			{
				Class_DataCenter.Stopwatch_Click.Reset();
			}
			Thread.Sleep(250);
		}
	}
}
