/*
 * A Xamarin.Forms page shows a list of rows, lets the user pick one, and hands the choice back
 * through the TaskCompletionSource in tsc, which the caller awaits. The constructor builds a
 * three-row grid: a caption header or a search bar with a segment control on top, the list in the
 * middle, and a toolbar with optional Yes/No buttons at the bottom. SetupDataSource uses
 * reflection on the row type to decide which properties fill each cell's header, detail and two
 * optional slots, and it sets the captions to match. Selecting a row, pressing Yes or No, or
 * finishing a drill-down from a navigation cell pops the page and completes tsc with "Ok". Leaving
 * the page any other way completes it with "cancel", unless the page below it on the stack is
 * another LookupForm.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using Evtetro.WMS.Desktop.Controls;
using Evtetro.WMS.Desktop.Helpers;
using XLabs.Forms.Controls;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Interfaces;
using BarcodeAPI_V1_1_3.BarcodeAPI;
using Evtetro.WMS.Desktop.Classes;
using System.Reflection;

namespace Evtetro.WMS.Desktop
{
	public class LookupForm : ContentPage
	{
		Label _message;
		Label _CaptionHeader;
		Label _CaptionDetail;
		Label _CaptionOpt1;
		Label _CaptionOpt2;
		/// <summary>
		/// SetupDataSource sets this to the first element of the data source. The Yes button
		/// returns it as the selection, so the result does not depend on which row is highlighted.
		/// For an empty source it holds the type's default value.
		/// </summary>
		object firstObject;

		/// <summary>
		/// These are the segment labels. Main and Details are always added. Opt2 and Opt3 get a
		/// segment only when they are not null or empty.
		/// </summary>
		string _searchBarMain = "Code";
		string _searchBarDetails = "Details";
		string _searchBarOpt2 = "";
		string _searchBarOpt3 = "";
		public SearchBar SearchBar;
		public SegmentControl SegmentedControl;
		StackLayout _searchStack;

		/// <summary>
		/// This starts as Cancel and is set to OK before the page pops after a selection.
		/// OnDisappearing, which runs during that pop, then knows not to complete tsc with
		/// "cancel".
		/// </summary>
		DialogResult _result = DialogResult.Cancel;

		public string CaptionText { get; set; }

		/// <summary>
		/// The two lists are read only by the drill-down in Navigation_Tapped&lt;T&gt;, and only
		/// when both are set. Primary rows are matched by ID, and secondary rows are matched
		/// against the primary row found.
		/// </summary>
		public virtual SortableBindingList<DelItemLookupFull> DataSourcePrimary { get; set; }
		public virtual SortableBindingList<DelItemLookupFull> DataSourceSecondary { get; set; }

		public void SendButtonPressed()
		{			
			// The Yes button passes non-null event args, so Item_SelectedAsync closes the page
			// with "Ok" and the first row as the selected item.
			Item_Selected(null, new SelectedItemChangedEventArgs(firstObject));
		}

		public void NoCancelButtonPressed()
		{
			// The No button also closes the page with "Ok", but with a null SelectedItem, so
			// callers tell No apart by the null item and not by PressedButton.
			Item_Selected(null, new SelectedItemChangedEventArgs(null));
		}

        public string Message
		{
			get { return _message.Text; }
			set { _message.Text = value; }
		}

        public string CaptionHeader
        {
            get { return _CaptionHeader.Text; }
            set { _CaptionHeader.Text = value; }
        }

        public string CaptionDetail
        {
            get { return _CaptionDetail.Text; }
            set { _CaptionDetail.Text = value; }
        }

        public string CaptionOpt1
        {
            get { return _CaptionOpt1.Text; }
            set { _CaptionOpt1.Text = value; }
        }

        public string CaptionOpt2
        {
            get { return _CaptionOpt2.Text; }
            set { _CaptionOpt2.Text = value; }
        }

        public string SearchBarMain
        {
            get
            {
                return _searchBarMain;
            }
            set
            {
                // The segment control is rebuilt only when the label actually changes, compared
                // ordinally. If the search stack does not exist yet, the rebuilt control is not
                // placed anywhere.
                if (!String.Equals(_searchBarMain, value, StringComparison.Ordinal))
                {
                    _searchBarMain = value;
                    BuildSegmentedControl();
                }
            }
        }

        public string SearchBarDetails
        {
            get
            {
                return _searchBarDetails;
            }
            set
            {
                if (!String.Equals(_searchBarDetails, value, StringComparison.Ordinal))
                {
                    _searchBarDetails = value;
                    BuildSegmentedControl();
                }
            }
        }

        public string SearchBarOpt2
        {
            get
            {
                return _searchBarOpt2;
            }
            set
            {
                if (!String.Equals(_searchBarOpt2, value, StringComparison.Ordinal))
                {
                    _searchBarOpt2 = value;
                    BuildSegmentedControl();
                }
            }
        }

        public string SearchBarOpt3
        {
            get
            {
                return _searchBarOpt3;
            }
            set
            {
                if (!String.Equals(_searchBarOpt3, value, StringComparison.Ordinal))
                {
                    _searchBarOpt3 = value;
                    BuildSegmentedControl();
                }
            }
        }

		ListView _dataLayout;

		public ListView DataLayout
		{
			get { return _dataLayout; }
			set
			{
				// The Item_Selected handler moves from the old list to the new one, so that a list
				// that has been replaced no longer closes the page.
				if (_dataLayout != null)
				{
					_dataLayout.ItemSelected -= Item_Selected;
				}

				if (_dataLayout != value)
				{
					_dataLayout = value;
					_dataLayout.ItemSelected += Item_Selected;
				}
			}
		}

		/// <summary>
		/// The caller awaits tsc.Task. Every completion path checks the task status first, because
		/// SetResult throws if the task has already completed.
		/// </summary>
		public TaskCompletionSource<LookupResult> tsc { get; set; }

        public Xamarin.Forms.INavigation Navigator { get; set; }

        public LookupForm(Xamarin.Forms.INavigation nav) : this(null, nav, false)
        {

        }

        public LookupForm(Xamarin.Forms.INavigation nav, bool showsSearchBar) : this(null, nav, showsSearchBar)
        {

        }

        /// <summary>
        /// When buttons is null, the toolbar stays empty. When showsSearchBar is true, the search
        /// stack replaces the caption header in row 0, although the header labels are still built.
        /// </summary>
        public LookupForm(LookupButtons buttons, Xamarin.Forms.INavigation nav, bool showsSearchBar = false)
		{
            tsc = new TaskCompletionSource<LookupResult>();

            Navigator = nav;

			var grid = CreateContentGrid();

			var header = CreateHeader();

            if (showsSearchBar)
            {
                SearchBar = new SearchBar
                {
                    Placeholder = "Search",
                };
  
                // This runs before _searchStack exists, so it only creates the control. The stack
                // then takes it as its second child, which is the slot that later rebuilds
                // replace.
                BuildSegmentedControl();
                                                              
                _searchStack = new StackLayout()
                {                   
                    Children = { SearchBar, SegmentedControl }
                };

                grid.Children.Add(_searchStack, 0, 0);


            }
            else
            {
                grid.Children.Add(header, 0, 0);
            }

            

			// Assigning through the DataLayout property, and not the field, is what subscribes
			// Item_Selected to the list's ItemSelected event.
			DataLayout = new ListView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			grid.Children.Add(DataLayout, 0, 1);

			var toolBar = CreateToolBar();

			grid.Children.Add(toolBar, 0, 2);

			if (buttons != null && buttons.Configuration == LookupButtons.Config.YesNo)
			{
				var yesBtn = new Button { Text = "Yes", BackgroundColor = Color.Green, TextColor = Color.White, WidthRequest = 100, Command = new Command(SendButtonPressed) };
				toolBar.Children.Add(yesBtn);

				var noBtn = new Button { Text = "No", BackgroundColor = Color.Red, TextColor = Color.White, WidthRequest = 100, Command = new Command(NoCancelButtonPressed) };
				toolBar.Children.Add(noBtn);
			}

			Content = grid;

			// Lead-character stripping is turned off on the application's current field, but only
			// when both the application and the field exist.
			if (DesktopClient.CurrentApplication != null && DesktopClient.CurrentApplication.CurrentField != null)
			{
				DesktopClient.CurrentApplication.CurrentField.RequireStripLeadChar = false;
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The keyboard is dismissed through the platform service each time the page appears
			// and each time its binding context changes.
			DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
      DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
		}

		public virtual void SetupDataSource<T>(IEnumerable<T> dataSource)
		{
			firstObject = dataSource.FirstOrDefault();

			var template = new DataTemplate(typeof(LookupCell));

			// The "Company Lookup" caption skips reflection: it binds the fixed Code and
			// Description properties to a plain LookupCell, which has no navigation.
			if (CaptionText == "Company Lookup")
			{
				template.SetBinding(LookupCell.HeaderProperty, "Code");
				template.SetBinding(LookupCell.DetailProperty, "Description");
				DataLayout.ItemTemplate = template;
				CaptionHeader = "Code";
				CaptionDetail = "Description";
			}
			else
			{

				// GetProperties without flags returns public static and instance properties.
				// Statics, names starting with HIDEME_, and ID are dropped here, and the remaining
				// properties keep the order GetProperties returns.
				var properties = typeof(T).GetProperties()
										  .Where(p => p.CanRead &&
													  !p.GetGetMethod().IsStatic &&
													  !p.Name.StartsWith("HIDEME_", StringComparison.Ordinal) &&
													  !p.Name.Equals("ID", StringComparison.Ordinal))
										  .ToArray();

				// A LineCount property makes each cell's navigation depend on the bound LineCount
				// value. Without it, cells never navigate.
				var index = Array.FindIndex(properties, p => p.Name.Equals("LineCount", StringComparison.Ordinal));

                // The method group resolves to the private generic Navigation_Tapped<T>, not to
                // the public overload that only logs.
                template = new DataTemplate(() => new NavigationLookupCell(Navigation_Tapped<T>, index > -1 ? NavigationLookupCell.NavigationMode.DependsOn : NavigationLookupCell.NavigationMode.Never));

                if (index > -1)
				{					
					template.SetBinding(NavigationLookupCell.NavProperty, "LineCount");
				}

				// When a FONT_COLOR property exists, it drives the header text colour of each row.
				var fontcolor = properties.FirstOrDefault(p => p.Name == "FONT_COLOR");
				if (fontcolor != default(PropertyInfo))
				{
          template.SetBinding(LookupCell.HeaderTextColorProperty, fontcolor.Name);					
				}

				// These names are removed only after they have been used for navigation and
				// colour, so they never take a display slot.
				properties = properties.Where(p => !p.Name.Equals("LineCount", StringComparison.Ordinal) &&
												   !p.Name.Equals("FONT_COLOR", StringComparison.Ordinal) &&
												   !p.Name.Equals("Assigned", StringComparison.Ordinal) &&
                                                   !p.Name.Equals("ShipExpireDateByYear", StringComparison.Ordinal))
									   .ToArray();

				// With five or more properties, slot 2 is skipped. For example, with A,B,C,D,E the
				// header is A, the detail is B, Opt1 is E and Opt2 is D. With exactly four
				// properties, A,B,C,D map in order, with C in Opt1 and D in Opt2.
				if (properties.Length >= 5)
				{
					template.SetBinding(LookupCell.HeaderProperty, properties[0].Name);
					template.SetBinding(LookupCell.DetailProperty, properties[1].Name);
					template.SetBinding(LookupCell.Opt1Property, properties[4].Name);
					template.SetBinding(LookupCell.Opt2Property, properties[3].Name);
					DataLayout.ItemTemplate = template;
					CaptionHeader = properties[0].Name;
					CaptionDetail = properties[1].Name;
					CaptionOpt1 = properties[4].Name;
					CaptionOpt2 = properties[3].Name;
				}
				else if (properties.Length >= 4)
				{
					template.SetBinding(LookupCell.HeaderProperty, properties[0].Name);
					template.SetBinding(LookupCell.DetailProperty, properties[1].Name);
					template.SetBinding(LookupCell.Opt1Property, properties[2].Name);
					template.SetBinding(LookupCell.Opt2Property, properties[3].Name);
					DataLayout.ItemTemplate = template;
					CaptionHeader = properties[0].Name;
					CaptionDetail = properties[1].Name;
					CaptionOpt1 = properties[2].Name;
					CaptionOpt2 = properties[3].Name;
				}
				else if (properties.Length >= 3)
				{
					template.SetBinding(LookupCell.HeaderProperty, properties[0].Name);
					template.SetBinding(LookupCell.DetailProperty, properties[1].Name);
					template.SetBinding(LookupCell.Opt1Property, properties[2].Name);
					DataLayout.ItemTemplate = template;
					CaptionHeader = properties[0].Name;
					CaptionDetail = properties[1].Name;
					CaptionOpt1 = properties[2].Name;
				}
				else if (properties.Length >= 2)
				{
					template.SetBinding(LookupCell.HeaderProperty, properties[0].Name);
					template.SetBinding(LookupCell.DetailProperty, properties[1].Name);
					DataLayout.ItemTemplate = template;
					CaptionHeader = properties[0].Name;
					CaptionDetail = properties[1].Name;
				}
				else if (properties.Length >= 1)
				{
					template.SetBinding(LookupCell.HeaderProperty, properties[0].Name);
					DataLayout.ItemTemplate = template;
					CaptionHeader = properties[0].Name;
				}
			}

			// If no properties are left, no template or caption is set here, and only the items
			// are assigned.
			DataLayout.ItemsSource = dataSource;
		}

        private void BuildSegmentedControl()
        {
             // A new control is created on every rebuild, so segments from earlier labels do not
             // build up.
             SegmentedControl = new SegmentControl();
            SegmentedControl.TintColor = Color.FromRgb(22, 136, 255);
            SegmentedControl.AddSegment(_searchBarMain);
            SegmentedControl.AddSegment(_searchBarDetails);
            if (!String.IsNullOrEmpty(_searchBarOpt2))
            {
                SegmentedControl.AddSegment(_searchBarOpt2);
            }
            if (!String.IsNullOrEmpty(_searchBarOpt3))
            {
                SegmentedControl.AddSegment(_searchBarOpt3);
            }
            if (_searchStack != null)
            {
                // Index 1 is the old segment control below the search bar. It is removed before
                // the new one is appended, so the new control takes its place.
                if (_searchStack.Children.Count > 1)
                {
                    _searchStack.Children.RemoveAt(1);
                }
                _searchStack.Children.Add(SegmentedControl);
            }
        }

		private void OnSearchBarButtonPressed(object sender, EventArgs args)
		{
			var sb = (SearchBar)sender;
			var query = sb.Text;            
		}

		public void Item_Selected(object sender, SelectedItemChangedEventArgs e)
		{
			// The async work is not awaited, so the event handler returns once PopAsync starts.
			Item_SelectedAsync(sender, e);
		}
        public async Task Item_SelectedAsync(object sender, SelectedItemChangedEventArgs e)
		{
            if (e != null)
			{	

				// Both flags are set before PopAsync, because popping fires OnDisappearing, and
				// that check has to see OK or it would complete tsc with "cancel" first.
				_result = DialogResult.OK;
				DesktopClient.SkipFieldFocus = true;

                await Navigator.PopAsync();

                try
				{
					Console.WriteLine(String.Format("LookupForm_Item_Selected: {0}", e.SelectedItem));

					// If tsc has already completed, this second selection is ignored. Any
					// exception raised while completing is swallowed.
					if(tsc.Task.Status != TaskStatus.Canceled
						  && tsc.Task.Status != TaskStatus.Faulted
						  && tsc.Task.Status != TaskStatus.RanToCompletion)
					{
						tsc.SetResult(new LookupResult() { PressedButton = "Ok", SelectedItem = e.SelectedItem });
					}						
				}
				catch (Exception)
				{
				}				
			}
		}

		public void Navigation_Tapped(object sender, ItemTappedEventArgs ev)
		{
			if (ev != null)
			{				
				Console.WriteLine(String.Format("Navigation_tapped: {0}", ev.Item));
			}
		}

		Grid CreateContentGrid()
		{
			var grid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
			// The rows are an auto-height header or search bar, a list that takes the remaining
			// space, and an auto-height toolbar.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			grid.Padding = new Thickness(5, 5, 5, 5);

			return grid;
		}

		StackLayout CreateToolBar()
		{
			var toolBar = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
			toolBar.Spacing = 5;
			toolBar.Padding = new Thickness(5, 5, 5, 5);

			return toolBar;
		}

		View CreateHeader()
		{
			// The caption labels are always created here, even when the search bar replaces the
			// header, so the caption setters never work on null labels.
			var grid = new StackLayout() { Orientation = StackOrientation.Vertical };
			grid.Padding = new Thickness(5, 5, 5, 5);
			grid.Spacing = 2;
			grid.BackgroundColor = Color.FromRgb(200, 200, 200);

			var row2Grid = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 2 };

			_message = new Label()
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.StartAndExpand,
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.White,
				TextColor = Color.Accent,
				FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
				FontFamily = DesktopClient.FontFamily
			};

			_CaptionHeader = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
				FontFamily = DesktopClient.FontFamily
			};

			_CaptionDetail = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.FillAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				FontFamily = DesktopClient.FontFamily
			};

			_CaptionOpt1 = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
				FontFamily = DesktopClient.FontFamily
			};

			_CaptionOpt2 = new Label
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
				FontFamily = DesktopClient.FontFamily
			};

			row2Grid.Children.Add(_CaptionOpt1);
			row2Grid.Children.Add(_CaptionOpt2);


			grid.Children.Add(_message);

			grid.Children.Add(_CaptionHeader);
			grid.Children.Add(_CaptionDetail);
			grid.Children.Add(row2Grid);

			return grid;
		}

		protected override void OnDisappearing()
		{
			try
			{

				// Cancellation happens only when no selection was made and tsc is still pending.
				if(_result != DialogResult.OK &&
				   tsc.Task.Status != TaskStatus.Canceled &&
				   tsc.Task.Status != TaskStatus.Faulted &&
				   tsc.Task.Status != TaskStatus.RanToCompletion)
				{
					// If the stack holds fewer than two entries, the index below throws and the
					// catch swallows it, so tsc stays pending.
					int pcount = Navigator.NavigationStack.Count;

					// If the entry second from the top is a LookupForm, no cancel result is set.
					// For example, when another page has been pushed over this form, that entry is
					// this form itself.
					if (!(Navigator.NavigationStack[pcount - 2] is LookupForm))
					{
						if(tsc.Task.Status != TaskStatus.Canceled &&
							   tsc.Task.Status != TaskStatus.Faulted &&
						   tsc.Task.Status != TaskStatus.RanToCompletion)
						{
							tsc.TrySetResult(new LookupResult { PressedButton= "cancel", SelectedItem = null });
						}							
					}
				}
			}
			catch (Exception)
			{
			}

			base.OnDisappearing();
		}

		public class LookupResult
		{
			/// <summary>
			/// The value is "Ok" after a selection or the Yes or No button, and "cancel" when the
			/// page goes away without one.
			/// </summary>
			public string PressedButton { get; set; }
			public object SelectedItem { get; set; }
		}

        private async void Navigation_Tapped<T>(object sender, ItemTappedEventArgs ev)
		{
			if (DataSourceSecondary != null && DataSourcePrimary != null)
			{
				// The tapped item is read through dynamic, so its runtime type must have an ID
				// property, even though ID is hidden from the cell display.
				var item = DataSourcePrimary.FirstOrDefault((i) => { return i.ID == ((dynamic)ev.Item).ID; });

				// Secondary rows must match the tapped row on item code and user. The location and
				// employee fields must also match, with null treated as an empty string.
				// Lot/serial must match as well, unless the tapped row has none, in which case
				// every lot is accepted.
				var items = DataSourceSecondary.Where(i => i.ItemCode == item.ItemCode &&
										i.UserId == item.UserId &&
										i.WarehouseCode.NullToEmptyString() == item.WarehouseCode.NullToEmptyString() &&
										i.ToWarehouseCode.NullToEmptyString() == item.ToWarehouseCode.NullToEmptyString() &&
										i.AlternateBinLocation.NullToEmptyString() == item.AlternateBinLocation.NullToEmptyString() &&
										i.BinLocation.NullToEmptyString() == item.BinLocation.NullToEmptyString() &&
										i.EmployeeNo.NullToEmptyString() == item.EmployeeNo.NullToEmptyString() &&
										(i.LotSerialNo.NullToEmptyString() == item.LotSerialNo.NullToEmptyString() ||
										 String.IsNullOrEmpty(item.LotSerialNo.NullToEmptyString()))).Select(

					(s) =>
					{
						return
							new
							{
								Item = s.ItemCode,
								Caption = string.Format("{6}{7}\n{0}\n  Bin From: {1}{2}{3}{4}\n  Qty: {5}",
												 s.ItemDescription,
												 s.BinLocation,
												 s.AlternateBinLocation.IsNullOrEmpty() ? "" : string.Format("\n  Bin To: {0}", s.AlternateBinLocation),
												 !String.IsNullOrEmpty(s.LotSerialNo) ? "\n  Lot/Ser: " + s.LotSerialNo : "",
												 s.PackageNo.IsNullOrEmpty() ? "" : string.Format("\n  Box No: {0}", s.PackageNo),
												 s.TransactionQuantity,
												 s.UserId.IsNullOrEmpty() ? "" : string.Format("User ID: {0}", s.UserId),
												 s.EmployeeNo.IsNullOrEmpty() ? "" : string.Format("\nEmployee: {0}", s.EmployeeNo)),
								Value = s.ID,
								Opt = "1"
							};
					});

                // The nested lookup returns the chosen value. Passing it to Item_Selected closes
                // this form with that value as SelectedItem.
                var selValue = await DesktopClient.Form.ShowLookupIntAsync(CaptionText, "", items);

                Item_Selected(this, new SelectedItemChangedEventArgs(selValue));

            }

        }

    }

}
