/*
 * Sends form-encoded POST requests to the server at 保存データ.URL and turns the replies into strings
 * or model objects. A single static HttpClient with a cookie-enabled handler is shared by every
 * instance, so cookies set by one call are sent on later calls. HttpPost is the common path: it
 * blocks until the reply arrives and maps a non-success status or any exception to the string
 * "failed". The other methods build form fields from the package name, device info or stored
 * account codes and pass them through it; SendPushId and GetMenuItems add retry loops, and
 * SaveImageData downloads files over the same client.
 */
using System.Text.Json;
using Mivinia.lib;
using Mivinia.Models;

namespace Mivinia
{
    class PostRequest
	{
		private static readonly HttpClientHandler handler = new HttpClientHandler { UseCookies = true };
		private static readonly HttpClient client = new HttpClient(handler);

		public PostRequest()
		{
		}

		public string HttpPost(string url, FormUrlEncodedContent content)
		{
			try
			{
				// This blocks the calling thread; SendPushId and GetMenuItems run it through
				// Task.Run.
				var response = client.PostAsync(url, content).Result;
				if (!response.IsSuccessStatusCode) { return "failed"; }
				return response.Content.ReadAsStringAsync().Result;
			}
			catch (Exception)
			{
				return "failed";
			}
		}
		
		public string HttpPostWithPackage(string url)
		{
			var content = new FormUrlEncodedContent(new Dictionary<string, string>
			{
                {"PACKAGE", AppInfo.Current.PackageName },
			});
			return HttpPost(url, content);
		}

        /// <summary>
        /// The scanned QR text is sent together with the device ID, OS and model; METHOD and
        /// PUSHTYPE are fixed values.
        /// </summary>
        public string 会員登録(string scanResult)
        {
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                {"PACKAGE", AppInfo.Current.PackageName },
                {"OS", DeviceInfo.Current.Platform.ToString() },
                {"METHOD", "REGIST" },
                {"DEVID", 保存データ.デバイスID },
                {"OSVER", DeviceInfo.Current.VersionString},
                {"MODEL", DeviceInfo.Current.Model},
                {"QR", scanResult},
                {"PUSHTYPE", "0"},
            });

            return HttpPost(保存データ.URL + "CustomerRegistAPI.htm", content);
        }

        /// <summary>
        /// プッシュIDと会員IDを紐づける
        /// </summary>
        public async void SendPushId()
        {
            // リトライ処理
            // 初回は待機なしで実行
            var リトライ数 = 0;
            // Because the counter is post-incremented and checked with >=, failures at counts 0
            // and 1 each wait 3 s and retry, and the third failure stops: at most three attempts.
            var 最大リトライ回数 = 2;
            var 待機時間 = 3000; // ミリ
            var url = 保存データ.URL + "PushIdRegistAPI.htm";
            // The codes are read once before the loop, so every retry sends the same values.
            var company = 保存データ.会社コード;     // 会社コード
            var store = 保存データ.店舗コード;       // 店舗コード
            var cust = 保存データ.顧客コード;  // 顧客コード
            var pushId = 保存データ.プッシュID;        // プッシュID

            while (true)
            {
                try
                {
                    // A thrown exception from PushPostRequest, whether from a non-SUCCESS result
                    // or a reply that is not JSON, lands in the catch and triggers a retry.
                    await Task.Run(() => PushPostRequest(url, company, store, cust, pushId));
                    break;
                }
                catch (Exception)
                {
                    if (リトライ数++ >= 最大リトライ回数)
                    {
                        // After the last attempt fails, the method ends without reporting the
                        // failure.
                        break;
                    }
                    await Task.Delay(待機時間);
                    continue;
                }
            }
        }

        /// <summary>
        /// プッシュIDと会員IDを紐づけるリクエスト
        /// </summary>
        /// <param name="company">会社コード</param>
        /// <param name="pushId">プッシュID</param>
        public void PushPostRequest(string url, string company, string store, string cust, string pushId)
        {
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "COMPANY", company },
                { "STORE", store },
                { "CUST", cust },
                { "PUSHID", pushId },
            });

            // レスポンスを受け取る
            var response = HttpPost(url, content);
            // 戻りをオブジェクトに変換
            CustomerRegist? responseObj = JsonSerializer.Deserialize<CustomerRegist>(response); // JSON変換

            // Any result other than "SUCCESS" throws, which is how SendPushId learns it must
            // retry.
            if (responseObj.result != "SUCCESS")
            {
                throw new Exception();
            }
        }

        public string HttpPostWithAccount(string url)
        {
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "COMPANY", 保存データ.会社コード },
                { "STORE", 保存データ.店舗コード },
                { "CUST", 保存データ.顧客コード },
            });
            return HttpPost(url, content);
        }

        public ItemList GetMenuItems()
        {
            // With the check < 2, failures at counts 0 and 1 each wait 1 s and retry; the third
            // failure returns an empty ItemList, so there are at most three attempts.
            var リトライ数 = 0;
            var 最大リトライ回数 = 2;
            var 待機時間 = 1000; // ミリ
            var url = 保存データ.URL + "MenuItemAPI.htm";

            while (true)
            {
                try
                {
                    // メニューアイテム一覧を取得
                    var response = Task.Run(() => HttpPostWithAccount(url)).GetAwaiter().GetResult();
                    // A "failed" reply is not valid JSON, so it throws here and starts a retry.
                    return JsonSerializer.Deserialize<ItemList>(response);
                }
                catch (Exception)
                {
                    if (リトライ数++ < 最大リトライ回数)
                    {
                        Task.Delay(待機時間).GetAwaiter().GetResult();
                        continue;
                    }
                    return new ItemList();
                }
            }
        }

        public bool SaveImageData(string imagePath, string fileName)
        {
            try
            {
                var uri = 保存データ.URL + "img/" + fileName;
                // The image is fetched from the server's img/ folder using the given file name.
                var bytes = client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
                // The write is awaited before returning, so true means the file is on disk; any
                // download or write error returns false.
                File.WriteAllBytesAsync(imagePath, bytes).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
