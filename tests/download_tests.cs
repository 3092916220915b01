using System.IO;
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
		ListViewItem item = form.list3.Items.Add("\\" + album);
		item.SubItems.Add(file);
		item.SubItems.Add(form.save_to.Text + "\\" + album);
		item.SubItems.Add("");
		item.SubItems.Add(link);
		}

	// The photo saved under the Save to folder is the stand-in's file, byte for byte.
	static void assert_saved(main_form form, string saved, string source)
		{
		string project = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../..");
		Assert.Equal(File.ReadAllBytes(Path.Combine(project, source)), File.ReadAllBytes(Path.Combine(form.save_to.Text, saved)));
		}

	[Fact]
	public void download_saves_each_photo_in_its_album_folder()
		{
		main_form form = window.open("wretch", "");
		queue(form, "Spring", "3.jpg", "http://pic1.pic.wretch.cc/photos/lily/1/3.jpg");
		queue(form, "Market", "1.jpg", "http://pic1.pic.wretch.cc/photos/lily/2/1.jpg");
		queue(form, "Home", "101.jpg", "http://photo.pchome.com.tw/s01/ben/1/101.jpg");
		window.press(form, form.startdownload);

		assert_saved(form, "Spring/3.jpg", "stubs/sites/pic1.pic.wretch.cc/photos/lily/1/3.jpg");
		assert_saved(form, "Market/1.jpg", "stubs/sites/pic1.pic.wretch.cc/photos/lily/2/1.jpg");
		assert_saved(form, "Home/101.jpg", "tests/sites/photo.pchome.com.tw/s01/ben/1/101.jpg");
		Assert.Empty(form.list3.Items);
		Assert.Empty(form.list4.Items);
		Assert.True(form.startdownload.Enabled);
		}

	// The branches of each site, with "Wretch original photo" on.
	[Fact]
	public void download_follows_the_rule_of_each_site()
		{
		main_form form = window.open("wretch", "");
		form.item18.PerformClick();
		Directory.CreateDirectory(Path.Combine(form.save_to.Text, "Here"));
		File.WriteAllText(Path.Combine(form.save_to.Text, "Here/old.jpg"), "mine");
		queue(form, "Gone", "gone.jpg", "http://img3.dcview.com/album/ben/1/gone.jpg");
		queue(form, "Here", "old.jpg", "http://img3.dcview.com/album/ben/1/old.jpg");
		queue(form, "Spring", "1.jpg", "http://pic1.pic.wretch.cc/photos/lily/1/1.jpg");
		queue(form, "Spring", "3.jpg", "http://pic1.pic.wretch.cc/photos/lily/1/3.jpg");
		queue(form, "Flowers", "1001.jpg", "http://www.pbase.com/ann/image/1001");
		queue(form, "Beach", "9.jpg", "http://pimg*.youthwant.com.tw/Photo_area/photos/777/9.jpg");
		queue(form, "Beach", "1.jpg", "http://pimg*.youthwant.com.tw/Photo_area/photos/777/1.jpg");
		queue(form, "Zoo", "z09.jpg", "http://images.fotop.net/albums/mark/zoo/z09.jpg");
		queue(form, "Zoo", "z01.jpg", "http://images.fotop.net/albums/mark/zoo/z01.jpg");
		window.press(form, form.startdownload);

		Assert.Equal("\\Gone|gone.jpg|" + form.save_to.Text + "\\Gone|---|http://img3.dcview.com/album/ben/1/gone.jpg", window.row(form.list4, 0));
		Assert.False(File.Exists(Path.Combine(form.save_to.Text, "Gone/gone.jpg")));
		Assert.Equal("mine", File.ReadAllText(Path.Combine(form.save_to.Text, "Here/old.jpg")));
		Assert.Contains("File already exist, skip old.jpg", form.logtext.Text);
		assert_saved(form, "Spring/1.jpg", "stubs/sites/pic1.pic.wretch.cc/photos/lily/1/o1.jpg");
		assert_saved(form, "Spring/3.jpg", "stubs/sites/pic1.pic.wretch.cc/photos/lily/1/3.jpg");
		assert_saved(form, "Flowers/1001.jpg", "tests/sites/i.pbase.com/o4/ann/1001.jpg");
		assert_saved(form, "Beach/1.jpg", "tests/sites/pimg2.youthwant.com.tw/Photo_area/photos/777/1.jpg");
		assert_saved(form, "Zoo/z01.jpg", "tests/sites/www.fotop.net/albums/mark/zoo/z01.jpg");
		// A youthwant photo on neither host, and a fotop photo whose image and page are both gone.
		Assert.EndsWith("|---|http://pimg*.youthwant.com.tw/Photo_area/photos/777/9.jpg", window.row(form.list4, 1));
		Assert.EndsWith("|---|http://images.fotop.net/albums/mark/zoo/z09.jpg", window.row(form.list4, 2));
		Assert.Equal(3, form.list4.Items.Count);
		Assert.Empty(form.list3.Items);
		}

	[Fact]
	public void stop_holds_the_download_list_and_resume_finishes_it()
		{
		main_form form = window.open("wretch", "");
		for(int i = 1; i <= 4; i++)
			queue(form, "Market", i + ".jpg", "http://pic1.pic.wretch.cc/photos/lily/2/" + i + ".jpg");
		form.startdownload.PerformClick();
		while(form.list3.Items.Count == 4 && form.download_thread.IsAlive)
			Application.DoEvents();
		form.stopresume.PerformClick();
		Assert.Equal("Resume", form.stopresume.Text);
		int held = form.list3.Items.Count;
		for(int i = 0; i < 250; i++)
			{
			Application.DoEvents();
			Thread.Sleep(20);
			}
		Assert.Equal(held, form.list3.Items.Count);
		Assert.True(form.download_thread.IsAlive);

		form.stopresume.PerformClick();
		Assert.Equal("Stop", form.stopresume.Text);
		window.wait(form.download_thread);
		Assert.Empty(form.list3.Items);
		assert_saved(form, "Market/4.jpg", "stubs/sites/pic1.pic.wretch.cc/photos/lily/2/4.jpg");
		}
	}
}
