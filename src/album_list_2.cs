/*
 * Scans online photo-album pages for eleven configured album types into a ListView. The
 * constructor picks, per type, the page encoding and the regular expressions that find page
 * counts, sub-album ids and names, photo thumbnails and titles. get_album_link fetches the URL in
 * the text box, pages through it with a 1.5 to 3 second pause before each extra page, and adds one
 * row for the album plus one unscanned row per sub-album. rechecklist then scans unscanned rows,
 * which can add more rows, until no new ones appear. Every fetch goes through get_html_file, which
 * overwrites the first rich text box with the page HTML and saves a numbered copy under a random
 * folder. Every parser reads that box, so each parse must follow the fetch of the page it belongs
 * to; build_download_list hands checked rows to a helper together with get_photo_link.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Fotonetgrab
{
    public class album_list_2
    {
		//--------------------------------
		private TextBox parenturlbox1; 
		/// <summary>
		/// The list both shows and stores scan state: each row's columns hold the folder path,
		/// album name, counts, page count, save-folder number and URL, and later methods read them
		/// back by index.
		/// </summary>
		private ListView parentlist1; 
        /// <summary>
        /// Shared page buffer: get_html_file writes each fetched page here, and detect_max_page,
        /// get_album_name, get_album_directory, get_no_of_photo and get_title parse whatever it
        /// holds at the moment they run.
        /// </summary>
        private RichTextBox parentbox1;
        /// <summary>
        /// Log box: get_html_file replaces its text with the response's Set-Cookie header on each
        /// fetch, and the parsers append their counters after it.
        /// </summary>
        private RichTextBox parentbox2;
        /// <summary>
        /// Receives the extracted album names and directory ids, one per line; get_album_link
        /// clears it before listing the first page.
        /// </summary>
        private RichTextBox parentbox3;
        /// <summary>
        /// Status panel that shows the pause length and page progress before each delayed fetch.
        /// </summary>
        private StatusBarPanel parentpanel2;		
		/// <summary>
		/// Shows no_of_scanned, the running count of rows filled in.
		/// </summary>
		private Label parentlabel;
		private Label scanlabel;
		//--------------------------------
		private string[] album_link = new string[1000];
		/// <summary>
		/// Sub-album ids in page order, with total_directory_num as the next free slot; the 1000
		/// slots bound how many sub-albums one scan can record.
		/// </summary>
		private string[] album_directory = new string[1000];
		/// <summary>
		/// Sub-album names in page order, indexed by total_album_num; build_list pairs the i-th
		/// name with album_directory[i].
		/// </summary>
		private string[] album_name = new string[1000];

		/// <summary>
		/// Root folder under which each scan gets a numbered subfolder for its saved pages.
		/// </summary>
		private string html_path;
		/// <summary>
		/// Number of names found by get_album_name, summed over all pages of the current scan; any
		/// value above zero marks the page as a parent album.
		/// </summary>
		private int total_album_num; 
		private int total_directory_num; 
		private int total_photo_num; 
		/// <summary>
		/// Number of the next saved page inside the current scan folder; it is reset to 1 per scan,
		/// so files run 1.htm, 2.htm and so on.
		/// </summary>
		private int html_counter=1;

		/// <summary>
		/// Counts rows filled in by get_album_link and scan_album over the object's life; later
		/// scans add to it and never reset it.
		/// </summary>
		private int no_of_scanned;
		/// <summary>
		/// Set by get_base_account_name for types 1, 10 and 11 and read by build_list to build
		/// those types' sub-album URLs, so it must be set before build_list runs.
		/// </summary>
		private string account_name;
		//-------------------------
		private string max_page_exp;
		/// <summary>
		/// Text encoding used to decode every response, chosen per type in the constructor.
		/// </summary>
		private string encoding;
		private string album_dir_exp;
		private string album_name_exp;		
		private string photo_link_exp;
		private string album_level_title;
		private string photo_level_title;
		/// <summary>
		/// Selects every per-type branch in this class; it stays 0 for an album_type outside 1 to
		/// 11, in which case no pattern is set.
		/// </summary>
		private int type_of_album;
        /// <summary>
        /// Category id taken from a type-6 page link by detect_max_page and used by get_album_link
        /// to page through a parent listing.
        /// </summary>
        private int pixnet_id;
		//-------------------------
		private int list1_current_position;
		//–---------------------------
		private bool autoselect=false;
		//–---------------------------
		ListViewItem album_row = new ListViewItem();
        //-------------------------------------------------------------
        public album_list_2(TextBox url_text1, ListView list1, RichTextBox box1, RichTextBox box2, RichTextBox box3, string path, StatusBarPanel panel, Label labela, int album_type, Label labelb, bool auto)
		{
			// Stores the controls this class reads and writes; results are passed on through these
			// controls rather than through return values.
			parenturlbox1=url_text1; 
			parentlist1=list1;
            parentbox1 = box1;
            parentbox2 = box2;
            parentbox3 = box3;
            parentpanel2 = panel;
			parentlabel=labela;
			scanlabel=labelb;
			//----
			autoselect=auto;
			//---
		    html_path=path;
			//----------------
			html_counter=1;
			no_of_scanned=0;
			// Starts the scanned-count display at 0.
			parentlabel.Text=no_of_scanned+"";
			//----------------------
			if(album_type==1)
			{//wretch
			    type_of_album=1;
				// Each type sets the same kinds of patterns: max_page_exp finds page-number links,
				// album_dir_exp and album_name_exp find sub-album ids and names, photo_link_exp
				// finds thumbnails, and the two title patterns serve parent and single albums. The
				// later methods slice each match at fixed markers chosen for that type.
				max_page_exp="\\&page=\\d{1,2}";
				encoding="UTF-8";
				album_dir_exp="<a\\shref=\\W{1}\\./album\\.php\\?id=\\w*&amp;book=\\d{1,3}\\W{1}>[^<].*</a>";
				album_name_exp="<a\\shref=\\W{1}\\./album\\.php\\?id=\\w*&amp;book=\\d{1,3}\\W{1}>[^<].*</a>";
				photo_link_exp="http://pic\\d*\\.pic\\.wretch\\.cc/photos/.*/thumbs/t\\d*\\.\\w{3,4}";
				album_level_title="<title>.*";
				photo_level_title="&gt;.*";
			}//-----
			else if(album_type==2)
			{//pchome
			    type_of_album=2;
				max_page_exp="a\\shref=\\W{1}[^\\s]*\\*\\d{1,2}";
				encoding="big5";
				album_dir_exp="<a\\shref=\\W{1}/\\w*/\\w*/\\W{1}>.*</a></b>";
				album_name_exp="<a\\shref=\\W{1}/\\w*/\\w*/\\W{1}>.*</a></b>";
				photo_link_exp="<img\\ssrc=\\x22/[^\\s]*s\\.\\w{3,4}\\x22\\sonError";
				album_level_title="<title>.*</title>";				
				photo_level_title="<title>.*</title>";
			}//-----
			else if(album_type==3)
			{//yahoo
			    type_of_album=3;
				// Type 3 sets no page pattern; every caller skips detect_max_page for this type,
				// and a single album is fetched whole with "&p=all" instead.
				encoding="big5";
				album_dir_exp="<a\\shref=\\W{1}album_list\\.php\\?bk=.*><img\\ssrc=\\W{1}http://pimg2\\.youthwant\\.com\\.tw/Photo_area/photos_small/[^\\s]*\\sborder=";
				album_name_exp="<a\\shref=\\W{1}album_list\\.php\\?bk=.*><img\\ssrc=\\W{1}http://pimg2\\.youthwant\\.com\\.tw/Photo_area/photos_small/[^\\s]*\\sborder=";
				photo_link_exp="<a\\shref=\\W{1}pic_detail\\.php\\?bk=.*><img\\ssrc=\\W{1}http://pimg2\\.youthwant\\.com\\.tw/Photo_area/photos_small/[^\\s]*\\sborder=";
				album_level_title="<span\\sclass=\\W{1}user_title\\W{1}>.*OnMouseOut=\\W{1}window\\.status=.*>.*</a>";
				photo_level_title="<title>.*</title>";
			}//-----
			else if(album_type==4)
			{//優網
			    type_of_album=4;
				max_page_exp="&page=\\d{1,2}&limit=\\d{1,2}";
				encoding="UTF-8";
				album_dir_exp="<a\\shref=\\W{1}/\\w*&folder=\\d*\\W{1}\\s/><img\\ssrc=";
				album_name_exp="<div\\sclass=\\W{1}albumTitle\\W{1}>.*</div>";
				photo_link_exp="<a\\shref=\\W{1}show\\.php\\?a=\\w*&f=\\d*&i=\\d*&p=\\d*\\W{1}><img\\ssrc=\\W{1}http://pics\\d*\\.webs-tv\\.net/\\d*/userfile/\\w*/\\w*/album/t_[^\\x22]*";
				album_level_title="<span\\sclass=\\W{1}usersAlbumTitle\\W{1}>.*</span>";
				photo_level_title="<div\\sclass=\\W{1}usersAlbumTitle\\W{1}>.*</div>";
			}//-----
			else if(album_type==5)
			{//Xuite
			    type_of_album=5;
				max_page_exp="page_total=\\d*";
				encoding="UTF-8";
				// Type 5 matches script calls rather than HTML tags: the number after
				// "MY_ALBUMS.insert(" is the directory id and the first quoted argument is the
				// name.
				album_dir_exp="MY_ALBUMS\\.insert\\(\\d*";
				album_name_exp="MY_ALBUMS\\.insert\\(\\w*,\\x27[^\\x27]*";
				photo_link_exp="MY_PHOTOS\\.insert\\(\\w*,\\x27[^\\x27]*\\x27,\\x27[^\\x27]*\\x27";
				album_level_title="view_name=\\x27[^\\x27]*";
				photo_level_title="MY_ALBUM\\.insert\\(\\w*,\\x27[^\\x27]*";
			}//-----
			else if(album_type==6)
			{//Pixnet
                type_of_album=6;
				max_page_exp="<a\\shref=\\x22\\w*\\.php\\?\\w*=\\d*&amp;page=\\d*";
				encoding="UTF-8";
				album_dir_exp="thumbnails\\.php\\?album=\\d{1,}\\x22\\sclass=\\x22albums\\x22";
				album_name_exp="\\t<b>.*</b>";
				photo_link_exp="http://[^\\.]*\\.[^\\.]*\\.pixnet\\.net/albums/userpics/[^\\x22]*";
				album_level_title="<title>PIXNET\\s網路相簿\\s-.*";
				photo_level_title="<title>PIXNET\\s網路相簿\\s-.*";
			}//-----
			else if(album_type==7)
			{//twbbs
                type_of_album=7;
				max_page_exp="\\&page=\\d*";
				encoding="UTF-8";
				album_dir_exp="<div\\sclass=\\x22album_name\\x22>[^<]*<a\\shref=\\x22album\\.php\\?id=[^\\x22]*\\x22>.*</a>";
				album_name_exp="<div\\sclass=\\x22album_name\\x22>[^<]*<a\\shref=\\x22album\\.php\\?id=[^\\x22]*\\x22>.*</a>";
				photo_link_exp="<img\\ssrc=\\x22db/\\w*/[^/]*/[^/]*/[^.]*\\.small\\.jpg";
				album_level_title="<div\\sid=\\x22BBSline\\x22>\\s<a\\shref=\\x22.*";
				photo_level_title="<div\\sid=\\x22BBSline\\x22>\\s<a\\shref=\\x22.*";
			}//-----
			else if(album_type==8)
			{//310mb				
                type_of_album=8;
				max_page_exp="\\?p=\\d*";
				encoding="UTF-8";
				album_dir_exp="<td><div\\salign=\\x22center\\x22><a\\shref=\\x22[^\\x22]*";
				album_name_exp="<td\\swidth=5\\svalign=top>\\s:\\s</td><td>.*</td></tr>";				
				photo_link_exp="<center><a\\shref=[^\\?]*";
				album_level_title="<title>.*";
				photo_level_title="<title>\\w*@310mb.com\\sAlbum:.*";
			}//-----
			else if(album_type==9)
			{//myemage
                type_of_album=9;
				max_page_exp="RequestPage=\\d*";
				encoding="UTF-8";
				album_dir_exp="<td>.*\\n[^<]*<a\\shref=\\x22[^\\x22]\\x22\\s*onClick=\\x22gotoAlbum\\(\\x27\\d*";
				album_name_exp="<font\\ssize=\\x22\\d*\\x22\\scolor=\\x22\\x23\\d*\\x22\\s>.*\\n.*";
				photo_link_exp="src=\\x22http://ap\\.myemage\\.com/reduce/reDraw\\.aspx\\?Path=[^\\x22]*";
				album_level_title="<span\\sid=\\x22SearchWord\\x22\\sstyle=\\x22color\\:Yellow;font-size\\:\\d*pt;\\x22>.*";
				photo_level_title="<title>.*";
			}//-----
			else if(album_type==10)
			{//kgbbs
			    type_of_album=10;
				max_page_exp="\\&page=\\d*";
				encoding="UTF-8";
				album_dir_exp="<a\\shref=\\x22\\./album\\.php\\?userid=[^&]*\\&folder=[^\\x22]*\\x22><b><font\\sclass=[^\\n]*";
				album_name_exp="<a\\shref=\\x22\\./album\\.php\\?userid=[^&]*\\&folder=[^\\x22]*\\x22><b><font\\sclass=[^\\n]*";
				photo_link_exp="<a\\shref=\\x22show\\.php\\?[^\\x22]*\\x22><img\\ssrc=\\x22[^.]*\\.\\w{3,4}\\x22\\sborder=\\x22\\d*\\x22>";
				album_level_title="<title>.*";
				photo_level_title="<span\\sclass=\\x22description\\x22>.*\\n.*\\n[^<]*";
			}//-----
			else if(album_type==11)
			{//dcview
			    type_of_album=11;
				max_page_exp="\\&page=\\d*";
				encoding="big5";
				album_dir_exp="<font\\sclass=navBf1><a\\shref=\\x27showalbumpic\\.asp\\?nickname=.*";
				album_name_exp="<font\\sclass=navBf1><a\\shref=\\x27showalbumpic\\.asp\\?nickname=.*";
				photo_link_exp="<img\\ssrc=\\x22http://img3\\.dcview\\.com/album/\\w*/[^\\x22]*";
  				album_level_title="<td\\sclass=navBb><b>.*";
				photo_level_title="<option\\svalue=\\x27\\d*\\x27\\s\\sselected>.*";
			}//-----
		}//end of constructor*********************************
		//------------------------------------------------------
		//------------------------------------------------------				
		public void get_album_link()
		{
		   // page_no stays 1 for type 3, so the paging loop below never runs for that type.
		   int page_no=1;
           int page_no2;		   
           int random_no;
           int wait_no;
		   string account_con;
           string path_exp="";
		   //----
		   total_album_num=0;
		   total_photo_num=0;
		   total_directory_num=0;
           //----
           Random ran=new Random();
           // Next(1, 100000000) yields 1 to 99999999; the number names the folder for this scan's
           // saved pages and ends up in column 6.
           random_no=ran.Next(1,100000000);
		   //----
           html_counter=1;
           string folder=html_path+"\\"+random_no;

		   // Repeats until the number names no existing folder, so saved pages of different scans
		   // never share a folder; the folder itself is created by the first get_html_file.
		   while(System.IO.Directory.Exists(folder))
		   {//隨機選取的資料夾編號已存在，重新選取
		      random_no=ran.Next(1,100000000);
		      folder=html_path+"\\"+random_no;			  
		   }//-----

		   if(type_of_album==3 && parenturlbox1.Text.IndexOf("?bk=")!=-1)
		   {//yahoo single album, full page
		       // Because type 3 skips page detection, this variant is what lets one fetch cover
		       // the whole album.
		       get_html_file(parenturlbox1.Text+"&p=all",random_no);		   		   
		   }
           else if(type_of_album==9 && parenturlbox1.Text.IndexOf("/v20/pretty")==-1)
           {//myemage
               // Everything after "myemage.com/" is taken as the account, and the box is rewritten
               // to the search URL, which is then fetched.
               account_con=parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("myemage.com/")+12);
               parenturlbox1.Text="http://www.myemage.com/v20/pretty/Pretty_search.aspx?AlbumSearch="+account_con+"&SearchField=Personal&Personal&Album_Class=&personal="+account_con;
               get_html_file(parenturlbox1.Text,random_no);
           }//-----
		   else
		   {//others
		       get_html_file(parenturlbox1.Text,random_no);
		   }//-----

		   // Each offset is the length of the host marker it follows, so path_exp is the rest of
		   // the URL after the host; for type 1 the marker is 16 characters long and everything
		   // after it is kept.
		   if(type_of_album==1)     {path_exp=parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("wretch.cc/album/")+16);}
		   else if(type_of_album==2){path_exp=parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("pchome.com.tw/")+14);}
           else if(type_of_album==3){path_exp=parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("youthwant.com.tw/")+17);}
           else if(type_of_album==4){path_exp=parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("blog.webs-tv.net/")+17);}
           else if(type_of_album==5){path_exp=parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("xuite.net/")+10);}
           else if(type_of_album==6){path_exp=parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("pixnet.net/")+11);}
           else if(type_of_album==7){path_exp=parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("twbbs.org/")+10);}
           else if(type_of_album==8){path_exp=parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("310mb.com/")+10);}
           else if(type_of_album==9){path_exp=parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("myemage.com/")+12);}
           else if(type_of_album==10){path_exp=parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("kgbbs.net/")+10);}
           else if(type_of_album==11){path_exp=parenturlbox1.Text.Substring(parenturlbox1.Text.IndexOf("dcview.com.tw/")+14);}

           // Turns the query form into a backslash path and, for types 1, 10 and 11, records
           // account_name, which build_list needs later.
           path_exp=get_base_account_name(path_exp);

		   if(type_of_album!=3)
		   {
		      // detect_max_page reads the page just fetched; its result bounds the paging loop and
		      // is also appended to the log.
		      page_no=detect_max_page();
		      parentbox2.Text+=page_no+"\n";
		   }
		   //----
		   parentbox3.Clear();
		   // Names are read before directories because their count decides which branch follows.
		   get_album_name();

           String album_title;

		   // A page with sub-album names is treated as a parent: its ids are collected and the
		   // album-level title pattern applies; otherwise its thumbnails are counted and the
		   // photo-level title applies.
		   if(total_album_num>0)
		   {//有子相簿,parent album
		      get_album_directory();
              album_title = get_title(true);
		   }
		   else
		   {//沒有子相簿,single album
		      total_photo_num=get_no_of_photo();
              album_title = get_title(false);
		   }//-----
           if (page_no > 1)
           {
		   // page_no is re-read on each iteration, so the bound can grow while the loop runs.
		   for(page_no2=2;page_no2<=page_no;page_no2++)
		   {
              // Pause of 1500 to 2999 ms before each extra page fetch, shown in the status panel.
              wait_no=RandomNumber();                      
			  parentpanel2.Text="Album Wait : "+wait_no+" ["+page_no2+"/"+page_no+" pages]";
              System.Threading.Thread.Sleep(wait_no);
			  //----get more album name and photo number---
			  if(type_of_album==1 || type_of_album==4 || type_of_album==7 || type_of_album==10 || type_of_album==11)
			  {
			     get_html_file(parenturlbox1.Text+"&page="+page_no2,random_no);		  

                 // For types 1, 4, 7, 10 and 11 each later page is checked for higher page links;
                 // for example, if page 10 links to page 15, the loop bound rises from 10 to 15.
                 int tmp_detect_max_page = detect_max_page();
                 if (tmp_detect_max_page > page_no) page_no = tmp_detect_max_page;			     
			  }
			  else if(type_of_album==2 || type_of_album==5)
			  {
                 // Types 2 and 5 address page n by appending "*" and n, for example "*3".
                 get_html_file(parenturlbox1.Text+"*"+page_no2,random_no);			     				 
			  }
              else if (type_of_album == 6)
              {//pixnet
                 // A parent type-6 listing is paged through the category URL using pixnet_id from
                 // detect_max_page; a single album appends "&page=".
                 if (total_album_num > 0)
                     get_html_file("http://www.pixnet.net/index.php?cat="+pixnet_id+"&page=" + page_no2, random_no);
                 else
                     get_html_file(parenturlbox1.Text + "&page=" + page_no2, random_no);
              }
              else if(type_of_album==8)
              {
                  get_html_file(parenturlbox1.Text+"?p="+page_no2,random_no);
              }
              else if (type_of_album == 9)
              {//myemage
                  string url_add;
                  url_add = parenturlbox1.Text;
                  
                  // For a search URL the page number is inserted right after "?", ahead of the
                  // search terms; otherwise "&RequestPage=n" is appended.
                  if(url_add.IndexOf("?AlbumSearch=")!=-1)
                     url_add = url_add.Replace("?AlbumSearch=", "?Album_Class=&RequestPage="+page_no2+"&AlbumSearch=");
                  else
                     url_add = url_add + "&RequestPage="+page_no2;

                  get_html_file(url_add, random_no);
              }
			  //----------
			  get_album_name();
			  // total_album_num is cumulative, so once any page showed sub-albums, every later
			  // page is parsed for directories rather than counted for photos.
			  if(total_album_num>0)//有子相簿
			     get_album_directory();//------------------------
			  else//沒有子相簿
			     total_photo_num=total_photo_num+get_no_of_photo();//-----
		   }//end of for get_more
           }//end of if max_page>1
		   //--------
		   int total_rec=0;
		   // Column layout, read back by index in scan_album and rechecklist: 0 folder path, 1
		   // name, 2 sub-albums plus photos, 3 sub-albums, 4 "Yes" when no photos were counted, 5
		   // page count, 6 folder number, 7 URL, 8 scan time. A filled column 6 marks the row as
		   // scanned.
		   album_row=parentlist1.Items.Add("\\"+correct_special_char(path_exp,true));//album dir		     

		   album_row.SubItems.Add("\\"+correct_special_char(album_title,false));//album name
		   total_rec=total_album_num+total_photo_num;
		   album_row.SubItems.Add(total_rec+"");//total album & photo	     		   
		   album_row.SubItems.Add(total_album_num+"");//number of sub-album
		   // In this method photos are counted only for a single album, so a parent row always
		   // gets "Yes" here.
		   if(total_photo_num==0)
		      album_row.SubItems.Add("Yes");//has sub-album or photo
		   else
		      album_row.SubItems.Add("No");//has sub-album or photo
		   album_row.SubItems.Add(page_no+"");//max page number		   
		   album_row.SubItems.Add(random_no+"");//folder name
		   album_row.SubItems.Add(parenturlbox1.Text);//url of the album
           album_row.SubItems.Add("--");//scan time
           // Only rows with photos can be pre-checked, and only when auto-selection was requested.
           if(total_photo_num!=0 && autoselect)
		      album_row.Checked=true;
		   else
		      album_row.Checked=false;
		   no_of_scanned++;
		   parentlabel.Text=no_of_scanned+"";

		   // The list is hidden while build_list appends one row per sub-album and shown again
		   // before rechecklist scans those rows.
		   parentlist1.Visible=false;
		   build_list(total_album_num,"\\"+album_title,"\\"+path_exp);
		   parentlist1.Visible=true;		     
		   // The new sub-album rows have an empty column 6, so rechecklist scans each of them and
		   // any rows they add in turn.
		   rechecklist();							                                                                
		}//end of get_album_link*******************************		
		//--------------------------------------------------------------
		private int detect_max_page()
		{
			// max_match starts at 1, so a page with no page links, or links only to page 1 or
			// lower, reports one page.
			int max=0,max_match=1;
			string max_page;
			Regex max_page_expr = new Regex(max_page_exp);
			MatchCollection max_page_matches = max_page_expr.Matches(parentbox1.Text);			
			foreach (Match match1 in max_page_matches)
			{//detect max page number
			    max_page=match1.ToString();
				// For type 1 the match begins with "&page=", six characters long, so "&page=12"
				// yields 12.
				if(type_of_album==1)      //wretch
				    max=Convert.ToInt32(max_page.Substring(6,max_page.Length-6));//-
				else if(type_of_album==2) //pchome
				    max=Convert.ToInt32(max_page.Substring(max_page.IndexOf("*")+1));//-
                else if(type_of_album==4) //優網
                    max=Convert.ToInt32(max_page.Substring(max_page.IndexOf("=")+1,max_page.IndexOf("&limit=")-max_page.IndexOf("=")-1));//-
				else if(type_of_album==5) //XUITE
                    max=Convert.ToInt32(max_page.Substring(max_page.IndexOf("=")+1));//-
                else if(type_of_album==6)
                { //pixnet
                   // The page number follows the last "="; a "?cat=" link also yields the category
                   // id, so "index.php?cat=5&amp;page=7" gives page 7 and pixnet_id 5.
                   max=Convert.ToInt32(max_page.Substring(max_page.LastIndexOf("=")+1));//-
                   if(max_page.IndexOf("?cat=")!=-1)
                       pixnet_id=Convert.ToInt32(max_page.Substring(max_page.IndexOf("?cat=")+5,max_page.IndexOf("&amp;")-max_page.IndexOf("?cat=")-5));
                }
                else if(type_of_album==7) //twbbs
				    max=Convert.ToInt32(max_page.Substring(max_page.IndexOf("=")+1));//-
                else if(type_of_album==8) //310mb
				    max=Convert.ToInt32(max_page.Substring(max_page.IndexOf("=")+1));//-
                else if(type_of_album==9) //myemage
				    max=Convert.ToInt32(max_page.Substring(max_page.IndexOf("=")+1));//-
                else if(type_of_album==10) //kgbbs
				    max=Convert.ToInt32(max_page.Substring(max_page.IndexOf("=")+1));//-
                else if(type_of_album==11) //dcview
				    max=Convert.ToInt32(max_page.Substring(max_page.IndexOf("=")+1));//-
										
				// Keeps the largest number seen; links to pages 2, 3 and 2 give 3.
				if(max>max_match)
				    max_match=max;
			}//--		 
			return max_match;			
		}//end of detect_max_page=======================
		//-------------------------------------
		private void get_html_file(String url, int folder_num)
		{
            //----
            string url_utf8;

            if (url.IndexOf("dcview") != -1)
            {
                // The dcview nickname sits between the first "=" and the next "&" ("&albumsn=" or
                // "&page="). It is re-encoded as big5 percent-escapes with spaces restored, because
                // the site reads the query as big5.
                url_utf8 = url.Substring(url.IndexOf("=") + 1);

                // Without an "&", everything after the first "=" is taken as the nickname.
                if (url_utf8.IndexOf("&") != -1)
                    url_utf8 = url_utf8.Substring(0, url_utf8.IndexOf("&"));

                url_utf8 = url_utf8.Replace("%20", " ");

                // Replace swaps every occurrence of the nickname text in the URL, not only the
                // query value.
                url = url.Replace(url_utf8, HttpUtility.UrlEncode(url_utf8, System.Text.Encoding.GetEncoding("big5")));
            }//-----

			//-----
            HttpWebRequest http_web_request = (HttpWebRequest)WebRequest.Create(url);
            // Each request sends a fixed browser user agent and a Traditional Chinese language
            // preference.
            http_web_request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
			http_web_request.ContentType = "Text/HTML";								
            http_web_request.Headers.Add("Accept-Language: zh-tw");
            //------
            if (url.IndexOf("dcview") != -1)
            {
                http_web_request.Referer = "http://www.dcview.com.tw/my";
            }//-------

            // GetResponse throws a WebException for a failed request or an error status; nothing
            // here catches it, so it ends the calling scan.
            HttpWebResponse http_web_response = (HttpWebResponse)http_web_request.GetResponse();			
			// Decodes with the type's configured encoding, whatever encoding the server reports.
			StreamReader stream_reader = new StreamReader(http_web_response.GetResponseStream(),System.Text.Encoding.GetEncoding(encoding));					   		
			string html_str=stream_reader.ReadToEnd();			
			stream_reader.Close();						
            // Overwrites the previous page, so every parse of a page must happen before the next
            // fetch.
            parentbox1.Text=html_str;			
            //------------
            parentbox2.Text=http_web_response.Headers["Set-Cookie"]+"\n";
            //-------------
			string folder=html_path+"\\"+folder_num;			
			// The folder is created on the first fetch of a scan; later fetches of the same scan
			// reuse it.
			if(!System.IO.Directory.Exists(folder))
                System.IO.Directory.CreateDirectory(folder);			
			// For example, html_path\4821\1.htm for the first page of a scan, then 2.htm for the
			// next.
			string file_name=folder+"\\"+html_counter+".htm";
            StreamWriter html_file = System.IO.File.CreateText(file_name);
            html_file.Write(html_str);			
            html_file.Flush();			
            html_file.Close();
			//------
			html_counter++;
		}//end of get_html_file******************************
		//------------------------------------------------
		private void get_album_directory()
		{
			string temp;
			// Appends to album_directory from total_directory_num, so repeated calls over several
			// pages build one list in page order.
			Regex album_dir_expr = new Regex(album_dir_exp);
			MatchCollection album_dir_matches = album_dir_expr.Matches(parentbox1.Text);		
			foreach (Match match1 in album_dir_matches)
			{//extract album link
			    temp=match1.ToString();

				// For type 1 the id lies between "book=" and the quote before ">"; in
				// '...&amp;book=12">' the computed length is 2, giving "12".
				if(type_of_album==1) //wretch
				    album_directory[total_directory_num]=temp.Substring(temp.IndexOf("book=")+5,temp.IndexOf('>')-5-temp.IndexOf("book=")-1);//-
				else if(type_of_album==2)//pchome
				{
				    // For type 2 the href value without its trailing '/"' is cut out and its last
				    // segment kept: href "/u/alb/" gives "alb".
				    temp=temp.Substring(temp.IndexOf("href=")+6,temp.IndexOf('>')-6-temp.IndexOf("href=")-2);
					album_directory[total_directory_num]=temp.Substring(temp.LastIndexOf("/")+1);//*
				}
                else if(type_of_album==3)//yahoo
                {
				    temp=temp.Substring(temp.IndexOf("bk=")+3,temp.IndexOf("OnmouseOver")-3-temp.IndexOf("bk=")-4);
					album_directory[total_directory_num]=temp;//-
                }
                else if(type_of_album==4) //優網
				    album_directory[total_directory_num]=temp.Substring(temp.IndexOf("/")+1,temp.LastIndexOf("/")-2-temp.IndexOf("/")-1);//-
                else if(type_of_album==5) //XUITE
				    album_directory[total_directory_num]=temp.Substring(temp.LastIndexOf("(")+1);//-
                else if(type_of_album==6) //pixnet
				    album_directory[total_directory_num]=temp.Substring(temp.IndexOf("=")+1,temp.IndexOf("\"")-temp.IndexOf("=")-1);//-
                else if(type_of_album==7) //twbbs
				    album_directory[total_directory_num]=temp.Substring(temp.IndexOf("album.php"),temp.LastIndexOf("\">")-temp.IndexOf("album.php"));//-
                else if(type_of_album==8) //310mb
				    album_directory[total_directory_num]=temp.Substring(temp.LastIndexOf("=")+3);//-
                else if(type_of_album==9) //myemage
				    album_directory[total_directory_num]=temp.Substring(temp.LastIndexOf("'")+1);//-
                else if(type_of_album==10) //kgbbs
				    album_directory[total_directory_num]=temp.Substring(temp.IndexOf("folder=")+7,temp.IndexOf("\">")-temp.IndexOf("folder=")-7);//-
                else if(type_of_album==11) //dcview
                    album_directory[total_directory_num]=temp.Substring(temp.IndexOf("albumsn=")+8,temp.IndexOf("'>")-temp.IndexOf("albumsn=")-8);//-
				
                // Each id is also listed in the third box.
                parentbox3.Text+=album_directory[total_directory_num]+"\n";
				total_directory_num++;
				
			}//end of album directory

            // The count logged here is the running total over all pages read so far in this scan.
            parentbox2.Text += "directory counter: " + total_directory_num + "\n";
        }//end of get_album_directory***************		
		//----------------------
		private void get_album_name()
		{
			string temp;
			string special_char;
			// Names are appended from total_album_num, the counter that indexes album_name, so
			// each page's names follow the previous page's.
			Regex album_name_expr = new Regex(album_name_exp);
			MatchCollection album_name_matches = album_name_expr.Matches(parentbox1.Text);		
			foreach (Match match1 in album_name_matches)
			{//extract album link
			    temp=match1.ToString();
				// For type 1 the name is the text after the first ">" minus the four-character
				// "</a>": '<a href=...>Trip</a>' gives "Trip". Type 4 likewise drops the
				// six-character "</div>", and type 5 skips the comma and quote after the id.
				if(type_of_album==1)//wretch
				    temp=temp.Substring(temp.IndexOf(">")+1,temp.Length-temp.IndexOf(">")-1-4);//-
                else if(type_of_album==2)//pchome						
                    temp=temp.Substring(temp.IndexOf(">")+1,temp.IndexOf("</a>")-temp.IndexOf(">")-1);//-
                else if(type_of_album==3)//yahoo
                    temp=temp.Substring(temp.IndexOf("→")+2,temp.IndexOf("return")-temp.IndexOf("→")-2-2);//-
                else if(type_of_album==4)//優網
                    temp=temp.Substring(temp.IndexOf(">")+1,temp.Length-temp.IndexOf(">")-1-6);//-               
                else if(type_of_album==5)//XUITE
                    temp=temp.Substring(temp.IndexOf(",")+2);//-
                else if(type_of_album==6)//pixnet
                    temp=temp.Substring(temp.IndexOf("<b>")+3,temp.IndexOf("</b>")-temp.IndexOf("<b>")-3);//-
                else if(type_of_album==7)//twbbs
                    temp=temp.Substring(temp.LastIndexOf("\">")+2,temp.IndexOf("</a>")-temp.LastIndexOf("\">")-2);//-
                else if(type_of_album==8)//310mb
                    temp=temp.Substring(temp.IndexOf("<td>")+4,temp.LastIndexOf("</td>")-temp.IndexOf("<td>")-4);//-
                else if(type_of_album==9)//myemage
                    temp=temp.Substring(temp.IndexOf("\n"));//-
                else if(type_of_album==10)//kgbbs
                {
                    // For type 10 the text is first cut at "font class", so the ">" found next
                    // closes the font tag, not the earlier link tag.
                    temp=temp.Substring(temp.IndexOf("font class"));//-
                    temp=temp.Substring(temp.IndexOf(">")+1,temp.IndexOf("</font>")-temp.IndexOf(">")-1);//-
                }
                else if(type_of_album==11)//dcview
                    temp=temp.Substring(temp.IndexOf("'>")+2,temp.IndexOf("<br>")-temp.IndexOf("'>")-2);//-

                //---
				Regex code_expr = new Regex("\\&\\#\\d{5}\\;");
                MatchCollection code_matches = code_expr.Matches(temp);
				uint code;
				foreach (Match match2 in code_matches)
				{
				    special_char=match2.ToString();
					// Substring(2, 5) skips "&#" and takes the five digits.
					code=Convert.ToUInt32(special_char.Substring(2,5));
					temp=temp.Replace(special_char,""+(char)code);
				}//--
				// The name is cleaned as a file name, so "\" and "/" are removed along with the
				// other unsafe characters.
				temp=correct_special_char(temp,false);
                if (type_of_album != 6 || temp != "-")
                {//避免抓到三個小圓點的連結
                    album_name[total_album_num] = temp;
                    parentbox3.Text += album_name[total_album_num] + "\n";
                    // Only stored names advance the counter, so album_name stays dense from index
                    // 0.
                    total_album_num++;
                }
			}//end of album name	
			parentbox2.Text+="album name counter: "+total_album_num+"\n";
		}//end of get_album_name*****************************		
		//---------------------------
		private int get_no_of_photo()
		{
            // Counts every match on the current page, so a thumbnail URL that appears twice counts
            // twice; only the count is kept, not the links.
            Regex photo_link_expr = new Regex(photo_link_exp);
            MatchCollection photo_link_matches = photo_link_expr.Matches(parentbox1.Text);			            
            return photo_link_matches.Count;
		}//end of get_no_of_photo---------------------
		//---------------------------
		private void build_list(int total_album_num, string parent_album_name, string parent_album_dir)
		{
		  int i;
		  string temp;
		  // The parameter shadows the field of the same name; callers pass the field, so each name
		  // slot from 0 up gets one row.
		  for(i=0;i<total_album_num;i++)
		  {
			// Types 1, 10 and 11 use the raw id; the others pass it through get_base_account_name,
			// which turns query forms into backslash paths, so type 4 "u&folder=12" becomes
			// "u\12".
			if(type_of_album==1 || type_of_album==10 || type_of_album==11)
			   temp=album_directory[i];
			else
			   temp=get_base_account_name(album_directory[i]);		  
		    
            // Types 4, 7 and 8 use the sub-album path alone; the rest nest it under the parent's
            // folder path, so book "5" under "\abc" becomes "\abc\5".
            if (type_of_album == 4 || type_of_album == 7 || type_of_album == 8)					
                album_row=parentlist1.Items.Add("\\"+correct_special_char(temp,true));//full dir
            else
                album_row = parentlist1.Items.Add(parent_album_dir + "\\" + correct_special_char(temp, true));//full dir	
			// Sub-album names nest under the parent's name, joined by a backslash.
			album_row.SubItems.Add(parent_album_name+"\\"+album_name[i].Trim());//full album name
            //----
            album_row.SubItems.Add("");//total
            album_row.SubItems.Add("");//total album
            album_row.SubItems.Add("");//total photo
            album_row.SubItems.Add("");//max page number
            album_row.SubItems.Add("");//random number
            //----
            if(type_of_album==1)//wretch
		       album_row.SubItems.Add("http://www.wretch.cc/album/album.php?id="+account_name+"&book="+album_directory[i]);//url		   
            else if(type_of_album==2)//pchome
               album_row.SubItems.Add(parenturlbox1.Text+"/"+album_directory[i]);//-
            else if(type_of_album==3)//yahoo
               album_row.SubItems.Add("http://photo.youthwant.com.tw/album_list.php?bk="+album_directory[i]+"&p=all");//-
            else if(type_of_album==4)//優網
               album_row.SubItems.Add("http://album.blog.webs-tv.net/"+album_directory[i]);//-
            else if(type_of_album==5)//XUITE
               album_row.SubItems.Add("http://photo.xuite.net/"+parent_album_dir.Substring(1)+"/"+album_directory[i]);//-
            else if(type_of_album==6)//pixnet
               album_row.SubItems.Add("http://www.pixnet.net/thumbnails.php?album="+album_directory[i]);//-
            else if(type_of_album==7)//twbbs
               album_row.SubItems.Add("http://pic.twbbs.org/"+album_directory[i]);//-
            else if(type_of_album==8)//310mb
               album_row.SubItems.Add("http://www.310mb.com/"+album_directory[i]);//-
            else if(type_of_album==9)//myemage
               album_row.SubItems.Add("http://www.myemage.com/v20/pretty/Album.aspx?AlbumID="+album_directory[i]);//-
            else if(type_of_album==10)//kgbbs
               album_row.SubItems.Add("http://album.kgbbs.net/album.php?userid="+account_name+"&folder="+album_directory[i]);//-
            else if(type_of_album==11)//dcview
               album_row.SubItems.Add("http://www.dcview.com.tw/my/showalbumpic.asp?nickname="+account_name+"&albumsn="+album_directory[i]);

            album_row.SubItems.Add("--");//scan time				            
		  }//end of for
		}//end of build_list--------------------------
        //--------------------------
        private int RandomNumber()
        {
            // Returns a pause length of 1500 to 2999 ms.
            Random ran = new Random();
            return ran.Next(1500, 3000);
        }
        //---scan unscanned album----------
		public void rechecklist()
		{
		   // Scans in passes: the first covers all rows present at the start, each later pass only
		   // the rows added by the previous one, and it ends when a pass adds none. For example, 4
		   // rows whose 3 sub-albums add 2 rows each lead to a second pass over rows 4 to 9.
		   int begin_scan_number=0;
		   int remain_unscanned=parentlist1.Items.Count;
           while (remain_unscanned != begin_scan_number)
           {
               // The position lives in a field so that set_list1_current_position can move it.
               list1_current_position = begin_scan_number;
               for (; list1_current_position < remain_unscanned; list1_current_position++)
                   if (parentlist1.Items[list1_current_position].SubItems[6].Text.Trim().Length == 0)
                       scan_album(list1_current_position);

               begin_scan_number = remain_unscanned;
               remain_unscanned = parentlist1.Items.Count;
           }//end of while
		}//end of recheck_list
		//--------------
        public void set_list1_current_position()
        {
            // rechecklist's for loop increments this field after each row, so stepping it back by
            // one makes that loop revisit the current row.
            list1_current_position--;
        }//end of set_list1_current_position
        //-------------
        public void scan_list_index()
		{
		   // Items.Count is read on each iteration, so rows that scan_album appends are visited
		   // too, but they are scanned only if selected.
		   for(int i=0;i<parentlist1.Items.Count;i++)
		   {
		      if(parentlist1.Items[i].Selected)
			     scan_album(i);
		   }//-----
		}//end of scan_list_index
		//-------------
		public void build_download_list(ListView list3, string download_path)
		{
		   // The photos of every checked row, each link made the one download_photo expects.
		   album_list.add_download_rows(parentlist1,html_path,photo_link_exp,list3,download_path,get_photo_link);
		}//end of build_download_list
		//-------------
		private string get_photo_link(string match, string album_url)
		{
		   string link;
		   // For type 5 a match "MY_PHOTOS.insert(id,'a','b'" splits on single quotes into five
		   // parts; the second to last, "b", follows the album URL and ">".
		   if(type_of_album==5)
		   {//XUITE: the album page (its cookie is taken first), ">", then the last quoted value
		      string[] quoted=match.Split('\'');
		      return album_url+">"+quoted[quoted.Length-2];
		   }//-----
		   // An absolute link is taken from its last "http" up to the first double quote, so a URL
		   // nested inside a query string wins over the outer one.
		   if(match.IndexOf("http")!=-1)
		      link=match.Substring(match.LastIndexOf("http")).Split('"')[0];
		   else
		   {// a relative src, else href, is made absolute against the album URL
		      // If neither attribute matches, the group is empty and resolving it yields the album
		      // URL itself.
		      Match value=Regex.Match(match,"src=[\\x22\\x27]?([^\\x22\\x27\\s>]*)");
		      if(!value.Success)
		         value=Regex.Match(match,"href=[\\x22\\x27]?([^\\x22\\x27\\s>]*)");
		      // Resolution follows the usual link rules: a value without a leading "/" replaces
		      // the last path segment of album_url.
		      link=new Uri(new Uri(album_url),value.Groups[1].Value).ToString();
		   }//-----
		   // Each type's rewrite turns a thumbnail link into the full-size one: type 1 turns
		   // ".../thumbs/t123.jpg" into ".../123.jpg", type 2 deletes the character before the
		   // extension ("abcs.jpg" becomes "abc.jpg"), and type 3 swaps the folder name and puts a
		   // literal "*" into the host name.
		   if(type_of_album==1)//wretch
		      link=link.Replace("/thumbs/t","/");
		   else if(type_of_album==2)//pchome
		      link=link.Remove(link.LastIndexOf(".")-1,1);
		   else if(type_of_album==3)//yahoo
		      link=link.Replace("photos_small","photos").Replace("pimg2","pimg*");
		   else if(type_of_album==4)//優網
		      link=link.Replace("/t_","/");
		   else if(type_of_album==6)//pixnet
		      link=link.Replace("thumb_","");
		   else if(type_of_album==7)//twbbs
		      link=link.Replace(".small","");
		   // Types 8 to 11 keep the link as extracted.
		   return link;
		}//end of get_photo_link
		//-------------
		private void scan_album(int position)
		{
			// Stays 1 for type 3, which is not paged.
			int max_page_num=1;
			// Fresh arrays and zeroed counters mean this row's names and ids start at index 0, and
			// build_list below reads only this scan's entries.
			album_link=new string[1000];
			album_directory=new string[1000];
			album_name=new string[1000];
			//----
			total_album_num=0;
			total_photo_num=0;
			total_directory_num=0;
			//------------------
			int random_no;
			int wait_no;
			Random ran=new Random();
			// A free folder number for this scan is chosen the same way as in get_album_link.
			random_no=ran.Next(1,100000000);
		//------------------
   			html_counter=1;
			string folder=html_path+"\\"+random_no;
			while(System.IO.Directory.Exists(folder))
			{
				random_no=ran.Next(1,100000000);
				folder=html_path+"\\"+random_no;
			}
		//------------------
		   //----------------------------
		   get_html_file(parentlist1.Items[position].SubItems[7].Text,random_no);//album url


		   // Column 7 holds the URL set by build_list or get_album_link.
		   if(type_of_album!=3)
		   {
              max_page_num=detect_max_page();
		   }
			//------------------------------
			
		   total_photo_num=get_no_of_photo();
		   get_album_name();
		   if(total_album_num>0)
		      get_album_directory();
           int page_no2;
           if (max_page_num > 1)
           {
		      // The bound is fixed here; page links on later pages are not re-read.
		      for(page_no2=2;page_no2<=max_page_num;page_no2++)
		      {
                 wait_no=RandomNumber();                      
			     parentpanel2.Text="Album Wait : "+wait_no+" ["+page_no2+"/"+max_page_num+" pages]";
                 System.Threading.Thread.Sleep(wait_no);
			     //----
			     if(type_of_album==1 || type_of_album==4 || type_of_album==6 || type_of_album==7 || type_of_album==10 || type_of_album==11)
				     get_html_file(parentlist1.Items[position].SubItems[7].Text+"&page="+page_no2,random_no);			  
			     else if(type_of_album==2 || type_of_album==5)
				     get_html_file(parentlist1.Items[position].SubItems[7].Text+"*"+page_no2,random_no);			     				 
                 else if(type_of_album==8)
                     get_html_file(parentlist1.Items[position].SubItems[7].Text+"?p="+page_no2,random_no);
                 else if (type_of_album == 9)
                     get_html_file(parentlist1.Items[position].SubItems[7].Text + "&RequestPage=" + page_no2, random_no);
			     //----
			     total_photo_num=total_photo_num+get_no_of_photo();
			     get_album_name();
			     if(total_album_num>0)
			        get_album_directory();
                 //--------
            }//end of for get_more
           }//end of if
		   int total_rec=0;
		   // Column 2 gets sub-albums plus photos; 3 sub-albums and 0 photos give 3.
		   total_rec=total_album_num+total_photo_num;
		   parentlist1.Items[position].SubItems[2].Text= total_rec+"";
		   parentlist1.Items[position].SubItems[3].Text= total_album_num+"";
		   parentlist1.Items[position].SubItems[5].Text= max_page_num+"";
		   // Filling column 6 marks the row as scanned for rechecklist.
		   parentlist1.Items[position].SubItems[6].Text= random_no+"";
		   if(total_photo_num==0)
		      parentlist1.Items[position].SubItems[4].Text="Yes";
		   else
		   {
		      parentlist1.Items[position].SubItems[4].Text="No";
			  // Auto-selection only sets the check, so a row checked earlier stays checked even
			  // when no photos are found.
			  if(autoselect)
			     parentlist1.Items[position].Checked=true;
		   }//-----
		   no_of_scanned++;
		   parentlabel.Text= no_of_scanned+"";

		   // Sub-album rows nest under this row's name from column 1 and its folder path from
		   // column 0.
		   build_list(total_album_num, parentlist1.Items[position].SubItems[1].Text,parentlist1.Items[position].Text);
		   
		   // A further pause after each album spaces out consecutive scans in rechecklist.
		   random_no=RandomNumber();                      
		   parentpanel2.Text="Album Wait : "+random_no;
           System.Threading.Thread.Sleep(random_no);
		}//end of scan_album
		//------------------------------------------------
		private string correct_special_char(string replace_string, bool is_a_link)
		{
			//-------------
			//is_a_link=true, this is a link of a folder
			//is_a_link=false, this is the name of a folder or file
			//-------------
			if(!is_a_link)
			{			
			   replace_string=replace_string.Replace(@"\","");// \ causes directory error
			   replace_string=replace_string.Replace(@"/","");// / causes directory error
			}//---
            // Links keep "\" and "/" so they remain folder separators; both forms get the rest of
            // these replacements.
            replace_string=replace_string.Replace(":","--");// : is invalid char for foldername in windows
			replace_string=replace_string.Replace("*"," ");//* can not be used in a filename
		    replace_string=replace_string.Replace("?","--");//? can not be used in a filename
		    replace_string=replace_string.Replace("\"", " ");//" causes directory error
			replace_string=replace_string.Replace("<","(");//that isn't allowed
			replace_string=replace_string.Replace(">",")");// > causes directory error
			replace_string=replace_string.Replace("|", " ");//| causes directory error
			// Named entities are mapped straight to safe text, so "&quot;" becomes "--" rather
			// than a quote character.
			replace_string=replace_string.Replace("&nbsp;", "-");//&nbsp;
			replace_string=replace_string.Replace("&quot;", "--");
			replace_string=replace_string.Replace("&gt;", "");
			// "&amp;" becomes "&" before numeric entities are decoded, so "&amp;#58;" turns into
			// "&#58;" and is decoded below.
			replace_string=replace_string.Replace("&amp;", "&");//&amp;
			//-------------
			Regex code_expr = new Regex("\\&\\#\\d*\\;");
			MatchCollection code_matches = code_expr.Matches(replace_string);		      
			string special_char;
			uint code;
			foreach (Match match in code_matches)
			{
				special_char=match.ToString();
				// Numeric entities of any length are turned into their character, which is then made
				// safe in the same way; a value beyond uint range makes Convert throw.
				code=Convert.ToUInt32(special_char.Substring(2,special_char.IndexOf(";")-2));
				// The decoded character passes through this method again, so "&#58;" gives ":" and
				// then "--". Codes from 0x10000 to 0x10FFFF become surrogate pairs through
				// ConvertFromUtf32, and smaller codes are cast to char.
				replace_string=replace_string.Replace(special_char,correct_special_char(code>0xFFFF && code<=0x10FFFF ? char.ConvertFromUtf32((int)code) : ""+(char)code,is_a_link));
			}//--
			//-------------
            return replace_string;
		}//end of correct_special_char***************************
        //-----------
        private string get_title(bool album_level)
        {
            // Starts empty, so a page with no title match ends as "no name".
            string title = "";
            if (album_level)
            {//album level
                Regex title_expr = new Regex(album_level_title);
                MatchCollection title_matches = title_expr.Matches(parentbox1.Text);

                // Every match overwrites title, so the last match on the page decides the
                // album-level title.
                foreach (Match match1 in title_matches)
                {
                    title = match1.ToString();
                    // Most offsets equal the length of the marker searched for, so the slice
                    // starts right after it; type 6 skips 13 characters, its eleven-character
                    // marker plus the two after it, and type 8 starts at 7, just past "<title>".
                    if (type_of_album == 1) //wretch
                        title = title.Substring(title.IndexOf("相簿 - ") + 5, title.IndexOf("</title>") - title.IndexOf("相簿 - ") - 5);//-
                    else if (type_of_album == 2) //pchome
                        title = title.Substring(title.IndexOf("::") + 2, title.IndexOf("</title>") - title.IndexOf("::") - 2);//-
                    else if (type_of_album == 3) //yahoo
                        title = title.Substring(title.IndexOf("';\">") + 4, title.IndexOf("</a>") - title.IndexOf("';\">") - 4);//-
                    else if (type_of_album == 4) //優網
                        title = title.Substring(title.IndexOf(">") + 1, title.IndexOf("</span>") - title.IndexOf(">") - 1);//-
                    else if (type_of_album == 5) //XUITE
                        title = title.Substring(title.IndexOf("'") + 1);//-
                    else if (type_of_album == 6) //pixnet
                        title = title.Substring(title.IndexOf("PIXNET 網路相簿") + 13, title.IndexOf("</title>") - title.IndexOf("PIXNET 網路相簿") - 13);//-
                    else if (type_of_album == 7) //twbbs
                        title = title.Substring(title.LastIndexOf("&gt;") + 4);//-
                    else if (type_of_album == 8) //310mb
                        title = title.Substring(7, title.IndexOf("@310mb.com") - 7);//-
                    else if (type_of_album == 9) //myemage
                        title = title.Substring(title.IndexOf(">") + 1, title.IndexOf("</span>") - title.IndexOf(">") - 1);//-
                    else if (type_of_album == 10) //kgbbs
                        title = title.Substring(title.IndexOf(">") + 1, title.IndexOf("</title>") - title.IndexOf(">") - 1);//-
                    else if (type_of_album == 11) //dcview
                        title = title.Substring(title.IndexOf("<b>") + 3, title.IndexOf("</b>") - title.IndexOf("<b>") - 3);//-
                }//--
            }//end of album level
            else
            {//photo level
                Regex title_expr = new Regex(photo_level_title);
                MatchCollection title_matches = title_expr.Matches(parentbox1.Text);

                foreach (Match match1 in title_matches)
                {//
                    title = match1.ToString();
                    if (type_of_album == 1) //wretch
                        title = title.Substring(title.IndexOf("&gt;") + 4, title.IndexOf("<") - title.IndexOf("&gt;") - 4);//-
                    else if (type_of_album == 2) //pchome
                        title = title.Substring(title.IndexOf("::") + 2, title.IndexOf("</title>") - title.IndexOf("::") - 2);//-
                    else if (type_of_album == 3) //yahoo
                    {
                        // Two cuts: the first drops everything through the first ">", the second
                        // everything through the next ">", and the slice stops before the trailing
                        // marker.
                        title = title.Substring(title.IndexOf(">") + 1);
                        title = title.Substring(title.IndexOf(">") + 1, title.IndexOf("- 優仕網相簿") - title.IndexOf(">") - 1);
                    }
                    else if (type_of_album == 4) // 優網
                        title = title.Substring(title.IndexOf("</a>") + 4, title.IndexOf("</div>") - title.IndexOf("</a>") - 4);//-
                    else if (type_of_album == 5)//XUITE
                        title = title.Substring(title.IndexOf(",") + 2);//-
                    else if (type_of_album == 6) //pixnet
                        title = title.Substring(title.IndexOf("PIXNET 網路相簿") + 13, title.IndexOf("</title>") - title.IndexOf("PIXNET 網路相簿") - 13);//-
                    else if (type_of_album == 7) //twbbs
                        title = title.Substring(title.LastIndexOf("&gt;") + 4,
                            title.IndexOf("</div>") - title.LastIndexOf("&gt;") - 4);//-
                    else if (type_of_album == 8) //310mb
                        title = title.Substring(title.IndexOf("Album:")+6,
                            title.IndexOf("</title>") - title.IndexOf("Album:") - 6);//-
                    else if (type_of_album == 9) //myemage
                        title = title.Substring(title.IndexOf("美麗新視界相簿")+7,
                            title.IndexOf("</title>") - title.IndexOf("美麗新視界相簿") - 7);//-
                    else if (type_of_album == 10) //kgbbs
                        title = title.Substring(title.IndexOf("&gt;") + 4);//-
                    else if (type_of_album == 11) //dcview
                        title = title.Substring(title.IndexOf("selected>")+9,title.IndexOf("</option>")-title.IndexOf("selected>")-9);
                    // The break keeps the first match for the photo-level title, unlike the album
                    // level, which keeps the last.
                    break;
                }//--
            }//end of photo level

            // An empty or blank title becomes "no name", so folder names are never empty.
            if (title.Trim().Length == 0)
                title = "no name";

            // Cleaned as a name, so "A/B: C" becomes "AB-- C".
            return correct_special_char(title, false).Trim();
        }//end of get_title
        //-------------
        private string get_base_account_name(string input_link)
        {
            // Works on the text after the host; types 2, 5 and 8 return it unchanged apart from
            // trimming.
            string result1 = input_link;
            string result2, result3;

            if (type_of_album == 1)//wretch
            {
                if (result1.IndexOf("?id=") != -1)
                {
                    // For type 1, "album.php?id=abc" gives "abc", which is both the result and
                    // account_name; when "&book=" follows, the result becomes account and book
                    // joined by a backslash, such as "abc\3".
                    result1 = result1.Substring(result1.IndexOf("?id=") + 4);
                    account_name = result1;
                    if (result1.IndexOf("&book=") != -1)
                    {
                        result2 = result1.Substring(0, result1.IndexOf("&book="));
                        result3 = result1.Substring(result1.IndexOf("&book=") + 6);
                        result1 = result2 + "\\" + result3;
                    }//-- 
                }//-
                else
                    account_name = result1;
            }//end of wretch
            else if (type_of_album == 2)
            {//pchome no change				
            }//end of pchome
            else if (type_of_album == 3)
            { //yahoo
                // "?bk=" keeps everything after it, and "?ac=name&u=1" gives "name".
                if (result1.IndexOf("?bk=") != -1)
                    result1 = result1.Substring(result1.IndexOf("?bk=") + 4);
                else if (result1.IndexOf("?ac=") != -1)
                {
                    result1 = result1.Substring(result1.IndexOf("?ac=") + 4);
                    if (result1.IndexOf("&u=") != -1)
                        result1 = result1.Substring(0, result1.IndexOf("&u="));
                }
            }//end of yahoo
            else if (type_of_album == 4)
            {//優網
                // "u&folder=12" gives "u\12", and "?userid=u" gives "u".
                if (result1.IndexOf("&folder=") != -1)
                {
                    result2 = result1.Substring(0, result1.IndexOf("&folder="));
                    result3 = result1.Substring(result1.IndexOf("&folder=") + 8);
                    result1 = result2 + "\\" + result3;
                }
                else if (result1.IndexOf("?userid=") != -1)
                {
                    result1 = result1.Substring(result1.IndexOf("?userid=") + 8);
                }
            }//end of 優網
            else if (type_of_album == 5)
            { //XUITE
            }//end of XUITE
            else if (type_of_album == 6)
            {//pixnet
                // "thumbnails.php?album=42" gives "42".
                if (result1.IndexOf("?album=") != -1)
                    result1 = result1.Substring(result1.IndexOf("?album=") + 7);
            }//end of pixnet
            else if (type_of_album == 7)
            {//twbbs
                // "user.php?id=u" gives "u", and "album.php?id=u&album=9" gives "u\9"; the
                // album.php branch requires "&album=" to follow the id.
                if (result1.IndexOf("user.php?id=") != -1)
                {
                    result1 = result1.Substring(result1.IndexOf("?id=") + 4);
                }
                else if (result1.IndexOf("album.php?id=") != -1)
                {
                    result1 = result1.Substring(result1.IndexOf("?id=") + 4);
                    result2 = result1.Substring(0, result1.IndexOf("&album="));
                    result3 = result1.Substring(result1.IndexOf("&album=") + 7);
                    result1 = result2 + "\\" + result3;
                }
            }//end of twbbs
            else if (type_of_album == 8)
            {//310mb
            }//end of 310mb
            else if (type_of_album == 9)
            {//myemage
                // "?AlbumID=55&x=1" gives "55"; a search URL yields the text between its first "="
                // and "&SearchField", which for the rewritten search URL is the account.
                if (result1.IndexOf("?AlbumID=") != -1)
                {
                    result1 = result1.Substring(result1.IndexOf("?AlbumID=") + 9);
                    if (result1.IndexOf("&") != -1)
                        result1 = result1.Substring(0, result1.IndexOf("&"));
                }
                else if (result1.IndexOf("?AlbumSearch=") != -1)
                {
                    result1 = result1.Substring(result1.IndexOf("=") + 1, result1.IndexOf("&SearchField") - result1.IndexOf("=") - 1);
                }                    
            }//end of myemage
            else if (type_of_album == 10)
            {//kgbbs
                // Same as type 1, using "?userid=" and "&folder=": "?userid=u&folder=3" gives
                // "u\3".
                if (result1.IndexOf("?userid=") != -1)
                {
                    result1 = result1.Substring(result1.IndexOf("?userid=") + 8);
                    account_name = result1;
                    if (result1.IndexOf("&folder=") != -1)
                    {
                        result2 = result1.Substring(0, result1.IndexOf("&folder="));
                        result3 = result1.Substring(result1.IndexOf("&folder=") + 8);
                        result1 = result2 + "\\" + result3;
                    }//-- 
                }//-
                else
                    account_name = result1;
            }//end of kgbbs
            else if (type_of_album == 11)
            {//dcview
                // Same as type 1, using "?nickname=" and "&albumsn=": "?nickname=n&albumsn=8"
                // gives "n\8".
                if (result1.IndexOf("?nickname=") != -1)
                {
                    result1 = result1.Substring(result1.IndexOf("?nickname=")+10);
                    account_name = result1;
                    if (result1.IndexOf("&albumsn=") != -1)
                    {
                        result2 = result1.Substring(0, result1.IndexOf("&albumsn="));
                        result3 = result1.Substring(result1.IndexOf("&albumsn=") + 9);
                        result1 = result2 + "\\" + result3;
                    }
                }
                else
                    account_name = result1;
            }//end of dcview

            return result1.Trim();
        } //end of get_base_account_name
    }//end of class
}//end of namespace
