/*
 * Scans sample sites through the window with Auto select on and checks the album list rows:
 * directory, title path, size, sub-album count, the No photos flag, pages, folder, URL, the
 * Scanned mark, and which rows come out checked. The cases are account and gallery pages with the
 * parent row first, a single album refilled by Rescan, names made into folder names, an album list
 * spread over two pages, a sub-album inside a sub-album, and an account URL rewritten into a
 * search URL.
 */
using Xunit;

namespace Fotonetgrab.tests
{
public class scan_tests
	{
	[Fact]
	public void wretch_account_scan_lists_the_account_and_each_album()
		{
		main_form form = window.open("wretch", "http://www.wretch.cc/album/lily");
		window.press(form, form.scan_button);

		// The account's own row plus one row per album.
		Assert.Equal(3, form.list1.Items.Count);
		Assert.StartsWith("\\lily|\\Lily in Taipei|2|2|Yes|1|", window.row(form.list1, 0));
		Assert.StartsWith("\\lily\\1|\\Lily in Taipei\\Spring trip|3|0|No|1|", window.row(form.list1, 1));
		Assert.EndsWith("|http://www.wretch.cc/album/album.php?id=lily&book=2|--|checked", window.row(form.list1, 2));
		Assert.StartsWith("\\lily\\2|\\Lily in Taipei\\Night market|5|0|No|2|", window.row(form.list1, 2));
		// The parent row is left unchecked; only album rows are checked.
		Assert.DoesNotContain("checked", window.row(form.list1, 0));
		// The counter covers every row scanned, three here.
		Assert.Equal("3", form.scanned_label.Text);
		}

	[Fact]
	public void fotop_gallery_scan_lists_the_gallery_and_each_sub_album_with_its_pages()
		{
		main_form form = window.open("fotop", "http://www.fotop.net/mark");
		window.press(form, form.scan_button);

		Assert.Equal(3, form.list1.Items.Count);
		Assert.StartsWith("/mark|\\Mark's gallery|2|2|Yes|1|", window.row(form.list1, 0));
		Assert.DoesNotContain("checked", window.row(form.list1, 0));
		// Beach spreads its 3 photos over 2 pages.
		Assert.StartsWith("/mark/beach|\\Mark's gallery\\Beach|3|0|No|2|", window.row(form.list1, 1));
		Assert.EndsWith("|http://www.fotop.net/mark/beach|--|checked", window.row(form.list1, 1));
		Assert.StartsWith("/mark/city|\\Mark's gallery\\City|2|0|No|1|", window.row(form.list1, 2));
		}

	// The album has no sub-albums, so its own row is the last one.
	[Theory]
	[InlineData("fotop", "http://www.fotop.net/mark/city", "/mark/city|\\City|2|0|No|1|")]
	[InlineData("wretch", "http://www.wretch.cc/album/album.php?id=lily&book=1", "\\lily\\1|\\Spring trip|3|0|No|1|")]
	public void rescan_of_the_selected_last_row_refills_it(string site, string url, string expected)
		{
		main_form form = window.open(site, url);
		window.press(form, form.scan_button);
		Assert.Single(form.list1.Items);
		Assert.StartsWith(expected, window.row(form.list1, 0));
		Assert.EndsWith("|checked", window.row(form.list1, 0));

		// Columns 2 to 6 are blanked, so the refill by Rescan can be seen.
		for(int i = 2; i <= 6; i++)
			form.list1.Items[0].SubItems[i].Text = "";
		// Rescan works on the selected row.
		form.list1.Items[0].Selected = true;
		window.press(form, form.rescan_button);

		Assert.StartsWith(expected, window.row(form.list1, 0));
		Assert.NotEqual("", form.list1.Items[0].SubItems[6].Text);
		// One scan and one rescan leave 2, so the rescan adds to the counter instead of restarting
		// it.
		Assert.Equal("2", form.scanned_label.Text);
		}

	// Names with character references and characters that no folder name can hold, and blank names.
	[Fact]
	public void sub_album_names_are_decoded_and_made_folder_names()
		{
		main_form form = window.open("fotop", "http://www.fotop.net/kate");
		window.press(form, form.scan_button);

		Assert.Equal(3, form.list1.Items.Count);
		// The expected title is the name after decoding and folder-name cleaning.
		Assert.StartsWith("/kate/tokyo|\\Kate\\Tokyo Osaka  \u6771\u4eac A|1|0|No|1|", window.row(form.list1, 1));
		// The blank name becomes "no name0".
		Assert.StartsWith("/kate/blank|\\Kate\\no name0|1|0|No|1|", window.row(form.list1, 2));
		}

	// The second page of the account's album list is asked for with the nickname alone encoded.
	[Fact]
	public void dcview_account_scan_reads_both_pages_of_the_album_list()
		{
		main_form form = window.open("dcview", "http://www.dcview.com.tw/my/showalbum.asp?nickname=amy");
		window.press(form, form.scan_button);

		Assert.Equal(3, form.list1.Items.Count);
		// The parent row shows 2 pages, one for each page of the album list.
		Assert.StartsWith("\\amy|\\Amy's albums|2|2|Yes|2|", window.row(form.list1, 0));
		Assert.StartsWith("\\amy\\11|\\Amy's albums\\Harbour|1|0|No|1|", window.row(form.list1, 1));
		Assert.StartsWith("\\amy\\12|\\Amy's albums\\Temple|1|0|No|1|", window.row(form.list1, 2));
		Assert.EndsWith("|http://www.dcview.com.tw/my/showalbumpic.asp?nickname=amy&albumsn=12|--|checked", window.row(form.list1, 2));
		}

	// A sub-album that holds a sub-album of its own gets a row for it, which is scanned in turn.
	[Fact]
	public void youthwant_scan_lists_the_sub_album_of_a_sub_album()
		{
		main_form form = window.open("youthwant", "http://photo.youthwant.com.tw/album_list.php?bk=800");
		window.press(form, form.scan_button);

		Assert.Equal(3, form.list1.Items.Count);
		Assert.StartsWith("\\800|\\Tom|1|1|Yes|1|", window.row(form.list1, 0));
		Assert.StartsWith("\\800\\801|\\Tom\\Sunset|2|1|No|1|", window.row(form.list1, 1));
		Assert.StartsWith("\\800\\801\\802|\\Tom\\Sunset\\Waves|1|0|No|1|", window.row(form.list1, 2));
		// The deepest album is listed with a URL that asks for all of its photos.
		Assert.EndsWith("|http://photo.youthwant.com.tw/album_list.php?bk=802&p=all|--|checked", window.row(form.list1, 2));
		}

	// An account URL is turned into the site's search URL, which is fetched and read.
	[Fact]
	public void myemage_account_scan_reads_the_search_page()
		{
		main_form form = window.open("myemage", "http://www.myemage.com/jenny");
		window.press(form, form.scan_button);

		Assert.Equal(2, form.list1.Items.Count);
		// The parent title is the account name itself.
		Assert.StartsWith("\\jenny|\\jenny|1|1|Yes|1|", window.row(form.list1, 0));
		Assert.StartsWith("\\jenny\\501|\\jenny\\Garden|2|0|No|1|", window.row(form.list1, 1));
		Assert.EndsWith("|http://www.myemage.com/v20/pretty/Album.aspx?AlbumID=501|--|checked", window.row(form.list1, 1));
		}
	}
}
