/*
 * Records one exchanged ContentData for a log: a tick timestamp plus its service, topic, item and
 * text data, kept in public fields for serialization.
 */
using System;


namespace DdeCnt
{

//●通信ログ情報
	[Serializable]
	public class LogData{
		public	int			Tick;								//発生時間
		public	string			Service		= "";						//サービス情報
		public	string			Topic		= "";						//トピック情報
		public	string			Item		= "";						//アイテム情報
		public	string			Data		= "";						//データ情報

	//■■クラス変数の設定
		public LogData(ContentData trg ){
			// Milliseconds since system start, which wraps around after about 24.9 days.
			Tick		= Environment.TickCount;
			Service		= trg.Service;
			Topic		= trg.Topic;
			Item		= trg.Item;
			Data		= trg.SData;
		}

		public LogData(){
			clear();	//コンストラクタから仮想メソッドを呼び出すと問題が発生しうるため
		}

		private void clear(){
			Tick		= 0;
			Service		= "";
			Topic		= "";
			Item		= "";
			Data		= "";
		}
	}	//●通信ログ情報

}	//namespace DdeCnt
