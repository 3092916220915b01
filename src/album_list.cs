/*
 * Scans photo gallery pages and fills a ListView with one row per album, with nested rows for its
 * sub-albums, and later turns the checked rows into download rows. The constructor picks a text
 * encoding and a set of regexes by album type 1 to 6. get_html_file puts each fetched page into
 * parentbox1, and the parsing methods read from there. Each page is also saved as a numbered .htm
 * file in a random temp folder. The counters and the album_directory and album_name arrays are
 * shared state filled page by page, and build_list reads them to insert child rows. rechecklist
 * then scans every row whose folder column is still empty, and add_download_rows later re-reads
 * the saved pages.
 */
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Text;

namespace Fotonetgrab
{
public class album_list
	{
	/// <summary>
	/// Controls supplied by the constructor; results, counters and progress are written into them,
	/// and parentbox1 also holds the HTML of the page fetched last.
	/// </summary>
	private TextBox parenturlbox1;
	private ListView parentlist1;
	private RichTextBox parentbox1;
	private RichTextBox parentbox2;
	private RichTextBox parentbox3;
	private StatusBarPanel parentpanel2;
	private Label parentlabel;
	private Label scanlabel;

	private bool autoselect = false;
	private string html_path;
	/// <summary>
	/// Filled in match order; build_list pairs album_directory[i] with album_name[i], so entry i of
	/// each is taken as the same sub-album.
	/// </summary>
	private string[] album_link = new string[1000];
	private string[] album_directory = new string[1000];
	private string[] album_name = new string[1000];
	/// <summary>
	/// Numbers the saved pages 1.htm, 2.htm and so on in the current temp folder; add_download_rows
	/// walks them from 1 until a file is missing.
	/// </summary>
	private int html_counter = 1;
	private ListViewItem album_row = new ListViewItem();

	/// <summary>
	/// Reset to zero at the start of each scan and added to over every page of it.
	/// </summary>
	private int total_album_num;
	private int total_directory_num;
	private int total_photo_num;
	private int no_of_scanned;

	/// <summary>
	/// Chosen in the constructor for the current album type and used by the parsing methods.
	/// </summary>
	private string max_page_exp;
	private string encoding;
	private string album_dir_exp;
	private string album_name_exp;
	private string photo_link_exp;
	private string title_exp;

	/// <summary>
	/// Suffix for "no name" placeholders; it is shared by titles and album names and is only ever
	/// incremented, so each placeholder gets a distinct number.
	/// </summary>
	private int untitle_value = 0;

	private int type_of_album;
	/// <summary>
	/// Position of rechecklist's inner loop, kept as a field so set_list1_current_position can move
	/// it.
	/// </summary>
	private int list1_current_position;

