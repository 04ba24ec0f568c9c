/*
 * Runs a quote server and a client of service "Quotes" in one process and prints what each
 * callback sees. The server accepts only topic Tokyo, answers requests from the prices table and
 * prints when advising of an item starts or stops. The client prints each received update and each
 * closed conversation. Both sides initialize before the client adds a topic, and the topic is
 * added before its items are requested or advised.
 */
using System;
using System.Collections.Generic;
using DdeCnt;

namespace Example
{

/// <summary>
/// One Server and one Client of service "Quotes" joined in one program; each step is printed.
/// </summary>
public class Program{
	//■■価格表
	private	static	Dictionary<string, string>	prices	= new Dictionary<string, string>{ { "7203" , "2500" } , { "6758" , "13000" } , { "9984" , "8900" } };

	public static void Main(){
//■■サーバ : トピック「Tokyo」のみ受け付ける
		Server	wServer	= new Server();
		// Returning false refuses the topic, so the Osaka AddTopic below throws and lands in the
		// catch.
		wServer.TargetCheck	+= ( sender , trgData ) => trgData.Topic == "Tokyo";
		wServer.GetData		+= ( object sender , ref ContentData trgData ) => {
			string	wPrice;
			// An unknown item returns false, which makes the client's ReqItem return false.
			if( prices.TryGetValue( trgData.Item , out wPrice ) == false ){
				return	false;
			}
			trgData.SetData( wPrice );
			return	true;
		};
		wServer.StartAdvise	+= ( sender , trgData ) => { Console.WriteLine( "StartAdvise: " + trgData.Item ); return true; };
		wServer.StopAdvise	+= ( sender , trgData ) => { Console.WriteLine( "StopAdvise: " + trgData.Item ); return true; };
		wServer.Initialize( "Quotes" );

//■■クライアント
		Client	wClient	= new Client();
		wClient.RecieveData	+= ( sender , trgData ) => {
			LogData	wLog	= new LogData( trgData );
			Console.WriteLine( "RecieveData: {0} {1} {2} {3} {4}" , wLog.Tick , wLog.Service , wLog.Topic , wLog.Item , wLog.Data );
			return	true;
		};
		wClient.CloseConv	+= ( sender , trgData ) => { Console.WriteLine( "CloseConv: " + trgData.Service ); return true; };
		wClient.Initialize( "Quotes" );

//■■接続
		wClient.AddTopic( new ContentData( "Quotes" , "Tokyo" ) );
		Console.WriteLine( "AddTopic: Tokyo connected" );
		try{
			wClient.AddTopic( new ContentData( "Quotes" , "Osaka" ) );
		}
		catch( Exception e ){
			Console.WriteLine( "AddTopic: Osaka refused: " + e.Message );
		}

//■■リクエスト
		ContentData	wRequest	= new ContentData( "Quotes" , "Tokyo" , "9984" );
		// ReqItem fills wRequest by ref, so with 9984 in the table this prints 8900.
		Console.WriteLine( "ReqItem: 9984 = " + ( wClient.ReqItem( ref wRequest ) ? wRequest.SData : "failed" ) );

//■■監視開始と更新
		wClient.AddItem( new ContentData( "Quotes" , "Tokyo" , "7203" ) );
		wClient.AddItem( new ContentData( "Quotes" , "Tokyo" , "6758" ) );
		// Both posts reach RecieveData because both items were added to advising just above.
		wServer.PostAdvise( new ContentData( "Quotes" , "Tokyo" , "7203" , "2510" ) );
		wServer.PostAdvise( new ContentData( "Quotes" , "Tokyo" , "6758" , "13050" ) );

//■■監視停止
		wClient.RemoveItem( new ContentData( "Quotes" , "Tokyo" , "7203" ) );
		// Only 6758 is still advised after removing 7203, so this leads to one more StopAdvise
		// line.
		wClient.RemoveAllItem( new ContentData( "Quotes" , "Tokyo" ) );

//■■終了
		wServer.Uninitialize();
		wClient.Uninitialize();
	}
}	//class Program

}	//namespace Example
