/*
 * Runs downloads through the window. Each test fills list3 with rows laid out by queue, presses
 * Start and waits, then compares the saved files byte for byte with sample files under the
 * project's stubs and tests folders. The tests cover each site's link rule, the original-photo
 * option, skipping a file that exists, rows moved to the error list, a failed write that ends the
 * run, answers without Content-Length passed through a local relay, and Stop and Resume during a
 * run.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Fotonetgrab.tests
{
public class download_tests
	{
	// Puts a photo on the download list as build_download_list does.
	static void queue(main_form form, string album, string file, string link)
		{
		// The item text is the Album column; File, Folder, an empty Progress and Link follow as
		// sub-items.
		ListViewItem item = form.list3.Items.Add("\\" + album);
		item.SubItems.Add(file);
		item.SubItems.Add(form.save_to.Text + "\\" + album);
		item.SubItems.Add("");
		item.SubItems.Add(link);
		}

	// The photo saved under the Save to folder is the stand-in's file, byte for byte.
	static void assert_saved(main_form form, string saved, string source)
		{
		// The sample files sit four folder levels above the test binary folder.
		string project = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../..");
		// Whole files are compared, so a cut-off download fails the equality.
		Assert.Equal(File.ReadAllBytes(Path.Combine(project, source)), File.ReadAllBytes(Path.Combine(form.save_to.Text, saved)));
		}

	[Fact]
	public void download_saves_each_photo_in_its_album_folder()
		{
		// No scan is run, so the URL stays blank; open still gives a fresh temporary Save to
		// folder.
		main_form form = window.open("wretch", "");
		queue(form, "Spring", "3.jpg", "http://pic1.pic.wretch.cc/photos/lily/1/3.jpg");
		queue(form, "Market", "1.jpg", "http://pic1.pic.wretch.cc/photos/lily/2/1.jpg");
		queue(form, "Home", "101.jpg", "http://photo.pchome.com.tw/s01/ben/1/101.jpg");
		window.press(form, form.startdownload);

		assert_saved(form, "Spring/3.jpg", "stubs/sites/pic1.pic.wretch.cc/photos/lily/1/3.jpg");
		assert_saved(form, "Market/1.jpg", "stubs/sites/pic1.pic.wretch.cc/photos/lily/2/1.jpg");
		assert_saved(form, "Home/101.jpg", "tests/sites/photo.pchome.com.tw/s01/ben/1/101.jpg");
		// After a clean run both lists are empty and Start is enabled again.
		Assert.Empty(form.list3.Items);
		Assert.Empty(form.list4.Items);
		Assert.True(form.startdownload.Enabled);
		}

	// The branches of each site, with "Wretch original photo" on.
	[Fact]
	public void download_follows_the_rule_of_each_site()
		{
		main_form form = window.open("wretch", "");
		// PerformClick toggles the original-photo option on.
		form.wretch_original_item.PerformClick();
		// Here/old.jpg already exists and holds "mine"; the run must log a skip and leave it
		// untouched.
		Directory.CreateDirectory(Path.Combine(form.save_to.Text, "Here"));
		File.WriteAllText(Path.Combine(form.save_to.Text, "Here/old.jpg"), "mine");
		// No sample exists for gone.jpg, so it is expected as row 0 of the error list with
		// Progress shown as ---.
		queue(form, "Gone", "gone.jpg", "http://img3.dcview.com/album/ben/1/gone.jpg");
		queue(form, "Here", "old.jpg", "http://img3.dcview.com/album/ben/1/old.jpg");
		queue(form, "Spring", "1.jpg", "http://pic1.pic.wretch.cc/photos/lily/1/1.jpg");
		queue(form, "Spring", "3.jpg", "http://pic1.pic.wretch.cc/photos/lily/1/3.jpg");
		queue(form, "Flowers", "1001.jpg", "http://www.pbase.com/ann/image/1001");
		queue(form, "Beach", "9.jpg", "http://pimg*.youthwant.com.tw/Photo_area/photos/777/9.jpg");
		queue(form, "Beach", "1.jpg", "http://pimg*.youthwant.com.tw/Photo_area/photos/777/1.jpg");
		queue(form, "Zoo", "z09.jpg", "http://images.fotop.net/albums/mark/zoo/z09.jpg");
		queue(form, "Zoo", "z01.jpg", "http://images.fotop.net/albums/mark/zoo/z01.jpg");
		queue(form, "Zoo", "z02.jpg", "http://images.fotop.net/albums/mark/zoo/z02.jpg");
		window.press(form, form.startdownload);

		Assert.Equal("\\Gone|gone.jpg|" + form.save_to.Text + "\\Gone|---|http://img3.dcview.com/album/ben/1/gone.jpg", window.row(form.list4, 0));
		Assert.False(File.Exists(Path.Combine(form.save_to.Text, "Gone/gone.jpg")));
		Assert.Equal("mine", File.ReadAllText(Path.Combine(form.save_to.Text, "Here/old.jpg")));
		Assert.Contains("File already exist, skip old.jpg", form.logtext.Text);
		// With the option on, 1.jpg is expected from the o1.jpg sample, while 3.jpg still comes
		// from the plain file.
		assert_saved(form, "Spring/1.jpg", "stubs/sites/pic1.pic.wretch.cc/photos/lily/1/o1.jpg");
		assert_saved(form, "Spring/3.jpg", "stubs/sites/pic1.pic.wretch.cc/photos/lily/1/3.jpg");
		assert_saved(form, "Flowers/1001.jpg", "tests/sites/i.pbase.com/o4/ann/1001.jpg");
		// The link's host holds a *, and the expected bytes lie under a host with 2 in that place.
		assert_saved(form, "Beach/1.jpg", "tests/sites/pimg2.youthwant.com.tw/Photo_area/photos/777/1.jpg");
		assert_saved(form, "Zoo/z01.jpg", "tests/sites/www.fotop.net/albums/mark/zoo/z01.jpg");
		// The photo page names two png images: the last is saved, with its own extension.
		assert_saved(form, "Zoo/z02.png", "tests/sites/www.fotop.net/albums/mark/zoo/z02.png");
		// A youthwant photo on neither host, and a fotop photo whose image and page are both gone.
		Assert.EndsWith("|---|http://pimg*.youthwant.com.tw/Photo_area/photos/777/9.jpg", window.row(form.list4, 1));
		Assert.EndsWith("|---|http://images.fotop.net/albums/mark/zoo/z09.jpg", window.row(form.list4, 2));
		// Three errors in all (gone.jpg, 9.jpg and z09.jpg); the skipped old.jpg is not one of
		// them.
		Assert.Equal(3, form.list4.Items.Count);
		Assert.Empty(form.list3.Items);
		}

	// Each of these photos fails on its own site's path and goes to the error list, and the
	// download goes on; a photo that can't be written on the plain path stops it, with Start
	// enabled again.
	[Fact]
	public void failed_photos_go_to_the_error_list_and_a_failed_write_stops_the_download()
		{
		main_form form = window.open("wretch", "");
		form.wretch_original_item.PerformClick();
		// Folders are created under the photos' own file names, so writing any of these three
		// files must fail.
		foreach(string folder in new string[] {"Beach/1.jpg", "Spring/3.jpg", "Home/101.jpg"})
			Directory.CreateDirectory(Path.Combine(form.save_to.Text, folder));
		// Listed in queue order, which is also the order the error rows are checked in.
		string[] failed = {
			"http://photo.xuite.net/amy/999>http://8.share.photo.xuite.net/amy/999/1_x.jpg",
			"http://www.pbase.com/ann/image/1003",
			"http://www.avbuzz.com/albums/bob/park/p01.jpg",
			"http://pimg*.youthwant.com.tw/Photo_area/photos/777/1.jpg",
			"http://pic1.pic.wretch.cc/photos/lily/1/3.jpg"};
		queue(form, "Gone", "1_x.jpg", failed[0]);
		queue(form, "Flowers", "1003.jpg", failed[1]);
		queue(form, "Park", "p01.jpg", failed[2]);
		queue(form, "Beach", "1.jpg", failed[3]);
		queue(form, "Spring", "3.jpg", failed[4]);
		queue(form, "Spring", "2.jpg", "http://pic1.pic.wretch.cc/photos/lily/1/2.jpg");
		queue(form, "Home", "101.jpg", "http://photo.pchome.com.tw/s01/ben/1/101.jpg");
		window.press(form, form.startdownload);

		Assert.Equal(failed.Length, form.list4.Items.Count);
		for(int i = 0; i < failed.Length; i++)
			Assert.EndsWith("|---|" + failed[i], window.row(form.list4, i));
		assert_saved(form, "Spring/2.jpg", "stubs/sites/pic1.pic.wretch.cc/photos/lily/1/o2.jpg");
		// 101.jpg is queued last, so the failed write leaves it as the only row on the download
		// list.
		Assert.Single(form.list3.Items);
		Assert.Equal("101.jpg", form.list3.Items[0].SubItems[1].Text);
		Assert.True(form.startdownload.Enabled);
		}

	// Passes each request on to the stand-in, and its answer back without the Content-Length
	// header, as a site may send it.
	static TcpListener without_length()
		{
		// The relay forwards to the proxy named in the http_proxy environment variable, so this
		// test needs it set.
		Uri stand_in = new Uri(Environment.GetEnvironmentVariable("http_proxy"));
		// ISO-8859-1 maps every byte to one char and back, so image bytes survive the string round
		// trip and head.Length equals the byte count.
		Encoding bytes = Encoding.GetEncoding("iso-8859-1");
		// Port 0 takes any free loopback port; the test reads it later from LocalEndpoint.
		TcpListener relay = new TcpListener(IPAddress.Loopback, 0);
		relay.Start();
		Thread thread = new Thread(delegate()
			{
			try
				{
				// One connection at a time, each with its own connection onward.
				while(true)
					using(TcpClient client = relay.AcceptTcpClient())
					using(TcpClient site = new TcpClient(stand_in.Host, stand_in.Port))
						{
						NetworkStream to_client = client.GetStream(), to_site = site.GetStream();
						string head = "";
						int b;
						// Reads the request byte by byte up to the blank line that ends the
						// headers; nothing after it is forwarded.
						while(!head.EndsWith("\r\n\r\n") && (b = to_client.ReadByte()) != -1)
							head += (char)b;
						to_site.Write(bytes.GetBytes(head), 0, head.Length);
						MemoryStream answer = new MemoryStream();
						// CopyTo reads until the far side closes, so the whole answer is buffered
						// before anything is sent back.
						to_site.CopyTo(answer);
						// Replace with count 1 removes only the first Content-Length line, e.g.
						// "Content-Length: 2048\r\n". Closing the client at the end of the using
						// block then marks the end of the body.
						byte[] reply = bytes.GetBytes(new Regex("Content-Length: \\d+\r\n").Replace(bytes.GetString(answer.ToArray()), "", 1));
						to_client.Write(reply, 0, reply.Length);
						}
				}
			catch(Exception) {}
			});
		thread.IsBackground = true;
		thread.Start();
		return relay;
		}

	// The youthwant photo, and the fotop photo found through its page, each sent without a length.
	[Fact]
	public void photos_sent_without_a_length_are_saved_whole()
		{
		TcpListener relay = without_length();
		// The default proxy is kept and put back in finally, so later tests are not routed through
		// the relay.
		IWebProxy stand_in = WebRequest.DefaultWebProxy;
		WebRequest.DefaultWebProxy = new WebProxy("http://" + relay.LocalEndpoint);
		try
			{
			main_form form = window.open("youthwant", "");
			queue(form, "Beach", "1.jpg", "http://pimg*.youthwant.com.tw/Photo_area/photos/777/1.jpg");
			queue(form, "Zoo", "z01.jpg", "http://images.fotop.net/albums/mark/zoo/z01.jpg");
			window.press(form, form.startdownload);

			assert_saved(form, "Beach/1.jpg", "tests/sites/pimg2.youthwant.com.tw/Photo_area/photos/777/1.jpg");
			assert_saved(form, "Zoo/z01.jpg", "tests/sites/www.fotop.net/albums/mark/zoo/z01.jpg");
			}
		finally
			{
			WebRequest.DefaultWebProxy = stand_in;
			relay.Stop();
			}
		}

	[Fact]
	public void stop_holds_the_download_list_and_resume_finishes_it()
		{
		main_form form = window.open("wretch", "");
		for(int i = 1; i <= 4; i++)
			queue(form, "Market", i + ".jpg", "http://pic1.pic.wretch.cc/photos/lily/2/" + i + ".jpg");
		form.startdownload.PerformClick();
		// Waits until the first row has left list3, so the run is under way before Stop.
		while(form.list3.Items.Count == 4 && form.download_thread.IsAlive)
			Application.DoEvents();
		form.stopresume.PerformClick();
		Assert.Equal("Resume", form.stopresume.Text);
		int held = form.list3.Items.Count;
		// 250 rounds of 20 ms give about five seconds of message pumping, during which the row
		// count must not change.
		for(int i = 0; i < 250; i++)
			{
			Application.DoEvents();
			Thread.Sleep(20);
			}
		Assert.Equal(held, form.list3.Items.Count);
		Assert.True(form.download_thread.IsAlive);

		form.stopresume.PerformClick();
		Assert.Equal("Stop", form.stopresume.Text);
		// After Resume the thread is waited out, and all four rows must be gone.
		window.wait(form.download_thread);
		Assert.Empty(form.list3.Items);
		assert_saved(form, "Market/4.jpg", "stubs/sites/pic1.pic.wretch.cc/photos/lily/2/4.jpg");
		}
	}
}
