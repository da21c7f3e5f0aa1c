/*
 * Builds the edit form for a fixed asset: code, name, description, an optional starting balance
 * and, for an existing asset, its disposal status. Inputs are tied to a client-side model through
 * data-bind expressions such as Code, Name, HasStartingBalance and IsDisposed, so the markup
 * depends only on matching property names. The starting-balance section depends on the business
 * start date: when none is set, a notice replaces the amount inputs. The disposal controls are
 * written only when Key is set, that is, when editing rather than creating.
 */
using Manager;
using System;
using HttpFramework;
using ManagerServer.Extensions;
using Manager.Globalization;

namespace ManagerServer.HttpHandlers.Businesses.Business.FixedAssets
{
	sealed class FixedAssetForm : Form<global::Manager.Model.FixedAsset>
	{
		/// <summary>
		/// Heading text of the form, the localized fixed asset label.
		/// </summary>
		protected override string Text
		{
			get
			{
				return global::Manager.Globalization.Strings.FixedAsset;
			}
		}

		protected override void InnerGet()
		{
			{
				using (Table())
				{
					using (Tr())
					{
						using (Td())
						{
							using (Div(@class: "form-group"))
							{
								using (Label())
									Write(Strings.ItemCode);
								// The code is marked optional through its placeholder; the name
								// field has no placeholder.
								InputText(@class: "form-control input-sm", style: "width: 100px", dataBindValue: "value: Code", placeholder: Strings.Optional);
							}
						}
						using (Td())
						{
							using (Div(@class: "form-group"))
							{
								using (Label())
									Write(Strings.ItemName);
								InputText(@class: "form-control input-sm", style: "width: 200px", dataBindValue: "value: Name");
							}
						}
					}
				}
			}

			{
				using (Div(@class: "form-group"))
				{
					using (Label())
						Write(Strings.Description);
					Textarea(@class: "form-control input-sm", style: "width: 400px; height: 80px", dataBindValue: "value: Description", spellcheck: true);
				}
			}

			// Null when no start date is set; both the checkbox label and the balance section
			// below branch on that.
			var StartDate = Manager.Query.StartDate.GetStartDate(Objects, FileID.Value);

			{
				using (Div(@class: "form-group"))
				{
					using (var label = Label(@class: "checkbox", style: "margin-bottom: 5px"))
					{
						InputCheckbox(style: "margin-top: 3px", dataBindValue: "checked: HasStartingBalance");
						// Without a start date the label is plain; otherwise the start date is
						// formatted into the localized label in local short form.
						if (StartDate == null)
							Write(Strings.StartingBalance);
						else
							Write(string.Format(Strings.StartingBalanceAsAt, StartDate.Value.ToLocalShortDisplayString()));
					}
					// Shown or hidden on the client as the checkbox toggles; the server always
					// writes its contents.
					using (Div(dataBindValue: "visible: HasStartingBalance"))
					{
						if (StartDate == null)
							using (Span(style: "padding: 5px; border: 1px solid #ccc; background-color: #ffffdb; font-size: 12px; color: #555; line-height: 150%; border-radius: 3px"))
								Write("You will be able to enter starting balance once you set <b>Start date</b> under <b>Settings</b> tab.");
						else
							using (Table())
							{
								using (Tr())
								{
									// The dot image repeated horizontally behind the cell, with
									// the span's background covering it, draws a dotted leader
									// from the label to the input.
									using (Td(style: "font-size: 12px; padding-right: 25px; background: url('/resources/dot.png') repeat-x 0px 18px"))
										using (Span(style: "background-color: #f9f9f9; padding-right: 5px"))
											Write(global::Manager.Globalization.Strings.PurchaseCost);
									using (Td(style: "padding-left: 5px"))
										InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", dataBindValue: "value: StartingBalanceCost, valueUpdate:'afterkeydown'", placeholder: "0");
								}
								using (Tr())
								{
									using (Td(style: "font-size: 12px; padding-right: 25px; background: url('/resources/dot.png') repeat-x 0px 18px"))
										using (Span(style: "background-color: #f9f9f9; padding-right: 5px"))
											Write(global::Manager.Globalization.Strings.AccumulatedDepreciation);
									using (Td(style: "padding-left: 5px"))
										InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", dataBindValue: "value: StartingBalanceAccumulatedDepreciation, valueUpdate:'afterkeydown'", placeholder: "0");
								}
								using (Tr())
								{
									using (Td(style: "font-size: 12px; padding-right: 25px; background: url('/resources/dot.png') repeat-x 0px 18px"))
										using (Span(style: "background-color: #f9f9f9; padding-right: 5px"))
											Write(global::Manager.Globalization.Strings.BookValue);
									using (Td(style: "padding-left: 5px"))
										InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right; font-weight: bold", dataBindValue: "value: StartingBalanceBookValue()", disabled: true);
								}
							}
					}
				}
			}

			// A new asset has no Key yet, so disposal can only be recorded when editing an
			// existing one.
			if (Key != null)
			{
				using (Div(@class: "form-group"))
				{
					using (Div(@class: "checkbox"))
					using (var label = Label())
					{
						InputCheckbox(dataBindValue: "checked: IsDisposed", value: "true");
						Write(Strings.DisposedFixedAsset);
					}
				}
				// The disposal date appears only while the IsDisposed checkbox is checked.
				using (Div(dataBindValue: "visible: IsDisposed"))
				{
					using (Div(@class: "form-group"))
					{
						using (Label())
							Write(Strings.DateOfDisposal);

						using (Div(@class: "controls"))
							InputDate("DisposalDate");
					}
				}
			}
		}
	}
}