	/// <summary>
	/// Only type 1 honours otherencoding. Type 2 sets no max_page_exp, and its pages never go
	/// through detect_max_page.
	/// </summary>
	public album_list(TextBox url_text1, ListView list1, RichTextBox box1, RichTextBox box2,RichTextBox box3, string path, StatusBarPanel panel, Label labela, int album_type, Label labelb, bool auto, bool otherencoding)
		{
		//文字框
		parenturlbox1 = url_text1;
		//列表方塊
		parentlist1 = list1;
		//偵錯
		parentbox1 = box1;
		parentbox2 = box2;
		parentbox3 = box3;
		//狀態小區域
		parentpanel2 = panel;
		//已掃描計數
		parentlabel = labela;
		//目錄直掃瞄結果
		scanlabel = labelb;
		//自動選取
		autoselect = auto;
		//暫存路徑
		html_path = path;
		html_counter = 1;

		no_of_scanned = 0;

		parentlabel.Text = no_of_scanned + "";

		if(album_type == 1)
			{
			type_of_album = 1;
			// Type 1 page links carry the page number after '>', for example "?page=4>4", and
			// detect_max_page reads it from there.
			max_page_exp = "\\?page=\\d*>\\d{1,2}";
			if(otherencoding)
				encoding = "UTF-8";
			else
				encoding = "big5";
			album_dir_exp = "(?<tag>href=\\W{2}\\w*/\\w*)\\W{1}><\\w{3,4}";
			album_name_exp = "<b>Album:\\s[^<]*";
			photo_link_exp = "(?<tag>href=\\W{2}\\w*/\\w*/\\w*)(?<text>.*\\n?.*\\.thumb\\.\\w{3,4})";			
			title_exp = "<(?<tag>title>)(?<text>.*)";
			}			

		if(album_type == 2)
			{
			type_of_album = 2;
			encoding = "big5";			
			album_dir_exp = "<A\\sHREF=\\W{1}http://www\\.pbase\\.com/\\w*/\\w*\\x22.*?>";
			album_name_exp = "<br><b>.*</b>";
			photo_link_exp = "<A\\sHREF=\\W{1}http://www\\.pbase\\.com/\\w*/image/\\w*\\W{1}\\sclass=\\W{1}thumbnail\\W{1}>";
			title_exp = "<title>.*Photo\\sGaller";
			}			

		if(album_type == 3)
			{
			type_of_album = 3;
			max_page_exp = "\\?page=\\d*";
			encoding = "big5";
			album_dir_exp = "<center><b>相簿：<a\\sclass=\\x22modcaption\\x22\\shref=\\x22http://www.avbuzz.com/[^/]*/[^/]*\\x22>[^<]*";
			album_name_exp = "<center><b>相簿：<a\\sclass=\\x22modcaption\\x22\\shref=\\x22http://www.avbuzz.com/[^/]*/[^/]*\\x22>[^<]*";
			photo_link_exp = "<td\\salign=\\x22center\\x22><a\\shref=\\x22http://www\\.avbuzz\\.com/[^\\x22]*\\x22\\s><img\\ssrc=\\x22http://www\\.avbuzz\\.com/[^\\.]*\\.thumb\\.\\w{3,4}";
			title_exp = "<title>.*</title>";
			}

		if(album_type == 4)
			{
			type_of_album = 4;
			max_page_exp = "\\?g2_page=\\d*";
			encoding = "utf-8";
			album_dir_exp = "<a\\shref=\\x22http://ec-photo\\.com/[^.]*\\?g2_GALLERYSID=[^>]*.*\\n[^<]*<img";
			album_name_exp = "<table\\sclass=\\x22ImageFrame_(notebook|book)((.*\\n){4}|(.*\\n){9})[^<]*<img\\ssrc=\\x22http://ec-photo\\.com/[^?]*\\?g2_GALLERYSID=[^\\x22]*\\x22\\swidth=\\x22\\d*\\x22\\sheight=\\x22\\d*\\x22\\sid=\\x22[^\\x22]*\\x22\\sclass=\\x22[^\\x22]*\\x22\\salt=\\x22[^\\x22]*";
			photo_link_exp =  "<a\\shref=\\x22http://ec-photo\\.com/[^.]*\\.\\w{3,4}\\.html\\?g2_GALLERYSID=";
			title_exp = "<title>.*</title>";
			}

		if(album_type == 5)
			{
			type_of_album = 5;
			max_page_exp = "\\?page=\\d*";
			encoding = "ISO-8859-1";
			album_dir_exp = "<center><b>Album:\\s<a\\sclass=\\x22modcaption\\x22\\shref=\\x22http[^\\x22]*";
			album_name_exp = "<center><b>Album:\\s<a\\sclass=\\x22modcaption\\x22\\shref=\\x22http[^>]*>[^<]*";
			photo_link_exp = "http://www\\.patpatgallery\\.com/\\w*/\\w*/\\w*\\.thumb\\.\\w{3,4}";
			title_exp = "<title>[^:]*::\\s[^<]*";
			}

		if(album_type == 6)
			{
			type_of_album = 6;
			max_page_exp = "\\?page=\\d*";
			encoding = "utf-8";
			album_dir_exp = "::\\s<a\\sclass=\\x22photoframelink\\x22\\shref=[^\\>]*>[^!]*";
			album_name_exp = "::\\s<a\\sclass=\\x22photoframelink\\x22\\shref=[^\\>]*>[^!]*";
			photo_link_exp = "src=\\x22http://www\\.fotogb\\.com/albums/\\w*/\\w*/\\w*/[^.]*\\.thumb\\.[^\\x22]*";
			title_exp = "<title>.*\\n.*\\n[^<]*";
			}
		}

