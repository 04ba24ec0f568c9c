using System;
using System.Text;
using System.Runtime.InteropServices;          //DLL用

namespace DdeCnt
{

// ■■DLLインポートクラス
	public  class Ddeml{

//    変数定義
		//最大文字数
		public	const uint		MAX_STRING_SIZE		= 255;

		//クライアントアプリケーション
		/*■■APPCMD_CLIENTONLY : アプリケーションはクライアントとしてのみ動くらしい*/
		public	const uint		APPCMD_CLIENTONLY	= 0x0010;
		/*■■APPCMD_FILTERINITS : フィルタを通過しないようにするらしい*/
		public	const uint		APPCMD_FILTERINITS	= 0x0020;
		/*■■APPCMD_MASK :  用途不明*/
		public	const uint		APPCMD_MASK		= 0x0FF0;
		/*■■CBR_BLOCK : 返答を保留する際の保留用戻り値*/
		public	const uint		CBR_BLOCK		= 0xffffffff;
		/*■■CBF_SKIP_DISCONNECTS : 切断メッセージはコールバックされない*/
		public	const uint		CBF_SKIP_DISCONNECTS	= 0x00200000;
		/*■■CBF_SKIP_REGISTRATIONS : サービス登録メッセージはコールバックされない*/
		public	const uint		CBF_SKIP_REGISTRATIONS	= 0x00080000;
		/*■■CBF_FAIL_SELFCONNECTIONS : 自分のサービスへの接続はしない*/
		public	const uint		CBF_FAIL_SELFCONNECTIONS	= 0x00001000;
		/*■■CBF_FAIL_CONNECTIONS : 接続要求を受け付けない*/
		public	const uint		CBF_FAIL_CONNECTIONS	= 0x00002000;
		/*■■CBF_SKIP_CONNECT_CONFIRMS : Nullハンドル(相手のサーバへの通信の始め)を
												    CBF_FAIL_ADVISES指定でも受け取るようにする*/
		public	const uint		CBF_SKIP_CONNECT_CONFIRMS	= 0x00040000;
		/*■■CBF_FAIL_ALLSVRXACTIONS : サーバからの通信を受け取らない
		  CBF_FAIL_ADVISES :
		  CBF_FAIL_EXECUTES :
		  CBF_FAIL_POKES :
		  CBF_FAIL_REQUESTS :*/
		public	const uint		CBF_FAIL_EXECUTES		= 0x00008000;
		/// <summary>
		/// These CBF_FAIL_ flags make DDEML refuse the transaction type without calling the
		/// callback.
		/// </summary>
		public	const uint		CBF_FAIL_POKES			= 0x00010000;
		public	const uint		CBF_FAIL_REQUESTS		= 0x00020000;
		public	const uint		CBF_FAIL_ADVISES		= 0x00004000;
		/// <summary>
		/// Bit OR of all the CBF_FAIL_ flags from 0x1000 through 0x20000.
		/// </summary>
		public	const uint		CBF_FAIL_ALLSVRXACTIONS	= 0x0003f000;

		//アプリケーションクラス
		/*■■APPCLASS_STANDARD : 標準のDDE通信クラス*/
		public	const uint		APPCLASS_STANDARD		= 0x00000000;
		/*■■APPCLASS_MONITOR : 監視プログラム専用クラス*/
		public	const uint		APPCLASS_MONITOR		= 0x00000001;
		/*■■APPCLASS_MASK :  用途不明*/
		public	const uint		APPCLASS_MASK			= 0x0000000F;

		//WideCharacterToMultibyte
		public const int CP_WINANSI = 1004;
		/// <summary>
		/// DdeCreateStringHandle and DdeQueryString in this class take one of these code pages.
		/// </summary>
		public const int CP_WINUNICODE = 1200;
		
		//ストラクチャ
		/*■■CF_TEXT : テキスト型フォーマットのメッセージらしい*/
		public const uint CF_TEXT =  1;

