/*
 * Builds the main window of a photo downloader: a top panel with the site picker, URL box, options
 * and buttons, a tab control with the album, download and error lists and four text panes, and a
 * status bar. Scan creates a scanner for the chosen site, and it fills the album list on a
 * background thread. Rescan and Add reuse that last scanner, so they do nothing until Scan has
 * been pressed once. Start hands the download list to the single downloader made in the
 * constructor. Stop and Resume suspend and resume that download thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Fotonetgrab
{
/// <summary>
/// The main window. It holds the controls that album_list, album_list_2 and download_photo take
/// in their constructors, and runs their jobs on background threads.
/// </summary>
public class main_form : Form
	{
	//選單
	internal MenuItem wretch_original_item = new MenuItem("Wretch original photo");
	//網站、網址與選項
	internal ComboBox site_list = new ComboBox();
	internal TextBox url_text1 = new TextBox();
	internal CheckBox auto_select = new CheckBox();
	internal CheckBox utf8_check = new CheckBox();
	internal TextBox save_to = new TextBox();
	//按鈕
	internal Button scan_button = new Button();
	internal Button rescan_button = new Button();
	internal Button add_button = new Button();
	internal Button startdownload = new Button();
	internal Button stopresume = new Button();
	//相簿列表、下載列表、錯誤列表
	internal ListView list1 = new ListView();
	internal ListView list3 = new ListView();
	internal ListView list4 = new ListView();
	//網頁、標頭與計數、找到的名稱、下載記錄
	internal RichTextBox box1 = new RichTextBox();
	internal RichTextBox box2 = new RichTextBox();
	internal RichTextBox box3 = new RichTextBox();
	internal RichTextBox logtext = new RichTextBox();
	//已掃描計數、掃描結果、label7
	internal Label scanned_label = new Label();
	internal Label scan_label = new Label();
	internal Label label7 = new Label();
	//狀態列：相簿等待、下載等待
	internal StatusBarPanel panel2 = new StatusBarPanel();
	internal StatusBarPanel panel3 = new StatusBarPanel();

	// The scanner of the last scan: album_list for the first six sites, album_list_2 for the
	// others. Only one of the two is set.
	internal album_list scanner1;
	internal album_list_2 scanner2;
	/// <summary>
	/// Created once in the constructor and reused by every Start press.
	/// </summary>
	internal download_photo downloader;
	/// <summary>
	/// Holds the thread of the latest scan or rescan; a new press replaces it without waiting for
	/// the old one, and tests poll it through IsAlive.
	/// </summary>
	internal Thread scan_thread;
	internal Thread download_thread;

	/// <summary>
	/// Every control of the top area is placed on this panel by add_control at a fixed position.
	/// </summary>
	private Panel top_panel = new Panel();

	public main_form()
		{
		Text = "Fotonetgrab";
		Size = new Size(960, 680);

		MenuItem option_menu = new MenuItem("Option");
		option_menu.MenuItems.Add(wretch_original_item);
		// The handler only flips the check mark; the item itself, not its Checked value, is handed
		// to download_photo at the end of the constructor.
		wretch_original_item.Click += delegate { wretch_original_item.Checked = !wretch_original_item.Checked; };
		Menu = new MainMenu(new MenuItem[] { option_menu });

		// DropDownList lets the user only pick an entry, so SelectedIndex stays one of the 17
		// positions that scan_click splits at 6.
		site_list.DropDownStyle = ComboBoxStyle.DropDownList;
		// album_list types 1 to 6, then album_list_2 types 1 to 11.
		site_list.Items.AddRange(new object[] { "fotop", "pbase", "avbuzz", "ec-photo", "patpatgallery", "fotogb",
			"wretch", "pchome", "youthwant", "webs-tv", "xuite", "pixnet", "twbbs", "310mb", "myemage", "kgbbs", "dcview" });
		site_list.SelectedIndex = 0;
		auto_select.Text = "Auto select";
		utf8_check.Text = "UTF-8";
		// add_click reads this box at press time, so an edit takes effect on the next Add.
		save_to.Text = Application.StartupPath + "\\download";

		scan_button.Text = "Scan";
		rescan_button.Text = "Rescan selected";
		add_button.Text = "Add to download list";
		startdownload.Text = "Start download";
		stopresume.Text = "Stop";
		scan_button.Click += new EventHandler(scan_click);
		rescan_button.Click += new EventHandler(rescan_click);
		add_button.Click += new EventHandler(add_click);
		startdownload.Click += new EventHandler(startdownload_click);
		stopresume.Click += new EventHandler(stopresume_click);

		top_panel.Dock = DockStyle.Top;
		// Seventy pixels fit the two rows of controls, placed near y 8 and y 38.
		top_panel.Height = 70;
		// The arguments are text, x, y and width; a null text keeps the Text already set on
		// buttons and check boxes.
		add_control(new Label(), "Site", 8, 10, 35);
		add_control(site_list, null, 45, 8, 120);
		add_control(new Label(), "URL", 175, 10, 35);
		add_control(url_text1, null, 210, 8, 470);
		add_control(auto_select, null, 690, 8, 95);
		add_control(utf8_check, null, 790, 8, 70);
		add_control(scan_button, null, 8, 38, 60);
		add_control(rescan_button, null, 72, 38, 110);
		add_control(add_button, null, 186, 38, 140);
		add_control(startdownload, null, 330, 38, 110);
		add_control(stopresume, null, 444, 38, 70);
		add_control(new Label(), "Save to", 524, 42, 55);
		add_control(save_to, null, 580, 40, 200);
		add_control(scanned_label, "0", 790, 42, 50);
		add_control(scan_label, null, 840, 42, 50);
		add_control(label7, null, 890, 42, 50);

		// list1 alone gets check boxes; list3 and list4 share one column set, so a row moved
		// between them keeps its columns.
		set_columns(list1, "Directory", "Title", "Size", "Sub-albums", "No photos", "Pages", "Folder", "URL", "Scanned");
		list1.CheckBoxes = true;
		set_columns(list3, "Album", "File", "Folder", "Progress", "Link");
		set_columns(list4, "Album", "File", "Folder", "Progress", "Link");

		TabControl tabs = new TabControl();
		tabs.Dock = DockStyle.Fill;
		add_tab(tabs, "Albums", list1);
		add_tab(tabs, "Download", list3);
		add_tab(tabs, "Errors", list4);
		add_tab(tabs, "Log", logtext);
		add_tab(tabs, "Page", box1);
		add_tab(tabs, "Headers", box2);
		add_tab(tabs, "Names", box3);

		StatusBar status_bar = new StatusBar();
		status_bar.ShowPanels = true;
		panel2.Width = 300;
		panel3.Width = 300;
		status_bar.Panels.AddRange(new StatusBarPanel[] { panel2, panel3 });

		// In Windows Forms the last control added is docked first, so the status bar and top panel
		// take their space before the tab control fills what is left.
		Controls.Add(tabs);
		Controls.Add(top_panel);
		Controls.Add(status_bar);

		// The downloader gets the download and error lists, both buttons, label7, the log and the
		// option item, which are all the controls it works on.
		downloader = new download_photo(list3, panel3, startdownload, stopresume, label7, logtext, list4, wretch_original_item);
		}

	private void add_control(Control control, string text, int x, int y, int width)
		{
		if(text != null)
			control.Text = text;
		control.Location = new Point(x, y);
		control.Width = width;
		top_panel.Controls.Add(control);
		}

	/// <summary>
	/// Switches to Details view with whole-row selection and adds each name as a left-aligned
	/// column 100 pixels wide.
	/// </summary>
	private void set_columns(ListView list, params string[] names)
		{
		list.View = View.Details;
		list.FullRowSelect = true;
		foreach(string name in names)
			list.Columns.Add(name, 100, HorizontalAlignment.Left);
		}

	/// <summary>
	/// The control is docked to fill its page, so it grows with the window.
	/// </summary>
	private void add_tab(TabControl tabs, string text, Control control)
		{
		TabPage page = new TabPage(text);
		control.Dock = DockStyle.Fill;
		page.Controls.Add(control);
		tabs.TabPages.Add(page);
		}

	/// <summary>
	/// Runs a job on a background thread. An exception that ends the job is written to the log box,
	/// and the program goes on.
	/// </summary>
	private Thread run_in_background(ThreadStart job)
		{
		// The wrapper thread calls the job inside a try, so an exception ends only this thread.
		// The thread is returned for the callers to keep in scan_thread or download_thread.
		Thread thread = new Thread(delegate()
			{
			try
				{
				job();
				}
			catch(Exception ex)
				{
				logtext.Text += ex.GetType().Name + ": " + ex.Message + "\n";
				}
			});
		// A background thread does not keep the process running after the window closes.
		thread.IsBackground = true;
		thread.Start();
		return thread;
		}

	private void scan_click(object sender, EventArgs e)
		{
		list1.Items.Clear();
		string html_path = Application.StartupPath + "\\temp";
		int site = site_list.SelectedIndex;
		scanner1 = null;
		scanner2 = null;
		// Example: index 5 makes album_list with type 6, and index 6 makes album_list_2 with type
		// 1 (6 - 5). Only album_list receives the UTF-8 option. Both scanners get the temp folder
		// under the program folder.
		if(site < 6)
			{
			scanner1 = new album_list(url_text1, list1, box1, box2, box3, html_path, panel2, scanned_label, site + 1, scan_label, auto_select.Checked, utf8_check.Checked);
			scan_thread = run_in_background(scanner1.get_album_link);
			}
		else
			{
			scanner2 = new album_list_2(url_text1, list1, box1, box2, box3, html_path, panel2, scanned_label, site - 5, scan_label, auto_select.Checked);
			scan_thread = run_in_background(scanner2.get_album_link);
			}
		}

	private void rescan_click(object sender, EventArgs e)
		{
		// Before any Scan both scanners are null and the press does nothing.
		if(scanner1 != null)
			scan_thread = run_in_background(scanner1.scan_list_index);
		else if(scanner2 != null)
			scan_thread = run_in_background(scanner2.scan_list_index);
		}

	private void add_click(object sender, EventArgs e)
		{
		// Runs on the UI thread, not through run_in_background, and passes the current Save to
		// text.
		if(scanner1 != null)
			scanner1.build_download_list(list3, save_to.Text);
		else if(scanner2 != null)
			scanner2.build_download_list(list3, save_to.Text);
		}

	private void startdownload_click(object sender, EventArgs e)
		{
		// Disabled before the thread starts, so a second press cannot start another run on the
		// same downloader; this handler never enables it again.
		startdownload.Enabled = false;
		download_thread = run_in_background(downloader.start_to_download);
		}

	// Stop suspends the download thread where it is, and Resume lets it go on.
	private void stopresume_click(object sender, EventArgs e)
		{
		// With no download, or one that has ended, the press does nothing and the caption stays as
		// it is.
		if(download_thread == null || !download_thread.IsAlive)
			return;
		// The caption is the only record of the state, so it must stay exactly "Stop" or "Resume".
		if(stopresume.Text == "Stop")
			{
			download_thread.Suspend();
			stopresume.Text = "Resume";
			}
		else
			{
			download_thread.Resume();
			stopresume.Text = "Stop";
			}
		}

	/// <summary>
	/// Windows Forms needs its UI thread in a single-threaded COM apartment.
	/// </summary>
	[STAThread]
	static void Main()
		{
		// Under Mono a window paint can race with a background job; such an exception is written
		// to standard error instead of stopping the program with a dialog.
		Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e)
			{
			Console.Error.WriteLine(e.Exception);
			};
		// Shows the window and runs its message loop until it closes.
		Application.Run(new main_form());
		}
	}
}
