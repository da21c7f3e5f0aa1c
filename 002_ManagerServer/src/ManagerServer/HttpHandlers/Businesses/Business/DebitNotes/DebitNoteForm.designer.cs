#pragma warning disable 1591

using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.DebitNotes {
  
  
  internal sealed class DebitNoteForm : global::ManagerServer.HttpHandlers.Form<global::Manager.Model.DebitNote> {
    
    protected override global::System.String Text {
      get {
        return @"Debit Note";
      }
    }
    
    protected override global::System.Nullable<global::System.DateTime> GetTransactionDate(global::Manager.Model.DebitNote o) {
      return new global::System.Nullable<global::System.DateTime>(o.IssueDate);
    }
    
    protected override void PreGet(global::Manager.Model.DebitNote o) {
      var suppliers = this.Objects.Get(this.FileID.Value).OfType<global::Manager.Model.Supplier>().ToDictionary(x => x.Key);
      var purchaseInvoiceItems = this.Objects.Get(this.FileID.Value).OfType<global::Manager.Model.PurchaseInvoiceItem>().ToDictionary(x => x.Key);
      if (this.Key.HasValue == false) {
        var amountsTaxInclusiveDefault = this.Objects.Get(this.FileID.Value).OfType<global::Manager.Model.PurchaseOrderAmountsTaxInclusiveDefault>().SingleOrDefault(x => x.Key == global::Manager.Serialization.PurchaseOrderAmountsTaxInclusiveDefault) ?? new global::Manager.Model.PurchaseOrderAmountsTaxInclusiveDefault();
        o.AmountsIncludeTax = amountsTaxInclusiveDefault.Value;
        o.IssueDate = global::Manager.DateTimeWithTimeZone.Today;
        o.Lines = new global::Manager.Model.TransactionLine[1];
      } else {
        if (o.Lines == null || o.Lines.Length == 0) {
          o.Lines = new global::Manager.Model.TransactionLine[1];
        }
      }
    }
    
    protected override void InnerGet() {
      using (this.Div(@class: "pull-right", style: "float: right")) {
        using (this.Div(@class: "form-group")) {
          using (this.Label(@class: "control-label inline")) {
            this.Write(global::Manager.Globalization.Strings.Reference);
          }
          using (this.Div(@class: "input-group", style: "margin-bottom: 0px")) {
            using (this.Span(@class: "input-group-addon")) {
              this.Write(@"#");
            }
            this.InputText(@class: "form-control", style: "width: 100px; text-align: center", dataBindValue: "value: Reference");
          }
        }
        if (global::Manager.Query.TaxCodes.HasTaxCodes(this.Objects, this.FileID.Value)) {
          using (this.Div(@class: "form-group")) {
            using (this.Label(@class: "checkbox", style: "margin-bottom: 0px; min-height: none")) {
              this.InputCheckbox(style: "margin-top: 2px", dataBindValue: "checked: AmountsIncludeTax");
              this.Write(global::Manager.Globalization.Strings.AmountsAreTaxInclusive);
            }
          }
        }
      }
      using (this.Div(@class: "form-group")) {
        using (this.Label()) {
          this.Write(global::Manager.Globalization.Strings.Issue_date);
        }
        using (this.Div(@class: "controls")) {
          this.InputDate("IssueDate");
        }
      }
      using (this.Div(@class: "form-group")) {
        using (this.Label()) {
          this.Write(global::Manager.Globalization.Strings.Supplier);
        }
        using (this.Div(@class: "controls")) {
          base.InputItemAutocomplete("Supplier", null, "width: 300px", new global::ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices.PurchaseInvoiceContactAutocomplete() { FileID = this.FileID }.ToUrl());
        }
      }
      using (this.Div(@class: "form-group")) {
        using (this.Label()) {
          this.Write(global::Manager.Globalization.Strings.Description);
        }
        this.InputText(@class: "form-control input-sm", style: "width: 500px", dataBindValue: "value: Description, valueUpdate:'afterkeydown'");
      }
      global::ManagerServer.Helpers.Forms.HtmlResourceExtension.DisplayLines(this, "Lines", this.FileID, descriptionColumn: true, unitPriceColumn: true, expenseCategoryFirst: true, amountColumn: true, purchaseInvoiceItemsColumn: true, discountColumn: true, inventoryOnHandAccount: true, accountColumn: true, qtyColumn: true, fixedAssets: true, multiline: true, descriptionPlaceholder: "Description", employeeClearingAccount: true, billableExpenses: true, currencyExpression: "Supplier().currency", intangibleAssets: true);
      using (this.Div(@class: "form-group")) {
        using (this.Label()) {
          this.Write(global::Manager.Globalization.Strings.Debit);
        }
        using (this.Div(@class: "controls")) {
          base.InputItemAutocomplete("PurchaseInvoice", null, "width: 300px", new global::ManagerServer.HttpHandlers.Special.PurchaseInvoiceAutocomplete() { FileID = this.FileID }.ToUrl(), global::Manager.Globalization.Strings.SupplierCredits);
        }
      }
    }
  }
}
#pragma warning restore 1591
