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

		Assert.Equal(3, form.list1.Items.Count);
		Assert.StartsWith("\\lily|\\Lily in Taipei|2|2|Yes|1|", window.row(form.list1, 0));
		Assert.StartsWith("\\lily\\1|\\Lily in Taipei\\Spring trip|3|0|No|1|", window.row(form.list1, 1));
		Assert.EndsWith("|http://www.wretch.cc/album/album.php?id=lily&book=2|--|checked", window.row(form.list1, 2));
		Assert.StartsWith("\\lily\\2|\\Lily in Taipei\\Night market|5|0|No|2|", window.row(form.list1, 2));
		Assert.DoesNotContain("checked", window.row(form.list1, 0));
		Assert.Equal("3", form.scanned_label.Text);
		}
	}
}
