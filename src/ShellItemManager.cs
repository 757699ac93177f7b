using Mivinia.lib;
using Mivinia.Models;
using Mivinia.Views;
using System.Text.Json;
#if ANDROID
using Mivinia.Platforms.Android.Handlers;
using Font = Microsoft.Maui.Font;
#endif

namespace Mivinia
{
    class ShellItemManager
    {
        private ItemList itemList { get; set; }
        private PostRequest postRequest = new PostRequest();
        private Shell shell;

        public TabBar TabBar = new();
        public bool IsSetupNeeded = true;
        public Dictionary<string, int> TabDictionary = new();
        public Label TitleLabel;
        public Button TitleCloseButton;

        public ShellItemManager(Shell shell)
        {
            this.shell = shell;
            itemList = postRequest.GetMenuItems();
            CreateTabItems();
            CreateMenuItems();
            CreateTitleViewGrid();
        }

        public ShellItemManager(Page page, string title)
        {
            this.page = page;
            CreateTitleViewGrid(title, false);
        }

        /// <summary>
        /// タブ1～5を作る
        /// </summary>
        private void CreateTabItems()
        {
            if (itemList.Tab == null)
            {
                // 会員証ページのみ表示（クローズボタンは非表示）
                IsSetupNeeded = false;
                AddItemToTabBar("会員証", "", "CustomerId", true);
            }
            else
            {
                // アカウントの選択項目をタブページに設定（MAX5つ）
                int index = 0;
                foreach (Item item in itemList.Tab)
                {
                    var icon = GetImagePath(item.Icon);
                    AddItemToTabBar(item.Title, icon, item.File, item.IsShowBrightButton);
                    TabDictionary[item.File] = index;
                    index++;
                }
            }

            shell.Items.Add(TabBar);
        }

        private void AddItemToTabBar(string title, string icon, string file, bool isShowBrightButton)
        {
            TabBar.Items.Add(new ShellContent
            {
                Title = title,
                Icon = icon,
                Route = file,
                ContentTemplate = new DataTemplate(typeof(Views.Template)),
            });
            アプリ共有データ.SetWebViewPage(title, new PageInfo(file + ".htm", "tab", isShowBrightButton));
        }