		//DDE通信のコールバック
		public	delegate IntPtr DdeCallback( uint uType , uint uFmt , IntPtr hConv , IntPtr hsz1 , IntPtr hsz2 , IntPtr hData , IntPtr dwData1 , IntPtr dwData2 );
												/*◆uType : サーバの動作の取得
												  XTYP_ADVDATA : リンク情報が変更された
												  XTYP_ADVREQ : WM_DDE～_REQUESTの受信(?)
												  XTYP_ADVSTART : WM_DDE～_ADVISE受信(リンク要求受付)
												  XTYP_ADVSTOP : WM_DDE～_UNADVISE受信(リンク解除)
												  XTYP_EXECUTE : WM_DDE_～_EXECUTE受信
												  XTYP_CONNECT : WM_DDE_～_INITIATE受信(リンク受付決定)
												  XTYP_DISCONNECT : 切断
												  ◆hConv : トランザクションの際のハンドル値*/

		//■■DdeInitialize : DDE通信の初期化
		[DllImport("user32.dll", EntryPoint="DdeInitialize")]
		public	static	extern	uint	DdeInitialize( ref uint pidInst , DdeCallback pfnCallback , uint afCmd , uint ulRes );
							/*◆pidInst :  返却値　DDE通信のインスタンス
							  アプリケーションごとに登録
							  ◆pfnCallback : デリゲート
							  ◆afCmd : 使用するアプリケーションクラス
								APPCLASS_STANDARD : 標準のDDE通信クラス
								APPCLASS_MONITOR : 監視プログラム専用クラス
								フィルタリング(?)のオプション
								APPCMD_CLIENTONLY : クライアントとしてのみ動く
								APPCMD_FILTERINITS : メッセージがコールバックに送られてこないようにする
								◆ulRes : 将来用の拡張パラメータ*/

		//■■DdeUninitialize : DDE通信の終了
		[DllImport("user32.dll", EntryPoint="DdeUninitialize")]
		public	static	extern	bool	DdeUninitialize( uint idInst );
					/*◆idInst : DDEインスタンス返却値*/

		//■■DdeConnect : トラポジション(応答要求)の送信
		[DllImport("user32.dll", EntryPoint="DdeConnect")]
		public	static	extern	IntPtr	DdeConnect( uint idInst , IntPtr hszService , IntPtr hszTopic , IntPtr pCC );
											/*◆hszService : サーバサービスの名前ハンドル値(初期化時にもらった)
											  ◆hszTopic : DDE通信のトピックハンドル値(自分でもらったり仮想サーバからもらったり)
											  ◆pCC : CONVCONTEXT構造体のポインタ
											  コンテキスト情報詳細(規定値はNULL)*/
		//■■DdeDisconnect : 通信の切断
		[DllImport("user32.dll", EntryPoint="DdeDisconnect")]
		public	static	extern	bool	DdeDisconnect( IntPtr hConv );
					/*◆hConv : トランザクションの際のハンドル値*/

		//■■文字列ハンドルの生成と破棄
		[DllImport("user32.dll", EntryPoint="DdeCreateStringHandle")]
		public	static	extern	IntPtr	DdeCreateStringHandle( uint idInst , string psz , int iCodePage );
							/*◆idInst : DDEインスタンスの返却値
							  ◆psz : 文字を含む値
							  ◆icodPage : 文字列使用するコードページ
							  ・CP_WINANSI : link
							  ・CP_WINUNICODE : */

		[DllImport("user32.dll", EntryPoint="DdeFreeStringHandle")]
		public	static	extern	bool	DdeFreeStringHandle( uint idInst , IntPtr hsz );
							/*◆idInst : DDEインスタンスの返却値
							  ◆hsz : 文字ハンドル値(DdeCreateStringHandleの返却値)*/

