/*
 * Acts as a DDE server. Initialize creates an instance that rejects executes and pokes, then
 * registers the service name. Connects, requests and advise start or stop arrive in
 * onSrvDdeCallback, which turns the handles into ContentData and leaves the decision to the
 * events: TargetCheck accepts or refuses, GetData supplies request data, StartAdvise and
 * StopAdvise notify. PostAdvise queues content in postItemList and calls DdePostAdvise. The
 * XTYP_ADVREQ callbacks that call triggers read the front entry, and PostAdvise removes it after
 * the call returns.
 */
using System;
using System.Runtime.InteropServices;          //DLL用

namespace DdeCnt
{

public class Server{
	private	EntryData	srvEntry;								//●サービスの登録情報
	private	Ddeml.DdeCallback	srvCallback;						//●コールバック関数
	/// <summary>
	/// Advise values waiting to be sent; only the front entry is read, and it is removed after each
	/// PostAdvise call.
	/// </summary>
	private	System.Collections.Generic.List<ContentData>	postItemList	= new System.Collections.Generic.List<ContentData>();
														//通知するデータの情報

#region コールバック　デリゲートと定義イベント
//コールバック　デリゲートと定義イベント-----------------------------------------------
	public delegate bool SvrAppDlg( object sender, ContentData trgData );			//通知型決定
	/// <summary>
	/// The ref parameter lets the handler fill in or replace the content, and its BData becomes the
	/// reply.
	/// </summary>
	public delegate bool SvrDatDlg( object sender, ref ContentData trgData );		//通知型決定
	/// <summary>
	/// Checked for connects, requests and advise start and stop; returning false refuses the
	/// transaction.
	/// </summary>
	public event SvrAppDlg	TargetCheck;							//●サービスとトピック名による対象チェック通知
	public event SvrDatDlg	GetData;							//●通知するデータの取得
	public event SvrAppDlg	StartAdvise;							//●要求受付アプリケーションコールバック
	public event SvrAppDlg	StopAdvise;							//●要求停止アプリケーションコールバック
#endregion
#region メソッド
//■■セットアップ
	public void Initialize( string trgService ){
		//■■DDE初期化
		uint		RtnDdeRes;							//戻り値
		// These flags make DDEML reject executes and pokes without calling back, and skip service
		// registration and unregistration notices.
		uint		CbFlags		= Ddeml.CBF_FAIL_EXECUTES | Ddeml.CBF_FAIL_POKES |
						  Ddeml.CBF_SKIP_REGISTRATIONS | Ddeml.CBF_SKIP_UNREGISTRATIONS;
		uint		lpdwInst	= 0;
		srvCallback		= new Ddeml.DdeCallback( onSrvDdeCallback );
		RtnDdeRes		= Ddeml.DdeInitialize( ref lpdwInst , srvCallback , CbFlags , 0 );
		if( RtnDdeRes != Ddeml.DMLERR_NO_ERROR ){
			lpdwInst		= 0;
			srvCallback		= null;
			throw new Exception( "[Initialize] : DDEMLの初期化に失敗しました。" );
		}
		if( lpdwInst == 0 ){
			srvCallback		= null;
			throw new Exception( "[Initialize] : DDEMLの初期化が不正です。" );
		}
		//■■サービス登録
		srvEntry		= new EntryData( lpdwInst , trgService );					//サービス名の登録
		// A zero return means the service name could not be registered.
		IntPtr		wTest		= Ddeml.DdeNameService( srvEntry.IdInst , srvEntry.HdlSrevice , IntPtr.Zero , Ddeml.DNS_REGISTER );
		if ( wTest == IntPtr.Zero ){									//サービス名登録失敗チェック
			throw new Exception( "[Initialize] : サービス【" + trgService + "】の登録に失敗しました。" );
		}
	}
	
//■■終了処理
	public void Uninitialize(){
		bool	wRtnDdeRes	= true;
		srvEntry.RemoveAllTopic();
		if( srvEntry.HdlSrevice != IntPtr.Zero ){							//サービス登録が成功している場合はサービス名を解除する
			Ddeml.DdeNameService( srvEntry.IdInst , srvEntry.HdlSrevice , IntPtr.Zero , Ddeml.DNS_UNREGISTER );
		}
		if( srvEntry.IdInst != 0 ){									//DDE初期化に成功している場合はIDを廃棄する
			wRtnDdeRes		= Ddeml.DdeUninitialize( srvEntry.IdInst );
		}
		srvEntry.Clear();
		// The entry is cleared before the exception, so it is reset even when DdeUninitialize
		// fails.
		if( wRtnDdeRes == false ){
			throw new Exception( "[Uninitialize] DDEのリソース破棄に失敗しました" );
		}
	}

//■■DDEサーバからクライアントへの投げる
	public bool PostAdvise( ContentData trgContent ){
		//初期化判定
		if( srvEntry == null ){
			return	false;
		}
		//存在しない場合
		if( srvEntry.ContainsItem( trgContent ) == false ){
			return	false;
		}

		// The content is queued before DdePostAdvise because the XTYP_ADVREQ callbacks it triggers
		// read postItemList[0].
		postItemList.Add(trgContent);

		//トピックとアイテムのハンドル作成
		IntPtr		wHdlTopic	= srvEntry.CreateStringHdl( trgContent.Topic );
		IntPtr		wHdlItem	= srvEntry.CreateStringHdl( trgContent.Item );
		//クライアントへのデータ送信
		bool		wRtn		= Ddeml.DdePostAdvise( srvEntry.IdInst , wHdlTopic , wHdlItem );
		//ハンドル開放
		srvEntry.FreeStringHdl( wHdlTopic );
		srvEntry.FreeStringHdl( wHdlItem );

        // The front entry is removed whether or not the post succeeded, so no stale value stays
        // at the front of the queue.
        postItemList.RemoveAt(0);
		return	wRtn;
	}

#endregion
#region コールバック関数
//■■コールバック関数
	private IntPtr onSrvDdeCallback( uint uType , uint uFmt , IntPtr hConv , IntPtr hsz1 , IntPtr hsz2 , IntPtr hData , IntPtr dwData1 , IntPtr dwData2 ){
		ContentData 		wData;
		switch( uType ){
		case Ddeml.XTYP_CONNECT:
			//文字列解読
			wData		= new ContentData( srvEntry.GetQueryString( hsz2 ) , srvEntry.GetQueryString( hsz1 ) );
			//対象サービス違いの場合
			if( srvEntry.EqualsService( wData ) == false ){
				break;
			}

			//■■アプリケーションコールバック
			if( TargetCheck == null ){							//対象チェック依頼がない場合は停止
				break;
			}
			if( TargetCheck( this , wData ) == false ){					//アプリケーションコールバック
				break;
			}

			// A nonzero return accepts the conversation.
			return	new IntPtr( 1 );

		case Ddeml.XTYP_CONNECT_CONFIRM:
			//文字列解読
			wData		= new ContentData( srvEntry.GetQueryString( hsz2 ) , srvEntry.GetQueryString( hsz1 ) );
			//対象サービス違いの場合
			if( srvEntry.EqualsService( wData ) == false ){
				break;
			}

			//■■トピック登録
			srvEntry.AddTopic( hConv , wData.Topic );

			//■■戻り値
			return	IntPtr.Zero;

		case Ddeml.XTYP_DISCONNECT:
			srvEntry.CloseConv( hConv );
			return	IntPtr.Zero;

	//■■提供要求
		case Ddeml.XTYP_REQUEST:
			//文字列に解読
			wData		= new ContentData( srvEntry.StrService , srvEntry.GetQueryString( hsz1 ) , srvEntry.GetQueryString( hsz2 ) );

			//■■アプリケーションコールバック
			if( TargetCheck == null ){							//対象チェック依頼がない場合は停止
			return	IntPtr.Zero;
			}
			if( TargetCheck( this , wData ) == false ){					//アプリケーションコールバック
				return	IntPtr.Zero;
			}
			if( GetData == null ){								//データ取得依頼
				return	IntPtr.Zero;
			}
			// After a successful GetData, the handler must leave BData set, because its length
			// sizes the reply.
			if( GetData( this , ref wData ) == false ){
				return	IntPtr.Zero;
			}

			//■■データの送信
			//DDEMLデータオブジェクトの作成
			IntPtr	wHdlData	= Ddeml.DdeCreateDataHandle( srvEntry.IdInst , wData.BData , (uint)wData.BData.Length , 0 , hsz2 , wData.Fmt , 0 );
			return	wHdlData;

	//■■アイテム監視開始
		case Ddeml.XTYP_ADVSTART:
			//文字列に解読
			wData		= new ContentData( srvEntry.StrService , srvEntry.GetQueryString( hsz1 ) , srvEntry.GetQueryString( hsz2 ) );

			//■■対象チェック
			if( TargetCheck == null ){							//対象チェック依頼がない場合は停止
				return	IntPtr.Zero;
			}
			if( TargetCheck( this , wData ) == false ){					//アプリケーションコールバック
				return	IntPtr.Zero;
			}

			//■■監視項目の状態変更
			srvEntry.AddItem( wData.Topic , wData.Item );

			//■■アプリケーションコールバック
			if( StartAdvise != null ){							//通知が必要な場合は処理
				StartAdvise( this , wData );						//アプリケーションコールバック
			}

			//■■戻り値
			return	new IntPtr(1);

	//■■アイテム監視停止
		case Ddeml.XTYP_ADVSTOP:
			//文字列に解読
			wData		= new ContentData( srvEntry.StrService , srvEntry.GetQueryString( hsz1 ) , srvEntry.GetQueryString( hsz2 ) );

			//■■対象チェック
			if( TargetCheck == null ){							//対象チェック依頼がない場合は停止
				return	IntPtr.Zero;
			}
			if( TargetCheck( this , wData ) == false ){					//アプリケーションコールバック
				return	IntPtr.Zero;
			}

			//■■監視項目の状態変更
			srvEntry.RemoveItem( wData.Topic , wData.Item );

			//■■アプリケーションコールバック
			if( StopAdvise == null ){							//通知が必要な場合は処理
				return	IntPtr.Zero;
			}
			StopAdvise( this , wData );							//アプリケーションコールバック

			//■■戻り値
			return	IntPtr.Zero;

	//■■値のPostAdvise
		case Ddeml.XTYP_ADVREQ:
			wData		= new ContentData( srvEntry.StrService , srvEntry.GetQueryString( hsz1 ) , srvEntry.GetQueryString( hsz2 ) );

			//先送りキュー情報が空の場合
			if(postItemList.Count == 0){
				return	IntPtr.Zero;
			}

			//先送りキュー情報と合わない場合
			if(postItemList[0].Topic != wData.Topic){
				return	IntPtr.Zero;
			}
			if(postItemList[0].Item != wData.Item){
				return	IntPtr.Zero;
			}

			//■■データの送信
			//DDEMLデータオブジェクトの作成
			return	Ddeml.DdeCreateDataHandle( srvEntry.IdInst , postItemList[0].BData , (uint)postItemList[0].BData.Length , 0 , hsz2 , postItemList[0].Fmt , 0 );

		}
		// Unhandled types and the refused connect cases end here; a zero return refuses a connect.
		return	IntPtr.Zero;
	}
#endregion
}	//class  Server

}	//namespace DdeCnt
