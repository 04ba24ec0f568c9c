/*
 * Checks a Server and a Client of service "Quotes" against each other: connecting, requesting,
 * advising, stopping advise, removing topics and shutting down. The constructor wires both sides
 * first, recording server advise starts and stops and client closes in events, and client updates
 * in received. It then initializes both. xUnit builds a new instance for each test and calls
 * Dispose after it, which uninitializes the client before the server. The server accepts only
 * topic Tokyo and answers only item 7203. A last class checks that ContentData keeps its text and
 * bytes in step.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace DdeCnt.Tests
{

/// <summary>
/// A Server and a Client of service "Quotes" joined over the stand-in, as the example joins them.
/// The tests of one class never run at the same time, so they share the stand-in's tables safely.
/// </summary>
public class DdeTests : IDisposable{
	private	Server			server		= new Server();
	private	Client			client		= new Client();
	private	List<string>		events		= new List<string>();
	private	List<ContentData>	received	= new List<ContentData>();

	public DdeTests(){
		server.TargetCheck	+= ( sender , trgData ) => trgData.Topic == "Tokyo";
		server.GetData		+= ( object sender , ref ContentData trgData ) => {
			if( trgData.Item != "7203" ){
				return	false;
			}
			trgData.SetData( "2500" );
			return	true;
		};
		server.StartAdvise	+= ( sender , trgData ) => { events.Add( "start " + trgData.Item ); return true; };
		server.StopAdvise	+= ( sender , trgData ) => { events.Add( "stop " + trgData.Item ); return true; };
		server.Initialize( "Quotes" );
		client.RecieveData	+= ( sender , trgData ) => { received.Add( trgData ); return true; };
		client.CloseConv	+= ( sender , trgData ) => { events.Add( "close " + trgData.Service ); return true; };
		client.Initialize( "Quotes" );
	}

	public void Dispose(){
		client.Uninitialize();
		server.Uninitialize();
	}

	/// <summary>
	/// An empty item gives data for the topic alone, as AddTopic, RemoveTopic and RemoveAllItem
	/// take it here.
	/// </summary>
	private static ContentData tokyo( string trgItem , string trgData = "" ){
		return	new ContentData( "Quotes" , "Tokyo" , trgItem , trgData );
	}

//■■接続
	[Fact]
	public void AddTopicConnectsOnlyAcceptedTopicsOnce(){
		client.AddTopic( tokyo( "" ) );
		Exception	wRefused	= Assert.Throws<Exception>( () => client.AddTopic( new ContentData( "Quotes" , "Osaka" ) ) );
		// The refused topic's exception must carry this code, while a second AddTopic of a
		// connected topic throws with a different message.
		Assert.Contains( "16394" , wRefused.Message );
		Exception	wTwice		= Assert.Throws<Exception>( () => client.AddTopic( tokyo( "" ) ) );
		Assert.Contains( "登録済み" , wTwice.Message );
	}

//■■リクエスト
	[Fact]
	public void ReqItemGetsTheValueOfGetData(){
		ContentData	wData	= tokyo( "7203" );
		// With no conversation yet, the request returns false rather than throwing.
		Assert.False( client.ReqItem( ref wData ) );
		client.AddTopic( wData );
		// wData still carries item 7203, so after connecting with it the same value can be
		// requested.
		Assert.True( client.ReqItem( ref wData ) );
		Assert.Equal( "2500" , wData.SData );
		ContentData	wRefused	= tokyo( "9999" );
		Assert.False( client.ReqItem( ref wRefused ) );
	}

//■■監視
	[Fact]
	public void PostAdviseReachesRecieveDataOfAdvisedItemsOnly(){
		client.AddTopic( tokyo( "" ) );
		client.AddItem( tokyo( "7203" ) );
		Assert.Equal( new[]{ "start 7203" } , events );
		// True means the update reached an advised item, whereas 6758 was never added, so its post
		// below returns false.
		Assert.True( server.PostAdvise( tokyo( "7203" , "2510" ) ) );
		ContentData	wData	= Assert.Single( received );
		Assert.Equal( ( "Tokyo" , "7203" , "2510" ) , ( wData.Topic , wData.Item , wData.SData ) );
		// The received data must hold the value as bytes as well as text, so both forms are
		// checked.
		Assert.Equal( new byte[]{ 0x32 , 0x35 , 0x31 , 0x30 } , wData.BData );
		Assert.False( server.PostAdvise( tokyo( "6758" , "13050" ) ) );
	}

//■■監視停止
	[Fact]
	public void RemoveItemAndRemoveAllItemStopAdvise(){
		client.AddTopic( tokyo( "" ) );
		foreach( string wItem in new[]{ "7203" , "6758" , "9984" } ){
			client.AddItem( tokyo( wItem ) );
		}
		client.RemoveItem( tokyo( "7203" ) );
		// RemoveItem stops only 7203, and 6758 keeps getting through until RemoveAllItem ends
		// every item of the topic.
		Assert.False( server.PostAdvise( tokyo( "7203" , "2510" ) ) );
		Assert.True( server.PostAdvise( tokyo( "6758" , "13050" ) ) );
		client.RemoveAllItem( tokyo( "" ) );
		Assert.False( server.PostAdvise( tokyo( "6758" , "13050" ) ) );
		Assert.False( server.PostAdvise( tokyo( "9984" , "8900" ) ) );
		// The expected order is the single removal first, then the rest in the order they were
		// added.
		Assert.Equal( new[]{ "stop 7203" , "stop 6758" , "stop 9984" } , events.FindAll( w => w.StartsWith( "stop" ) ) );
	}

//■■トピックの破棄
	[Fact]
	public void RemovedTopicsConnectAgain(){
		client.AddTopic( tokyo( "" ) );
		// Another service with the same topic does not match, so Tokyo stays connected and
		// re-adding it throws.
		client.RemoveTopic( new ContentData( "Other" , "Tokyo" ) );
		Assert.Throws<Exception>( () => client.AddTopic( tokyo( "" ) ) );
		client.RemoveTopic( tokyo( "" ) );
		client.AddTopic( tokyo( "" ) );
		client.RemoveAllTopic();
		client.AddTopic( tokyo( "" ) );
	}

//■■終了
	[Fact]
	public void ServerUninitializeFiresCloseConv(){
		client.AddTopic( tokyo( "" ) );
		// Ending the server closes the client's open conversation, which fires CloseConv exactly
		// once.
		server.Uninitialize();
		Assert.Equal( new[]{ "close Quotes" } , events );
	}

	[Fact]
	public void ClientUninitializeEndsTheServersConversation(){
		client.AddTopic( tokyo( "" ) );
		client.AddItem( tokyo( "7203" ) );
		// Ending the client ends the server's side too, so a post to its advised item fails.
		client.Uninitialize();
		Assert.False( server.PostAdvise( tokyo( "7203" , "2510" ) ) );
		// A second conversation on the same topic replaces the first; the first's end leaves it.
		Client		wFirst		= new Client();
		wFirst.Initialize( "Quotes" );
		wFirst.AddTopic( tokyo( "" ) );
		client.Initialize( "Quotes" );
		client.AddTopic( tokyo( "" ) );
		client.AddItem( tokyo( "7203" ) );
		// The client's later conversation replaced wFirst's, so ending wFirst must leave the
		// client's advise working.
		wFirst.Uninitialize();
		Assert.True( server.PostAdvise( tokyo( "7203" , "2510" ) ) );
	}
}

//■■ContentData
public class ContentDataTests{
	[Fact]
	public void TextAndBytesStayInStep(){
		ContentData	wData	= new ContentData();
		// GetString stops at the zero byte and gives empty for null, and SetData with text or
		// bytes updates the other form.
		Assert.Equal( "AB" , wData.GetString( new byte[]{ 0x41 , 0x42 , 0 } ) );
		Assert.Equal( "" , wData.GetString( null ) );
		wData.SetData( "25" );
		Assert.Equal( new byte[]{ 0x32 , 0x35 } , wData.BData );
		wData.SetData( new byte[]{ 0x33 , 0 } );
		Assert.Equal( "3" , wData.SData );
	}
}

}