		//■■DdeQueryString : DDE文字列からシステム標準文字列取得
		[DllImport("user32.dll", EntryPoint="DdeQueryString")]
		public	static	extern	uint	DdeQueryString( uint idInst , IntPtr hsz , StringBuilder psz , uint cchMax , int iCodePage );
							/*◆idInst : DDEインスタンスの返却値
							  ◆hsz : 文字ハンドル値(DdeCreateStringHandleの返却値)
							  ◆psz : 設定文字列へのポインタ
							  ◆cchMax : ハンドルbszが示す文字列の最大長をバイト単位で付与?
							  ◆iCodPage : 文字列使用するコードページ
							  ・CP_WINANSI : link
							  ・CP_WINUNICODE : */

		//■■DdeGetData : データハンドルからデータ取得
		[DllImport("user32.dll", EntryPoint="DdeGetData")]
		public	static	extern	uint 	DdeGetData( IntPtr hData , [Out] byte[] pDst , uint cbMax , uint cbOff );
							/*◆hData : データハンドル(DdeAccessData返却値ならなんでもよい)
							  ◆pSrc : データへのポインタ(ハンドル値)
							  [Out] : Outに指定するとpDstポインタが指すメモリ領域は
									CLRの最適化から除外される(DllImportで実装しているメソッドの場合のみ有効？)
							  ◆cbMax : データの大きさ(バイト単位)
							  ◆cbOff : pDstポインタ(ハンドル値)の先頭から何バイト目からデータを取得するか*/

		//■■DdeClientTransaction : 同期トランザクションのインスタンスを作成(返答を待つ)
		[DllImport("user32.dll", EntryPoint="DdeClientTransaction")]
		public	static	extern	IntPtr	DdeClientTransaction( byte[] pData , uint cbData , IntPtr hConv , IntPtr hszItem ,
																uint wFmt , uint wType , uint dwTimeout , IntPtr pdwResult );
								/*◆pData : データへのポインタ(ハンドル値)
								  ◆cbData : pdataのデータバイト長
								  pDataがデータの場合(XTYP_POKE)のみ使用。pDataに0を指定した場合は
								  cbDataの値は無視される
								  ◆hConv : 通信のセッション
								  ◆hszItem : クライアントからサーバへはアイテム名表示し、サーバからクライアントへは
								         データアイテムと関連付けられているアイテム名を示しているらしい
								  ◆wFmt : データのクリップボードフォーマット(データセットする場合はCBF_を指定)
								  ◆wType : 通信情報(トランザクションの意図とアクションの条件を表す文字列)
								  	XTYP_REQUEST -> DDE_FNOTPROCESSEDリターンはオプションで定義できる期間失敗する
											XTYP_POKE -> DDE_FNOTPROCESSEDリターンはタイムアウトの設定項が終わったときサーバソフトの返答が無いとみなす

									XTYP_ADVSTART
									XTYP_ADVSTOP
									XTYP_CONNECT
									XTYP_DISCONNECT
									XTYP_EXECUTE
									XTYP_REGISTER
									XTYP_UNREGISTER
									XTYP_ERROR
									XTYP_WILDCONNECT
									XTYP_ADVREQ
									XTYP_POKE
									XTYP_REQUEST
								

								  ◆dWTimeOut : タイムアウトの設定値
								  XTYP_ADVSTARTからXTYP_ADVSTOPの間はタイムアウト値は常に0
								  ◆pdwResult : 返答値へのポインタ(ハンドル値)*/

		//■■DdeAbandonTransaction : 非同期のキャンセル
		[DllImport("user32.dll", EntryPoint="DdeAbandonTransaction")]
		public	static	extern	bool	DdeAbandonTransaction( uint idInst , IntPtr hConv , uint idTransaction );
								/*◆idInst : DDEインスタンスの返却値
								  ◆hConv : データハンドル(DdeAccessData返却値ならなんでもよい)
								  ◆idTransaction : DdeClientTransaction の dwTimeout 配置が0でない場合ゼロを戻した場合に
								  返されるインスティチュート識別子らしい*/