        private string GetImagePath(string icon)
        {
            var baseDir = System.IO.Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            var path = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, icon));
            var basePrefix = System.IO.Path.TrimEndingDirectorySeparator(baseDir) + System.IO.Path.DirectorySeparatorChar;
            if (!path.StartsWith(basePrefix, StringComparison.Ordinal)) return null;
            if (File.Exists(path)) return path;
            if (!postRequest.SaveImageData(path, icon)) return null;
            return path;
        }

        private void CreateMenuItems()
        {
            if (itemList.Menu == null)
            {
                shell.FlyoutBehavior = FlyoutBehavior.Disabled;
                return;
            }
            // ハンバーガーメニューの設定
            shell.Items.Add(CreateHomeItem());

            foreach (Item item in itemList.Menu)
            {
                switch (item.Title)
                {
                    case "利用停止":
                        shell.Items.Add(CreateSuspensionItem(item.Title, item.File));
                        break;
                    case "ログアウト":
                        shell.Items.Add(CreateLogoutItem(item.Title));
                        break;
                    default:
                        shell.Items.Add(CreateShellContent(item.Title, item.File, item.IsShowBrightButton));
                        break;
                }
            }
        }
        
        /// <summary>
        /// HOMEメニューを作る
        /// </summary>
        private MenuItem CreateHomeItem()
        {
            return new MenuItem
            {
                Text = "HOME",
                Command = new Command(HOME_Tapped)
            };
        }

        /// <summary>
        /// 利用停止メニューを作る
        /// </summary>
        private MenuItem CreateSuspensionItem(string title, string file)
        {
            return new MenuItem
            {
                Text = title,
                Command = new Command(() => 利用停止_Tapped(file))
            };
        }

        /// <summary>
        /// ログアウトメニューを作る
        /// </summary>
        private MenuItem CreateLogoutItem(string title)
        {
            return new MenuItem
            {
                Text = title,
                Command = new Command(ログアウト_Tapped)
            };
        }

        /// <summary>
        /// ShellContentを作る
        /// </summary>
        private ShellContent CreateShellContent(string title, string file, bool isShowBrightButton)
        {
            アプリ共有データ.SetWebViewPage(title, new PageInfo(file + ".htm", "menu", isShowBrightButton));

            return new ShellContent
            {
                Title = title,
                ContentTemplate = new DataTemplate(typeof(Views.Template))
            };
        }

        /// <summary>
        /// HOMEをタップした場合の処理
        /// </summary>
        private async void HOME_Tapped()
        {
            Shell.Current.FlyoutIsPresented = false;
            await Shell.Current.GoToAsync("//CustomerId");
        }

        /// <summary>
        /// 利用停止をタップした場合の処理
        /// </summary>
        private async void 利用停止_Tapped(string file)
        {
            var confirm = await Shell.Current.DisplayAlert("利用停止", "アカウントを削除します。よろしいですか？", "OK", "キャンセル");
            if(!confirm) return;

            var url = 保存データ.URL + file + ".htm";
            var response = await Task.Run(() => postRequest.HttpPostWithAccount(url));

            if (response == "failed")
            {
                await Shell.Current.DisplayAlert("エラー", "通信エラーが発生しました", "OK");
                return;
            }

            try
            {
                var regist = JsonSerializer.Deserialize<CustomerRegist>(response);
                switch (regist.result)
                {
                    case "ERROR":
                        if (regist.message == null) break;
                        await Shell.Current.DisplayAlert("エラー", regist.message, "OK");
                        break;
                    case "SUCCESS":
                        ログアウト処理("アカウントを削除しました");
                        break;
                    default: // 処理が正常に終了しなかった場合、またはエラーコードが不正な場合
                        await Shell.Current.DisplayAlert("エラー", "申し訳ございませんが、ただいまサーバーが混み合っております。\r\nしばらくしてからアクセスして下さい。", "OK");
                        break;
                }
            }
            catch (Exception)
            {
                await Shell.Current.DisplayAlert("エラー", "通信エラーが発生しました", "OK");
            }
        }

        /// <summary>
        /// ログアウトをタップした場合の処理
        /// </summary>
        private async void ログアウト_Tapped()
        {
            var confirm = await Shell.Current.DisplayAlert("", "再度ログインするには登録用QRコードが必要です。\r\nログアウトしてよろしいですか？", "OK", "キャンセル");
            if (confirm)
            {
                ログアウト処理("ログアウトしました");
            }
        }

        private async void ログアウト処理(string message)
        {
            // 各種データをログアウト状態にする
            保存データ.ログアウト();

            // 画面を初期状態にする
            アプリ共有データ.IsSessionClear = true;
            アプリ共有データ.直前画面 = null;
            Shell.Current.FlyoutIsPresented = false;
            await Shell.Current.GoToAsync(nameof(BeforeQrStart));
            await Shell.Current.DisplayAlert("", message, "OK");
        }

        #region TitleView

        private Page page;

        /// <summary>
        /// ×ボタンのイベント
        /// </summary>
        private async void 閉じるボタン_Tapped()
        {
            await Shell.Current.GoToAsync("//" + アプリ共有データ.直前タブ画面);
        }

        /// <summary>
        /// TitleViewを作る
        /// </summary>
        public void CreateTitleViewGrid(string title = "", bool showCloseButton = true)
        {
            TitleLabel = new()
            {
                Text = title,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            Grid titleViewGrid = new()
            {
                Padding = 0
            };

            if (IsSetupNeeded)
            {
                titleViewGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                titleViewGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 52 });

                if (showCloseButton)
                {
                    // TitleViewの閉じるボタン作成
                    TitleCloseButton = new()
                    {
                        Text = "×",
                        FontSize = 24,
                        TextColor = Colors.Black,
                        BackgroundColor = Colors.Transparent,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        Command = new Command(閉じるボタン_Tapped),
                        IsVisible = false,
                    };
                    Grid.SetColumn(TitleCloseButton, 1);
                    titleViewGrid.Children.Add(TitleCloseButton);
                }
            }

            Grid.SetColumn(TitleLabel, 0);

            titleViewGrid.Children.Add(TitleLabel);
			if (shell != null)
			{
	            Shell.SetTitleView(shell, titleViewGrid);
			}
			else if (page != null)
            {
                Shell.SetTitleView(page, titleViewGrid);
            }
        }
        #endregion
    }
}
