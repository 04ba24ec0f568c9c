/*
 * Acts as a DDE client through DDEML. Initialize creates a client-only instance whose callback is
 * onCliDdeCallback, and keeps the instance id and service name in cliEntry. AddTopic opens one
 * conversation per topic. AddItem starts an advise loop on an item in a topic that is already
 * connected. After that, each server update arrives as XTYP_ADVDATA, is copied into a ContentData
 * and is passed to RecieveData. ReqItem instead asks once and waits for the reply. Calls must go
 * in the order Initialize, AddTopic, AddItem, because AddItem returns without acting when its
 * topic has no conversation.
 */
using System;
using System.Runtime.InteropServices;          //DLL用

namespace DdeCnt
{

public class Client{
	private	EntryData		cliEntry;		//登録中の実行対象
	/// <summary>
	/// Keeping the delegate in a field keeps it reachable by the garbage collector for as long as
	/// DDEML may call it through the pointer given to DdeInitialize.
	/// </summary>
	private	Ddeml.DdeCallback	cliCallback;		//コールバック関数

	/// <summary>
	/// For RecieveData, true becomes DDE_FACK and false becomes DDE_FNOTPROCESSED; the return from
	/// CloseConv is ignored.
	/// </summary>
	public delegate bool CliAppDlg( object sender, ContentData trgData );
	public event CliAppDlg RecieveData;					//データ通信イベント
	public event CliAppDlg CloseConv;					//サーバとの切断イベント

//■■セットアップ   
	public void Initialize( string trgService ){
		//DDEML使用準備
		uint	RtnDdeRes;
		uint	lpdwInst	= 0;
		cliCallback		= new Ddeml.DdeCallback( onCliDdeCallback );
		// APPCMD_CLIENTONLY keeps this instance from acting as a server; DdeInitialize writes the
		// new instance id into lpdwInst.
		RtnDdeRes		= Ddeml.DdeInitialize( ref lpdwInst , cliCallback , Ddeml.APPCMD_CLIENTONLY , 0 );
		if( RtnDdeRes != Ddeml.DMLERR_NO_ERROR ){
			lpdwInst		= 0;
			cliCallback		= null;
			throw new Exception( "[Initialize] : DDEMLの初期化に失敗しました。" );
		}
		// A zero id is rejected even on success, because every other method reads IdInst 0 as not
		// initialized.
		if( lpdwInst == 0 ){
			cliCallback		= null;
			throw new Exception( "[Initialize] : DDEMLの初期化が不正です。" );
		}
		//サービス名のDDE文字変換
		cliEntry	= new EntryData( lpdwInst , trgService );
	}
	
//■■終了処理
	public void Uninitialize(){
		// Runs before DdeUninitialize so the entry's topics are dropped while the instance they
		// were made under still exists.
		cliEntry.RemoveAllTopic();						//全トピックの廃止
		if( cliEntry.IdInst != 0 ){
			Ddeml.DdeUninitialize( cliEntry.IdInst );	//IDの廃棄
		}
		cliEntry.Clear();
	}
	
//■■コールバック関数
	private IntPtr onCliDdeCallback( uint uType , uint uFmt , IntPtr hConv , IntPtr hsz1 , IntPtr hsz2 , IntPtr hData , IntPtr dwData1 , IntPtr dwData2 ){
		ContentData	wData		= null;
		uint		wLength		= 0;
		byte[]		wPData		= null;
		// Only advise data and disconnects are handled; every other transaction type gets a zero
		// handle.
		switch( uType ){
		case Ddeml.XTYP_ADVDATA:
			// For advise data hsz1 names the topic and hsz2 the item, matching the constructor's
			// order of service, topic, item.
			wData			= new ContentData( cliEntry.StrService , cliEntry.GetQueryString( hsz1 ) , cliEntry.GetQueryString( hsz2 ) );
			// Updates for items not registered through AddItem are refused.
			if( cliEntry.ContainsItem( wData ) == false ){					//未登録対象の場合
				return	(IntPtr)Ddeml.DDE_FNOTPROCESSED;
			}
			if( hData == IntPtr.Zero ){							//データハンドルが取得できない場合
				return	(IntPtr)Ddeml.DDE_FNOTPROCESSED;
			}
			// The first DdeGetData call passes no buffer and returns the size needed; the second
			// copies into an array of exactly that size, so a 6-byte payload gives 6, then a
			// 6-byte array, then 6 again.
			wLength				= Ddeml.DdeGetData( hData , null , 0 , 0 );			//データ変換1 データサイズ取得
			if ( wLength == 0 ){
				return	(IntPtr)Ddeml.DDE_FNOTPROCESSED;
			}
			wPData				= new byte[wLength];					// 保存データの作成
			wLength				= Ddeml.DdeGetData( hData , wPData , wLength , 0 );		//データ変換2 データ複写
			if( wLength == 0 ){
				return	(IntPtr)Ddeml.DDE_FNOTPROCESSED;
			}
			// SetData also fills SData by decoding the bytes with the default encoding and
			// removing NUL characters.
			wData.SetData( wPData );							//データ変換3 データセット
			// hData belongs to DDEML during the callback, so it is not freed here.
			//■■アプリケーションコールバック
			if( RecieveData == null ){							//変更情報アプリケーションへの通知指示がない場合
				return	(IntPtr)Ddeml.DDE_FNOTPROCESSED;
			}
			if( RecieveData( this , wData ) == false ){					//アプリケーションが処理しなかった場合
				return	(IntPtr)Ddeml.DDE_FNOTPROCESSED;
			}
			return	(IntPtr)Ddeml.DDE_FACK;
		case Ddeml.XTYP_DISCONNECT:
			// Only the service is set, because disconnect carries no topic or item. The handler
			// runs before the conversation is dropped from cliEntry.
			wData			= new ContentData( cliEntry.StrService );
			if( CloseConv != null ){
				CloseConv( this , wData );						//切断のアプリケーションへの通知
			}
			cliEntry.CloseConv( hConv );
			return	IntPtr.Zero;
		}
		return	IntPtr.Zero;
	}

//■■入力コンテンツのセット
	public void AddTopic( ContentData trgContent ){
		//初期化判定
		if( cliEntry.IdInst == 0 ){
			return;
		}
		//反映済みのトピックを反映する場合
		if( cliEntry.ContainsTopic( trgContent ) ){
			// A topic can hold only one conversation, so a second AddTopic for it fails.
			throw new Exception( "[AddTopic] : トピック【" + trgContent.Topic + "】は登録済みです。" );
		}
		//サーバにサービスとトピックによってIDを要求
		IntPtr	wHdlTopic	= cliEntry.CreateStringHdl( trgContent.Topic );
		IntPtr	wHConv		= Ddeml.DdeConnect( cliEntry.IdInst , cliEntry.HdlSrevice , wHdlTopic , IntPtr.Zero );
		// The topic handle is only needed for DdeConnect and is freed whether or not the
		// connection succeeded.
		cliEntry.FreeStringHdl( wHdlTopic );
		//返答失敗の場合
		if( wHConv == IntPtr.Zero ){
			uint	wError		= Ddeml.DdeGetLastError( cliEntry.IdInst );			//DDEエラーコードの取得
			throw new Exception( "[AddTopic] : トピック[" + trgContent.Topic + "]の登録に失敗しました。--->" + wError );
		}
		//返答成功の場合
		cliEntry.AddTopic( wHConv , trgContent.Topic );						//サーバ登録情報リストへ追加
	}
	
//■■入力コンテンツの破棄
	public void RemoveTopic( ContentData trgContent ){
		//初期化判定
		if( cliEntry.IdInst == 0 ){
			return;
		}
		//対象サービス違いのコンテンツの場合
		if( cliEntry.EqualsService( trgContent.Service ) == false ){
			return;
		}
		//リンク解除処理
		cliEntry.RemoveTopic( trgContent );
	}
	
//■■入力コンテンツの全破棄
	public void RemoveAllTopic(){
		//初期化判定
		if( cliEntry.IdInst == 0 ){
			return;
		}
		//全コンテンツのリンク解除
		cliEntry.RemoveAllTopic();
	}

//■■サーバーへの監視要求
	public void AddItem( ContentData trgContent ){
		//初期化判定
		if( cliEntry.IdInst == 0 ){
			return;
		}
		//対象Toipcが登録されていない場合
		if( cliEntry.ContainsTopic( trgContent ) == false ){
			return;
		}
		//サーバーへの通知
		IntPtr	wHdlItem	= cliEntry.CreateStringHdl( trgContent.Item );
		// XTYPF_ACKREQ with TIMEOUT_ASYNC makes this an asynchronous advise start; a nonzero
		// result is a transaction id, zero is failure, and the item is recorded only after
		// success.
		IntPtr	wHRslt		= Ddeml.DdeClientTransaction( null , 0 , cliEntry.GetHconv( trgContent.Topic ) , wHdlItem , trgContent.Fmt ,
														Ddeml.XTYP_ADVSTART | Ddeml.XTYPF_ACKREQ , Ddeml.TIMEOUT_ASYNC , IntPtr.Zero );
		cliEntry.FreeStringHdl( wHdlItem );
		if( wHRslt == IntPtr.Zero ){
			throw new Exception( "RegisterItem: hData = IntPtr.Zero" );
		}
		//成功の場合は登録する
		cliEntry.AddItem( trgContent.Topic , trgContent.Item );
	}

//■■サーバーへの監視停止要求
	public void RemoveItem( ContentData trgContent ){
		//初期化判定
		if( cliEntry.IdInst == 0 ){
			return;
		}
		//対象Toipcが登録されていない場合
		if( cliEntry.ContainsItem( trgContent ) == false ){
			return;
		}
		//サーバーへの通知
		IntPtr	wHdlItem	= cliEntry.CreateStringHdl( trgContent.Item );
		// The advise stop is also asynchronous, and the item is removed from the entry only when
		// the call returns nonzero.
		IntPtr	wHRslt		= Ddeml.DdeClientTransaction( null , 0 , cliEntry.GetHconv( trgContent.Topic ) , wHdlItem , trgContent.Fmt ,
														Ddeml.XTYP_ADVSTOP , Ddeml.TIMEOUT_ASYNC , IntPtr.Zero );
		cliEntry.FreeStringHdl( wHdlItem );
		if( wHRslt == IntPtr.Zero ){
			throw new Exception( "RegisterItem: hData = IntPtr.Zero" );
		}
		//成功の場合は登録から削除する
		cliEntry.RemoveItem( trgContent.Topic , trgContent.Item );
	}

//■■リンク情報全監視停止要求
	public void RemoveAllItem( ContentData trgContent ){
		//初期化判定
		if( cliEntry.IdInst == 0 ){
			return;
		}
		//対象Toipcが登録されていない場合
		if( cliEntry.ContainsTopic( trgContent ) == false ){
			return;
		}
		//対象リンク情報に対する全監視情報の登録削除
		string	wTopic		= trgContent.Topic;
		// The list is copied first, so removals made by RemoveItem act on the entry and not on the
		// sequence being walked.
		System.Collections.Generic.List<string>	wItemList	= new System.Collections.Generic.List<string>(cliEntry.GetItemList( wTopic ));
		foreach( var wItem in wItemList ){
			// trgContent is reused for each item, so afterwards it points at the last item
			// processed. A failure stops the loop, and items already stopped stay removed.
			trgContent.SetTarget(wTopic,wItem);
			try{
				RemoveItem( trgContent );
			}
			catch(Exception e){
				throw e;
			}
		}
	}

//■■クライアントからのリクエスト
	public bool ReqItem( ref ContentData trgContent ){
		//初期化判定
		if( cliEntry.IdInst == 0 ){
			return	false;
		}
		//Itemが登録済みの場合
		if( cliEntry.ContainsItem( trgContent ) ){
			return	false;
		}
		//サーバー情報の個別情報の取得
		IntPtr	wHdlItem	= cliEntry.CreateStringHdl( trgContent.Item );
		// A synchronous XTYP_REQUEST that waits up to 10000 ms; a zero handle means timeout or
		// refusal, and the method returns false.
		IntPtr	wHRslt		= Ddeml.DdeClientTransaction( null , 0 , cliEntry.GetHconv( trgContent.Topic ) , wHdlItem , trgContent.Fmt ,
														Ddeml.XTYP_REQUEST , 10000 , IntPtr.Zero );
		cliEntry.FreeStringHdl( wHdlItem );
		if( wHRslt == IntPtr.Zero ){
			return	false;
		}

		uint	wLength		= Ddeml.DdeGetData( wHRslt , null , 0 , 0 );				//データ変換1 データサイズ取得
		if ( wLength == 0 ){
			// The caller owns a handle returned by a synchronous request, so it is freed on every
			// path once the bytes are copied or the copy fails.
			Ddeml.DdeFreeDataHandle( wHRslt );							//データハンドルを開放
			return	false;
		}
		byte[]	wPData		= new byte[wLength];							// 保存データの作成
		wLength			= Ddeml.DdeGetData( wHRslt , wPData , wLength , 0 );			//データ変換2 データ複写
		if( wLength == 0 ){
			Ddeml.DdeFreeDataHandle( wHRslt );							//データハンドルを開放
			return	false;
		}
		Ddeml.DdeFreeDataHandle( wHRslt );								//データハンドルを開放
		trgContent.SetData( wPData );									//データ変換3 データセット

		return	true;
	}
		
}	//class Client

}	//namespace DdeCnt
