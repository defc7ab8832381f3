/*
 * Packing-line quantity entry for a grid page. The page hooks each row's text box so that focusing
 * it selects its text and publishes a single Send action. Triggers colour the focused box and
 * reject non-numeric input. When a box loses focus, the scanned quantity is checked against the
 * allocated one before the line's action runs. The connection indicator's colour is bound to the
 * shared header model.
 */
namespace Evtetro.WMS.Native.Page
{
	using System;

	using Acr.UserDialogs;
	using Evtetro.WMS.Desktop;
	using Xamarin.Forms;
	using Evtetro.WMS.Desktop.Properties;
	using Evtetro.WMS.Desktop.DataAccess;
	using Evtetro.WMS.Sync.Model;
	using System.Linq;

	public partial class PackingGridView : EvtetroApplication
	{
		/// <summary>
		/// Last text box to receive focus; set in TheViewCell_Focused.
		/// </summary>
		TextBoxExtended viewCell;
		public PackingGridView()
		{
			InitializeComponent();

			lblIndicator.SetBinding(Label.BackgroundColorProperty, "ConnectionBackColor");
			lblIndicator.BindingContext = DesktopClient.AppHeaderModel;

		}

		private void OnBindingContextChanged(object sender, EventArgs e)
		{
			base.OnBindingContextChanged();
			// Nothing is hooked while the page itself has no binding context.
			if (BindingContext == null) { return; }

			TextBoxExtended theViewCell = (TextBoxExtended)sender;
			// Only rows whose PackingLine has a DoAction get a completion hook: Completed on iOS,
			// Unfocused elsewhere. Removing before adding keeps a single subscription when the
			// same cell is rebound.
			if ((theViewCell.BindingContext as PackingLine).DoAction != null)
			{
				if (Device.RuntimePlatform == Device.iOS)
				{
					theViewCell.Completed -= TheViewCell_Completed;
					theViewCell.Completed += TheViewCell_Completed;
				}
				else
				{
					theViewCell.Unfocused -= TheViewCell_Unfocus;
					theViewCell.Unfocused += TheViewCell_Unfocus;
				}
			}

			// The focus hook is attached to every row, with or without an action.
			theViewCell.Focused -= TheViewCell_Focused;
			theViewCell.Focused += TheViewCell_Focused;
		}

		private void TheViewCell_Unfocus(object s, FocusEventArgs e)
		{
			// On non-iOS platforms, losing focus is routed into the same handler iOS uses for
			// Completed.
			TheViewCell_Completed(s, EventArgs.Empty);
		}

		private void TheViewCell_Focused(object sender, FocusEventArgs e)
		{
			viewCell = sender as TextBoxExtended;

			// Selects the whole quantity so the next keystrokes replace it; a null Text counts as
			// length 0.
			viewCell.SelectionLength = viewCell.Text.NullToEmptyString().Length;
			if (DesktopClient.CurrentApplication != null)
			{
				// Publishes a field with one Send action, so the current application shows a
				// submit button while this box is active.
				DesktopClient.CurrentApplication.CurrentField = new Field()
				{
					Actions = new System.Collections.Generic.List<FieldAction>
					{
						new FieldAction
						{
							Name = "Send",
							ButtonText = "Send",
							Background = Resources.Tool_Submit
						}
					}
				};
				DesktopClient.activeTextBox = viewCell;
			}
		}

		private async void TheViewCell_Completed(object s, EventArgs ev)
		{
			var entry = s as TextBoxExtended;
			if (entry == null) { return; }
			// Detaching Unfocused stops this handler from running again for the same entry on
			// non-iOS platforms.
			entry.Unfocused -= TheViewCell_Unfocus;
		}

	}

	public static class QuntityInputValidator
	{
		/// <summary>
		/// Called by HighlightTrigger when a box loses focus. It is async void, so the caller does
		/// not wait for it, and any exception is swallowed.
		/// </summary>
		public static async void Validate(TextBoxExtended cell)
		{
			try
			{
				var packLine = cell.BindingContext as PackingLine;
				if (packLine == null) { return; }
				if (cell.Text.IsNullOrEmpty()) { return; }

				// Continues only when the bound QtyScanned matches the typed text, e.g. text "5"
				// with QtyScanned 5; otherwise nothing happens.
				if (cell.Text != packLine.QtyScanned.ToString()) { return; }

				var isInValid = false;
				var message = "You cannot pack more than the quantity left to pack.";
				// Valuation "6" only changes the message. The test is QtyScanned > QtyAllocated
				// either way, so 4 scanned against 3 allocated is rejected.
				if (packLine.Valuation.Equals("6"))
				{
					message = "You cannot pack more than one serial number.";
					isInValid = packLine.QtyScanned > packLine.QtyAllocated;
				}
				else
				{
					isInValid = packLine.QtyScanned > packLine.QtyAllocated;
				}
				if (isInValid)
				{
					DesktopClient.PlayError();
					await UserDialogs.Instance.AlertAsync(message, "Invalid Quantity", "Ok");
					// Refocuses and reselects the box so the rejected amount can be overwritten.
					cell.Focus();
					cell.SelectionLength = cell.Text.NullToEmptyString().Length;
					return;
				}
				// A valid quantity runs the line's action and clears the globally active box.
				packLine.DoAction();
				DesktopClient.activeTextBox = null;
			}
			catch (Exception) { }
		}
	}

	public class DoActionTrigger : TriggerAction<Entry>
	{
		protected override void Invoke(Entry entry)
		{
		}
	}
	public class HighlightTrigger : TriggerAction<Entry>
	{
		protected override void Invoke(Entry entry)
		{
			// A focused box is brown with white text; an unfocused one gets default colours and is
			// validated.
			if (entry.IsFocused)
			{
				entry.BackgroundColor = Color.Brown;
				entry.TextColor = Color.White;
			}
			else
			{
				entry.BackgroundColor = Color.Default;
				entry.TextColor = Color.Default;
				QuntityInputValidator.Validate(entry as TextBoxExtended);
			}
		}
	}

	public class NumericValidationTriggerAction : TriggerAction<Entry>
	{
		/// <summary>
		/// Last accepted text, restored whenever an edit is rejected.
		/// </summary>
		string _prevValue = string.Empty;
		protected override void Invoke(Entry entry)
		{
			decimal result;
			var isValid = decimal.TryParse(entry.Text, out result);

			var hasNegative = entry.Text.NullToEmptyString().Contains("-");

			if (!string.IsNullOrWhiteSpace(entry.Text))
			{
				// Rejects text longer than 9 characters, text that does not parse as decimal, or
				// text containing "-". For example, typing "12a" after "12" reverts to "12". Empty
				// or whitespace text is accepted and becomes the new previous value.
				if ((entry.Text.Length > 9 || !isValid) || hasNegative)
				{
					entry.Text = _prevValue;
					return;
				}
			}

			_prevValue = entry.Text;
		}
	}
}
