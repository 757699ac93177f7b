// スタンドイン: 会員サービス（ここでは使えない本物の代わり）。/asp/mivinia/ の下でアプリが呼ぶものに答える。
// 店舗・タブとメニュー・レシートの登録コード・専用のアプリ利用規約があるパッケージは data.json、登録した会員は動いている間メモリに持つ。
// 起動: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
using System.Text.Json;

var builder = WebApplication.CreateBuilder( args );
var app = builder.Build();
var データ = JsonSerializer.Deserialize<データ>( File.ReadAllText( Path.Combine( AppContext.BaseDirectory, "data.json" ) ) )!;
var 会員一覧 = new Dictionary<( string, string, string ), 会員>();
var 使用済みコード = new HashSet<string>();
var 次の番号 = 1;

var api = app.MapGroup( "/asp/mivinia" );

IResult ページ( string 題, string 本文 ) => Results.Content( $"<html><head><title>{題}</title></head><body><h1>{題}</h1>{本文}</body></html>", "text/html; charset=utf-8" );

会員? 会員を探す( IFormCollection form )
{
	lock( 会員一覧 ) return 会員一覧.GetValueOrDefault( ( form[ "COMPANY" ].ToString(), form[ "STORE" ].ToString(), form[ "CUST" ].ToString() ) );
}

アプリ? アプリを探す( IFormCollection form ) => データ.Apps.FirstOrDefault( a => a.Package == form[ "PACKAGE" ] );

api.MapPost( "/QRcodeReader.htm", ( HttpRequest req ) =>
	アプリを探す( req.Form ) is null ? Results.NotFound() : ページ( "QRコード読み取り", "<p>レシートのQRコードを読み取ってください。</p>" ) );

api.MapPost( "/PolicyFirstPage.htm", ( HttpRequest req ) =>
	アプリを探す( req.Form ) is not アプリ a ? Results.NotFound()
		: ページ( "利用規約", "<p>会員サービスの利用規約です。</p>" + ( a.OwnTerms ? "<p>アプリ利用規約があります。</p><!-- is個別利用規約:1 -->" : "" ) ) );

api.MapPost( "/CustomerRegistAPI.htm", ( HttpRequest req ) =>
{
	var form = req.Form;
	var qr = form[ "QR" ].ToString();
	var コード = qr.Contains( "</SERVER>" ) ? qr[ ( qr.IndexOf( "</SERVER>" ) + "</SERVER>".Length ).. ].Trim() : "";
	if( form[ "METHOD" ] != "REGIST" || コード == "" ) return Results.Json( new { result = "INVALID" } );
	lock( 会員一覧 ) {
		var 店 = データ.Shops.FirstOrDefault( s => s.Codes.Contains( コード ) );
		if( 店 is null ) return Results.Json( new { result = "ERROR", message = "このQRコードは登録に使えません。" } );
		if( !使用済みコード.Add( コード ) ) return Results.Json( new { result = "ERROR", message = "このQRコードはすでに登録に使われています。" } );
		var 新しい会員 = new 会員( 店, ( 次の番号++ ).ToString( "D8" ), Guid.NewGuid().ToString( "N" )[ ..12 ] );
		会員一覧[ ( 店.Company, 店.Store, 新しい会員.Cust ) ] = 新しい会員;
		return Results.Json( new { result = "SUCCESS", company = 店.Company, store = 店.Store, cust = 新しい会員.Cust, pass = 新しい会員.Pass } );
	}
} );

api.MapPost( "/PushIdRegistAPI.htm", ( HttpRequest req ) =>
{
	if( 会員を探す( req.Form ) is not 会員 m ) return Results.Json( new { result = "ERROR", message = "会員が見つかりません。" } );
	m.PushId = req.Form[ "PUSHID" ];
	return Results.Json( new { result = "SUCCESS" } );
} );

api.MapPost( "/MenuItemAPI.htm", ( HttpRequest req ) =>
	会員を探す( req.Form ) is not 会員 m ? Results.NotFound() : Results.Json( new { m.Shop.Tab, m.Shop.Menu }, new JsonSerializerOptions() ) );

api.MapGet( "/img/{icon}", ( string icon ) =>
{
	var パス = Path.Combine( AppContext.BaseDirectory, "img", Path.GetFileName( icon ) );
	return File.Exists( パス ) ? Results.File( パス, "image/png" ) : Results.NotFound();
} );

api.MapPost( "/CustomerStopAPI.htm", ( HttpRequest req ) =>
{
	lock( 会員一覧 ) {
		if( 会員を探す( req.Form ) is not 会員 m ) return Results.Json( new { result = "ERROR", message = "会員が見つかりません。" } );
		会員一覧.Remove( ( m.Shop.Company, m.Shop.Store, m.Cust ) );
		return Results.Json( new { result = "SUCCESS" } );
	}
} );

api.MapPost( "/{file}.htm", ( string file, HttpRequest req ) =>
{
	if( 会員を探す( req.Form ) is not 会員 m || m.Pass != req.Form[ "PASS" ] ) return Results.StatusCode( 403 );
	if( m.Shop.Tab.Concat( m.Shop.Menu ).FirstOrDefault( i => i.File == file ) is not 項目 項目 ) return Results.NotFound();
	var 本文 = $"<p>{m.Shop.Name}</p>" + ( file == "CustomerId" ? $"<p>会員番号 {m.Cust}</p>" : "" );
	return ページ( 項目.Title, 本文 );
} );

app.Run();

record アプリ( string Package, bool OwnTerms );
record 項目( string Title, string Icon, string File, bool IsShowBrightButton );
record 店舗( string Company, string Store, string Name, string[] Codes, 項目[] Tab, 項目[] Menu );
record データ( アプリ[] Apps, 店舗[] Shops );

class 会員( 店舗 shop, string cust, string pass )
{
	public 店舗 Shop { get; } = shop;
	public string Cust { get; } = cust;
	public string Pass { get; } = pass;
	public string? PushId { get; set; }
}
