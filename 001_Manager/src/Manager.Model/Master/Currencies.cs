/*
 * Fixed table of in-built currencies, plus a lookup of how many decimal places each one uses.
 * Values lists each currency once, as an InBuiltCurrency built from its key, code, name, decimal
 * places and default exchange rate. ValuesByKey indexes those same objects by Key when the type
 * initializes, and GetDecimalDigits reads that index. Because a currency's key never changes, a
 * record such as BaseCurrency, BankAccount or GeneralLedgerAccount can store only a Guid for its
 * currency and still find the currency's details here later.
 */
namespace Manager.Model.Master
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The class has no instance state. The first use of any member runs the static initializers,
    /// which build Values and then ValuesByKey. If that build throws, for example on a repeated
    /// key, the type fails to initialize and every later use of Currencies throws
    /// TypeInitializationException. A bad edit of the table therefore shows up at the first
    /// currency lookup at run time, not at compile time. Rows are kept in code order, but
    /// GetDecimalDigits does not depend on that order because it goes through the key index.
    /// </summary>
    public static class Currencies
    {
        // ISO 4217 currencies: code, English name, minor units. Key = name-based UUID (v5, URL namespace) of
        // "urn:iso:std:iso:4217:<code>", fixed forever because files store it. ExchangeRate = approximate units of the
        // currency per US dollar (mid-2024): the default rate until the business enters its own exchange rates.
        public static readonly InBuiltCurrency[] Values = new[]
        {
            new InBuiltCurrency(new Guid("f554421c-b515-5d48-bace-481df84995a0"), "AED", "United Arab Emirates Dirham", 2, 3.6725m),
            new InBuiltCurrency(new Guid("bf875784-d046-5de2-826b-078776526534"), "AFN", "Afghan Afghani", 2, 71m),
            new InBuiltCurrency(new Guid("28bdfd60-1eff-52c5-a550-07429ae67f30"), "ALL", "Albanian Lek", 2, 93m),
            new InBuiltCurrency(new Guid("445906d6-4de0-56ba-9aa8-e46f9c0b4ab7"), "AMD", "Armenian Dram", 2, 390m),
            new InBuiltCurrency(new Guid("72208169-8c35-55a8-9fe0-dafd680bc593"), "ANG", "Netherlands Antillean Guilder", 2, 1.79m),
            new InBuiltCurrency(new Guid("d8e9c594-41a1-58f0-af18-34b9c59a5096"), "AOA", "Angolan Kwanza", 2, 870m),
            new InBuiltCurrency(new Guid("022dd86f-175e-5bdc-8bfe-e4469737d640"), "ARS", "Argentine Peso", 2, 900m),
            new InBuiltCurrency(new Guid("41a7073d-35bd-5934-b510-1759f43334c8"), "AUD", "Australian Dollar", 2, 1.5m),
            new InBuiltCurrency(new Guid("5cd2f793-e073-576b-811c-0e01867791aa"), "AWG", "Aruban Florin", 2, 1.79m),
            new InBuiltCurrency(new Guid("df0e6c87-cbb1-5587-9837-51aa40a359fc"), "AZN", "Azerbaijani Manat", 2, 1.7m),
            new InBuiltCurrency(new Guid("913dadd3-cbcd-57be-89c9-b71955575019"), "BAM", "Bosnia and Herzegovina Convertible Mark", 2, 1.8m),
            new InBuiltCurrency(new Guid("ccbeb9f6-53e8-57fb-b9cc-1185fbf50e29"), "BBD", "Barbados Dollar", 2, 2m),
            new InBuiltCurrency(new Guid("31cc80bb-8d7a-5cda-89d7-3c2999401fcc"), "BDT", "Bangladeshi Taka", 2, 117m),
            new InBuiltCurrency(new Guid("10dafe57-4d46-56ff-b2f2-bdb397c51559"), "BGN", "Bulgarian Lev", 2, 1.8m),
            new InBuiltCurrency(new Guid("7ad3563a-54e2-57f3-9026-7573b59c9acd"), "BHD", "Bahraini Dinar", 3, 0.376m),
            new InBuiltCurrency(new Guid("5a529a50-15fb-5d9b-ab5f-800cdd6dad79"), "BIF", "Burundian Franc", 0, 2870m),
            new InBuiltCurrency(new Guid("6678246e-f53e-58f9-ab8a-e37578798fee"), "BMD", "Bermudian Dollar", 2, 1m),
            new InBuiltCurrency(new Guid("5e57691e-7f8c-5ac7-8ff2-0ededd0ec4a8"), "BND", "Brunei Dollar", 2, 1.35m),
            new InBuiltCurrency(new Guid("798c1224-300e-55e0-abc9-dd2d7f33e4f6"), "BOB", "Bolivian Boliviano", 2, 6.91m),
            new InBuiltCurrency(new Guid("1d27e95b-d635-5269-9a16-287d98b83667"), "BRL", "Brazilian Real", 2, 5.4m),
            new InBuiltCurrency(new Guid("0f3324b8-d292-5cff-852e-9a81a6acef7f"), "BSD", "Bahamian Dollar", 2, 1m),
            new InBuiltCurrency(new Guid("fd126b05-13fd-5c8f-a9cf-4beb5bb0f95a"), "BTN", "Bhutanese Ngultrum", 2, 83.5m),
            new InBuiltCurrency(new Guid("2c76a420-fd99-5382-ac54-f13de3b27cc5"), "BWP", "Botswana Pula", 2, 13.5m),
            new InBuiltCurrency(new Guid("16f3111a-f1ba-56c4-87d6-7e86b8c49108"), "BYN", "Belarusian Ruble", 2, 3.27m),
            new InBuiltCurrency(new Guid("ba4ec30b-d9c3-5ba3-bacd-8f753094974a"), "BZD", "Belize Dollar", 2, 2m),
            new InBuiltCurrency(new Guid("cb83cfe7-9ab7-522a-9815-703831810f6f"), "CAD", "Canadian Dollar", 2, 1.36m),
            new InBuiltCurrency(new Guid("ce6c7aa7-c61b-528b-b707-4a856794c500"), "CDF", "Congolese Franc", 2, 2800m),
            new InBuiltCurrency(new Guid("8f901713-7b82-5d40-a31e-823ba390aba2"), "CHF", "Swiss Franc", 2, 0.89m),
            new InBuiltCurrency(new Guid("1b88d8db-9525-5c88-83eb-6bd82ae04cc5"), "CLP", "Chilean Peso", 0, 930m),
            new InBuiltCurrency(new Guid("d65a1838-9277-5cbb-9a97-3b4770589843"), "CNY", "Chinese Yuan Renminbi", 2, 7.25m),
            new InBuiltCurrency(new Guid("1e094a56-c7f1-5663-84d5-41fede49606f"), "COP", "Colombian Peso", 2, 4000m),
            new InBuiltCurrency(new Guid("931e8247-a252-520d-95f0-1340f66af114"), "CRC", "Costa Rican Colon", 2, 520m),
            new InBuiltCurrency(new Guid("ca76115c-f366-5ae0-9dfd-47a9bb4fefdb"), "CUP", "Cuban Peso", 2, 24m),
            new InBuiltCurrency(new Guid("ce71577e-d43e-51a0-9f61-346caf0dbc03"), "CVE", "Cabo Verde Escudo", 2, 101m),
            new InBuiltCurrency(new Guid("f1b40208-51ca-5c45-829c-0f5702ded48a"), "CZK", "Czech Koruna", 2, 23m),
            new InBuiltCurrency(new Guid("969a22b1-558d-58f7-a73f-f065dcf2694e"), "DJF", "Djiboutian Franc", 0, 178m),
            new InBuiltCurrency(new Guid("21e26970-bde3-5569-9047-2ad3e6710491"), "DKK", "Danish Krone", 2, 6.9m),
            new InBuiltCurrency(new Guid("abf47261-a4b1-5330-9adc-21eedb31fca4"), "DOP", "Dominican Peso", 2, 59m),
            new InBuiltCurrency(new Guid("19bc7224-b619-5e86-93c6-89eeed611b33"), "DZD", "Algerian Dinar", 2, 134m),
            new InBuiltCurrency(new Guid("857d81ff-3a34-51e1-a78d-756d255577b3"), "EGP", "Egyptian Pound", 2, 48m),
            new InBuiltCurrency(new Guid("c6244928-53db-52a8-9fff-1070427c4d13"), "ERN", "Eritrean Nakfa", 2, 15m),
            new InBuiltCurrency(new Guid("484d6db3-70c8-50a0-a89f-227961f8aa21"), "ETB", "Ethiopian Birr", 2, 57m),
            new InBuiltCurrency(new Guid("ecc80bab-825c-5cf3-bac7-75e7bc44e866"), "EUR", "Euro", 2, 0.92m),
            new InBuiltCurrency(new Guid("a6b28e83-a127-506f-9b05-cbc6864a258c"), "FJD", "Fiji Dollar", 2, 2.25m),
            new InBuiltCurrency(new Guid("ff76cb28-cd1f-54af-8260-cc9f1cff9974"), "FKP", "Falkland Islands Pound", 2, 0.79m),
            new InBuiltCurrency(new Guid("9ddf55b8-11c4-591b-bfbd-14dd0fdc8996"), "GBP", "Pound Sterling", 2, 0.79m),
            new InBuiltCurrency(new Guid("e2a3e1b6-3ce8-5b78-b9fc-87c1bfa9c3ed"), "GEL", "Georgian Lari", 2, 2.7m),
            new InBuiltCurrency(new Guid("d0b29800-e5bf-59da-81b5-94a06afec67d"), "GHS", "Ghana Cedi", 2, 14.5m),
            new InBuiltCurrency(new Guid("eb28d47e-21aa-5d54-84d6-efb7aea0ec4e"), "GIP", "Gibraltar Pound", 2, 0.79m),
            new InBuiltCurrency(new Guid("f996bce5-725f-5a3e-a9ce-da48ccf8826b"), "GMD", "Gambian Dalasi", 2, 68m),
            new InBuiltCurrency(new Guid("d8a5361c-3dbb-5bd6-b391-e2763ecd9d05"), "GNF", "Guinean Franc", 0, 8600m),
            new InBuiltCurrency(new Guid("39b7b5af-a626-54a4-9318-dd67379f51e8"), "GTQ", "Guatemalan Quetzal", 2, 7.77m),
            new InBuiltCurrency(new Guid("d166d286-aa15-5589-9c47-92b415b188d3"), "GYD", "Guyana Dollar", 2, 209m),
            new InBuiltCurrency(new Guid("0ac27657-b998-5299-8768-c0e641692d9a"), "HKD", "Hong Kong Dollar", 2, 7.8m),
            new InBuiltCurrency(new Guid("ff25c86d-c44b-5ea6-9561-88da62f68e9d"), "HNL", "Honduran Lempira", 2, 24.7m),
            new InBuiltCurrency(new Guid("24e4e1ed-b18d-5827-94a1-9af788577c56"), "HTG", "Haitian Gourde", 2, 132m),
            new InBuiltCurrency(new Guid("d2801a10-c57c-5342-bf63-c6f54d820b68"), "HUF", "Hungarian Forint", 2, 360m),
            new InBuiltCurrency(new Guid("9ecac3ca-2fae-56b7-96ce-d4bc58438859"), "IDR", "Indonesian Rupiah", 2, 16000m),
            new InBuiltCurrency(new Guid("ffb323ac-c97d-55e3-99f8-57835bd6ccf0"), "ILS", "Israeli New Shekel", 2, 3.7m),
            new InBuiltCurrency(new Guid("531c8972-2b4c-5d6d-9756-343a5d9c5004"), "INR", "Indian Rupee", 2, 83.5m),
            new InBuiltCurrency(new Guid("cf6176d5-993d-5edc-842d-3e8cf8c77d69"), "IQD", "Iraqi Dinar", 3, 1310m),
            new InBuiltCurrency(new Guid("0a022c1c-3912-5a62-a2f8-6c73d6c90fd5"), "IRR", "Iranian Rial", 2, 42000m),
            new InBuiltCurrency(new Guid("478a05f7-3c04-5f73-9592-f06d12da734f"), "ISK", "Icelandic Krona", 0, 138m),
            new InBuiltCurrency(new Guid("60514cde-4611-59df-950d-716cad15a96e"), "JMD", "Jamaican Dollar", 2, 156m),
            new InBuiltCurrency(new Guid("327e6445-a08d-570a-9c16-f69286b0414e"), "JOD", "Jordanian Dinar", 3, 0.709m),
            new InBuiltCurrency(new Guid("f85cfd0a-4fb4-5f85-ae7f-4bc86a473175"), "JPY", "Japanese Yen", 0, 155m),
            new InBuiltCurrency(new Guid("c0731838-08dc-523e-a54d-dc4743287780"), "KES", "Kenyan Shilling", 2, 130m),
            new InBuiltCurrency(new Guid("fb2b1ec1-40d0-51ef-af5c-8e97ba9e77b7"), "KGS", "Kyrgyzstani Som", 2, 88m),
            new InBuiltCurrency(new Guid("89ab22d0-78c0-5df2-a422-dd08e97426bb"), "KHR", "Cambodian Riel", 2, 4100m),
            new InBuiltCurrency(new Guid("03f98ee8-dd5b-5dd7-9cd4-7136f70ca083"), "KMF", "Comorian Franc", 0, 453m),
            new InBuiltCurrency(new Guid("00a592db-c76f-592c-8201-f399c0302188"), "KPW", "North Korean Won", 2, 900m),
            new InBuiltCurrency(new Guid("d2d107b9-6c4b-564b-8b26-69f1c5eddd7a"), "KRW", "South Korean Won", 0, 1370m),
            new InBuiltCurrency(new Guid("9d3f0619-0a1b-5063-90ba-1cc00c927130"), "KWD", "Kuwaiti Dinar", 3, 0.307m),
            new InBuiltCurrency(new Guid("0dadd2ef-b1ee-5928-998d-5d5c5f35bcce"), "KYD", "Cayman Islands Dollar", 2, 0.833m),
            new InBuiltCurrency(new Guid("c53a799d-0780-5b22-94a5-6e7ebcca7571"), "KZT", "Kazakhstani Tenge", 2, 450m),
            new InBuiltCurrency(new Guid("b188b10b-8793-52ed-a4c0-042466e43a0d"), "LAK", "Lao Kip", 2, 21500m),
            new InBuiltCurrency(new Guid("8dd19ba7-9a0e-5f17-a35f-aeb1cea48b7a"), "LBP", "Lebanese Pound", 2, 89500m),
            new InBuiltCurrency(new Guid("2abab467-2296-52c5-b964-5cd6f1e40d67"), "LKR", "Sri Lankan Rupee", 2, 300m),
            new InBuiltCurrency(new Guid("add28971-eca2-59ff-b7fc-6150ee05e492"), "LRD", "Liberian Dollar", 2, 194m),
            new InBuiltCurrency(new Guid("02cd08ad-dae5-57e7-b685-24757085609c"), "LSL", "Lesotho Loti", 2, 18.3m),
            new InBuiltCurrency(new Guid("efffdd81-c71f-5646-879c-fc095c349ca0"), "LYD", "Libyan Dinar", 3, 4.85m),
            new InBuiltCurrency(new Guid("f41d8763-2929-508a-a154-0f2a8042425a"), "MAD", "Moroccan Dirham", 2, 9.9m),
            new InBuiltCurrency(new Guid("6f77ea77-160b-52fb-8a57-0ea476ed79a7"), "MDL", "Moldovan Leu", 2, 17.7m),
            new InBuiltCurrency(new Guid("0cab602f-2329-5768-a311-e68fa4fd8900"), "MGA", "Malagasy Ariary", 2, 4450m),
            new InBuiltCurrency(new Guid("9061df86-2f52-5e2a-8e44-6cbe06a167fa"), "MKD", "Macedonian Denar", 2, 56.5m),
            new InBuiltCurrency(new Guid("257b89de-efad-52c5-93ee-9dab3f0a766e"), "MMK", "Myanmar Kyat", 2, 2100m),
            new InBuiltCurrency(new Guid("8c90c704-243b-5cf0-8767-3c2a9bf53218"), "MNT", "Mongolian Tugrik", 2, 3400m),
            new InBuiltCurrency(new Guid("47e5882d-49b5-584d-bb86-598b651a36ae"), "MOP", "Macanese Pataca", 2, 8.05m),
            new InBuiltCurrency(new Guid("fd07ea74-2201-5ba8-b3de-7b45baa10704"), "MRU", "Mauritanian Ouguiya", 2, 39.5m),
            new InBuiltCurrency(new Guid("a915ca46-7e1f-56b2-9029-031c03fe5950"), "MUR", "Mauritian Rupee", 2, 46.5m),
            new InBuiltCurrency(new Guid("1824a138-8d9c-506c-b9cb-2b806f3c89c9"), "MVR", "Maldivian Rufiyaa", 2, 15.4m),
            new InBuiltCurrency(new Guid("e52d966a-b5c2-5743-93cb-db08f49684c2"), "MWK", "Malawian Kwacha", 2, 1735m),
            new InBuiltCurrency(new Guid("339e61b2-62ce-55b8-8b80-b8b766a4df6e"), "MXN", "Mexican Peso", 2, 18m),
            new InBuiltCurrency(new Guid("bb388e66-b1c7-58d9-afc3-78ba9b792501"), "MYR", "Malaysian Ringgit", 2, 4.7m),
            new InBuiltCurrency(new Guid("e89e0601-3d59-50ea-a63c-2578bfe0c8b6"), "MZN", "Mozambican Metical", 2, 63.9m),
            new InBuiltCurrency(new Guid("33e09ae2-02a1-5c7c-be56-29426a9bbbb9"), "NAD", "Namibian Dollar", 2, 18.3m),
            new InBuiltCurrency(new Guid("ed43a577-b4be-5284-95a1-3cfd998761d5"), "NGN", "Nigerian Naira", 2, 1500m),
            new InBuiltCurrency(new Guid("cdd0d7e0-4d0b-59b9-832f-6f654d9f8198"), "NIO", "Nicaraguan Cordoba", 2, 36.8m),
            new InBuiltCurrency(new Guid("1e42f4ad-986c-547a-b456-77ae9976d00d"), "NOK", "Norwegian Krone", 2, 10.7m),
            new InBuiltCurrency(new Guid("d3b6a5f7-2679-5786-b111-a0a637a9ef10"), "NPR", "Nepalese Rupee", 2, 133.6m),
            new InBuiltCurrency(new Guid("9c74e003-c95d-5046-8917-1642d8816b65"), "NZD", "New Zealand Dollar", 2, 1.65m),
            new InBuiltCurrency(new Guid("8144f45c-c5d4-5b2c-a0df-14ef27c5afcd"), "OMR", "Omani Rial", 3, 0.385m),
            new InBuiltCurrency(new Guid("8b65ed8f-e1b0-545d-98b2-63f48e5699f1"), "PAB", "Panamanian Balboa", 2, 1m),
            new InBuiltCurrency(new Guid("f874bf92-c7e6-5453-b90f-d60175a8c5aa"), "PEN", "Peruvian Sol", 2, 3.75m),
            new InBuiltCurrency(new Guid("b27ebf4e-57ca-53cc-91f7-2792f9660a01"), "PGK", "Papua New Guinean Kina", 2, 3.9m),
            new InBuiltCurrency(new Guid("cf007f8f-ce52-508e-96b4-bfdf5d362a6e"), "PHP", "Philippine Peso", 2, 58m),
            new InBuiltCurrency(new Guid("584190a7-ef3b-509b-8e01-3be033f77e79"), "PKR", "Pakistani Rupee", 2, 278m),
            new InBuiltCurrency(new Guid("fd011175-8d84-5fea-9e15-f3998a01d1f6"), "PLN", "Polish Zloty", 2, 3.95m),
            new InBuiltCurrency(new Guid("4b3ac908-2a29-510d-9c0a-4c68e9c49429"), "PYG", "Paraguayan Guarani", 0, 7550m),
            new InBuiltCurrency(new Guid("a2809274-d4c7-5439-a75b-f48b881b4659"), "QAR", "Qatari Riyal", 2, 3.64m),
            new InBuiltCurrency(new Guid("fbb34ebe-e0f7-5562-9cbb-93d119c2eaa7"), "RON", "Romanian Leu", 2, 4.6m),
            new InBuiltCurrency(new Guid("40bcb751-24bc-53a7-ad3d-df479b4e54de"), "RSD", "Serbian Dinar", 2, 108m),
            new InBuiltCurrency(new Guid("3530ca57-216a-5e19-bd19-53bc7f9f172a"), "RUB", "Russian Ruble", 2, 88m),
            new InBuiltCurrency(new Guid("1249a830-b1fc-5fd6-b635-9c189ea90d37"), "RWF", "Rwandan Franc", 0, 1310m),
            new InBuiltCurrency(new Guid("89a816de-ff96-5f19-9032-08ada264097c"), "SAR", "Saudi Riyal", 2, 3.75m),
            new InBuiltCurrency(new Guid("bf67c7d5-72e8-5cba-b099-56062a28e519"), "SBD", "Solomon Islands Dollar", 2, 8.45m),
            new InBuiltCurrency(new Guid("2ea34db9-34e3-51dc-a376-d540aff0e2ec"), "SCR", "Seychelles Rupee", 2, 13.8m),
            new InBuiltCurrency(new Guid("aab635d1-022f-5c7d-8d72-2944f714c1da"), "SDG", "Sudanese Pound", 2, 600m),
            new InBuiltCurrency(new Guid("f840dc67-6226-563f-aafd-5e885cdb8ecc"), "SEK", "Swedish Krona", 2, 10.6m),
            new InBuiltCurrency(new Guid("4f87880b-7ecd-5476-a24b-e138e18d25ae"), "SGD", "Singapore Dollar", 2, 1.35m),
            new InBuiltCurrency(new Guid("d41144f3-c59f-5633-b254-8581976549e7"), "SHP", "Saint Helena Pound", 2, 0.79m),
            new InBuiltCurrency(new Guid("91d1abb2-9c72-5ee8-a28b-1586c4685979"), "SLE", "Sierra Leonean Leone", 2, 22.5m),
            new InBuiltCurrency(new Guid("e946ab7c-d77c-5ef5-bd15-b99d490e9e5a"), "SOS", "Somali Shilling", 2, 571m),
            new InBuiltCurrency(new Guid("d55c3ce9-29e1-53b5-94b5-59a9e6943fac"), "SRD", "Surinamese Dollar", 2, 31m),
            new InBuiltCurrency(new Guid("33c2225e-83d8-50ab-a2be-71d21c96711a"), "SSP", "South Sudanese Pound", 2, 1300m),
            new InBuiltCurrency(new Guid("50d08d59-aba5-576f-a7b4-ddff26fd0e6f"), "STN", "Sao Tome and Principe Dobra", 2, 22.6m),
            new InBuiltCurrency(new Guid("2bf794a0-3582-59fa-afa1-882ce55a115c"), "SVC", "Salvadoran Colon", 2, 8.75m),
            new InBuiltCurrency(new Guid("b3467316-5c69-58b8-94be-31f86e4798fb"), "SYP", "Syrian Pound", 2, 13000m),
            new InBuiltCurrency(new Guid("87cb52a8-543e-5ede-b7c8-4a14500bc9a8"), "SZL", "Swazi Lilangeni", 2, 18.3m),
            new InBuiltCurrency(new Guid("c3e31f87-9c0a-55d8-b193-07edbb42493b"), "THB", "Thai Baht", 2, 36.5m),
            new InBuiltCurrency(new Guid("14c554da-66e9-5c22-afee-8f4378ab222c"), "TJS", "Tajikistani Somoni", 2, 10.7m),
            new InBuiltCurrency(new Guid("08cb7022-429d-5271-9622-02b0d48619ea"), "TMT", "Turkmenistan Manat", 2, 3.5m),
            new InBuiltCurrency(new Guid("2afcb0e9-e59c-5cb2-89c7-c6502a85fc83"), "TND", "Tunisian Dinar", 3, 3.1m),
            new InBuiltCurrency(new Guid("3053a9e0-3585-59f4-befc-c48ff5f4a0a4"), "TOP", "Tongan Pa'anga", 2, 2.35m),
            new InBuiltCurrency(new Guid("57882668-98a7-5ca9-b665-78c934bd14e3"), "TRY", "Turkish Lira", 2, 32.5m),
            new InBuiltCurrency(new Guid("035a1000-ce14-532b-8cdc-630b27522c87"), "TTD", "Trinidad and Tobago Dollar", 2, 6.78m),
            new InBuiltCurrency(new Guid("69e9d5d8-9c0b-5141-bb7a-062b06d98832"), "TWD", "New Taiwan Dollar", 2, 32.3m),
            new InBuiltCurrency(new Guid("70f6a88b-4199-5d21-a7b7-776bffd5ce8a"), "TZS", "Tanzanian Shilling", 2, 2600m),
            new InBuiltCurrency(new Guid("c5c6c921-3026-531d-a242-5d0f15f18b45"), "UAH", "Ukrainian Hryvnia", 2, 40.5m),
            new InBuiltCurrency(new Guid("e49cb32c-b098-5343-8fb3-e0c8dfbb1036"), "UGX", "Ugandan Shilling", 0, 3750m),
            new InBuiltCurrency(new Guid("f3c52f88-8a78-58d3-954b-a1789a54d54e"), "USD", "United States Dollar", 2, 1m),
            new InBuiltCurrency(new Guid("fcce1d7a-83e7-53fb-85d4-d3e95f9d6310"), "UYU", "Uruguayan Peso", 2, 39.5m),
            new InBuiltCurrency(new Guid("eac8c698-4302-51f2-b58a-d04569f1a81b"), "UZS", "Uzbekistani Som", 2, 12600m),
            new InBuiltCurrency(new Guid("45a3a98d-83d7-53b8-9325-88f32ecdebff"), "VES", "Venezuelan Bolivar", 2, 36.5m),
            new InBuiltCurrency(new Guid("6a8f861f-b665-5951-b097-4e39a9d698ea"), "VND", "Vietnamese Dong", 0, 25400m),
            new InBuiltCurrency(new Guid("0116e509-0ab8-50c8-8951-7641548f1ea7"), "VUV", "Vanuatu Vatu", 0, 119m),
            new InBuiltCurrency(new Guid("95ef36d9-fa71-5a0e-9c1f-cbd1b4c0ca3d"), "WST", "Samoan Tala", 2, 2.75m),
            new InBuiltCurrency(new Guid("75ab28c2-1a14-5f78-a6a0-18ccbab76eee"), "XAF", "Central African CFA Franc", 0, 605m),
            new InBuiltCurrency(new Guid("49f07fb0-4d19-5537-82cc-c1b7ba150647"), "XCD", "East Caribbean Dollar", 2, 2.7m),
            new InBuiltCurrency(new Guid("552aee72-f2f5-53a6-aa2b-a0a852424291"), "XOF", "West African CFA Franc", 0, 605m),
            new InBuiltCurrency(new Guid("29fa76e5-5d4b-5705-9a8d-e0b547c582fc"), "XPF", "CFP Franc", 0, 110m),
            new InBuiltCurrency(new Guid("6b8eecb8-7d37-52a8-96de-00fe61f52b94"), "YER", "Yemeni Rial", 2, 250m),
            new InBuiltCurrency(new Guid("9093ea7f-4777-59ea-ac53-9f26d8f3b9da"), "ZAR", "South African Rand", 2, 18.3m),
            new InBuiltCurrency(new Guid("9352f45c-1e0d-5a37-860c-246981b94f60"), "ZMW", "Zambian Kwacha", 2, 26m),
            new InBuiltCurrency(new Guid("64da14cc-937d-5911-aae6-c9518ee3e272"), "ZWG", "Zimbabwe Gold", 2, 13.7m),
        };

        /// <summary>
        /// Static initializers run in textual order, so this line must stay below Values: moved
        /// above it, it would read a null array and ToDictionary would throw. ToDictionary throws
        /// ArgumentException when two rows share a Key, so every key in the table must be unique.
        /// The dictionary holds references to the same InBuiltCurrency objects as Values, not
        /// copies, and it is private, so GetDecimalDigits is its only reader. A lookup costs one
        /// hash probe however many rows the table has.
        /// </summary>
        private static readonly Dictionary<Guid, InBuiltCurrency> ValuesByKey = Values.ToDictionary(x => x.Key);

        /// <summary>
        /// Returns the number of digits after the decimal point for a currency key. A key found in
        /// the table returns that row's DecimalPlaces: the JPY row gives 0, the USD row gives 2 and
        /// the KWD row gives 3. A null argument and a key that matches no row both give 2, so
        /// callers cannot tell an unknown currency from a two-digit one by this result alone.
        /// </summary>
        public static int GetDecimalDigits(Guid? currency)
        {
            // Filled by TryGetValue below and read only when the lookup succeeds.
            InBuiltCurrency c;
            // HasValue is tested first, and && stops on false, so currency.Value is never read on
            // a null argument, which would throw InvalidOperationException. TryGetValue returns
            // false instead of throwing KeyNotFoundException for a key missing from the table,
            // which lets the method fall through to its default.
            if (currency.HasValue && ValuesByKey.TryGetValue(currency.Value, out c))
            {
                // A found row wins even when its value is 0, so the JPY row gives 0 and not the
                // default of 2.
                return c.DecimalPlaces;
            }

            // Reached for a null argument or for any key not in Values; both cases get two decimal
            // places.
            return 2;
        }

        /// <summary>
        /// An immutable description of one currency. All five fields are readonly and set once by
        /// the constructor, so the objects shared between Values and ValuesByKey cannot change
        /// after type initialization. The class is nested and public, so code outside refers to it
        /// as Currencies.InBuiltCurrency.
        /// </summary>
        public sealed class InBuiltCurrency
        {
            /// <summary>
            /// Stable identity of the currency and the dictionary key. Changing a row's key leaves
            /// any stored record holding the old Guid without a match, and GetDecimalDigits would
            /// then return 2 for it. Two rows with the same key stop the type from initializing.
            /// </summary>
            public readonly Guid Key;
            /// <summary>
            /// Upper-case three-letter code, unique within the table. Nothing indexes by code, so
            /// finding a currency by code means scanning Values.
            /// </summary>
            public readonly string Code;
            /// <summary>
            /// English display name as written in the table; nothing in this file translates it.
            /// </summary>
            public readonly string Name;
            /// <summary>
            /// Count of minor-unit digits, which in the table is always 0, 2 or 3. With 2, as in
            /// the USD row, the smallest amount is 0.01; with 3, as in the KWD row, it is 0.001;
            /// with 0, as in the JPY row, amounts are whole units. GetDecimalDigits returns this
            /// value for a matching key.
            /// </summary>
            public readonly int DecimalPlaces;
            /// <summary>
            /// Units of this currency per one US dollar, so the USD row holds 1, and so do the PAB,
            /// BMD and BSD rows. Because every rate is measured against the same dollar, dividing
            /// two rates relates any pair of currencies: 100 EUR at 0.92 is about 108.70 dollars,
            /// and at the GBP rate of 0.79 that becomes about 85.87 GBP. The value is a decimal, so
            /// such arithmetic avoids binary rounding of these figures. GetDecimalDigits does not
            /// read this field.
            /// </summary>
            public readonly decimal ExchangeRate;

            /// <summary>
            /// Stores each argument as given, in the same order as the fields; the rows of Values
            /// are the only place in this file where these values are chosen.
            /// </summary>
            public InBuiltCurrency(Guid key, string code, string name, int decimalPlaces, decimal exchangeRate)
            {
                this.Key = key;
                this.Code = code;
                this.Name = name;
                // Copied unchanged, so the digit count GetDecimalDigits returns is exactly the
                // number written in the table row.
                this.DecimalPlaces = decimalPlaces;
                this.ExchangeRate = exchangeRate;
            }
        }
    }
}
