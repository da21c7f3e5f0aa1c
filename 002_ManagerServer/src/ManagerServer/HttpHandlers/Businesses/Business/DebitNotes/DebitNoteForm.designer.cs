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
      using (this.Div(attrClass: "pull-right", attrStyle: "float: right")) {
        using (this.Div(attrClass: "form-group")) {
          using (this.Label(attrClass: "control-label inline")) {
            this.Write(global::Manager.Globalization.Strings.Reference);
          }
          using (this.Div(attrClass: "input-group", attrStyle: "margin-bottom: 0px")) {
            using (this.Span(attrClass: "input-group-addon")) {
              this.Write(@"#");
            }
            this.InputText(controlType: "form-control", setupStyle: "width: 100px; text-align: center", attrData_Bind: "value: Reference");
          }
        }
        if (global::Manager.Query.TaxCodes.HasTaxCodes(this.Objects, this.FileID.Value)) {
          using (this.Div(attrClass: "form-group")) {
            using (this.Label(attrClass: "checkbox", attrStyle: "margin-bottom: 0px; min-height: none")) {
              this.InputCheckbox(attrStyle: "margin-top: 2px", attrData_LocIf: "checked: AmountsIncludeTax");
              this.Write(global::Manager.Globalization.Strings.AmountsAreTaxInclusive);
            }
          }
        }
      }
      using (this.Div(attrClass: "form-group")) {
        using (this.Label()) {
          this.Write(global::Manager.Globalization.Strings.Issue_date);
        }
        using (this.Div(attrClass: "controls")) {
          this.InputDate(attrData_Id: "IssueDate");
        }
      }
      using (this.Div(attrClass: "form-group")) {
        using (this.Label()) {
          this.Write(global::Manager.Globalization.Strings.Supplier);
        }
        using (this.Div(attrClass: "controls")) {
          base.InputItemAutocomplete("Supplier", null, "width: 300px", new global::ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices.PurchaseInvoiceContactAutocomplete() { FileID = this.FileID }.ToUrl());
        }
      }
      using (this.Div(attrClass: "form-group")) {
        using (this.Label()) {
          this.Write(global::Manager.Globalization.Strings.Description);
        }
        this.InputText(controlType: "form-control input-sm", setupStyle: "width: 500px", attrData_Bind: "value: Description, valueUpdate:'afterkeydown'");
      }
      this.DisplayLines("Lines", this.FileID, showFooter: true, isColumnReferenceHidden: false, isColumnDateHidden: true, isColumnBatchHidden: false, isColumnBinHidden: false, isColumnProductHidden: false, isColumnAccountHidden: false, isColumnProjectHidden: false, isColumnIsWorkHidden: false, isColumnQuantityHidden: false, isColumnUnitHidden: true, isColumnDiscountHidden: true, isColumnUnitPriceHidden: true, isColumnTaxCodeHidden: true, isColumnTaxHidden: true, isColumnNetHidden: false, isColumnGrossHidden: true, isColumnMargin1Hidden: true, isColumnMarkupHidden: true, isColumnPriceHidden: false, isSellPriceHidden: false, isPricingEnabled: true, isOutOfStockProductsHidden: true, preferredProductColumn: global::Manager.Model.DocumentLineColumnHelper.DescriptionID, isColumnGrossProductHidden: true, isSingleCurrency: true, currencyExpression: "Supplier().currency");
      using (this.Div(attrClass: "form-group")) {
        using (this.Label()) {
          this.Write(global::Manager.Globalization.Strings.Debit);
        }
        using (this.Div(attrClass: "controls")) {
          base.InputItemAutocomplete("PurchaseInvoice", null, "width: 300px", new global::ManagerServer.HttpHandlers.Special.PurchaseInvoiceAutocomplete() { FileID = this.FileID }.ToUrl(), global::Manager.Globalization.Strings.SupplierCredits);
        }
      }
    }
  }
}
#pragma warning restore 1591
