/*
 * Keeps a fixed two-way registry between GUIDs and model types, and uses it to turn model objects
 * into tagged protobuf payloads and back. The static constructor fills both dictionaries once from
 * a table of GUID/type pairs before any member can run, so every method reads the same shared
 * state. Serialize encodes an object with protobuf-net's non-generic serializer and pairs the
 * bytes with the GUID of the object's exact runtime type. Deserialize reverses this: it resolves
 * the GUID to a type and reads the bytes as that type. Many retired GUIDs resolve to one
 * placeholder type, and that placeholder serializes under a single GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using ProtoBuf;

namespace Manager
{
    /// <summary>
    /// All state is static and built once per application domain. No member here adds, removes or
    /// resets an entry, so the table in the static constructor is this class's only place to
    /// register a type.
    /// </summary>
    public static class Serialization
    {
        /// <summary>
        /// These are named GUIDs that other code can refer to by identity. Static field
        /// initializers run in textual order before the static constructor body, which is why the
        /// table below can read Serialization.Customer and the rest as values that are already set.
        /// The table copies each value when it is built, so assigning one of these public fields
        /// afterwards does not change the dictionaries, and the field then no longer matches its
        /// registered type.
        /// </summary>
        public static Guid SalesInvoiceTemplate = new Guid("55c81ff0-2892-41fb-bff8-3fef6debba85");
        public static Guid SalesQuoteTemplate = new Guid("2903bbf5-6c43-4fbf-9eef-9b239b784f87");
        public static Guid PurchaseOrderTemplate = new Guid("2f777546-9a69-44ec-90bf-56c38563b100");
        public static Guid SummaryStartDate = new Guid("2631d044-861d-4710-a871-d7a11461b4ba");
        public static Guid Schema = new Guid("a9a71e47-82b3-49db-8aec-898adb460a80");
        /// <summary>
        /// GeneralSettings and SampleChartOfAccounts are registered against types in the
        /// Obsolete.Obsolete11 and Obsolete.Obsolete10 namespaces. Deserializing content under
        /// either GUID therefore produces those namespace types, not a class directly under
        /// Manager.Model.
        /// </summary>
        public static Guid GeneralSettings = new Guid("2518d618-03dd-474b-ac66-5192f9df2b66");
        public static Guid SampleChartOfAccounts = new Guid("d50d33a6-f7a7-4002-9250-6a26efae9988");
        public static Guid EmailSettings = new Guid("a4ddb0e3-b207-4fee-aa01-f104b6c09932");
        public static Guid WindowFacedEnvelope = new Guid("955304b5-effc-491b-818c-959499448a4d");
        public static Guid BusinessDetails = new Guid("38cf4712-6e95-4ce1-b53a-bff03edad273");
        public static Guid CurrencyPrefixSuffix = new Guid("77d01ad0-15d8-46f1-b01a-5ba9340e1685");
        public static Guid Tabs = new Guid("ac789d1f-034f-4964-a8b5-ebfffc3511f2");
        /// <summary>
        /// Settings and Reports map to types in Obsolete.Obsolete15, so content tagged with either
        /// GUID loads as those classes. Serializing an instance of them returns these same GUIDs.
        /// </summary>
        public static Guid Settings = new Guid("78ccd6d7-a071-452c-95d6-e7a0ffcfefd2");
        public static Guid Reports = new Guid("5241ae5d-9df0-4bae-80ef-ffa8a6510b38");
        public static Guid StartDate = new Guid("76ed5255-f1a8-463a-8132-2b58c68300c1");
        public static Guid Customer = new Guid("ec37c11e-2b67-49c6-8a58-6eccb7dd75ee");
        public static Guid DateNumberFormat = new Guid("beee8855-c7e8-4568-8c10-9146972c2ce3");
        public static Guid Language = new Guid("b05acce7-06ba-414c-a88c-b2cf9881569e");
        public static Guid Installation = new Guid("f1833c1b-a81b-4472-83f1-b4a3eda1a631");
        public static Guid License = new Guid("874bce81-e976-4323-bfcd-b2412868c34a");
        public static Guid PaymentAdviceCutaway = new Guid("df420d35-fa89-49bd-9416-697d249b80fb");
        public static Guid BaseCurrency = new Guid("39dde4fc-7af8-44cc-8572-3b1ff4cfb918");
        public static Guid PurchaseOrderAmountsTaxInclusiveDefault = new Guid("7ad7d874-9084-4c7e-a4ee-bd80936d8999");
        public static Guid SalesInvoiceAmountsTaxInclusiveDefault = new Guid("061a37e0-5d8b-4d76-b149-c3df6401611a");
        public static Guid SalesInvoiceDefaultNotes = new Guid("8e9ee26c-e685-4aaf-8a11-da5068e09a25");
        public static Guid SalesInvoiceDefaultDueDate = new Guid("d2400a96-6537-4b04-a349-4d4513e836b6");
        public static Guid SalesQuoteDefaultNotes = new Guid("66fb2adf-55a5-4d02-a3f6-3b4440ee010c");
        public static Guid SalesInvoiceDefaultHtmlTheme = new Guid("11d909b8-a386-410e-a6b9-b021ad2dc7b3");
        /// <summary>
        /// This field and the seven that follow, through EmailTemplateSalesInvoice, have no pair in
        /// the table below. GetTypeByGuid and Deserialize throw SerializationException for them,
        /// and Serialize never returns them.
        /// </summary>
        public static Guid EmailTemplateRemittanceAdvice = new Guid("179e0337-3d96-45bc-8304-999c5c8920c3");
        public static Guid EmailTemplatePayslip = new Guid("61648ae7-4613-459a-aca6-9913928f776f");
        public static Guid EmailTemplateDeliveryNote = new Guid("4768f2b1-4388-4cc3-ac50-c00284434dd6");
        public static Guid EmailTemplateCustomerStatement = new Guid("aacecb53-f501-4db7-9879-f03d3304e08a");
        public static Guid EmailTemplateCreditNote = new Guid("85bf4dd0-fd18-4d03-b106-460839d2e3f7");
        public static Guid EmailTemplateSalesQuote = new Guid("cc707d1f-5a8d-43f1-84a4-22732fb0ccd6");
        public static Guid EmailTemplatePurchaseOrder = new Guid("a45a2ffe-2c07-4564-8a98-431032a3387f");
        public static Guid EmailTemplateSalesInvoice = new Guid("48279506-e1bc-4011-bb47-97c0336401a0");
        public static Guid DeliveryNotesDefaultNotes = new Guid("28b482b6-c22e-4333-a9e8-ad727d057f4b");
        public static Guid LockDate = new Guid("4c5dac8f-2d5e-4634-a51b-0bbdd021a499");
        public static Guid CountryUnitedKingdomVatFlatRateTaxCode = new Guid("b79737d6-d925-4813-96b2-72bd3ba69a05");
        public static Guid TaxCode = new Guid("7f368d97-8b7f-4b39-b156-dc66afd9496a");
        public static Guid AutomaticCreditAllocations = new Guid("39c21f0f-fadb-4fbd-b995-9bd51129b232");
        public static Guid Timezone = new Guid("ba78726c-1eef-46e7-b808-0dc458834568");
        /// <summary>
        /// From here down, each named GUID is also the registered content type of the model class
        /// with the same name. Serializing a Manager.Model.Supplier, for example, returns exactly
        /// Serialization.Supplier as the first item of the tuple.
        /// </summary>
        public static Guid Supplier = new Guid("6d2dc48d-2053-4e45-8330-285ebd431242");
        public static Guid FixedAsset = new Guid("00082353-9fca-4ab4-91ae-20505479cbda");
        public static Guid InventoryItem = new Guid("0dbdbf8a-d80c-48e6-b453-bb7862445b7c");
        public static Guid Employee = new Guid("dadb7f95-a5dd-45c0-945d-6ad4ee28776e");
        public static Guid UsageData = new Guid("aeaf8f26-9c88-49ec-bb37-a51798601447");
        public static Guid SalesQuote = new Guid("ba89de75-cb87-4bde-b20f-314f01b31037");
        public static Guid SalesInvoice = new Guid("ad12b60b-23bf-4421-94df-8be79cef533e");
        public static Guid PurchaseOrder = new Guid("a26bbea1-57aa-4fd9-b7c9-e26b83114385");
        public static Guid SalesOrder = new Guid("2dac5598-128d-4954-b2e4-21515047b3a7");
        public static Guid WithholdingTaxReceipt = new Guid("8f7510d9-a92d-4b4c-9421-fd745e198b3c");
        public static Guid Payslip = new Guid("1d103fa7-6fc1-4951-811e-972968b842cc");
        public static Guid InventoryWriteOff = new Guid("d7ff6694-f1ef-419f-8ae2-55527a02e95f");
        public static Guid ExpenseClaim = new Guid("02572e0c-0167-4dbd-a392-08d8f67f3fe4");
        public static Guid PurchaseInvoice = new Guid("58b9eb90-f6b8-4abc-8ea1-12fd77b8336e");

        /// <summary>
        /// Maps a content-type GUID to the type its bytes are read as. It holds every table entry,
        /// including all the retired GUIDs that share ObsoleteObject, so it is the lookup behind
        /// Deserialize and GetTypeByGuid.
        /// </summary>
        private static Dictionary<Guid, Type> guids;
        /// <summary>
        /// Maps a runtime type to the GUID written with its bytes, with one entry per distinct
        /// registered type. ObsoleteObject is kept out of the loop and added once afterwards,
        /// because many GUIDs share it and a second Add of that key would throw.
        /// </summary>
        private static Dictionary<Type, Guid> types;

        /// <summary>
        /// Returns the GUID that Serialize would attach to an instance of exactly this type. It
        /// uses the dictionary indexer, so an unregistered type throws KeyNotFoundException and
        /// null throws ArgumentNullException, rather than the SerializationException that
        /// GetTypeByGuid uses. A subclass of a registered type counts as unregistered.
        /// </summary>
        public static Guid GetGuidByType(Type t)
        {
            return types[t];
        }

        /// <summary>
        /// Resolves a content-type GUID to the type its bytes are read as, and throws
        /// SerializationException for a GUID that is not in the table. Because many retired GUIDs
        /// map to ObsoleteObject, different GUIDs can return the same type.
        /// </summary>
        public static Type GetTypeByGuid(Guid guid)
        {
            return guids.ContainsKey(guid) ? guids[guid] : throw new SerializationException();
        }

        /// <summary>
        /// Lists every type that Serialize accepts, taken from the keys of types, so ObsoleteObject
        /// appears once. Each call builds a new array, so changing the result does not affect the
        /// registry. Dictionary enumeration order is unspecified, so callers should not depend on
        /// the order of the array.
        /// </summary>
        public static Type[] GetTypes()
        {
            return types.Keys.ToArray();
        }

        /// <summary>
        /// Runs once, before the first access to any member, and fills both dictionaries from the
        /// table. A repeated GUID, or a repeated type other than ObsoleteObject, makes an Add throw
        /// here. The runtime then wraps that exception in TypeInitializationException, and every
        /// later use of Serialization fails for the life of the application domain. Registering a
        /// type therefore means appending one pair whose GUID appears nowhere else in the table.
        /// </summary>
        static Serialization()
        {
            // Both dictionaries use default equality: Guid compares by its 128-bit value and Type
            // by identity, so the letter case of a GUID string has no effect on lookups.
            guids = new Dictionary<Guid, Type>();
            types = new Dictionary<Type, Guid>();

            // This is the registry table, with one GUID/type pair per entry. Pairs that reference
            // a named field share their value with that field, and the inline GUIDs are used only
            // here. The Guid string constructor parses hex regardless of case, so the upper-case
            // entry for Obsolete16.UnclearedReceipt is an ordinary value. Entries for types in
            // Obsolete namespaces let content stored under those GUIDs still load, and the long
            // run mapped to ObsoleteObject makes each of those GUIDs load as the same placeholder
            // type.
            var entries = new Tuple<Guid, Type>[]
            {
                new Tuple<Guid, Type>(new Guid("a3b1d610-b5e8-4f17-8e97-e53e69b78bb5"), typeof(Manager.Model.AccountReconciliationBalance)),
                new Tuple<Guid, Type>(new Guid("3e2e733d-f34d-4b8d-b4ee-3f2e012a92e8"), typeof(Manager.Model.SalesInvoiceItem)),
                new Tuple<Guid, Type>(new Guid("7b4f463a-470d-44c4-9e75-fafc630b5851"), typeof(Manager.Model.BalanceSheet)),
                new Tuple<Guid, Type>(new Guid("165c0392-9aad-4067-b855-a2393ead5df4"), typeof(Manager.Model.ProfitAndLossStatement)),
                new Tuple<Guid, Type>(new Guid("6c1d3132-7978-45c8-a6e2-2387c7de46b0"), typeof(Manager.Model.GeneralLedgerSummary)),
                new Tuple<Guid, Type>(new Guid("a43c996d-707a-48cb-91c8-191feab4411f"), typeof(Manager.Model.TaxAudit)),
                new Tuple<Guid, Type>(new Guid("096d0af9-df72-425d-aae8-d59c0497f119"), typeof(Manager.Model.Logo)),
                new Tuple<Guid, Type>(new Guid("e5dc98ef-4662-4a68-8a9d-b3e2d12b55d6"), typeof(Manager.Model.TrialBalance)),
                new Tuple<Guid, Type>(new Guid("c862a781-56eb-4e92-ac9a-563667d0752c"), typeof(Manager.Model.BankAccount)),
                
                new Tuple<Guid, Type>(new Guid("c5e1f94a-c15a-400f-9428-e4ccbd2aaf47"), typeof(Manager.Model.GeneralLedgerAccount)),
                new Tuple<Guid, Type>(Serialization.Customer, typeof(Manager.Model.Customer)),

                new Tuple<Guid, Type>(Serialization.Supplier, typeof(Manager.Model.Supplier)),
                new Tuple<Guid, Type>(new Guid("a5c544dd-579f-42e5-9039-1e1f3cc60376"), typeof(Manager.Model.PurchaseInvoiceItem)),
                new Tuple<Guid, Type>(Serialization.SalesQuote, typeof(Manager.Model.SalesQuote)),
                new Tuple<Guid, Type>(Serialization.SalesInvoice, typeof(Manager.Model.SalesInvoice)),
                new Tuple<Guid, Type>(Serialization.PurchaseInvoice, typeof(Manager.Model.PurchaseInvoice)),
                new Tuple<Guid, Type>(new Guid("5ea52bc4-90ae-4e4a-aec4-ef1224b279ad"), typeof(Manager.Model.JournalEntry)),
                new Tuple<Guid, Type>(new Guid("cb120a14-83cf-46e9-b05f-6725342310ad"), typeof(Manager.Model.Payment)),
                new Tuple<Guid, Type>(new Guid("8a995f93-a7a7-4297-a3b6-35a339a5ae0d"), typeof(Manager.Model.Receipt)),
                new Tuple<Guid, Type>(new Guid("69e98f0a-fa50-4185-b06d-e32edfb06771"), typeof(Manager.Model.OutOfPocketExpensePayor)),
                new Tuple<Guid, Type>(new Guid("6ef63462-17e4-40f0-8428-dee773825dec"), typeof(Manager.Model.CashAccount)),
                new Tuple<Guid, Type>(Serialization.ExpenseClaim, typeof(Manager.Model.ExpenseClaim)),
                new Tuple<Guid, Type>(Serialization.TaxCode, typeof(Manager.Model.TaxCode)),
                new Tuple<Guid, Type>(new Guid("68e0d57b-4a59-453e-b8d4-6166f097eacd"), typeof(Manager.Model.TaxSummary)),
                new Tuple<Guid, Type>(new Guid("245e5943-0092-409d-96ae-e2ee10eac75b"), typeof(Manager.Model.CreditNote)),
                new Tuple<Guid, Type>(Serialization.PurchaseOrder, typeof(Manager.Model.PurchaseOrder)),
                new Tuple<Guid, Type>(new Guid("d7ea8299-1479-43ac-a237-a3a513a3986b"), typeof(Manager.Model.InBuiltTaxCode)),
                new Tuple<Guid, Type>(new Guid("a0f6a539-f6a4-4a38-a69a-546a608a1f6d"), typeof(Manager.Model.DeliveryNote)),

                new Tuple<Guid, Type>(Serialization.SalesInvoiceTemplate, typeof(Manager.Model.SalesInvoiceTemplate)),
                new Tuple<Guid, Type>(Serialization.SalesQuoteTemplate, typeof(Manager.Model.SalesQuoteTemplate)),
                new Tuple<Guid, Type>(Serialization.PurchaseOrderTemplate, typeof(Manager.Model.PurchaseOrderTemplate)),
                
                new Tuple<Guid, Type>(Serialization.Schema, typeof(Manager.Model.Schema)),
                new Tuple<Guid, Type>(Serialization.SummaryStartDate, typeof(Manager.Model.SummaryStartDate)),
                
                new Tuple<Guid, Type>(Serialization.GeneralSettings, typeof(Manager.Model.Obsolete.Obsolete11.GeneralSettings)),
                new Tuple<Guid, Type>(Serialization.SampleChartOfAccounts, typeof(Manager.Model.Obsolete.Obsolete10.SampleChartOfAccounts)),
                new Tuple<Guid, Type>(Serialization.EmailSettings, typeof(Manager.Model.EmailSettings)),
                new Tuple<Guid, Type>(Serialization.BusinessDetails, typeof(Manager.Model.BusinessDetails)),
                new Tuple<Guid, Type>(Serialization.CurrencyPrefixSuffix, typeof(Manager.Model.CurrencyPrefixSuffix)),
                new Tuple<Guid, Type>(Serialization.WindowFacedEnvelope, typeof(Manager.Model.WindowFacedEnvelope)),
                
                new Tuple<Guid, Type>(new Guid("6abe86ec-a6c9-46a8-a9c9-7104056a2730"), typeof(Manager.Model.AgedPayables)),
                new Tuple<Guid, Type>(new Guid("39f00628-27a7-4924-9030-5bc655ee234f"), typeof(Manager.Model.AgedReceivables)),
                new Tuple<Guid, Type>(new Guid("a3283b79-76be-44b6-9639-fa22d9b63246"), typeof(Manager.Model.GeneralLedgerTransactions)),
                new Tuple<Guid, Type>(Serialization.InventoryItem, typeof(Manager.Model.InventoryItem)),
                new Tuple<Guid, Type>(new Guid("7e9405f2-ed99-4891-8757-5c4c23cabdb2"), typeof(Manager.Model.InventoryValueMovement)),
                new Tuple<Guid, Type>(new Guid("796da7cf-3551-4ff4-afad-942d4fc750cc"), typeof(Manager.Model.InventoryProfitMargin)),
                new Tuple<Guid, Type>(Serialization.FixedAsset, typeof(Manager.Model.FixedAsset)),
                new Tuple<Guid, Type>(new Guid("b9c4cd62-7569-44f0-bc62-9df3007a6a5c"), typeof(Manager.Model.CapitalAccount)),
                new Tuple<Guid, Type>(new Guid("f361339b-932a-4436-b56e-a337c1587c72"), typeof(Manager.Model.CapitalSubaccount)),
                new Tuple<Guid, Type>(new Guid("19f661de-d63c-4d25-bd00-3e05578018b1"), typeof(Manager.Model.CapitalAccountsSummary)),
                new Tuple<Guid, Type>(new Guid("6bfb652c-11cb-46fa-9e5a-c5950ccbae15"), typeof(Manager.Model.BillableTimeEntry)),
                new Tuple<Guid, Type>(Serialization.Tabs, typeof(Manager.Model.Tabs)),
                new Tuple<Guid, Type>(new Guid("06d97eb4-27de-41ee-80ef-47b8115b5b36"), typeof(Manager.Model.StatementOfChangesInEquity)),
                new Tuple<Guid, Type>(new Guid("2e8089f0-eda0-41c1-b3d2-2593d1c6eac2"), typeof(Manager.Model.FixedAssetDepreciation)),
                new Tuple<Guid, Type>(new Guid("0dbf7789-7a6f-4182-b641-6b8e561b4a9c"), typeof(Manager.Model.DepreciationSchedule)),
                new Tuple<Guid, Type>(Serialization.StartDate, typeof(Manager.Model.StartDate)),
                new Tuple<Guid, Type>(new Guid("dcb382dc-a4e0-4354-a845-b7d647f610f7"), typeof(Manager.Model.CustomField)),
                new Tuple<Guid, Type>(new Guid("cc7fc110-e3e4-4b3b-823d-86c4a4cdabbc"), typeof(Manager.Model.TrackingCode)),
                new Tuple<Guid, Type>(new Guid("44364250-7db1-4fc7-bca5-da641e5cb125"), typeof(Manager.Model.ClassifiedBalanceSheetAssetGroup)),
                new Tuple<Guid, Type>(new Guid("ade4affa-d566-4e69-97a7-8a986422f950"), typeof(Manager.Model.ClassifiedBalanceSheetLiabilityGroup)),
                new Tuple<Guid, Type>(Serialization.DateNumberFormat, typeof(Manager.Model.DateNumberFormat)),
                new Tuple<Guid, Type>(Serialization.Language, typeof(Manager.Model.Language)),
                new Tuple<Guid, Type>(Serialization.Installation, typeof(Manager.Model.Installation)),
                new Tuple<Guid, Type>(Serialization.License, typeof(Manager.Model.License)),
                new Tuple<Guid, Type>(new Guid("8112e1a9-fe00-47c4-9d7a-2d034f8a1f34"), typeof(Manager.Model.User)),
                new Tuple<Guid, Type>(new Guid("a4ad8967-717f-4ad7-9909-d24afba2f7e4"), typeof(Manager.Model.UserPermissions)),
                new Tuple<Guid, Type>(new Guid("3dd0b8c5-72a0-4257-8857-557bed47a59d"), typeof(Manager.Model.Business)),
                new Tuple<Guid, Type>(Serialization.PaymentAdviceCutaway, typeof(Manager.Model.PaymentAdviceCutaway)),
                new Tuple<Guid, Type>(new Guid("c1666d5c-0363-408d-9ecd-66b75db8e538"), typeof(Manager.Model.ControlAccount)),
                new Tuple<Guid, Type>(new Guid("fa775461-39a2-46a2-b022-adcad6c9b830"), typeof(Manager.Model.CashSummary)),
                new Tuple<Guid, Type>(new Guid("3b1da65d-85f0-4264-b128-b79c21348fee"), typeof(Manager.Model.Email)),
                new Tuple<Guid, Type>(new Guid("0a3d2c60-4bed-418f-b0ee-c8a479e62174"), typeof(Manager.Model.ExchangeRates)),
                new Tuple<Guid, Type>(new Guid("dea4f923-c498-4504-b3ef-30be3c33175e"), typeof(Manager.Model.Transfer)),
                new Tuple<Guid, Type>(Serialization.SalesOrder, typeof(Manager.Model.SalesOrder)),
                new Tuple<Guid, Type>(Serialization.BaseCurrency, typeof(Manager.Model.BaseCurrency)),
                new Tuple<Guid, Type>(Serialization.Employee, typeof(Manager.Model.Employee)),
                new Tuple<Guid, Type>(Serialization.Payslip, typeof(Manager.Model.Payslip)),
                new Tuple<Guid, Type>(new Guid("bd9e1f26-91e4-4c7b-b410-a62cb966bcfc"), typeof(Manager.Model.InventoryQuantityMovement)),
                new Tuple<Guid, Type>(new Guid("b5944ddb-a560-4077-888a-c632cf1c1b65"), typeof(Manager.Model.SalesInvoicePrintTemplate)),
                new Tuple<Guid, Type>(Serialization.SalesInvoiceAmountsTaxInclusiveDefault, typeof(Manager.Model.SalesInvoiceAmountsTaxInclusiveDefault)),
                new Tuple<Guid, Type>(Serialization.PurchaseOrderAmountsTaxInclusiveDefault, typeof(Manager.Model.PurchaseOrderAmountsTaxInclusiveDefault)),
                new Tuple<Guid, Type>(Serialization.SalesInvoiceDefaultNotes, typeof(Manager.Model.SalesInvoiceDefaultNotes)),
                new Tuple<Guid, Type>(Serialization.SalesQuoteDefaultNotes, typeof(Manager.Model.SalesQuoteDefaultNotes)),
                new Tuple<Guid, Type>(new Guid("9a441483-1a09-46d3-aecd-477c91c13ae1"), typeof(Manager.Model.TaxTransactions)),
                new Tuple<Guid, Type>(new Guid("82fb1232-ba69-4310-b443-22df87ef18fa"), typeof(Manager.Model.TaxReconciliation)),
                new Tuple<Guid, Type>(new Guid("563d7f9e-d64c-49ec-a938-e5531e72f4d8"), typeof(Manager.Model.ExpenseClaimsPayer)),
                new Tuple<Guid, Type>(new Guid("274fc6d0-2eac-43d0-8286-79c856e644aa"), typeof(Manager.Model.DebitNote)),
                new Tuple<Guid, Type>(Serialization.InventoryWriteOff, typeof(Manager.Model.InventoryWriteOff)),
                new Tuple<Guid, Type>(Serialization.SalesInvoiceDefaultHtmlTheme, typeof(Manager.Model.SalesInvoiceDefaultHtmlTheme)),
                new Tuple<Guid, Type>(new Guid("5516d6e5-d1fe-4271-8625-f7f0acc7f961"), typeof(Manager.Model.WorkInProgressReport)),
                new Tuple<Guid, Type>(new Guid("da996523-e77e-493c-b134-31c6c6ccae4a"), typeof(Manager.Model.ProductionOrder)),
                new Tuple<Guid, Type>(new Guid("877159c9-e587-430c-bbfd-ea3db132fb66"), typeof(Manager.Model.MultiStepIncomeStatementGroup)),
                new Tuple<Guid, Type>(new Guid("9a8a03cc-14a4-46ed-8875-dc0e0fc9f3b2"), typeof(Manager.Model.MultiStepIncomeStatementTotal)),
                new Tuple<Guid, Type>(new Guid("5841ea5a-fc02-4f67-83f3-9b23c5b28241"), typeof(Manager.Model.EmailTemplate)),
                new Tuple<Guid, Type>(Serialization.DeliveryNotesDefaultNotes, typeof(Manager.Model.DeliveryNotesDefaultNotes)),
                new Tuple<Guid, Type>(new Guid("81385989-81e5-48c7-a819-c344324c1c01"), typeof(Manager.Model.RecurringSalesInvoice)),
                new Tuple<Guid, Type>(new Guid("ab02f6ab-c91c-4fc2-b979-66a6682c200e"), typeof(Manager.Model.PayslipEarningsItem)),
                new Tuple<Guid, Type>(new Guid("0444eb18-6fc5-4d1f-be8b-c114da01832c"), typeof(Manager.Model.PayslipDeductionItem)),
                new Tuple<Guid, Type>(new Guid("73af4c68-c347-4088-8846-758f1e7bc5bb"), typeof(Manager.Model.PayslipContributionItem)),
                new Tuple<Guid, Type>(Serialization.LockDate, typeof(Manager.Model.LockDate)),
                new Tuple<Guid, Type>(new Guid("13de6e5f-cacf-46a1-adb9-2250f76d77dd"), typeof(Manager.Model.PayslipSummary)),
                new Tuple<Guid, Type>(new Guid("8aa5214c-3baa-4c04-a13c-648a48db7afe"), typeof(Manager.Model.PayslipDeductionsSummary)),
                new Tuple<Guid, Type>(new Guid("052a5616-1ece-4fbc-b3db-2ae94005234d"), typeof(Manager.Model.PayslipContributionsSummary)),
                new Tuple<Guid, Type>(new Guid("fca69b5a-f453-4a7f-a9dc-a51c16f4e402"), typeof(Manager.Model.ViewTemplate)),                
                new Tuple<Guid, Type>(new Guid("15cf9422-7966-4b98-9d9e-e9cb68085abb"), typeof(Manager.Model.SalesInvoiceCredit)),
                new Tuple<Guid, Type>(new Guid("b6096843-299d-4790-abdb-4118a724ecfe"), typeof(Manager.Model.PurchaseInvoiceCredit)),
                new Tuple<Guid, Type>(new Guid("faa1756c-5aaf-4646-9f33-555e45e37efb"), typeof(Manager.Model.ExpenseClaimsSummary)),
                new Tuple<Guid, Type>(Serialization.AutomaticCreditAllocations, typeof(Manager.Model.AutomaticCreditAllocations)),
                new Tuple<Guid, Type>(Serialization.Timezone, typeof(Manager.Model.Timezone)),
                new Tuple<Guid, Type>(new Guid("efc4f2cc-acf0-4815-a9a8-13bae00c6167"), typeof(Manager.Model.InventoryKit)),
                new Tuple<Guid, Type>(Serialization.SalesInvoiceDefaultDueDate, typeof(Manager.Model.SalesInvoiceDefaultDueDate)),
                new Tuple<Guid, Type>(new Guid("79694e0a-65f6-47b2-a655-2007c11c3122"), typeof(Manager.Model.BankRule)),
                new Tuple<Guid, Type>(new Guid("94d5307e-4332-4545-ab1e-1528c9032b7d"), typeof(Manager.Model.IntangibleAsset)),
                new Tuple<Guid, Type>(new Guid("476672a0-db0c-405a-ae04-09497f23dc9c"), typeof(Manager.Model.IntangibleAssetAmortization)),
                new Tuple<Guid, Type>(new Guid("0e7711f8-1db1-4bcd-ac91-020d74a06dab"), typeof(Manager.Model.TrackingExceptionReport)),
                new Tuple<Guid, Type>(Serialization.UsageData, typeof(Manager.Model.UsageData)),
                new Tuple<Guid, Type>(new Guid("db8fe2da-a637-4581-94f4-7e5013118c66"), typeof(Manager.Model.CustomReport)),
                new Tuple<Guid, Type>(new Guid("5859f372-7469-4cff-b7b1-3155fdf1ca2e"), typeof(Manager.Model.BillableExpense)),
                new Tuple<Guid, Type>(Serialization.WithholdingTaxReceipt, typeof(Manager.Model.WithholdingTaxReceipt)),
                new Tuple<Guid, Type>(new Guid("a47c9a3f-0da3-4de8-98f1-2bc89af8379c"), typeof(Manager.Model.TaxReportDefinition)),
                new Tuple<Guid, Type>(new Guid("ae6e14e3-1d3d-4996-b466-ba41732a8dbe"), typeof(Manager.Model.RecurringPayslip)),
                new Tuple<Guid, Type>(new Guid("5b706565-0d91-4fd8-a4a5-5338e5f0088f"), typeof(Manager.Model.Blob)),
                new Tuple<Guid, Type>(new Guid("1f89eb6a-de29-4697-ae53-b5eda52560f7"), typeof(Manager.Model.Regional.Australia.CountryAustraliaGstCalculationWorksheet)),
                new Tuple<Guid, Type>(new Guid("b0be5c01-8c5c-47c2-a763-c729f0645cd3"), typeof(Manager.Model.Regional.UnitedKingdom.CountryUnitedKingdomVatReturn)),
                new Tuple<Guid, Type>(Serialization.CountryUnitedKingdomVatFlatRateTaxCode, typeof(Manager.Model.CountryUnitedKingdomVatFlatRateTaxCode)),
                new Tuple<Guid, Type>(new Guid("748804f8-d6a0-492e-a264-4e4646b5d839"), typeof(Manager.Model.Regional.Netherlands.CountryNetherlandsVatReturn)),

                new Tuple<Guid, Type>(new Guid("938ccc5e-2bd4-4eb6-b72f-595b75017ac8"), typeof(Manager.Model.Obsolete.Obsolete17.TaxDeductionAtSource)),

                new Tuple<Guid, Type>(new Guid("5cabad9a-a31a-4713-9d82-d568d45f471f"), typeof(Manager.Model.Obsolete.Obsolete16.UnclearedPayment)),
                new Tuple<Guid, Type>(new Guid("0DB83CBB-95CC-47A2-9016-71DDBE3DA223"), typeof(Manager.Model.Obsolete.Obsolete16.UnclearedReceipt)),

                new Tuple<Guid, Type>(Serialization.Settings, typeof(Manager.Model.Obsolete.Obsolete15.Settings)),
                new Tuple<Guid, Type>(Serialization.Reports, typeof(Manager.Model.Obsolete.Obsolete15.Reports)),

                new Tuple<Guid, Type>(new Guid("8d36efb6-e17e-499c-974a-712db5968324"), typeof(Manager.Model.Obsolete.Obsolete14.TransactionExchangeRate)),

                new Tuple<Guid, Type>(new Guid("910bd356-43fc-456f-915e-4ac3615c0ead"), typeof(Manager.Model.Obsolete.Obsolete13.CapitalControlAccount)),
                new Tuple<Guid, Type>(new Guid("89b898c8-d5f1-4cff-9a56-93120a92c89e"), typeof(Manager.Model.Obsolete.Obsolete13.TaxPayableConversionBalance)),
                new Tuple<Guid, Type>(new Guid("01c00313-4790-451e-ae05-1ad6fc6fa476"), typeof(Manager.Model.Obsolete.Obsolete13.RetainedEarningsConversionBalance)),

                new Tuple<Guid, Type>(new Guid("0b96900e-552d-4d14-a070-9086e44f188d"), typeof(Manager.Model.Obsolete.Obsolete9.SalesInvoiceTemplate)),
                new Tuple<Guid, Type>(new Guid("3d93d7d9-f99b-44cc-a0ef-01f06607e872"), typeof(Manager.Model.Obsolete.Obsolete2.PurchaseInvoice)),
                new Tuple<Guid, Type>(new Guid("644a4013-689a-4709-a8d1-aa57c969222e"), typeof(Manager.Model.Obsolete.Obsolete2.SalesInvoice)),
                new Tuple<Guid, Type>(new Guid("19115fb2-b4fb-45d8-9a42-730eb6fca288"), typeof(Manager.Model.Obsolete.Obsolete2.Payment)),
                new Tuple<Guid, Type>(new Guid("aec22480-da4a-4cba-8dad-a25c8ad2e683"), typeof(Manager.Model.Obsolete.Obsolete2.OutOfPocketExpense)),
                new Tuple<Guid, Type>(new Guid("2d6b61ac-9f35-4243-952e-8189af08cc0d"), typeof(Manager.Model.Obsolete.Obsolete2.InPocketIncome)),
                new Tuple<Guid, Type>(new Guid("96645ed5-4ed7-490d-a5f0-6ef1c87f91dc"), typeof(Manager.Model.Obsolete.Obsolete2.SalesQuote)),
                new Tuple<Guid, Type>(new Guid("897f5b38-d057-408a-a380-14fc5f5db048"), typeof(Manager.Model.Obsolete.Obsolete2.JournalEntry)),
                new Tuple<Guid, Type>(new Guid("0da2a4c5-645d-4595-a211-65d018eb8e64"), typeof(Manager.Model.Obsolete.Obsolete2.Receipt)),
                new Tuple<Guid, Type>(new Guid("633f63e8-d52a-4bad-b752-9e81f78ad480"), typeof(Manager.Model.Obsolete.Obsolete2.Associate)),
                new Tuple<Guid, Type>(new Guid("37972cfb-83c7-48b0-9e6c-838e7402e07c"), typeof(Manager.Model.Obsolete.Obsolete3.Country)),
                new Tuple<Guid, Type>(new Guid("44f9f8bd-2938-40b8-93e9-52d5055ef96b"), typeof(Manager.Model.Obsolete.Obsolete4.OutOfPocketExpense)),
                new Tuple<Guid, Type>(new Guid("452bdb74-8541-4bc8-80bc-ecc5c591b5d9"), typeof(Manager.Model.Obsolete.Obsolete4.InPocketIncome)),
                new Tuple<Guid, Type>(new Guid("12b8e712-a7a7-4510-9022-d1f565652625"), typeof(Manager.Model.Obsolete.Obsolete5.InPocketIncomePayee)),
                new Tuple<Guid, Type>(new Guid("9d7c5b46-1bc5-4401-8b05-6e833606724d"), typeof(Manager.Model.Obsolete.Obsolete6.Wizard)),
                new Tuple<Guid, Type>(new Guid("e1cf015a-89af-412f-80a2-c9b98d969cd1"), typeof(Manager.Model.Obsolete.Obsolete6.GeneralSettings)),
                new Tuple<Guid, Type>(new Guid("f6913cf9-9d2f-4f08-9edd-b29d2a363fe3"), typeof(Manager.Model.Obsolete.Obsolete7.TaxCode)),
                new Tuple<Guid, Type>(new Guid("8c4108a6-e7c9-4f58-bc61-ef19acfe384e"), typeof(Manager.Model.Obsolete.Obsolete7.CashPayment)),
                new Tuple<Guid, Type>(new Guid("21840c59-e26f-4caa-8b91-81a885b08a30"), typeof(Manager.Model.Obsolete.Obsolete7.CashReceipt)),
                new Tuple<Guid, Type>(new Guid("7ee80b9a-f0a6-45eb-8f36-70dda3070312"), typeof(Manager.Model.Obsolete.Obsolete8.Plugin)),

                new Tuple<Guid, Type>(new Guid("acf26524-c96a-45fc-a2da-456f38ecab42"), typeof(Manager.Model.Obsolete.PurchaseInvoice)),
                new Tuple<Guid, Type>(new Guid("3f768b6a-37f7-469a-9fd0-e7ce39d693e3"), typeof(Manager.Model.Obsolete.Receipt)),
                new Tuple<Guid, Type>(new Guid("96def4fb-d88d-4a40-b2a9-f6b90b7df378"), typeof(Manager.Model.Obsolete.SalesInvoice)),
                new Tuple<Guid, Type>(new Guid("65339404-ed1d-4168-a65f-ce15a0adac30"), typeof(Manager.Model.Obsolete.JournalEntry)),
                new Tuple<Guid, Type>(new Guid("1abdb7e9-d7d4-4247-bf76-b6516d9b8fd3"), typeof(Manager.Model.Obsolete.Payment)),
                new Tuple<Guid, Type>(new Guid("ea82d3a4-ab0c-4733-a56f-a49688a56275"), typeof(Manager.Model.Obsolete.GeneralLedgerAccount)),
                new Tuple<Guid, Type>(new Guid("ee6fbe3b-630e-43d6-9601-3935d3dd6da7"), typeof(Manager.Model.Obsolete.Contact)),

                new Tuple<Guid, Type>(new Guid("270b96f7-5aba-4bbc-9254-345b7b98be9c"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("0aed2636-4557-492f-85bf-d21632958c94"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("9fc9d1c3-1667-43c3-9749-f145c20295d9"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("e8888235-0171-4f9d-9626-605136e23707"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("ab197a70-6771-48f9-8e93-0d5168eaab41"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("f0f53790-e58e-472d-b272-7e96f9c53bed"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("e005a68c-4ef0-454c-82d1-f9b8211e3692"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("60a2952f-7679-4dc7-96e3-1f39f8611b58"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("643d7252-5cb8-4bfc-b467-3390ec9a6e09"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("4fc1fc19-8d95-4db1-8570-29efe33605f6"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("bc1eb06d-3f2a-479f-a498-8fffe27cfc67"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("622a9a08-26ee-40a2-b18f-090f10a28ef1"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("77eaa74b-2bea-443c-bffe-832fb566aa2d"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("cf159872-f579-48ec-9444-72640afdf3e0"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("9c4ea817-de85-4020-ba8e-d88e6fff1822"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("6149826b-bf19-4024-a411-ff61db0e9c09"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("a1c10863-6e23-4a3e-88e1-a8ea12c16877"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("a7e31ec8-816c-425c-8719-b84a7fa63dcd"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("7b684398-40d0-4831-b072-fa0633f41f43"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("97688799-2c82-4ab2-98de-d438f50440a9"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("4d65f60f-839d-415a-afb9-25d55545d7e6"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("874207eb-413e-4422-84ed-8bf74a5e6040"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("959e65a7-a994-4059-b7cb-71a3bddbeb0c"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("7f7c6b74-f9be-408b-9df0-40ff4d0115d5"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("5be3930e-b3c0-4869-a63d-5f1d57e7508a"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("1c0cd2a4-5ad6-457d-baf2-e05f79233d5b"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("0680ccad-b01b-4c33-9a65-749401a43c83"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("28a1a4b0-a4da-4f80-baed-300eea09686e"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("ff1d1047-4dc2-4e4a-9211-98913cd2baef"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("56909e83-5b63-4c6f-81d1-b8f2e6c7770f"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("53b3eaaa-a300-482d-9173-4783607c8c18"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("ab9dca2e-8c18-4d2b-bdce-696b32fe475d"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("4b541099-2e0b-4de7-9cde-b6a8e9b861ea"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("8670675b-2e14-432e-b997-e017b456ae1a"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("c3d40507-5ed2-43ff-b7d9-369aa5f56efb"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("d1255038-4a3e-434a-9f5f-b384a414e127"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("5caf7b0b-8eb5-48a0-9058-5cc206e83bea"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("8e612c20-2418-41e0-a1b8-a48aed9d84e8"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("c1ef17f9-5838-48f8-9ab1-c841d1180ecd"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("1845a05e-d7ff-4e81-963c-d12f51e65636"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("67a34eef-866b-486a-9e8f-854094742c8e"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("236755f9-b020-4faa-bdae-427ff0a28db7"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("5f5edf98-6c3e-40f8-99cc-2f6db1121522"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("c5daa324-39f1-4f69-869a-919899adf6c7"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("435a3d0a-a253-4a2e-b2c8-bd41977837a2"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("b6a960b6-e13a-4f16-b8c8-d413d52a4192"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("be65263f-6e88-4ffe-820b-17f1d5b581b7"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("70b9c420-a9aa-4fa5-96ec-69aa7585c3ef"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("3b44886d-29fc-4a79-8839-f3d8ad53a3f1"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("27f4a1a2-e782-4844-b064-119889d6f65c"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("a35a3496-ece7-4667-b9cd-193684831be3"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("1951e9ed-cc47-49e7-a1b6-bc3e0075a75f"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("7913f25a-d2d2-4002-b323-729e838ee2f6"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("0c7a8455-d0d7-422c-a785-a06a6a0512c9"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("be5f9a64-c650-4e6c-bf79-30a8d0240c24"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("d2e4ceeb-2712-4bfe-b546-412d723ae109"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
                new Tuple<Guid, Type>(new Guid("d419550d-6402-42ca-852b-b041b8d76161"), typeof(Manager.Model.Obsolete.ObsoleteObject)),
            };

            //The following scope loops the tuples defined above and ...
            //Fills the reverse dictionaries so that objects can be converted to guids
            //Skips the obsolete object type
            foreach (var t in entries)
            {
                // The check compares exact types, so only ObsoleteObject itself is skipped. That
                // class appears under many GUIDs, and adding it to types on each occurrence would
                // throw on the second one.
                if(t.Item2 != typeof(Manager.Model.Obsolete.ObsoleteObject))
                {
                    // For every other type, this records the GUID that Serialize writes. Such a
                    // type may appear only once in the table; a second pair with the same type
                    // makes this Add throw during type initialization.
                    Manager.Serialization.types.Add(t.Item2, t.Item1);
                }
                // Every pair is added here, including the ObsoleteObject ones, so a GUID found in
                // stored content still resolves after its type has been replaced by the
                // placeholder. A GUID repeated anywhere in the table makes this Add throw,
                // whatever type it maps to.
                Serialization.guids.Add(t.Item1, t.Item2);
            }

            // Gives ObsoleteObject exactly one outgoing GUID, picked from those already mapped to
            // it in the table, so a serialized placeholder carries a GUID that Deserialize
            // accepts. For example, content tagged 0aed2636-… loads as ObsoleteObject, and
            // serializing that object again tags it 7913f25a-…, not 0aed2636-…. If this GUID were
            // missing from the table, that second payload would fail to load with
            // SerializationException.
            Manager.Serialization.types.Add(typeof(Manager.Model.Obsolete.ObsoleteObject), new Guid("7913f25a-d2d2-4002-b323-729e838ee2f6"));                
        }

        /// <summary>
        /// Returns the GUID of o's exact runtime type together with the protobuf-net encoding of o;
        /// Deserialize takes the same two values back to rebuild the object. The GUID comes from
        /// GetType, so a derived class must be registered in its own right before its instances can
        /// be serialized.
        /// </summary>
        public static Tuple<Guid, byte[]> Serialize(object o)
        {
            // Null is rejected first, because both the serializer call and the GetType lookup
            // below need an instance.
            if (o == null)
            {
                throw new ArgumentNullException();
            }

            // The stream grows as the serializer writes. ToArray below copies only the written
            // bytes, so the array length equals the encoded size.
            var ms = new MemoryStream();

            // The non-generic entry point chooses the protobuf contract from o's runtime type, so
            // this one call covers every registered model class. That type's protobuf contract
            // decides which members are written.
            ProtoBuf.Serializer.NonGeneric.Serialize(ms, o);

            // The type lookup runs only after encoding, so an unregistered type is encoded in full
            // and then fails here with KeyNotFoundException. In that case no tuple is returned.
            return new Tuple<Guid, byte[]>(types[o.GetType()], ms.ToArray());
        }

        /// <summary>
        /// Rebuilds an object from a content-type GUID and its bytes, as produced by Serialize or
        /// stored under any GUID the table lists. The result has the type mapped to contentType,
        /// which for every retired GUID is ObsoleteObject.
        /// </summary>
        public static object Deserialize(Guid contentType, byte[] content)
        {
            // An unknown GUID is rejected before any bytes are read, with the same
            // SerializationException that GetTypeByGuid throws.
            if (!guids.ContainsKey(contentType))
            {
                throw new SerializationException();
            }

            // Null content is treated as an empty payload rather than as an error, so the result
            // is whatever the serializer produces from an empty stream for that type.
            var ms = new MemoryStream(content ?? new byte[0]);

            // Only the GUID chooses the target type, and the bytes are read against that type's
            // protobuf contract. Bytes paired with the wrong GUID are therefore read as the wrong
            // type or fail while being read.
            return ProtoBuf.Serializer.NonGeneric.Deserialize(guids[contentType], ms);
        }
    }
}
