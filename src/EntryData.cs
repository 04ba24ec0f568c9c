/*
 * 概　要: Entryデータ管理クラス
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DdeCnt
{
	public class EntryData
	{
		#region "Private member"
		/// <summary>
		/// Code page passed to every string-handle create and query call so they agree on the
		/// encoding.
		/// </summary>
		private const int codePage = Ddeml.CP_WINANSI;
		private class serviceEntry
		{
			private string str;
			private IntPtr hdl;
			private uint idInst;
			public string Str{
				get {
					return str;
				}
			}
			public IntPtr Hdl {
				get {
					return hdl;
				}
			}
			public serviceEntry(uint trgIdInst, string trgService) {
				str = trgService;
				// Keeps the instance ID of its EntryData for creating and freeing the handle.
				idInst = trgIdInst;
				hdl = Ddeml.DdeCreateStringHandle(idInst,trgService, codePage);
			}
			public void Clear() {
				str = "";
				Ddeml.DdeFreeStringHandle(idInst, hdl);
				hdl = IntPtr.Zero;
			}
		}
		private class topicEntry
		{
			public IntPtr HConv {
				get {
					return hConv;
				}
			}
			public List<string> ItemList {
				get {
					return itemList;
				}
			}
			private IntPtr hConv = IntPtr.Zero;
			private List<string> itemList = new List<string>();
			public topicEntry(IntPtr trgConvHdl) {
				hConv = trgConvHdl;
				itemList.Clear();
			}
			public void AddItem(string trgItem) {
				// Items are kept unique; adding an existing item does nothing.
				if(!itemList.Contains(trgItem))
					itemList.Add(trgItem);
			}
			public void RemoveItem(string trgItem) {
				if(itemList.Contains(trgItem))
					itemList.Remove(trgItem);
			}
			public bool ContainsItem(string trgItem) {
				return itemList.Contains(trgItem);
			}
			public void Clear() {
				hConv = IntPtr.Zero;
				itemList.Clear();
			}
		}
        private Dictionary<IntPtr, string> cnvDic = new Dictionary<IntPtr, string>();
		private Dictionary<string, topicEntry> tpcDic = new Dictionary<string, topicEntry>();
		uint idInst;
		serviceEntry srv;
		topicEntry tpc;
		#endregion

		#region "Public I/F"
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="trgIdInst">DDEMLのInstanceID</param>
		/// <param name="trgService">サービス名</param>
		public EntryData(uint trgIdInst, string trgService) {
			// インスタンスIDのチェック
			if(trgIdInst == 0)
				throw new Exception("DDEMLのインスタンスが不正です。");
			// 保持
			idInst = trgIdInst;
			// idInst and srv belong to this EntryData alone.
			srv = new serviceEntry(idInst, trgService);
		}
		/// <summary>
		/// IDインスタンス
		/// </summary>
		public uint IdInst {
			get {
				return idInst;
			}
		}
		/// <summary>
		/// サービスハンドル
		/// </summary>
		public IntPtr HdlSrevice {
			get {
				return srv.Hdl;
			}
		}
		/// <summary>
		/// サービスストリング
		/// </summary>
		public string StrService {
			get {
				return srv.Str;
			}
		}
		/// <summary>
		/// クエリー文字列
		/// </summary>
		/// <param name="hsz">ハンドル</param>
		/// <returns>文字列(エラー時にはブランク文字列)</returns>
		public String GetQueryString(IntPtr hsz) {
			if(idInst == 0) {
				return "";
			}
			Int32 sz;
			try {
				// A null buffer with length 0 asks only for the string length, excluding the
				// terminator.
				sz = (Int32)Ddeml.DdeQueryString(idInst, hsz, null, 0, codePage);
				if(sz != 0) {
					// One extra character leaves room for the terminating null, e.g. a length of 5
					// gives a buffer of 6.
					sz += 1;
					StringBuilder text = new StringBuilder(sz);
					Ddeml.DdeQueryString(idInst, hsz, text, (uint)sz, codePage);
					if(sz != 0) {
						return text.ToString();
					}
				}
			}
			catch { }
			// Any failure, a zero length or a cleared instance ID yields an empty string rather
			// than an exception.
			return "";
		}
		/// <summary>
		/// データエントリ内に保持されているサービスと等しいか(文字列)
		/// </summary>
		/// <param name="trgSrv">サービス名</param>
		/// <returns>結果(等しい=true/等しくない=false)</returns>
		public bool EqualsService(string trgSrv) {
			// Comparison is ordinal and case-sensitive; a null argument throws.
			return trgSrv.Equals(srv.Str);
		}
		/// <summary>
		/// データエントリ内に保持されているサービスと等しいか(ContentData)
		/// </summary>
		/// <param name="trgContent">ContentData (対象のサービス名)</param>
		/// <returns>結果(等しい=true/等しくない=false)</returns>
		public bool EqualsService(ContentData trgContent) {
			return EqualsService(trgContent.Service);
        }
        /// <summary>
		/// Topicが保持されているか
		/// </summary>
		/// <param name="trgContent">ContentData (対象のサービスおよびTopic)</param>
		/// <returns>結果(保持している=true/保持していない=false)</returns>
		public bool ContainsTopic(ContentData trgContent) {
			// Serviceチェック
			if(!EqualsService(trgContent.Service))
				return false;
			// Topic
			return tpcDic.ContainsKey(trgContent.Topic);
		}
		/// <summary>
		/// Topicが保持されているか
		/// </summary>
		/// <param name="trgTopic">対象のTopic</param>
		/// <returns>結果(保持している=true/保持していない=false)</returns>
		public bool ContainsTopic(string trgTopic) {
			// Topic
			return tpcDic.ContainsKey(trgTopic);
		}
		/// <summary>
		/// Convが保持されているか
		/// </summary>
		/// <param name="trgConv">Convハンドル</param>
		/// <returns>結果(保持している=true/保持していない=false)</returns>
        public bool ContainsConv(IntPtr trgConv) {
			return cnvDic.ContainsKey(trgConv);
		}
		/// <summary>
		/// Convを取得する
		/// </summary>
		/// <param name="trgTopic">対象のTopic</param>
		/// <returns>Convハンドル</returns>
		public IntPtr GetHconv(string trgTopic) {
			if(tpcDic.ContainsKey(trgTopic)) {
				return tpcDic[trgTopic].HConv;
			}
			// IntPtr.Zero marks an unknown topic.
			return IntPtr.Zero;
		}
		/// <summary>
		/// ItemListを取得する
		/// </summary>
		/// <param name="trgTopic">対象のTopic</param>
		public List<string> GetItemList(string trgTopic) {
			if(tpcDic.ContainsKey(trgTopic)) {
				// Returns the live list held by the topic, so changes made by the caller alter the
				// stored items; an unknown topic gets a new empty list instead.
				return tpcDic[trgTopic].ItemList;
			}
			return new List<string>();
		}
		/// <summary>
		/// Itemが保持されているか
		/// </summary>
		/// <param name="trgContent">ContentData (対象のサービス、Topic、およびItem)</param>
		/// <returns>結果(保持している=true/保持していない=false)</returns>
		public bool ContainsItem(ContentData trgContent) {
			// Topicチェック
			if(!ContainsTopic(trgContent))
				return false;
			// Item
			return tpcDic[trgContent.Topic].ContainsItem(trgContent.Item);
		}
		/// <summary>
		/// 新規Topicを追加する
		/// </summary>
		/// <param name="trgConv">Convハンドル</param>
		/// <param name="trgTopic">Topicストリング</param>
        public void AddTopic(IntPtr trgConv, string trgTopic) {
			if(idInst == 0)
				return;
			// A topic already present is replaced by a fresh entry with an empty item list, and
			// its previous conversation handle is dropped from cnvDic.
			RemoveTopic(trgTopic);
			tpc = new topicEntry(trgConv);
			cnvDic[trgConv] = trgTopic;
			tpcDic[trgTopic] = tpc;
		}
		/// <summary>
		/// TopicおよびConv情報削除
		/// </summary>
		/// <param name="trgTopic">Topicストリング</param>
		public void RemoveTopic(string trgTopic) {
			// Both maps are kept in step: the conversation entry pointing at this topic is removed
			// along with the topic.
			if(ContainsTopic(trgTopic)) {
                if (cnvDic.ContainsKey(tpcDic[trgTopic].HConv)) {
                    cnvDic.Remove(tpcDic[trgTopic].HConv);
                }
				tpcDic.Remove(trgTopic);
			}
		}
		/// <summary>
		/// TopicおよびConv情報削除
		/// </summary>
		/// <param name="trgContent">ContentData (対象のサービスおよびTopic)</param>
		public void RemoveTopic(ContentData trgContent) {
			RemoveTopic(trgContent.Topic);
		}
		/// <summary>
		/// All Topicおよびall Conv情報削除
		/// </summary>
		public void RemoveAllTopic() {
			if(idInst == 0)
				return;
			// Clears only the bookkeeping; the conversations themselves are not closed here.
			cnvDic.Clear();
			tpcDic.Clear();
		}
		/// <summary>
		/// TopicおよびConv情報削除
		/// </summary>
		/// <param name="trgConv">Convハンドル</param>
		public void CloseConv(IntPtr trgConv) {
			if(idInst == 0)
				return;
			// Looks up the topic through the conversation handle so a closing conversation removes
			// its topic as well; unknown handles are ignored.
			if(ContainsConv(trgConv)) {
				// Topic削除
				if(ContainsTopic(cnvDic[trgConv])) {
					tpcDic.Remove(cnvDic[trgConv]);
				}
				// Conv削除
				cnvDic.Remove(trgConv);
			}
		}
		/// <summary>
		/// Itemを追加する
		/// </summary>
		/// <param name="trgTopic">対象のTopic</param>
		/// <param name="trgItem">Item</param>
		public void AddItem(string trgTopic, string trgItem) {
			if(idInst == 0)
				return;
			if(ContainsTopic(trgTopic)) {
				tpcDic[trgTopic].AddItem(trgItem);
			}
		}
		/// <summary>
		/// Itemを削除する
		/// </summary>
		/// <param name="trgTopic">対象のTopic</param>
		/// <param name="trgItem">Item</param>
		public void RemoveItem(string trgTopic, string trgItem) {
			if(idInst == 0)
				return;
			if(ContainsTopic(trgTopic)) {
				tpc = tpcDic[trgTopic];
				tpc.RemoveItem(trgItem);
			}
		}
		/// <summary>
		/// 文字列ハンドルを作成する
		/// </summary>
		/// <param name="target">対象の文字列</param>
		/// <returns>作成した文字列ハンドル(エラー時にはIntPtr.Zero)</returns>
        public IntPtr CreateStringHdl(string target) {
            if (idInst == 0) {
                return IntPtr.Zero;
            }
            // The caller owns the returned handle and must release it with FreeStringHdl.
            return Ddeml.DdeCreateStringHandle(idInst, target, codePage);
        }
		/// <summary>
		/// 文字列ハンドルを開放する
		/// </summary>
		/// <param name="target">対象の文字列ハンドル</param>
		public void FreeStringHdl(IntPtr target) {
			if(idInst == 0)
				return;
			Ddeml.DdeFreeStringHandle(idInst, target);
		}
		/// <summary>
		/// 本クラスの情報を全消去する
		/// idInstの値により全てのメンバ関数、プロパティのI/Fを使用不可にする
		/// </summary>
		public void Clear() {
			// Frees the service string handle before the ID is zeroed, since the free call needs
			// the still-valid instance ID. Afterwards every member guarded by idInst == 0 returns
			// early or returns an empty value.
			srv.Clear();
			idInst = 0;
		}
        #endregion
    }
}
