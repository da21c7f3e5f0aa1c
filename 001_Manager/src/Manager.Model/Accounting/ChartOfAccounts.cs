/*
 * Fixed Guid keys for the built-in ledger accounts, one static readonly field per account, listed
 * in name order. Code that posts to a built-in account uses these values directly, as
 * IntangibleAssetAmortization does. Each value is therefore an identity: changing one makes every
 * comparison or lookup by that key treat it as a different account.
 */
namespace Manager.Model
{
    using System;

    public static class ChartOfAccounts
    {
        /// <summary>
        /// The keys are static readonly rather than const because a Guid cannot be a constant, so
        /// they cannot appear in switch case labels or attribute arguments and are read at run
        /// time.
        /// </summary>
        public static readonly Guid AccountsPayable = new Guid("bc4c99a1-fc8f-4182-89ff-d509eb2f2bb5");
        public static readonly Guid AccountsReceivable = new Guid("662c1461-ac17-4c0a-8d83-404226a1731e");
        public static readonly Guid BillableExpensesAssetAccount = new Guid("dde603f1-a37d-4a54-8a07-2262a9af21ef");
        public static readonly Guid BillableExpensesExpenseAccount = new Guid("38b47460-20f5-48d4-918d-5a307d889568");
        public static readonly Guid BillableExpensesIncomeAccount = new Guid("986c7303-ddb8-4b50-88de-f20e935e8d72");
        public static readonly Guid BillableTimeInvoiced = new Guid("bf121ed8-9b53-44a9-882e-d199d947d3f7");
        public static readonly Guid BillableTimeMovement = new Guid("1ec0f8b7-7d88-4243-af84-9ea4ec10205d");
        public static readonly Guid BillableTimeUnbilled = new Guid("a581f3e7-146c-4ffc-bb71-25717c6af8d1");
        /// <summary>
        /// Inside ChartOfAccounts this simple name binds to the field, not to the CapitalAccounts
        /// class; ChartOfAccounts.CapitalAccounts and the CapitalAccounts class are different
        /// things.
        /// </summary>
        public static readonly Guid CapitalAccounts = new Guid("78e1249f-dc4c-4e40-ad53-0375b521258f");
        public static readonly Guid CashAtBank = new Guid("e5c136cd-fbeb-4781-9cea-fb244159f0ab");
        public static readonly Guid CashOnHand = new Guid("6290e115-bdd1-449b-ad01-a1b48ba4e9c7");
        public static readonly Guid CurrencyGainLoss = new Guid("2a3a29f1-2e9c-4d2d-9ea1-e4dfa4d39546");
        public static readonly Guid CustomerCredits = new Guid("92124be3-547d-4084-b4e1-12c0ac2ff4c2");
        public static readonly Guid EmployeeClearingAccount = new Guid("6095b5bb-547b-4fbe-8f2c-d8a913046c53");
        /// <summary>
        /// A different key from CapitalAccounts.ExpenseClaims; the two are not interchangeable, so
        /// qualify the name when both classes are in scope.
        /// </summary>
        public static readonly Guid ExpenseClaims = new Guid("b773925d-861a-4973-b90a-8e0b1a7f8135");
        public static readonly Guid FixedAssetDepreciation = new Guid("d7222eea-7fad-4b6b-8de8-eb6ee8a28947");
        public static readonly Guid FixedAssets = new Guid("b624b8c1-0e04-49d2-b2e3-a6d388b83ed4");
        public static readonly Guid FixedAssetsAccumulatedDepreciation = new Guid("e8514587-d23c-47ec-8fcb-f0230b65d281");
        public static readonly Guid FixedAssetsLossOnDisposal = new Guid("6b637d6a-640e-4b57-a981-56f4d93e4b9a");
        public static readonly Guid IntangibleAssets = new Guid("e31cd22b-98d4-4437-8c87-8c7c24dff166");
        /// <summary>
        /// IntangibleAssetAmortization posts the negated Amount to this account and the positive
        /// Amount to IntangibleAssetsAmortization below, so the pair sums to zero.
        /// </summary>
        public static readonly Guid IntangibleAssetsAccumulatedAmortization = new Guid("4fc41e53-02c4-4152-a4bc-6ee9145765f4");
        public static readonly Guid IntangibleAssetsAmortization = new Guid("44c27e7d-e7bb-4031-94d8-8f171446af96");
        public static readonly Guid IntangibleAssetsGainLossOnDisposal = new Guid("97d52501-e555-436c-9370-0020c402e99a");
        public static readonly Guid InventoryOnHand = new Guid("8dc2ff8a-5692-4916-852f-881869173054");
        public static readonly Guid InventoryPurchases = new Guid("83ed10c5-f4f5-4f3e-8546-96f16b4d0cd3");
        public static readonly Guid InventorySales = new Guid("8dae3fdc-918d-4113-a352-92b5a465ba7d");
        public static readonly Guid LatePaymentFees = new Guid("cd593173-c58b-4c1b-a562-ce99e68c8865");
        public static readonly Guid PayrollLiabilities = new Guid("66a632ea-33ce-4752-b959-bdf9331fbbf2");
        public static readonly Guid RetainedEarnings = new Guid("cc46d3aa-c05b-4c7f-8e2e-7d59680fcad1");
        public static readonly Guid RoundingExpense = new Guid("191559cd-7dc2-4c7d-a178-ee0a5b4b6184");
        public static readonly Guid StartingBalanceEquity = new Guid("d20038b1-972d-42eb-8ebe-8dbb6e891bd2");
        public static readonly Guid SupplierCredits = new Guid("b6c5f1b9-eb7a-4184-8bbe-26131432bd86");
        public static readonly Guid Suspense = new Guid("07a7ce86-b693-496f-a62b-5081e83c4333");
        public static readonly Guid TaxLiability = new Guid("6553ef36-ee72-4c32-a3de-43f708ea96c7");
        public static readonly Guid WagesAndSalaries = new Guid("402a26b9-3fd6-4e8f-a786-2a276794ac26");
        public static readonly Guid WithholdingTax = new Guid("306d2f19-3787-4420-92ae-2ca1937f2538");
        public static readonly Guid WithholdingTaxReceivable = new Guid("c9a3a4d0-9553-4b2c-bc94-2e6bae704aad");
    }
}
