// 電話の役: Android のように MainApplication を作って MainActivity を起動し、画面を書き出したあと、
// 人の操作を1行ずつ読む（tap TEXT / scan TEXT / push ACTION / link URL / answer TEXT）。入力が終われば終わる。
Phone.起動();
Console.WriteLine( Phone.画面() );
while( Console.ReadLine() is string 行 ) {
	Console.WriteLine( $"> {行}" );
	Phone.操作( 行 );
	Console.WriteLine( Phone.画面() );
}