		//■■DdeAccessData : 共有メモリへのアクセスポインタを取得
		[DllImport("user32.dll", EntryPoint="DdeAccessData")]
		public	static	extern	IntPtr	DdeAccessData( IntPtr hData , IntPtr pcbDataSize );
								/*◆hData : データハンドル(DdeAccessData返却値ならなんでもよい)
								  ◆pcbDataSize : オブジェクト内のデータへのポインタ(共有メモリへのポインタらしい)*/

		//■■DdeUnaccessData : アクセスを終了する時必須
		[DllImport("user32.dll", EntryPoint="DdeUnaccessData")]
		public	static	extern	bool	DdeUnaccessData( IntPtr hData );
							/*hData : データハンドル(DdeAccessData返却値ならなんでもよい)*/

		//■■DdeFreeDataHandle : DDE通信のデータハンドル値の削除
		[DllImport("user32.dll", EntryPoint="DdeFreeDataHandle")]
		public static extern bool DdeFreeDataHandle( IntPtr hData );
							/*◆hData : データハンドル(DdeAccessData返却値ならなんでもよい)*/

		//■■DdeNameService : DDE通信のサーバへのクライアントからのアクセス登録
		[DllImport("user32.dll", EntryPoint="DdeNameService")]
		public static extern IntPtr DdeNameService( uint idInst , IntPtr hsz1 , IntPtr hsz2 , uint afCmd );
							/*idInst : DDE通信のインスタンス
							  ◆hsz1 : サーバ名ハンドル
							  ◆hsz2 : クライアント側のトピック名ハンドル
							  ◆afCmd : サーバ登録必須パラメータ
							  ・DNS_FILTERON : フィルタ通過して登録?
							  ・DNS_MT~ : 用途不明_多分DDEML1.0用*/
		//■■DdeNameServiceの上記フィルタ系を実施するのに必要になる
		public	const uint		DNS_REGISTER		= 0x0001;
		//■■上記登録解除
		public	const uint		DNS_UNREGISTER		= 0x0002;

		//■■DdePostAdvise : サーバからクライアントへの変更通知を送信
		[DllImport("user32.dll", EntryPoint="DdePostAdvise")]
		public static extern bool DdePostAdvise( uint idInst , IntPtr hszTopic , IntPtr hszItem );
						/*idInst : DDE通信のインスタンス
						  ◆hszTopic : DDE通信のトピックハンドル値(自分でもらったり仮想サーバからもらったり)
						  ◆hszItem : アイテム名を表す文字ハンドル値
						  (サーバからクライアントへはデータアイテムと関連付けられているアイテム名を示している)*/


		//■■DdeCreateDataHandle : DDE通信のデータハンドルを作成
		[DllImport("user32.dll", EntryPoint="DdeCreateDataHandle")]
		public static extern IntPtr DdeCreateDataHandle( uint idInst , byte[] pSrc , uint cb , uint cbOff , IntPtr hszItem , uint wFmt , uint afCmd );
							/*idInst : DDE通信のインスタンス
							  ◆pSrc : データへのポインタ(ハンドル値)
							  ◆cb : データオブジェクト長(バイト)
							  ◆cbOff : 新しいオブジェクト内のの先頭からオフセットバイト(pSrcから始める)
							  ◆hszItem : アイテム名を表す文字ハンドル値
							  (サーバからクライアントへはデータアイテムと関連付けられているアイテム名を示している)
							  ◆wFmt : クリップボードフォーマット
							  ◆afCmd : DDEデータハンドルのフラグ
							  ・HDATA_APPOWNED(DDE_FAPPOWNS)：所有者がアプリケーションなので、public。完了したらF.Free
							  ・0x0000 全てのアプリケーションにデータ渡せる。DdeFreeDataHandle呼ぶことでのみ開放できる*/

