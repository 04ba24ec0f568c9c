/*
 * Holds one DDE address (service, topic, item), a clipboard format and the payload as both bytes
 * and text. SetData keeps the two payload forms in step through the default encoding. Clear resets
 * everything except the service and sets the format back to CF_TEXT.
 */
using System;

namespace DdeCnt
{

//■■コンテンツ情報
	public class ContentData{
		//入力項目
		protected	string		service;							//サービス情報
		protected	string		topic;								//トピック情報
		protected	string		item;								//アイテム情報
		protected	uint		fmt;								//データ型情報
		//出力項目
		protected	string		sdata;								//文字型データ情報
		protected	byte[]		bdata;								//バイト型データ情報

//■■初期化
		public ContentData(){
		}
		public ContentData( string trgService ){
			// Clear runs first so fmt starts as CF_TEXT; service is set afterwards because Clear
			// leaves it untouched.
			Clear();
			service		= trgService;
		}
		public ContentData( string trgService , string trgTopic ){
			Clear();
			service		= trgService;
			topic		= trgTopic;
		}
		public ContentData( string trgService , string trgTopic , string trgItem ){
			Clear();
			service		= trgService;
			topic		= trgTopic;
			item		= trgItem;
		}
		public ContentData( string trgService , string trgTopic , string trgItem , string trgData ){
			Clear();
			service		= trgService;
			topic		= trgTopic;
			item		= trgItem;
			SetData( trgData );
		}

//■■アクセサ
		//入力項目
		public string Service{
			get{
				return	service;
			}
		}
		public string Topic{
			get{
				return	topic;
			}
		}
		public string Item{
			get{
				return	item;
			}
		}
		//変更項目
		public string SData{
			get{
				return	sdata;
			}
		}
		public byte[] BData{
			get{
				return	bdata;
			}
		}
		public uint Fmt {
			get {
				return fmt;
			}
		}
		public void Clear(){
			topic		= "";
			item		= "";
			fmt			= Ddeml.CF_TEXT;
			sdata		= "";
			bdata		= null ;
		}

//トピックとアイテムの設定
		public void SetTarget( string trgTopic , string trgItem ){
			topic		= trgTopic;
			item		= trgItem;
		}

//バイト配列コンテンツの設定
		public void SetData( byte[] trgByte ){
			bdata		= trgByte;
			sdata		= GetString( trgByte );
		}
		public void SetData( string trgString ){
			sdata		= trgString;
			bdata		= GetBytes( trgString );
		}

//コンテンツ<-->バイト変換
		//文字変換
		public byte[] GetBytes( string trgString ){
			byte[]		wBytes		= null;
			try{
				// The empty array is the fallback, so a failed conversion such as a null string
				// returns a zero-length array instead of null.
				wBytes		= System.Text.Encoding.Default.GetBytes( "" );
				return System.Text.Encoding.Default.GetBytes( trgString );
			}
			catch{
			}
			return	wBytes;
		}
		public string GetString( byte[] trgByte ){
			try{
				// Every NUL is removed, not only a trailing one, so the bytes "AB\0" become "AB";
				// a null array throws and returns "".
				return System.Text.Encoding.Default.GetString( trgByte ).Replace("\0","");			//終端Nullをトリムする
			}
			catch{
			}
			return	"";
		}

	}	//class ContentData

}	//namespace DdeCnt
