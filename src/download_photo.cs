/*
 * Works through a queue of pending photo downloads held in a ListView. Each pass takes the head
 * row, fetches its link over HTTP and writes the bytes to disk, reporting progress in the same
 * row. start_to_download picks a route by substrings of the link: the "youthwant" host-swapping
 * engine, a page-scraping engine for "pbase"/"ec-photo", or a direct request with per-host cookies
 * from get_cookie. On success and on handled errors row 0 is removed, saved or first copied to the
 * error list by error_report, so the loop moves on. photo_path, current_value and the cached
 * cookie are fields shared by these methods and kept from one item to the next.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Text.RegularExpressions;
using System.Security;
using System.Collections.Generic;
using System.Xml.XPath;

namespace Fotonetgrab
{
	/// <summary>
	/// Keeps references to the form's controls so the download loop can read the queue and update
	/// the list, status panel, log and buttons directly.
	/// </summary>
	public class download_photo
	{
		/// <summary>
		/// Download queue: SubItems[1] is the file name, [2] the folder, [3] the progress text and
		/// [4] the link; only Items[0] is ever processed.
		/// </summary>
		private ListView parentlist3 ;
		private StatusBarPanel parentpanel3 ;
		private Button parentstartdownload ;
		private Button parentstopresume ;
		private Label parentlabel7 ;
		private RichTextBox parentlogtext ;
		/// <summary>
		/// Error list; error_report appends one row per failed item here.
		/// </summary>
		private ListView parentlist4 ;
		/// <summary>
		/// Its Checked state decides whether "wretch" links are first tried with an "o" prefixed to
		/// the file name.
		/// </summary>
		private MenuItem parentwretch_original_item;

		/// <summary>
		/// Replaced by the new error row on every error_report call.
		/// </summary>
		private ListViewItem err_item = new ListViewItem ();

		/// <summary>
		/// These three flags record which host the cached newcookie belongs to; get_cookie sets one
		/// to true and the other two to false.
		/// </summary>
		private bool wretch_cookie_exist = false ;
		private bool xuite_cookie_exist = false ;
		private bool bs2_cookie_exist = false ;
		/// <summary>
		/// Cached cookie text returned by get_cookie, reused until a different host's cookie is
		/// fetched.
		/// </summary>
		private string newcookie = "" ;
		/// <summary>
		/// Substituted for "*" in "youthwant" links; toggles between "1" and "2" and is kept across
		/// items, so the next photo starts on the last host tried.
		/// </summary>
		private string current_value = "1" ;
		/// <summary>
		/// Target file of the current item; set per item in start_to_download and read by the
		/// engines, and multimedia_download_engine may change its extension.
		/// </summary>
		private string photo_path = "" ;
		/// <summary>
		/// Part of a "xuite" queue link before "&gt;", used as the page from which the session
		/// cookie is fetched.
		/// </summary>
		private string xuite_initial_link = "" ;
		/// <summary>
		/// Unmodified "wretch" link, kept so the catch can retry it after the "o"-prefixed variant
		/// fails.
		/// </summary>
		private string wretch_old_link = "";

		//constructor

		public download_photo (ListView list3 ,StatusBarPanel panel3 ,Button startdownload ,Button stopresume ,Label label7  ,RichTextBox logtext,ListView list4,MenuItem wretch_original_item){
			parentlist3 = list3 ;
			parentpanel3 = panel3 ;
			parentstartdownload = startdownload ;
			parentstopresume = stopresume ;
			parentlabel7 = label7 ;
			parentlogtext = logtext ;
			parentlist4 = list4;
			parentwretch_original_item = wretch_original_item;
		}


		/// <summary>
		/// Blocks the calling thread, including random sleeps between files, and returns only when
		/// the queue is empty or an exception other than WebException reaches the outer catch.
		/// </summary>
		public void start_to_download()
		{
			string new_down_filename = "" ;

			//check the listview last index , to see whether it is the 
			//new item just add to the listview or not , if
			//yes then restart the download thread

			while (true)
			{
				if (parentlist3.Items.Count>0)
				{

					new_down_filename = parentlist3.Items[0].SubItems[1].Text  ;
					string new_down_path = parentlist3.Items[0].SubItems[2].Text  ;
					string new_down_link = parentlist3.Items[0].SubItems[4].Text  ;

					// Joined with a backslash, so a folder of "C:\pics" and name "a.jpg" gives
					// "C:\pics\a.jpg".
					photo_path = new_down_path + "\\" + new_down_filename ;

					//如果目錄不存在，就建立
					if( Directory.Exists(new_down_path) == false )
						Directory.CreateDirectory(new_down_path) ;

					//開始抓照片
					if( File.Exists(new_down_path + "\\" + new_down_filename) == false ){

						string s ;

						//判斷是否為公元天下論壇圖片
						//http://upload.youthwant.com.tw/*.jpg

						if(new_down_link.IndexOf("youthwant") != -1)
							youthwant_download_engine(new_down_link,current_value,false) ;

						//判斷是否為Pbase高畫質圖片

						else if(new_down_link.IndexOf("pbase") != -1 || new_down_link.IndexOf("ec-photo") != -1 )
							pbase_download_engine(new_down_link) ;

						else{
							//其他的照片下載
							if(new_down_link.IndexOf("xuite") != -1)
							{
								// A "xuite" queue link holds two addresses separated by ">":
								// "page>image" gives xuite_initial_link "page" and download link
								// "image".
								xuite_initial_link = new_down_link.Substring(0 ,new_down_link.IndexOf(">"));
								new_down_link = new_down_link.Substring(new_down_link.IndexOf(">")+1) ;
							}
							else if(new_down_link.IndexOf("wretch") != -1 && parentwretch_original_item.Checked)
							{
								wretch_old_link = new_down_link;
								// Inserts "o" before the file name: ".../album/123.jpg" becomes
								// ".../album/o123.jpg".
								string s1 = new_down_link.Substring(0 ,new_down_link.LastIndexOf("/")) ;
								string s2 = new_down_link.Substring(new_down_link.LastIndexOf("/")+1) ;

								new_down_link = s1 + "/o" + s2 ;
								parentlogtext.Text = parentlogtext.Text  +  "trying " + new_down_link + "\n" ;
							}

							try{
								HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new_down_link) ;
								request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)" ;
								// These branches test the rewritten link, so a "xuite" item is
								// matched by its image address after the split.
								if( new_down_link.IndexOf("wretch") != -1 )
								{	
									request.CookieContainer = new CookieContainer();
									// get_cookie may send its own request to the album page first
									// if no "wretch" cookie is cached.
									request.CookieContainer.Add(new Cookie("PHPSESSID" ,get_cookie("http://www.wretch.cc/album") ,"/" ,".wretch.cc"));
									request.Referer="http://www.wretch.cc/album/";
								}
								else if( new_down_link.IndexOf("pchome") != -1 )
								{
									request.CookieContainer = new CookieContainer();
									request.CookieContainer.Add(new Cookie("ADcounter" ,"1" ,"/" ,".pchome.com.tw"));
									request.Referer="http://photo.pchome.com.tw" ;
								}
								else if(new_down_link.IndexOf("xuite") != -1)
								{
									// get_cookie returns whole "name=value" pairs for this host,
									// so they go into a raw Cookie header instead of a Cookie
									// object.
									request.Headers.Add("Cookie: show_mode=1024; " + get_cookie(xuite_initial_link) );
									request.Referer="http://photo.xuite.net";
								}
								else if(new_down_link.IndexOf("twbbs") != -1)
								{
									request.Headers.Add("Cookie: " + get_cookie("http://pic.twbbs.org/index.php"));
									request.Referer=new_down_link;
								}

								HttpWebResponse response = (HttpWebResponse)request.GetResponse() ;
								Stream stream = response.GetResponseStream();
								// The header is kept as a string and shown as the total in the
								// progress column.
								s = response.Headers["Content-Length"] ;

								parentlist3.Items[0].SubItems[3].Text = "0" + "/" + s ;
								parentlist3.Update() ;

								//開始讀取網頁內容，並計算百分比
								int length = Convert.ToInt32(s);

								// With no announced size the read is capped at 10,000,000 bytes;
								// for "5000" the limit passed on is 5003.
								if(length==0)	length = 10000000;

								byte[] buffer = read_response(stream, (long)length + 3, s);
								int offset = buffer.Length;
								stream.Close();

								FileStream WriteStream;
								// FileMode.Create overwrites any file of the same path.
								WriteStream = new FileStream(photo_path, FileMode.Create, FileAccess.ReadWrite);
								WriteStream.Write(buffer, 0, offset);
								WriteStream.Close();
								// Removing the head row is what advances the queue on the next
								// loop pass.
								parentlist3.Items[0].Remove();

								//隨機等待時間
								int wait_time = RandomNumber() ;
								parentpanel3.Text = "Download Wait : " + wait_time ;
								Thread.Sleep(wait_time);
							}
							catch (WebException)
							{
								// For "fotop" and "avbuzz" links a failed direct fetch falls back
								// to scraping the photo's page.
								if(new_down_link.IndexOf("fotop") != -1 || new_down_link.IndexOf("avbuzz") != -1)
								{
									parentlogtext.Text += "Error occur, enter special mode...\n";
									multimedia_download_engine(new_down_link);
								}
								else if(!parentwretch_original_item.Checked && new_down_link.IndexOf("wretch") != -1)
								{
									// With the original-photo option off, a failed "wretch" link
									// goes straight to the error list.
									error_report() ;
									parentlist3.Items[0].Remove();
								}
								else if(new_down_link.IndexOf("wretch") != -1)
								{
									parentlogtext.Text += "No original photo, use original link...\n" ;
									wretch_original_photo(wretch_old_link, photo_path);
								}
								else
								{
									error_report() ;
									parentlist3.Items[0].Remove();
								}	
							}
							catch(Exception)
							{
								// Any failure other than a WebException stops the whole queue, and
								// Start is enabled again. The current item stays at the head of the list.
								parentstartdownload.Enabled = true ;
								break ;
							}
						}

					}
					else
					{
						// An existing target file skips the item with no network request.
						parentlogtext.Text = parentlogtext.Text + "File already exist, skip " + new_down_filename + "\n" ;
						parentlist3.Items[0].Remove() ;
					}

				}//end if of parentlist3.Items.Count>0
				else if(parentlist3.Items.Count == 0)
				{
					// Empty queue: re-enables Start and ends the loop.
					parentstartdownload.Enabled = true ;
					break ;
				}

			}//end while

		}//end method start_to_download


		//產生隨機數字_1500~2500
		private int RandomNumber()
		{
			Random RandomClass = new Random();
			// Next's upper bound is exclusive, so the wait is 1500 to 2499 milliseconds.
			return RandomClass.Next(1500,2500) ;
		}


		//讀取回應內容(最多limit位元組)，並顯示進度
		private byte[] read_response(Stream stream, long limit, string s)
		{
			// Reads the response in 8192-byte chunks until limit bytes have been read or the
			// stream ends; a limit of 20000 reads at most 8192, 8192 and 3616.
			MemoryStream content = new MemoryStream();
			byte[] chunk = new byte[8192];
			long size = limit;
			int amtread;

			while(size > 0){
				// The cast cannot overflow because the count is at most chunk.Length.
				amtread = stream.Read(chunk, 0, (int)Math.Min(chunk.Length, size));
				if (amtread == 0) break;  // EOF
				content.Write(chunk, 0, amtread);
				size -= amtread;

				// Progress shows bytes received so far over the header string, for example
				// "8192/20000".
				parentlist3.Items[0].SubItems[3].Text = content.Length + "/" + s ;
				parentlist3.Update() ;
			}
			return content.ToArray();
		}


		//獲取cookie的函數
		private string get_cookie(string link)
		{
			// Fetches a host page once and caches its session cookie; a call for another host
			// clears the other flags, so switching hosts refetches. A link matching none of the
			// three hosts returns the last cached value unchanged.
			if( link.IndexOf("wretch") != -1 )
			{
				if( !wretch_cookie_exist )
				{
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(link) ;

					request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)" ;
					request.ContentType = "Text/HTML" ;

					//抓取網頁內容
					HttpWebResponse response = (HttpWebResponse)request.GetResponse();
					StreamReader streamreader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);
					// The body is read and discarded; only the response headers are used.
					string temp = streamreader.ReadToEnd();
					streamreader.Close();

					//獲取並儲存seesion id (cookie value) --> 於標頭的"Set-Cookie"欄位

					newcookie = response.Headers["Set-Cookie"] ;
					// Keeps the text between the first "=" and the first ";": "PHPSESSID=abc;
					// path=/" yields "abc".
					newcookie = newcookie.Substring(newcookie.IndexOf("=")+1 ,newcookie.IndexOf(";")-newcookie.IndexOf("=")-1 );

					xuite_cookie_exist = false ;
					bs2_cookie_exist = false ;
					wretch_cookie_exist = true ;
				}
			}
			else if( link.IndexOf("xuite") != -1 )
			{

				if( !xuite_cookie_exist )
				{
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(link) ;

					request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)" ;
					request.ContentType = "Text/HTML" ;
					request.Headers.Add("Accept-Language: zh-tw") ;

					//抓取網頁內容
					HttpWebResponse response = (HttpWebResponse)request.GetResponse() ;
					StreamReader streamreader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);
					string temp = streamreader.ReadToEnd();
					streamreader.Close();
			

					//獲取並儲存seesion id (cookie value) --> 於標頭的"Set-Cookie"欄位

					newcookie = response.Headers["Set-Cookie"] ;
					// The match runs up to whitespace, so a trailing ";" is kept: "FOTOSSID=x;
					// path=/" gives "FOTOSSID=x;".
					Regex ra = new Regex(@"FOTOSSID=[^\s]*");
					Match ma = ra.Match(newcookie);

					Regex rb = new Regex(@"photouid=[^\s]*");
					Match mb = rb.Match(newcookie);
					
					// A missing pair contributes an empty string, since an unsuccessful Match
					// converts to "".
					newcookie = ma.ToString() + " " + mb.ToString() ;						
			
					wretch_cookie_exist = false ;
					bs2_cookie_exist = false ;
					xuite_cookie_exist = true ;
				}
			}
			else if(link.IndexOf("twbbs") != -1 )
			{
				if( !bs2_cookie_exist)
				{
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(link) ;

					request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)" ;
					request.ContentType = "Text/HTML" ;

					//抓取網頁內容
					HttpWebResponse response = (HttpWebResponse)request.GetResponse();
					StreamReader streamreader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);
					string temp = streamreader.ReadToEnd();
					streamreader.Close();

					//獲取並儲存seesion id (cookie value) --> 於標頭的"Set-Cookie"欄位
					newcookie = response.Headers["Set-Cookie"] ;
					// Same extraction as for "wretch": only the first cookie's value is kept.
					newcookie = newcookie.Substring(newcookie.IndexOf("=")+1 ,newcookie.IndexOf(";")-newcookie.IndexOf("=")-1 );

					wretch_cookie_exist = false ;
					bs2_cookie_exist = true ;
					xuite_cookie_exist = false ;
				}
			}
			return newcookie ;
		}


		/// <summary>
		/// The '*' in the link is replaced by the keyword. On a WebException the keyword toggles
		/// between "1" and "2", and the method calls itself once for the other host. When that
		/// host fails too, the photo goes to the error list. The next photo starts from the host
		/// that the keyword was toggled to last.
		/// </summary>
		private void youthwant_download_engine(string link,string keyword,bool other_host){

			// Every "*" is replaced, so "a*b" with keyword "2" gives "a2b".
			string down_link = link.Replace("*" ,keyword) ;

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(down_link) ;
			request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)" ;

			try{
				HttpWebResponse response = (HttpWebResponse) request.GetResponse();
				Stream stream = response.GetResponseStream() ;
				string s = response.Headers["Content-Length"] ;

				parentlist3.Items[0].SubItems[3].Text = "0" + "/" + s ;
				parentlist3.Update() ;

				//開始讀取網頁內容，並計算百分比
				int length = Convert.ToInt32(s);

				if(length == 0)
					length = 10000000 ;

				byte[] buffer = read_response(stream, (long)length + 3, s);
				int offset = buffer.Length;
				stream.Close();

				FileStream WriteStream;
				WriteStream = new FileStream(photo_path, FileMode.Create, FileAccess.ReadWrite);
				WriteStream.Write(buffer, 0, offset);
				WriteStream.Close();

				parentlist3.Items[0].Remove();

				//隨機等待時間
				int wait_time = RandomNumber() ;
				parentpanel3.Text = "Download Wait : " + wait_time ;
				Thread.Sleep(wait_time);
			}
			catch (WebException)
			{
				if(current_value == "1")
					current_value = "2" ;
				else
					current_value = "1" ;

				if(other_host)
				{
					error_report() ;
					parentlist3.Items[0].Remove() ;
				}
				else
					youthwant_download_engine(link , current_value, true);
			} 
			catch (Exception )
			{
				// Failures other than WebException are reported at once, with no host swap.
				error_report() ;
				parentlist3.Items[0].Remove() ;
			} 

		}//end method youthwant


		//pbase特別演算法
		private void pbase_download_engine(string down_link)
		{
			// Loads the photo's HTML page as big5, finds the full-size image address with a regex
			// and downloads that image.
			string temp = "" ;
			string temp1 = "" ;
			string s ;

			//取得下載網址
			
			Regex regex = null;

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(down_link );
			request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
			request.ContentType = "Text/HTML";
			request.Headers.Add("Accept-Language: zh-tw") ;

			try{

				HttpWebResponse response = (HttpWebResponse) request.GetResponse();
				StreamReader streamreader = new StreamReader(response.GetResponseStream(),System.Text.Encoding.GetEncoding("big5"));
				temp = streamreader.ReadToEnd();
				streamreader.Close() ;


				//判斷擷取何種語法

				if(down_link.IndexOf("pbase") != -1)
							regex = new Regex(@"<IMG\sclass=\W{1}display\W{1}\ssrc=\W{1}http://.*\.pbase\.com/.*\.\w{3,4}\W{1}\s", RegexOptions.IgnoreCase) ;
				else if(down_link.IndexOf("ec-photo") != -1 )
					regex = new Regex(@"\s<img\ssrc=\x22http://ec-photo\.com/[^.]*\.\w{3,4}\?g2_GALLERYSID=", RegexOptions.IgnoreCase ) ;


				// Each match overwrites temp1, so the last match wins; with no match temp1 stays
				// empty and the request to it fails into the catch, which reports the item.
				MatchCollection mac = regex.Matches(temp) ;

				foreach(Match ma in mac)
				{
					temp1 = ma.ToString() ;

					//取得目標照片網址
					if(down_link.IndexOf("pbase") != -1)
							temp1 = temp1.Substring(temp1.IndexOf("http") ,temp1.Length - temp1.IndexOf("http") -2) ;
						else if(down_link.IndexOf("ec-photo") != -1)
							temp1 = temp1.Substring(temp1.IndexOf("http") , temp1.IndexOf("?g2_GALLERYSID") - temp1.IndexOf("http"));
				}



				HttpWebRequest request1 = (HttpWebRequest)WebRequest.Create(temp1) ;
				request1.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)" ;

				HttpWebResponse response1 = (HttpWebResponse) request1.GetResponse();
				Stream stream = response1.GetResponseStream() ;
				s = response1.Headers["Content-Length"] ;

				parentlist3.Items[0].SubItems[3].Text = "0" + "/" + s ;
				parentlist3.Update() ;

				//開始讀取網頁內容，並計算百分比
				int length = Convert.ToInt32(s);

				if(length == 0)
					length = 10000000 ;

				byte[] buffer = read_response(stream, (long)length + 3, s);
				int offset = buffer.Length;
				stream.Close();

				FileStream WriteStream;
				WriteStream = new FileStream(photo_path, FileMode.Create, FileAccess.ReadWrite);
				WriteStream.Write(buffer, 0, offset);
				WriteStream.Close();

				parentlist3.Items[0].Remove();

				//隨機等待時間
				int wait_time = RandomNumber() ;
				parentpanel3.Text = "Download Wait : " + wait_time ;
				Thread.Sleep(wait_time);

			}
			catch(Exception)
			{
				error_report() ;
				parentlist3.Items[0].Remove() ;
			}

		}


		//fotop, avbuzz特別演算法
		private void multimedia_download_engine(string down_link)
		{
			// Rebuilds the photo's page address from the image link, scrapes the real image
			// address from that page and downloads it.
			string temp = "" ;
			string temp1 = "" ;
			string s ;
			string type = "" ;
			string untouched_link = down_link;

			// untouched_link is kept for the final images1 fallback.
			down_link = down_link.Replace(".jpg","");
			if(down_link.IndexOf("fotop.net") != -1 )
			{
				down_link = down_link.Substring(down_link.IndexOf("fotop.net")+10);
				down_link = down_link.Substring(down_link.IndexOf("/"));
				down_link = "http://www.fotop.net" + down_link;
			}
			else if(down_link.IndexOf("avbuzz.com") != -1)
				down_link = down_link.Replace("/albums","");

			//取得下載網址	
			Regex regex = null;

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(down_link );
			request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
			request.ContentType = "Text/HTML";

			HttpWebResponse response ;
			// If the page cannot be fetched the item is reported and removed here, since nothing
			// else can be tried.
			try{
				response = (HttpWebResponse) request.GetResponse();
			}
			catch(WebException)
			{
				error_report() ;
				parentlist3.Items[0].Remove() ;
				return ;
			}
			StreamReader streamreader = new StreamReader(response.GetResponseStream(),System.Text.Encoding.GetEncoding("big5"));
			temp = streamreader.ReadToEnd();
			streamreader.Close() ;


			//判斷擷取何種語法
			if(down_link.IndexOf("fotop.net") != -1)
				regex = new Regex(@"<param\sname=\W{1}FileName\W{1}\svalue=\W{1}/\w*/\w*/\w*/\w*.\w{3,4}", RegexOptions.IgnoreCase) ;
			else if(down_link.IndexOf("avbuzz.com") != -1)
				regex = new Regex(@"<a\shref=\x22http://www\.avbuzz\.com/[^\.]*\.\w{3}\x22\s><img\ssrc=\x22http://www\.avbuzz\.com/[^\.]*\.thumb\.\w{3,4}", RegexOptions.IgnoreCase ) ;


			MatchCollection mac = regex.Matches(temp) ;


			foreach(Match ma in mac)
			{

				temp1 = ma.ToString() ;

				//取得目標照片網址
				if(down_link.IndexOf("fotop.net") != -1)
					temp1 = "http://www.fotop.net" + temp1.Substring(temp1.IndexOf("/"));
				else if(down_link.IndexOf("avbuzz.com") != -1)
					temp1 = temp1.Substring(temp1.IndexOf("http") , temp1.IndexOf("\" >") - temp1.IndexOf("http"));

				// Extension of the matched image, the text after its last dot.
				type = temp1.Substring( temp1.LastIndexOf(".") + 1);
				// The saved file takes the extension of the matched image in place of its own, so
				// a later match replaces the extension an earlier one set.
				photo_path = photo_path.Substring(0 ,photo_path.LastIndexOf("."));
				photo_path = photo_path + "." + type ;


			}//end foreach

			// For "fotop.net" pages with no match, a second pattern for an inline image is tried.
			if(mac.Count == 0 && (down_link.IndexOf("fotop.net") != -1))
			{
				//如果匹配不到則去匹配
				regex = new Regex(@"<center><img\ssrc=\x22http://\w*\.fotop\.net/\w*/\w*/\w*/[^\.]*\.\w{3,4}") ;
				MatchCollection mac1 = regex.Matches(temp) ;

				foreach(Match ma in mac1)
				{
					temp1 = ma.ToString();
					temp1 = temp1.Substring(temp1.IndexOf("http"));
				}//end foreach of mac1

				// With both patterns empty, the original link is used with its host changed from
				// "images.fotop" to "images1.fotop".
				if(mac1.Count == 0)
				temp1 = untouched_link.Replace("images.fotop","images1.fotop");

			}

			parentlogtext.Text = parentlogtext.Text + "Getting " + temp1 + "\n";
			try{
				HttpWebRequest request1 = (HttpWebRequest)WebRequest.Create(temp1) ;
				request1.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)" ;

				HttpWebResponse response1 = (HttpWebResponse) request1.GetResponse();
				Stream stream = response1.GetResponseStream() ;
				s = response1.Headers["Content-Length"] ;

				parentlist3.Items[0].SubItems[3].Text = "0" + "/" + s ;
				parentlist3.Update() ;

				//開始讀取網頁內容，並計算百分比
				int length = Convert.ToInt32(s);

				if(length == 0)
					length = 10000000 ;

				byte[] buffer = read_response(stream, (long)length + 3, s);
				int offset = buffer.Length;
				stream.Close();

				FileStream WriteStream;
				WriteStream = new FileStream(photo_path, FileMode.Create, FileAccess.ReadWrite);
				WriteStream.Write(buffer, 0, offset);
				WriteStream.Close();

				parentlist3.Items[0].Remove();

				//隨機等待時間
				int wait_time = RandomNumber() ;
				parentpanel3.Text = "Download Wait : " + wait_time ;
				Thread.Sleep(wait_time);

			}
			catch(Exception)
			{
				error_report() ;
				parentlist3.Items[0].Remove() ;
			}

		}

		/// <summary>
		/// The photo_path parameter shadows the field; the caller passes the field's value. The
		/// same cached "wretch" cookie and referer as the direct request are sent.
		/// </summary>
		private void wretch_original_photo(string download_link, string photo_path)
		{
			try{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(download_link) ;
				request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)" ;
				request.CookieContainer = new CookieContainer();
				request.CookieContainer.Add(new Cookie("PHPSESSID" ,get_cookie("http://www.wretch.cc/album") ,"/" ,".wretch.cc"));
				request.Referer="http://www.wretch.cc/album/";
				HttpWebResponse response = (HttpWebResponse) request.GetResponse() ;
				Stream stream = response.GetResponseStream() ;
				string s = response.Headers["Content-Length"] ;

				parentlist3.Items[0].SubItems[3].Text = "0" + "/" + s ;
				parentlist3.Update() ;

				//開始讀取網頁內容，並計算百分比
				int length = Convert.ToInt32(s);

				if(length==0)	length = 10000000;

				byte[] buffer = read_response(stream, (long)length + 3, s);
				int offset = buffer.Length;
				stream.Close();

				FileStream WriteStream;
				WriteStream = new FileStream(photo_path, FileMode.Create, FileAccess.ReadWrite);
				WriteStream.Write(buffer, 0, offset);
				WriteStream.Close();
				parentlist3.Items[0].Remove();

				//隨機等待時間
				int wait_time = RandomNumber() ;
				parentpanel3.Text = "Download Wait : " + wait_time ;
				Thread.Sleep(wait_time);		
			}
			catch(Exception)
			{
				error_report() ;
				parentlist3.Items[0].Remove() ;
			}		
							
		}

		//error!!Report to Download Error List
		private void error_report()
		{
			// Copies the head row into the error list, with "---" in place of the progress column;
			// it does not remove the row, so every caller removes Items[0] right after.
			err_item = parentlist4.Items.Add(parentlist3.Items[0].Text) ;
			err_item.SubItems.Add(parentlist3.Items[0].SubItems[1].Text);
			err_item.SubItems.Add(parentlist3.Items[0].SubItems[2].Text);
			err_item.SubItems.Add("---");
			err_item.SubItems.Add(parentlist3.Items[0].SubItems[4].Text);
		}

	}//end download_photo class
}