		//■■DDE通信のエラーリストハンドル値を取得
		[DllImport("user32.dll", EntryPoint="DdeGetLastError")]
		public static extern uint DdeGetLastError( uint idInst );
						/*◆idInst : DDE通信のインスタンス*/


		// 定義済データ
		public	const uint		DMLERR_NO_ERROR		= 0;	// successful return
		/// <summary>
		/// DDEML error codes fall in the range DMLERR_FIRST to DMLERR_LAST and are read with
		/// DdeGetLastError.
		/// </summary>
		public	const uint		DMLERR_FIRST			= 0x4000;
		public	const uint		DMLERR_ADVACKTIMEOUT	= 0x4000;
		public	const uint		DMLERR_BUSY			= 0x4001;
		public	const uint		DMLERR_DATAACKTIMEOUT	= 0x4002;
		public	const uint		DMLERR_DLL_NOT_INITIALIZED	= 0x4003;
		public	const uint		DMLERR_DLL_USAGE		= 0x4004;
		public	const uint		DMLERR_EXECACKTIMEOUT	= 0x4005;
		public	const uint		DMLERR_INVALIDPARAMETER	= 0x4006;
		public	const uint		DMLERR_LOW_MEMORY		= 0x4007;
		public	const uint		DMLERR_MEMORY_ERROR	= 0x4008;
		public	const uint		DMLERR_NOTPROCESSED	= 0x4009;
		public	const uint		DMLERR_NO_CONV_ESTABLISHED=0x400a;
		public	const uint		DMLERR_POKEACKTIMEOUT	= 0x400b;
		public	const uint		DMLERR_POSTMSG_FAILED	= 0x400c;
		public	const uint		DMLERR_REENTRANCY		= 0x400d;
		public	const uint		DMLERR_SERVER_DIED	= 0x400e;
		public	const uint		DMLERR_SYS_ERROR		= 0x400f;
		public	const uint		DMLERR_UNADVACKTIMEOUT	= 0x4010;
		public	const uint		DMLERR_UNFOUND_QUEUE_ID= 0x4011;
		public	const uint		DMLERR_LAST			= 0x4011;

		//戻り値用。各ハンドル値を返却するところでNULLで発行する
		public	const uint		DDE_FNOTPROCESSED	= 0x0000;	//偽値 or 0
		/// <summary>
		/// DDE_FACKREQ and DDE_FACK share bit 0x8000; which one applies depends on the message.
		/// </summary>
		public	const uint		DDE_FACKREQ		= 0x8000;
		public	const uint		DDE_FREQUESTED	= 0x1000;
		public	const uint		DDE_FACK		= 0x8000;
		public	const uint		DDE_FBUSY		= 0x4000;
		public	const uint		DDE_FAPPSTATUS	= 0x00FF;	//所有者情報ビット上位8つ?

		public	const uint		DDE_FRELEASE		= 0x2000;
		/// <summary>
		/// DDE_FDEFERUPD and DDE_FBUSY share bit 0x4000.
		/// </summary>
		public	const uint		DDE_FDEFERUPD		= 0x4000;

		//DdePostAdvise が処理する通知型を指定(SERVERのエントリからはCLIENTのエントリへはDNS_FILTERON通知のみ)
		public	const uint		DNS_FILTERON		= 0x0004;
		public	const uint		DNS_FILTEROFF		= 0x0008;

		//DdeCallback : uType 型
			//XTYPF_NOBLOCK : ブロックチェックされないらしい
		public	const uint		XTYPF_NOBLOCK		= 0x0002;	// prohibit synch transaction
		public	const uint		XTYPF_NODATA		= 0x0004;	// prohibit WM_DDE_DATA
		public	const uint		XTYPF_ACKREQ		= 0x0008;	// force WM_DDE_DATA to ack

			//XCLASS_ : 使用する型
		public	const uint		XCLASS_MASK			= 0xFC00;	// 最大64

