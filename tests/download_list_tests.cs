/*
 * Scans sample sites through the window, presses Add, and checks the rows that build_download_list
 * puts on the download list. Each row is compared as its columns joined by "|".
 */
using Xunit;

namespace Fotonetgrab.tests
{
public class download_list_tests
	{
	[Fact]
	public void checked_albums_of_the_wretch_sample_go_on_the_download_list()
		{
		// The account holds two albums of 3 and 5 photos, so 8 rows: rows 0 to 2 come from the
		// first album and rows 3 to 7 from the second.
		main_form form = window.open("wretch", "http://www.wretch.cc/album/lily");
		window.press(form, form.scan_button);
		window.press(form, form.add_button);

		// After the file name a row holds the save folder (Save to plus the account and album
		// titles), an empty Progress column, and the album's photo folder followed by the file
		// name.
		string album1 = "|" + form.save_to.Text + "\\Lily in Taipei\\Spring trip||http://pic1.pic.wretch.cc/photos/lily/1/";
		string album2 = "|" + form.save_to.Text + "\\Lily in Taipei\\Night market||http://pic1.pic.wretch.cc/photos/lily/2/";
		Assert.Equal(8, form.list3.Items.Count);
		Assert.Equal("\\lily\\1|1.jpg" + album1 + "1.jpg", window.row(form.list3, 0));
		Assert.Equal("\\lily\\1|3.jpg" + album1 + "3.jpg", window.row(form.list3, 2));
		Assert.Equal("\\lily\\2|1.jpg" + album2 + "1.jpg", window.row(form.list3, 3));
		Assert.Equal("\\lily\\2|5.jpg" + album2 + "5.jpg", window.row(form.list3, 7));
		}

	// The links that download_photo expects differ by site.
	[Theory]
	[InlineData("fotop", "http://www.fotop.net/mark/city", "/mark/city|c02.jpg|\\City||http://images.fotop.net/albums/mark/city/c02.jpg")]
	[InlineData("pbase", "http://www.pbase.com/ann/flowers", "/ann/flowers|1002.jpg|\\Flowers||http://www.pbase.com/ann/image/1002")]
	[InlineData("xuite", "http://photo.xuite.net/amy/123", "\\amy/123|2_x.jpg|\\Holiday||http://photo.xuite.net/amy/123>http://8.share.photo.xuite.net/amy/123/2_x.jpg")]
	[InlineData("youthwant", "http://photo.youthwant.com.tw/album_list.php?bk=777", "\\777|2.jpg|\\Beach day||http://pimg*.youthwant.com.tw/Photo_area/photos/777/2.jpg")]
	public void photo_links_follow_the_rule_of_the_site(string site, string url, string expected)
		{
		main_form form = window.open(site, url);
		// With Save to emptied, the folder column starts with the album title alone; row 1 is the
		// second of the album's two photos.
		form.save_to.Text = "";
		window.press(form, form.scan_button);
		window.press(form, form.add_button);

		Assert.Equal(2, form.list3.Items.Count);
		Assert.Equal(expected, window.row(form.list3, 1));
		}
	}
}