	/// <summary>
	/// Scans the URL in parenturlbox1 as a new top-level row: page 1 first, then pages 2 to N after
	/// a random delay each, with counts added across pages. The row's columns are directory, title
	/// path, size, sub-album count, no-photos flag, pages, temp folder, URL and "--".
	/// </summary>
	public void get_album_link()
		{
		//總頁面
		int total_page = 1;
		int folder_num;
		string title = "";
		string album_directory = "";

		total_album_num = 0;
		total_photo_num = 0;
		total_directory_num = 0;

		//get pbase all pic
		string url = parenturlbox1.Text;
		// Type 2 requests all photos on one page, so it keeps total_page at 1 and never pages.
		if(type_of_album == 2)
			url += "/&page=all";

		Random RandomNum = new Random();
		folder_num = RandomNum.Next(1, 100000000);
		html_counter = 1;
		// Next's upper bound is exclusive, so numbers run from 1 to 99,999,999; the loop repeats
		// until it finds a folder that does not exist yet.
		while(Directory.Exists(html_path + "\\" + folder_num))
			folder_num = RandomNum.Next(1, 100000000);

		get_html_file(url, folder_num);

		if(type_of_album == 1 || type_of_album == 3 || type_of_album == 4 || type_of_album == 5 || type_of_album == 6)
			total_page = detect_max_page();

		parentbox2.Text += total_page + "\n";
		parentbox3.Text = "";

		// Names are parsed before directories, because the directory regex runs only once at least
		// one name has been counted on this or an earlier page.
		get_album_name();
		total_photo_num = get_no_of_photo();
		if(total_album_num > 0)
			get_album_directory();

		if(type_of_album == 1 || type_of_album == 3 || type_of_album == 4 || type_of_album == 5 || type_of_album == 6)
			{
			if(total_page > 1)
				{
				for(int i = 2; i <= total_page; i++)
					{
					// Waits 1500 to 2999 ms; Thread.Sleep blocks the calling thread for that time.
					int wait = RandomNumber();
					parentpanel2.Text = "Album Wait : " + wait + " [" + i + "/" + total_page + " pages]";
					Thread.Sleep(wait);
					if(type_of_album == 4)
						get_html_file(parenturlbox1.Text + "/?g2_page=" + i, folder_num);
					else
						get_html_file(parenturlbox1.Text + "?page=" + i, folder_num);
					get_album_name();
					if(total_album_num > 0)
						get_album_directory();
					total_photo_num += get_no_of_photo();
					}
				}
			}

		// parentbox1 now holds the last page fetched, so the title is read from that page.
		title = get_title();

		if(type_of_album == 1)
			album_directory = parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("fotop.net") + 9);
		else if(type_of_album == 2)
			album_directory = parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("pbase.com") + 9);
		else if(type_of_album == 3)
			album_directory = parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("avbuzz.com") + 10);
		else if(type_of_album == 4)
			album_directory = parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("ec-photo.com") + 12);
		else if(type_of_album == 5)
			album_directory = parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("patpatgallery.com") + 17);
		else if(type_of_album == 6)
			album_directory = parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("fotogb.com") + 10);

		int album_size = 0;

		// Passing true keeps slashes, so the directory path stays whole.
		album_row = parentlist1.Items.Add(correct_special_char(album_directory,true));
		album_row.SubItems.Add(title);

		album_size = total_album_num + total_photo_num;
		album_row.SubItems.Add(album_size + "");

		album_row.SubItems.Add(total_album_num + "");
		// "Yes" in column 4 means no photos were matched on any page; autoselect checks only rows
		// that have photos.
		if(total_photo_num == 0)
			album_row.SubItems.Add("Yes");
		else
			album_row.SubItems.Add("No");

		album_row.SubItems.Add(total_page + "");
		album_row.SubItems.Add(folder_num + "");
		if(total_photo_num != 0 && autoselect)
			album_row.Checked = true;
		album_row.SubItems.Add(parenturlbox1.Text);
		album_row.SubItems.Add("--");

		no_of_scanned++;
		parentlabel.Text = no_of_scanned + "";

		parentlist1.Visible = false;
		// Parent index 0, so build_list inserts the children from position 1 onward.
		build_list(total_album_num, title, 0);
		parentlist1.Visible = true;

		// build_list leaves column 6 empty on the new children, which is what makes rechecklist
		// scan them.
		rechecklist();
		}

	/// <summary>
	/// Keeps the largest page number among all page-link matches, starting from 1; links for pages
	/// 2, 5 and 3 give 5, and a page with no links gives 1.
	/// </summary>
	private int detect_max_page()
		{
		int max_page = 0;
		int total_page = 1;
		string item;

		//尋找最大頁面
		Regex max_page_regex = new Regex(max_page_exp);
		MatchCollection collection = max_page_regex.Matches(parentbox1.Text);
		foreach (Match match in collection)
			{
			item = match.ToString();
			if(type_of_album == 1)
				max_page = Convert.ToInt32(item.Substring(item.IndexOf(">") + 1));
			else
				max_page = Convert.ToInt32(item.Substring(item.IndexOf("=") + 1));
			if (max_page > total_page)
				total_page = max_page;
			}
		return total_page;
		}

	/// <summary>
	/// Any exception from GetResponse reaches the caller. The Set-Cookie line replaces parentbox2's
	/// text, and the callers then append to it.
	/// </summary>
	private void get_html_file(string url, int folder_num)
		{
		HttpWebRequest http_web_request;
		HttpWebResponse http_web_response;
		StreamReader stream_reader;

		http_web_request  = (HttpWebRequest)WebRequest.Create(url);
		http_web_request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
		http_web_request.ContentType = "Text/HTML";
		http_web_request.Headers.Add("Accept-Language: zh-tw");

		http_web_response = (HttpWebResponse)http_web_request.GetResponse();        
		stream_reader = new StreamReader(http_web_response.GetResponseStream(), System.Text.Encoding.GetEncoding(encoding));

		string html = stream_reader.ReadToEnd();
		stream_reader.Close();
		parentbox1.Text = html;

		parentbox2.Text = http_web_response.Headers["Set-Cookie"] + "\n";

		//建立暫存目錄
		string tempdir = html_path + "\\" + folder_num;
		if (!Directory.Exists(tempdir))
			Directory.CreateDirectory(tempdir);
		//將網頁檔寫到暫存目錄裡
		string tempfile = tempdir + "\\" + html_counter + ".htm";
		StreamWriter htmlfile = File.CreateText(tempfile);
		htmlfile.Write(html);
		htmlfile.Flush();
		htmlfile.Close();

		html_counter++;
		}

	/// <summary>
	/// Cuts a path from each match and stores it at total_directory_num. For types 2 to 6 the path
	/// starts just after ".com", and each type has its own end marker.
	/// </summary>
	private void get_album_directory()
		{
		string item;

		Regex directory_regex;
		directory_regex = new Regex(album_dir_exp, RegexOptions.IgnoreCase);
		MatchCollection collection;
		collection = directory_regex.Matches(parentbox1.Text);
		foreach (Match match in collection)
			{
			item = match.ToString();
			if(type_of_album == 1)
				album_directory[total_directory_num] = item.Substring(item.IndexOf('=') + 2, ((item.IndexOf('>') - 5) - item.IndexOf('=') + 2));
			else if(type_of_album == 2)
				{
				if(item.IndexOf("class") != -1)
					album_directory[total_directory_num] = item.Substring(item.IndexOf(".com") + 4, ((item.IndexOf("class") - 2) - item.IndexOf(".com") - 4));
				else
					album_directory[total_directory_num] = item.Substring(item.IndexOf(".com") + 4, ((item.Length - 2) - item.IndexOf(".com") - 4));
				}
			else if(type_of_album == 3)
				album_directory[total_directory_num] = item.Substring(item.IndexOf(".com") + 4, item.LastIndexOf("\"") - item.IndexOf(".com") - 4);
			else if(type_of_album == 4)
				album_directory[total_directory_num] = item.Substring(item.IndexOf(".com") + 4, item.IndexOf("/?g2_GALLERYSID") - item.IndexOf(".com") - 4);
			else if(type_of_album == 5)
				album_directory[total_directory_num] = item.Substring(item.IndexOf(".com") + 4);
			else if(type_of_album == 6)
				album_directory[total_directory_num] = item.Substring(item.IndexOf(".com") + 4, item.IndexOf("\">") - item.IndexOf(".com") - 4);
			
			parentbox3.Text += album_directory[total_directory_num] + "\n";
			total_directory_num++;
			}
		parentbox2.Text += "directory counter: " + total_directory_num + "\n";
		}

	/// <summary>
	/// Extracts each sub-album's display name, decodes numeric references, cleans the name and
	/// stores it at total_album_num; a blank result becomes "no name" plus a counter.
	/// </summary>
	private void get_album_name()
		{
		string item;
		string item2;

		Regex name_regex;
		name_regex = new Regex(album_name_exp);
		MatchCollection collection;
		collection = name_regex.Matches(parentbox1.Text);

		foreach (Match match in collection)
			{
			item = match.ToString();
			if(type_of_album == 1)
				item = item.Substring(item.IndexOf("Album:") + 7);
			else if(type_of_album == 2)
				item = item.Substring(item.IndexOf("<b>") + 3, item.IndexOf("</b>") - item.IndexOf("<b>") - 3);
			else if(type_of_album == 3)
				item = item.Substring(item.LastIndexOf("\">") + 2);
			else if(type_of_album == 4)
				item = item.Substring(item.LastIndexOf("\""));
			else if(type_of_album == 5)
				item = item.Substring(item.LastIndexOf(">") + 1);
			else if(type_of_album == 6)
				item = item.Substring(item.IndexOf("\">") + 2, item.IndexOf("</a>") - item.IndexOf("\">") - 2);

			// Turns five-digit character references into the character they name. For example,
			// "&#20013;" becomes (char)20013.
			Regex code_regex = new Regex("\\&\\#\\d{5}\\;");
			MatchCollection collection2 = code_regex.Matches(item);
			foreach (Match match2 in collection2)
				{
				item2 = match2.ToString();
				UInt32 code = Convert.ToUInt32(item2.Substring(2, 5));
				item = item.Replace(item2, "" + (char)code);
				}

			// Passing false also turns slashes into spaces, so a name stays one folder level when
			// build_list joins it into a path.
			item = correct_special_char(item,false);

			if(item.Trim().Length == 0)
				{
				album_name[total_album_num] = "no name" + untitle_value;
				untitle_value++;
				}
			else
				album_name[total_album_num] = item.Trim();
			parentbox3.Text += album_name[total_album_num] + "\n";
			total_album_num++;
			}
		parentbox2.Text += "album name counter: " + total_album_num + "\n";
		}

	/// <summary>
	/// Counts thumbnail matches on the current page only; callers add up the counts over the pages.
	/// </summary>
	private int get_no_of_photo()
		{
		Regex photo_regex;
		photo_regex = new Regex(photo_link_exp);
		MatchCollection collection;
		collection = photo_regex.Matches(parentbox1.Text);
		return collection.Count;
		}

	/// <summary>
	/// Inserts one child row per sub-album, each directly below the one before it: child i goes to
	/// parent_index+i+1. Column 1 joins the parent's path and the name, so "\Trip" and "Day1" give
	/// "\Trip\Day1". add_download_rows later uses this as the save folder.
	/// </summary>
	private void build_list(int total_album_num, string parent_album_name, int parent_index)
		{
		//依album數安排
		string item;
		for(int i = 0; i < total_album_num; i++)
			{
			item = album_directory[i];
			album_row = parentlist1.Items.Insert(parent_index+i+1,item);
			album_row.SubItems.Add(parent_album_name + "\\" + album_name[i]);
			// Columns 2 to 6 are left empty; an empty column 6 marks the row as not yet scanned.
			album_row.SubItems.Add("");
			album_row.SubItems.Add("");
			album_row.SubItems.Add("");
			album_row.SubItems.Add("");
			album_row.SubItems.Add("");
			// Column 7 is the absolute URL: the site root plus the directory path taken from the
			// match.
			if(type_of_album == 1)
				album_row.SubItems.Add("http://www.fotop.net" + album_directory[i]);
			else if(type_of_album == 2)
				album_row.SubItems.Add("http://www.pbase.com" + album_directory[i]);
			else if(type_of_album == 3)
				album_row.SubItems.Add("http://www.avbuzz.com" + album_directory[i]);
			else if(type_of_album == 4)
				album_row.SubItems.Add("http://ec-photo.com" + album_directory[i]);
			else if(type_of_album == 5)
				album_row.SubItems.Add("http://www.patpatgallery.com" + album_directory[i]);
			else if(type_of_album == 6)
				album_row.SubItems.Add("http://www.fotogb.com" + album_directory[i]);
			album_row.SubItems.Add("--");
			}
		}

	private int RandomNumber()
		{
		Random RandomNum = new Random();
		// A new Random on each call; Next(1500, 3000) returns 1500 to 2999 milliseconds.
		return RandomNum.Next(1500, 3000);
		}

	/// <summary>
	/// Works in passes until a pass adds no rows. Each pass covers the rows between the previous
	/// count and the count at its start. scan_album inserts children directly below the scanned row
	/// and pushes later rows down, and the column 6 check skips any scanned row that is met again.
	/// </summary>
	public void rechecklist()
		{
		int ite_index = 0;
		int last_index = parentlist1.Items.Count;
		while(last_index != ite_index)
			{
			list1_current_position = ite_index;

			for(;list1_current_position < last_index; list1_current_position++)
				{
				if(parentlist1.Items[list1_current_position].SubItems[6].Text.Trim().Length == 0)
					scan_album(list1_current_position);
				}
			ite_index = last_index;
			last_index = parentlist1.Items.Count;
			}
		}

	/// <summary>
	/// Moves rechecklist's position back by one, so that after the loop's increment the same index
	/// is checked again.
	/// </summary>
	public void set_list1_current_position()
		{
		list1_current_position--;
		}

	/// <summary>
	/// Scans each selected row even if it has been scanned before; the rows a scan inserts are not
	/// selected, so the loop passes over them.
	/// </summary>
	public void scan_list_index()
		{
		for(int i = 0; i < parentlist1.Items.Count; i++)
			{
			if(parentlist1.Items[i].Selected)
				{
				scan_album(i);
				}
			}
		}

	/// <summary>
	/// Puts the photos of every checked row on the download list. Each link is the match's text
	/// from its last "http", cut before the first quote or "?", without ".thumb".
	/// </summary>
	public void build_download_list(ListView list3, string download_path)
		{
		// Passes this instance's folder path and photo regex to the static routine, with
		// get_photo_link as the link builder.
		add_download_rows(parentlist1, html_path, photo_link_exp, list3, download_path, get_photo_link);
		}

	private string get_photo_link(string match, string album_url)
		{
		string link = match.Substring(match.LastIndexOf("http")).Split('"', '?')[0];
		return link.Replace(".thumb", "");
		}

	/// <summary>
	/// Reads the pages that the scan of each checked row saved in its temp folder (column 6), and
	/// adds a download row for every match of photo_link_exp, whose link photo_link makes from the
	/// match and the row's URL: the album's directory, the file name (the link's last part without
	/// ".html", with ".jpg" when it has no extension), the save folder joined with the album's
	/// title path, an empty progress and the link.
	/// </summary>
	internal static void add_download_rows(ListView list1, string html_path, string photo_link_exp, ListView list3, string download_path, Func<string, string, string> photo_link)
		{
		Regex photo_regex = new Regex(photo_link_exp);
		foreach(ListViewItem row in list1.Items)
			{
			if(!row.Checked)
				continue;
			string folder = html_path + "\\" + row.SubItems[6].Text;
			// Stops at the first missing page file, which matches get_html_file's numbering from
			// 1.
			for(int page = 1; File.Exists(folder + "\\" + page + ".htm"); page++)
				{
				foreach(Match match in photo_regex.Matches(File.ReadAllText(folder + "\\" + page + ".htm")))
					{
					string link = photo_link(match.ToString(), row.SubItems[7].Text);
					// A link ending in "/photo.jpg.html" gives "photo.jpg".
					string file_name = link.Substring(link.LastIndexOf("/") + 1).Replace(".html", "");
					// A link ending in "/image/123" gives "123", which becomes "123.jpg".
					if(file_name.IndexOf(".") == -1)
						file_name += ".jpg";
					ListViewItem item = list3.Items.Add(row.Text);
					item.SubItems.Add(file_name);
					// Column 1 begins with a backslash, so it is appended straight to
					// download_path.
					item.SubItems.Add(download_path + row.SubItems[1].Text);
					item.SubItems.Add("");
					item.SubItems.Add(link);
					}
				}
			}
		}

	/// <summary>
	/// Rescans an existing row from its column 7 URL. It updates that row's columns 2 to 6 in
	/// place, inserts the row's sub-albums below it, and keeps its title path unchanged. It ends
	/// with a random wait so that back-to-back scans are spaced apart.
	/// </summary>
	private void scan_album(int position)
		{
		//總頁面
		int total_page = 1;
		int folder_num;

		// New arrays, so build_list sees only this album's sub-albums.
		album_link = new string[1000];
		album_directory = new string[1000];
		album_name = new string[1000];
		total_album_num = 0;
		total_photo_num = 0;
		total_directory_num = 0;

		//get pbase all pic
		Random RandomNum = new Random();
		folder_num = RandomNum.Next(1, 100000000);
		html_counter = 1;
		while(Directory.Exists(html_path + "\\" + folder_num))
			folder_num = RandomNum.Next(1, 100000000);

		string url = parentlist1.Items[position].SubItems[7].Text;
		if(type_of_album == 1 || type_of_album == 3 || type_of_album == 4 || type_of_album == 5 || type_of_album == 6)
			{
			get_html_file(url, folder_num);
			total_page = detect_max_page();
			}
		else if(type_of_album == 2)
			get_html_file(url + "/&page=all", folder_num);

		get_album_name();
		total_photo_num = get_no_of_photo();
		if(total_album_num > 0)
			get_album_directory();

		if(type_of_album == 1 || type_of_album == 3 || type_of_album == 4 || type_of_album == 5 || type_of_album == 6)
			{
			if(total_page > 1)
				{
				for(int i = 2; i <= total_page; i++)
					{
					int wait = RandomNumber();
					parentpanel2.Text = "Album Wait : " + wait + " [" + i + "/" + total_page + " pages]";
					Thread.Sleep(wait);
					if(type_of_album == 4)
						get_html_file(parentlist1.Items[position].SubItems[7].Text + "/?g2_page=" + i, folder_num);
					else
						get_html_file(parentlist1.Items[position].SubItems[7].Text + "?page=" + i, folder_num);
					get_album_name();
					if(total_album_num > 0)
						get_album_directory();
					total_photo_num += get_no_of_photo();
					}
				}
			}

		int album_size = 0;
		album_size = total_album_num + total_photo_num;
		parentlist1.Items[position].SubItems[2].Text = album_size + "";

		parentlist1.Items[position].SubItems[3].Text = total_album_num + "";
		parentlist1.Items[position].SubItems[5].Text = total_page + "";
		// Filling column 6 marks the row as scanned for rechecklist, and add_download_rows reads
		// its saved pages from this folder.
		parentlist1.Items[position].SubItems[6].Text = folder_num + "";
		if(total_photo_num == 0)
			parentlist1.Items[position].SubItems[4].Text = "Yes";
		else
			{
			parentlist1.Items[position].SubItems[4].Text = "No";
			if(autoselect)
				parentlist1.Items[position].Checked = true;
			}

		no_of_scanned++;
		parentlabel.Text = no_of_scanned + "";

		build_list(total_album_num, parentlist1.Items[position].SubItems[1].Text, position);

		int wait2 = RandomNumber();
		parentpanel2.Text = "Album Wait : " + wait2;
		Thread.Sleep(wait2);
		}

	/// <summary>
	/// Turns characters that Windows does not allow in file names into spaces. With false it also
	/// turns slashes into spaces, for single names; with true it keeps them, so paths survive.
	/// </summary>
	private string correct_special_char(string replace_string, bool type)
		{
		//由於有部分attribute是檔名，如日期類，將會此步會影響日期的正確性。因此除非是目錄部分。
		if(type == false)
			{
			replace_string = replace_string.Replace("\\", " ");
			replace_string = replace_string.Replace("/", " ");
			}

		replace_string = replace_string.Replace(":", " ");
		replace_string = replace_string.Replace("*", " ");
		replace_string = replace_string.Replace("?", " ");
		replace_string = replace_string.Replace("\"", " ");
		replace_string = replace_string.Replace("<", " ");
		replace_string = replace_string.Replace(">", " ");
		replace_string = replace_string.Replace("|", " ");
		replace_string = replace_string.Replace("&nbsp;", " ");
		replace_string = replace_string.Replace("&quot;", "--");
		replace_string = replace_string.Replace("&gt;", "");
		// "&amp;" is replaced before the numeric pass, so "&amp;#65;" becomes "&#65;" and then
		// "A".
		replace_string = replace_string.Replace("&amp;", "&");

		string item;
		// Matches references of any length, unlike the five-digit decode in get_album_name. Each
		// character is then made safe in the same way.
		Regex code_regex = new Regex("\\&\\#\\d*\\;");
		MatchCollection collection2 = code_regex.Matches(replace_string);
		foreach (Match match2 in collection2)
			{
			item = match2.ToString();
			UInt32 code = Convert.ToUInt32(item.Substring(2,item.IndexOf(";") - 2));
			// Each decoded character goes through the same cleaning, so "&#47;" gives "/", which
			// becomes a space when type is false. Codes from 0x10000 to 0x10FFFF become surrogate
			// pairs.
			replace_string = replace_string.Replace(item, correct_special_char(code > 0xFFFF && code <= 0x10FFFF ? char.ConvertFromUtf32((int)code) : "" + (char)code, type));
			}

		return replace_string;
		}

	/// <summary>
	/// Each match overwrites html_title, so the last match wins. The result is formatted per type
	/// as a backslash-led folder name.
	/// </summary>
	private string get_title()
		{
		string html_title = "";
		Regex title_regex;
		title_regex = new Regex(title_exp, RegexOptions.IgnoreCase);
		MatchCollection collection;
		collection = title_regex.Matches(parentbox1.Text);
		foreach (Match match in collection)
			{
			html_title = match.ToString();
			if(type_of_album == 1)
				{
				int dash_index = html_title.IndexOf("--");
				if(dash_index == -1)
					html_title = html_title.Substring(7, (html_title.Length - 7 - 1));
				else
					html_title = html_title.Substring(7, dash_index - 7 - 1);

				html_title = correct_special_char(html_title, false);

				if(html_title.Trim().Length == 0)
					{
					html_title = "\\no name" + untitle_value;
					untitle_value++;
					}
				else
					html_title = "\\" + html_title.Trim();
				}
			else if(type_of_album == 2)
				{
				// Takes the text between "<title>" and "Photo Galler".
				html_title = html_title.Substring(html_title.IndexOf("<title>") + 7, html_title.IndexOf("Photo Galler") - html_title.IndexOf("<title>") - 7);
				html_title = "\\" + html_title.Trim();
				}
			else if(type_of_album == 3)
				{
				html_title = html_title.Substring(html_title.IndexOf("<title>") + 7, ((html_title.IndexOf("</title>") - html_title.IndexOf("<title>") - 7)));
				html_title = "\\" + html_title.Trim();
				}
			else if(type_of_album == 4)
				{
				html_title = html_title.Substring(html_title.IndexOf("<title>") + 7, ((html_title.IndexOf("</title>") - html_title.IndexOf("<title>") - 7)));
				html_title = "\\" + html_title.Trim();
				}
			else if(type_of_album == 5)
				{
				html_title = html_title.Substring(html_title.IndexOf("::") + 2);
				html_title = "\\" + html_title.Trim();
				}
			else if(type_of_album == 6)
				{
				html_title = html_title.Substring(html_title.IndexOf(">") + 1);
				html_title = "\\" + html_title.Trim();
				}

			parentbox3.Text += "Title: " + html_title + "\n";
			}

		// No match, or a title that is only a backslash, falls back to "\no name".
		if(html_title.Trim().Length == 0 || html_title.Trim() == "\\")
			html_title = "\\no name";

		// true keeps the leading backslash, so the title stays a path part.
		return correct_special_char(html_title, true).Trim();
		}
	}
}