			//XCLASS_BOOL : 実質ブール型 -> 0以外を返すか 0 を返すかで処理変更
		public	const uint		XCLASS_BOOL			= 0x1000;

			//XCLASS_DATA : 実質バイト(IntPtr)型 -> 戻り値の IntPty が hData そのもの or CBR_BLOCK で設定が変わる
			//CBR_BLOCK : hDataDDE_FNOTPROCESSEDが偽値な処理が保留される
		public	const uint		XCLASS_DATA			= 0x2000;

			//XCLASS_FLAGS :実質フラグ型。戻り値は使用しない
		public	const uint		XCLASS_FLAGS		= 0x4000;

		/// <summary>
		/// Notification class: the callback's return value is ignored.
		/// </summary>
		public	const uint		XCLASS_NOTIFICATION	= 0x8000;

		//uTypeを示す
		public	const uint		XTYP_ERROR			= 0x8002;	//XTYP_ERROR
		/// <summary>
		/// The low byte of each type sits under XTYP_MASK, and its class bit comes from XCLASS_.
		/// </summary>
		public	const uint		XTYP_ADVDATA		= 0x4010;	//XTYP_ADVDATA
		public	const uint		XTYP_ADVREQ			= 0x2022;	//XTYP_ADVREQ
		/// <summary>
		/// 0x1030 is XCLASS_BOOL 0x1000 plus code 0x30, so the callback answers with zero or
		/// nonzero.
		/// </summary>
		public	const uint		XTYP_ADVSTART		= 0x1030;	//XTYP_ADVSTART
		public	const uint		XTYP_ADVSTOP		= 0x8040;	//XTYP_ADVSTOP
		public	const uint		XTYP_EXECUTE		= 0x4050;	//XTYP_EXECUTE
		public	const uint		XTYP_CONNECT		= 0x1062;	//XTYP_CONNECT
		public	const uint		XTYP_CONNECT_CONFIRM= 0x8072;	//XTYP_CONNECT_CONFIRM
		public	const uint		XTYP_XACT_COMPLETE	= 0x8080;	//XTYP_XACT_COMPLETE
		public	const uint		XTYP_POKE			= 0x4090;	//XTYP_POKE
		public	const uint		XTYP_REGISTER		= 0x80A2;	//XTYP_REGISTER
		/// <summary>
		/// 0x20B0 is XCLASS_DATA plus 0xB0, so the callback returns a data handle or zero.
		/// </summary>
		public	const uint		XTYP_REQUEST		= 0x20B0;	//XTYP_REQUEST
		public	const uint		XTYP_DISCONNECT		= 0x80C2;	//XTYP_DISCONNECT
		public	const uint		XTYP_UNREGISTER		= 0x80D2;	//XTYP_UNREGISTER
		public	const uint		XTYP_WILDCONNECT	= 0x20E2;	//XTYP_WILDCONNECT
		public	const uint		XTYP_MONITOR		= 0x80F2;	//XTYP_MONITOR

		/// <summary>
		/// Shifting by 4 turns a masked type into an index; for example, (0x20B0 &amp; 0xF0)
		/// &gt;&gt; 4 = 0x0B.
		/// </summary>
		public	const uint		XTYP_SHIFT			= 0x0004;	// shift value for XTYP_ error
		public	const uint		XTYP_MASK			= 0x00F0;	// mask to get XTYP_ error

		public	const uint		CBF_SKIP_UNREGISTRATIONS	= 0x00100000;

		/// <summary>
		/// Covers every CBF_SKIP_ flag from 0x40000 through 0x200000.
		/// </summary>
		public	const uint		CBF_SKIP_ALLNOTIFICATIONS	= 0x003c0000;

		/// <summary>
		/// Used as the dwTimeout of DdeClientTransaction to make the call asynchronous.
		/// </summary>
		public	const uint		TIMEOUT_ASYNC			= 0xffffffff;
	}	//class Ddeml

}	//namespace DdeCnt
