using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Fotonetgrab;

namespace Fotonetgrab.tests
{
/// <summary>
/// Drives the main window as a user does: it opens the window, picks a site, types a URL and
/// presses buttons, and waits for the job a button starts while the window keeps drawing.
/// </summary>
static class window
	{
	public static main_form open(string site, string url)
		{
		main_form form = new main_form();
		form.Show();
		form.site_list.SelectedItem = site;
		form.url_text1.Text = url;
		form.auto_select.Checked = true;
		form.save_to.Text = Path.Combine(Path.GetTempPath(), "photo_grab_tests", Guid.NewGuid().ToString("N"));
		return form;
		}

	// Presses the button and waits until the job that it started on a background thread ends.
	public static void press(main_form form, Button button)
		{
		button.PerformClick();
		wait(form.scan_thread);
		wait(form.download_thread);
		}

	public static void wait(Thread thread)
		{
		while(thread != null && thread.IsAlive)
			{
			Application.DoEvents();
			Thread.Sleep(20);
			}
		}

	// The columns of a list row, joined by "|", then "checked" where the row is checked.
	public static string row(ListView list, int index)
		{
		ListViewItem item = list.Items[index];
		string text = item.Text;
		for(int i = 1; i < item.SubItems.Count; i++)
			text += "|" + item.SubItems[i].Text;
		return item.Checked ? text + "|checked" : text;
		}
	}
}
