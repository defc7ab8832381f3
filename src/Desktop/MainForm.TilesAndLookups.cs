using System;
using System.Threading.Tasks;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using MyToolkit.Messaging;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Desktop.Interfaces;
using Evtetro.WMS.Desktop.Forms;
using Evtetro.WMS.Desktop.Controls;
using Evtetro.WMS.Sync.Messages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.DataGrid;
using Application = Android.App.Application;
using Evtetro.WMS.Desktop.Properties;
using Evtetro.WMS.Native;

namespace Evtetro.WMS.Desktop
{
	public partial class MainForm : ContentPage, ISynchronizeInvoke
	{
	    async Task ShowAdvancedAppScreen()
		{
			var advApps = new AdvForm();
			try
			{
			    if (!DesktopClient.AppHeaderModel.IsLiveMode)
			    {
			        await DesktopClient.ShowMessageBoxAsync("Offline", "Advanced applications are not supported in Offline mode.");
			        return;
			    }
                NavigationPage.SetBackButtonTitle(this, "Back");
                await Navigation.PushAsync(advApps);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		async Task ShowPickingAppScreen()
		{
			var pickingApps = new PickingForm();
			try
			{
			    if (!DesktopClient.AppHeaderModel.IsLiveMode)
				{
					await DesktopClient.ShowMessageBoxAsync("Offline", "Picking applications are not supported in Offline mode.");
					return;
				}
                NavigationPage.SetBackButtonTitle(this, "Back");
                await Navigation.PushAsync(pickingApps);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		async Task ShowVelsarenShippingAppScreen()
		{
			var shippingApp = new VelsarenShippingForm();
			try
			{
                await Navigation.PushAsync(shippingApp);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		async Task ShowShippingAppScreen()
		{
			var shippingApp = new ShippingForm();
			try
			{
                NavigationPage.SetBackButtonTitle(this, "Back");
                await Navigation.PushAsync(shippingApp);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		async Task ShowConversationsPage()
		{
			try
			{
			    if (!DesktopClient.AppHeaderModel.IsLiveMode)
			    {
			        await DesktopClient.ShowMessageBoxAsync("Offline", "Messaging is not supported in Offline mode.");
			        return;
			    }
                NavigationPage.SetBackButtonTitle(this, "Back");
                var page = new ConversationsListPage();
                await Navigation.PushAsync(page);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		protected void AddButton(View button)
		{
			if (button == null)
				return;

			switch (_lastButton)
			{
				case 0:
					_grid.Children.Add(button, 0, 2, 0, 2);
					break;
				case 1:
					_grid.Children.Add(button, 2, 4, 0, 2);
					break;
				case 2:
					_grid.Children.Add(button, 4, 6, 0, 2);
					break;
				case 3:
					_grid.Children.Add(button, 0, 2, 2, 4);
					break;
				case 4:
					_grid.Children.Add(button, 2, 4, 2, 4);
					break;
				case 5:
					_grid.Children.Add(button, 4, 6, 2, 4);
					break;
				case 6:
					_grid.Children.Add(button, 0, 2, 4, 6);
					break;
				case 7:
					_grid.Children.Add(button, 2, 4, 4, 6);
					break;
				case 8:
					_grid.Children.Add(button, 4, 6, 4, 6);
					break;
				default:
					break;
			}

			_lastButton++;
		}

		protected override void OnAppearing()
		{
			if (DeviceSettings.CurrentUser != null && !String.IsNullOrEmpty(_readString))
				DesktopClient.SpeakText(_readString);
			base.OnAppearing();
            if ((DeviceSettings.CurrentUser != null) && (DeviceSettings.CurrentCompanyCode != null))
                GetUserImportStatus(false);

#if __ANDROID__
            DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
#endif
        }

        #region IProgressDialog Stuff

		void WireUpMessages()
		{
			MessagingCenter.Subscribe<DownloadProgressMessage>(this, "DownloadProgressMessage",
				(message) => {
					Device.BeginInvokeOnMainThread(() => {
						if (_progressDialog != null && _progressDialog.IsShowing)
						{
							_progressDialog.PercentComplete = message.Percentage;
							_progressDialog.Title = string.Format("Received: {0} of {1}",
								ExtensionMethod.SizeSuffix(message.BytesWritten),
								ExtensionMethod.SizeSuffix(message.TotalBytesExpectedToWrite));
						}
					});
				});

			MessagingCenter.Subscribe<DownloadFinishedMessage>(this, "DownloadFinishedMessage",
				(message) => {
					KillDialog();
				});

			MessagingCenter.Subscribe<CancelledMessage>(this, "CancelledMessage",
				(message) => {
					KillDialog();
				});

			MessagingCenter.Subscribe<BasicMessage>(this, "BasicMessage",
				(message) => {
					if (message.Message.ToLower().Contains("failed"))
						KillDialog();
				});

			MessagingCenter.Subscribe<DownloadBuildMessage>(this, "DownloadBuildMessage",
				(message) => {
					Device.BeginInvokeOnMainThread(() => {
						if (_progressDialog != null && _progressDialog.IsShowing)
							_progressDialog.Title = message.Message;
					});
				});
		}

		void UnWireMessages()
		{
			MessagingCenter.Unsubscribe<DownloadProgressMessage>(this, "DownloadProgressMessage");
			MessagingCenter.Unsubscribe<DownloadFinishedMessage>(this, "DownloadFinishedMessage");
			MessagingCenter.Unsubscribe<CancelledMessage>(this, "CancelledMessage");
			MessagingCenter.Unsubscribe<BasicMessage>(this, "BasicMessage");
			MessagingCenter.Unsubscribe<DownloadBuildMessage>(this, "DownloadBuildMessage");
		}

		void KillDialog()
		{
			Device.BeginInvokeOnMainThread(() => {
				if (_progressDialog != null && _progressDialog.IsShowing)
				{
					_progressDialog.Hide();
					_progressDialog.Dispose();
					_progressDialog = null;
				}
			});

			UnWireMessages();
		}

		public IAsyncResult BeginInvoke(Delegate method, object[] args)
		{
			var result = new AsyncResult();
			var waitHandle = new ManualResetEvent(false);
			result.AsyncWaitHandle = waitHandle;
			ThreadPool.QueueUserWorkItem((a) =>
			{
				try
				{
					result.AsyncState = method.DynamicInvoke(args);
				}
				catch (Exception)
				{
				}
				result.IsCompleted = true;
				waitHandle.Set();
			});
			return result;
		}

		public object EndInvoke(IAsyncResult result)
		{
			if (result.IsCompleted == false)
			{
				result.AsyncWaitHandle.WaitOne();
			}
			return result.AsyncState;
		}

		public object Invoke(Delegate method, object[] args)
		{
			lock (_sync)
			{
				return method.DynamicInvoke(args);
			}
		}

		public bool InvokeRequired
		{
			get
			{
				return false;
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			if (width > height)
				_isLandscape = true;
			else
				_isLandscape = false;
		}

		/// <summary>
		/// Overloaded show dynamic lookup for delivery POD/MAB to optionally pass two data sources
		/// </summary>
		public async Task<T> ShowLookupIntAsync<T>(string caption, string msg, IEnumerable<T> dataSource, LookupButtons buttons = null, SortableBindingList<DelItemLookupFull> dataSourcePrimary = null, SortableBindingList<DelItemLookupFull> dataSourceSecondary = null)
		{
			var vForm = new LookupForm(buttons, Navigation, false);

			vForm.DataLayout.HasUnevenRows = true;
			vForm.DataSourcePrimary = dataSourcePrimary;
			vForm.DataSourceSecondary = dataSourceSecondary;
			vForm.Message = msg;
			vForm.Title = caption;
			vForm.CaptionText = caption;

			if (buttons != null)
			{
				if (buttons.Configuration == LookupButtons.Config.SendCancel)
				{
					ToolbarItem vSend = new ToolbarItem
					{
						Text = "Send",
						Name = "Send",
						Icon = Properties.Resources.Tool_Submit.Source as FileImageSource
					};
					vForm.ToolbarItems.Add(vSend);
				}
				else if (buttons.Configuration == LookupButtons.Config.YesNo)
				{
					ToolbarItem vYes = new ToolbarItem
					{
						Text = "Yes",
					};
					vForm.ToolbarItems.Add(vYes);
				}
			}

			vForm.SetupDataSource(dataSource);

			var res = await this.ShowDynamicLookupAsync(vForm, caption, msg, dataSource, dataSourcePrimary, dataSourceSecondary).ConfigureAwait(true);

			return (T)res;
		}

		public async Task<ItemLookupMicro> ShowItemLookup(string caption, string msg, SortableBindingList<ItemLookupMicro> dataSource, SortableBindingList<DelItemLookupFull> dataSourcePrimary = null, SortableBindingList<DelItemLookupFull> dataSourceSecondary = null)
		{
			var vForm = new LookupItemForm(Navigation);

			var vData = vForm.DataLayout;
			var vTemplate = new DataTemplate(typeof(LookupCell));

			vTemplate.SetBinding(LookupCell.HeaderProperty, "ItemCode");
			vTemplate.SetBinding(LookupCell.DetailProperty, "Details");
			vData.ItemTemplate = vTemplate;
			vForm.CaptionHeader = "Item Code";
			vForm.CaptionDetail = "Details";

			vData.HasUnevenRows = true;
			vData.ItemsSource = dataSource;

			var res = await this.ShowDynamicLookupAsync(vForm, caption, msg, dataSource, dataSourcePrimary, dataSourceSecondary);

			return (ItemLookupMicro)res;
		}

		public async Task<ItemLookupMicro> ShowBoundItemLookup(string caption, ItemBindingService dataSource)
		{
			var vForm = new LookupItemForm(Navigation);

			var vData = vForm.DataLayout;
			var vTemplate = new DataTemplate(typeof(ItemLookupCell));

			vTemplate.SetBinding(ItemLookupCell.HeaderProperty, "ItemCode");
			vTemplate.SetBinding(ItemLookupCell.DetailProperty, "Details");
			vData.HasUnevenRows = true;
			vData.RowHeight = -1;
			vData.ItemTemplate = vTemplate;
			vForm.CaptionHeader = "Item Code";
			vForm.CaptionDetail = "Details";

			var list = dataSource.Items;
			vData.ItemsSource = list;

			if (vForm.SearchBar != null)
			{
				vForm.SearchBar.SearchButtonPressed += (sender, e) =>
				{
					try
					{
						vData.BeginRefresh();
						dataSource.FilterText = vForm.SearchBar.Text;
						vData.EndRefresh();
					}
					catch (Exception)
					{
					}
				};

				vForm.SearchBar.TextChanged += (sender, e) =>
				{
					if (e.NewTextValue.IsNullOrEmpty() && !e.OldTextValue.IsNullOrEmpty())
					{
						vData.BeginRefresh();
						dataSource.FilterText = vForm.SearchBar.Text;
						vData.EndRefresh();
					}
				};
			}
			if (vForm.SegmentedControl != null)
				vForm.SegmentedControl.SelectedSegmentChanged += (sender, e) =>
				{
					dataSource.ItemFilterEnum = (BindingServiceScopeEnum)Enum.ToObject(typeof(BindingServiceScopeEnum), e);
				};

			vData.ItemAppearing += (Object sender, ItemVisibilityEventArgs e) =>
			{
				var dt = e.Item as ItemLookupMicro;
				if (dt != null)
				{
					dataSource.ShouldLoadMore(dt);
				}
			};

			var res = await this.ShowDynamicLookupAsync<ItemLookupMicro, ItemLookupMicro>(vForm, caption, string.Empty, dataSource.Items, null, null) as ItemLookupMicro;

			return res;
		}

		public async Task<ItemLookupMicro> SkylineShowBoundItemLookupAsync(string caption, ItemBindingService dataSource)
		{
			var buttons = new LookupButtons(LookupButtons.Config.OKCancel)
			{
				LeftButtonText = "Unload"
			};

			var vForm = new LookupItemForm(buttons, Navigation);

			var vData = vForm.DataLayout;
			var vTemplate = new DataTemplate(typeof(ItemLookupCell));

			vTemplate.SetBinding(ItemLookupCell.HeaderProperty, "ItemCode");
			vTemplate.SetBinding(ItemLookupCell.DetailProperty, "Details");
			vData.HasUnevenRows = true;
			vData.ItemTemplate = vTemplate;
			vForm.CaptionHeader = "Item Code";
			vForm.CaptionDetail = "Details";

			var list = dataSource.Items;
			vData.ItemsSource = list;

			if (vForm.SearchBar != null)
			{
				vForm.SearchBar.SearchButtonPressed += (sender, e) =>
				{
					vData.BeginRefresh();
					dataSource.FilterText = vForm.SearchBar.Text;
					vData.EndRefresh();
				};

				vForm.SearchBar.TextChanged += (sender, e) =>
				{
					if (e.NewTextValue.IsNullOrEmpty() && !e.OldTextValue.IsNullOrEmpty())
					{
						vData.BeginRefresh();
						dataSource.FilterText = vForm.SearchBar.Text;
						vData.EndRefresh();
					}
				};
			}
			if (vForm.SegmentedControl != null)
				vForm.SegmentedControl.SelectedSegmentChanged += (sender, e) =>
				{
					dataSource.ItemFilterEnum = (BindingServiceScopeEnum)Enum.ToObject(typeof(BindingServiceScopeEnum), e);
				};

			vData.ItemAppearing += (Object sender, ItemVisibilityEventArgs e) =>
			{
				var dt = e.Item as ItemLookupMicro;
				if (dt != null)
				{
					dataSource.ShouldLoadMore(dt);
				}
			};

			var res = await this.ShowDynamicLookupAsync<ItemLookupMicro, ItemLookupMicro>(vForm, caption, string.Empty, dataSource.Items, null, null) as ItemLookupMicro;

			return res;
		}

		public async Task<PalletLookupFormMicro> ShowPalletLookupAsync(string caption, IEnumerable<PalletLookupFormMicro> dataSource, SortableBindingList<PalletLookup> dataSourcePrimary = null)
		{
			var vForm = new LookupPalletForm(Navigation);

			vForm.DataLayout.HasUnevenRows = true;
			vForm.DataSourcePrimary = dataSourcePrimary;
			vForm.DataSourceSecondary = dataSourcePrimary;
			vForm.SetupDataSource(dataSource);

			var res = await this.ShowDynamicLookupAsync(vForm, caption, null, dataSource, dataSourcePrimary, dataSourcePrimary);
			return (PalletLookupFormMicro)res;
		}

		public async Task<ItemInquiryLineMicro> ShowInquiryLookup(string caption, string msg, SortableBindingList<ItemInquiryLineMicro> dataSource, SortableBindingList<ItemInquiryLine> dataSourcePrimary = null, SortableBindingList<ItemInquiryLine> dataSourceSecondary = null)
		{
			var vForm = new LookupInquiryForm(Navigation);

			var vData = vForm.DataLayout;

			var vTemplate = new DataTemplate(() =>
				new NavigationLookupCell(async (sender, ev) =>
				{
					if (dataSourceSecondary != null && dataSourcePrimary != null)
					{
						ItemInquiryLine item = dataSourcePrimary.FirstOrDefault(i => i.ID == (ev.Item as ItemInquiryLineMicro).ID);
						if (item != null)
						{
							var lots = dataSourceSecondary.Where(i => i.ItemCode == item.ItemCode).OrderBy(s => s.LotSerialNo).Select(s => new LotSerialRow<string, string, string>(s.ItemCode, string.Format("  {0}: {1}\n  Bin: {2}\n  Qty: {3}", s.Valuation.NullToEmptyString() == "5" ? "Lot" : s.Valuation.NullToEmptyString() == "6" ? "Serial" : "", s.LotSerialNo.NullToEmptyString(), s.BinLocation, s.QuantityOnHand), s.ID));
							var selection = await ShowLookupIntAsync(caption, msg, lots);
						}
					}
				}, NavigationLookupCell.NavigationMode.DependsOn)
			);
			vTemplate.SetBinding(NavigationLookupCell.NavProperty, "LineCount");
			vTemplate.SetBinding(LookupCell.HeaderProperty, "Code");
			vTemplate.SetBinding(LookupCell.DetailProperty, "Details");
			vForm.CaptionHeader = "Code";
			vForm.CaptionDetail = "Details";

			vData.ItemTemplate = vTemplate;

			vData.ItemsSource = dataSource;

			var res = await this.ShowDynamicLookupAsync(vForm, caption, string.Empty, dataSource, dataSourcePrimary, dataSourceSecondary);

			return (ItemInquiryLineMicro)res;
		}

		public void ShowLookupImage(string caption, Image image)
		{
			
		}

		#endregion

	}
}
