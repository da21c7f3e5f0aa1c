/*
 * Provides a one-off maintenance form that moves every transaction line posted to a chosen general
 * ledger account onto the capital accounts control account, tagging each line with a chosen
 * capital account and subaccount. Get renders three dropdowns of object keys. Post parses them
 * into FormData. It then scans journal entries, payments, receipts and expense claims in the
 * current file, rewrites matching lines in place and stores back only the documents it changed.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Internal
{
	using HttpFramework;
	using HttpFramework.Html;
	using System;
	using System.Linq;
	using Manager;
	using Manager.Model;
	using Manager.Globalization;
	
	internal sealed class MoveFromGeneralLedgerAccountToCapitalAccount : HtmlResource
	{
		/// <summary>
		/// Holds the posted dropdown values, parsed by field name; a blank choice arrives as null.
		/// </summary>
		public sealed class FormData
		{
			public Guid? GeneralLedgerAccountID;
			public Guid? MemberID;
			public Guid? MemberAccountID;
		}
		
		public override void Get()
		{
			using(new Template(this, "MoveFromGeneralLedgerAccountToCapitalAccount"))
			using(Form(null, null, "POST", null, null, null, null, null, null, null))
			{
				using(Label(null, null, null, null, null, null))
				{
					Write("GeneralLedgerAccountID");
				}
				Br();
				// Lists every GeneralLedgerAccount by name, with a leading empty option so nothing
				// is preselected.
				using(var select = Select(null, null, null, null, null, "GeneralLedgerAccountID", false, null))
				{
					Option(null, null, null, null, null, null, null, null, null);
					
					foreach(var x in
						Objects.Get(FileID.Value).OfType<GeneralLedgerAccount>()
						.OrderBy(x => x.Name)
					)
					Option(null, null, null, x.Key.ToString(), null, x.Name, null, null, null);
				}
				Br();
				Br();
				using(Label(null, null, null, null, null, null))
				{
					Write("MemberID");
				}
				Br();
				// The MemberID choice is filled from CapitalAccount objects, so the posted key is
				// a capital account key.
				using(var select = Select(null, null, null, null, null, "MemberID", false, null))
				{
					Option(null, null, null, null, null, null, null, null, null);
					
					foreach(var x in
						Objects.Get(FileID.Value).OfType<CapitalAccount>()
						.OrderBy(x => x.Name)
					)
					Option(null, null, null, x.Key.ToString(), null, x.Name, null, null, null);
				}
				Br();
				Br();
				using(Label(null, null, null, null, null, null))
				{
					Write("MemberAccountID");
				}
				Br();
				// The MemberAccountID choice is filled from CapitalSubaccount objects.
				using(var select = Select(null, null, null, null, null, "MemberAccountID", false, null))
				{
					Option(null, null, null, null, null, null, null, null, null);
					
					foreach(var x in
						Objects.Get(FileID.Value).OfType<CapitalSubaccount>()
						.OrderBy(x => x.Name)
					)
					Option(null, null, null, x.Key.ToString(), null, x.Name, null, null, null);
				}
				Br();
				Br();
				InputSubmit(null, null, null, null, null, null, null, null, null);
			}
		}
		
		public override void Post()
		{
			var form = HttpFramework.Serialization.Parse<FormData>(Request.Form);
			
			// ToArray takes a snapshot of the file's journal entries, so the loop does not
			// enumerate the store while Objects.Put writes back to it. Documents with null Lines
			// are skipped.
			foreach(var x in Objects.Get(FileID.Value).OfType<JournalEntry>().ToArray())
			if(x.Lines != null)
			{
				var modified = false;
				// Each line whose Account equals the chosen key is redirected. Line Account values
				// are compared against the chosen key, so a blank source account makes .Value
				// throw at the first comparison. Member and MemberAccount are read only when a
				// line matches.
				foreach(var y in x.Lines)
				if(y.Account == form.GeneralLedgerAccountID.Value)
				{
					y.Account = ChartOfAccounts.CapitalAccounts;
					
					y.Member = form.MemberID.Value;
					y.MemberAccount = form.MemberAccountID.Value;
					
					modified = true;
				}
				
				// The flag means an untouched document is never rewritten; a document with several
				// matching lines is stored once.
				if(modified)
				Objects.Put(FileID.Value, x);
			}
			
			// Applies the same rewrite to payment lines.
			foreach(var x in Objects.Get(FileID.Value).OfType<Payment>().ToArray())
			if(x.Lines != null)
			{
				var modified = false;
				foreach(var y in x.Lines)
				if(y.Account == form.GeneralLedgerAccountID.Value)
				{
					y.Account = ChartOfAccounts.CapitalAccounts;
					
					y.Member = form.MemberID.Value;
					y.MemberAccount = form.MemberAccountID.Value;
					
					modified = true;
				}
				
				if(modified)
				Objects.Put(FileID.Value, x);
			}
			
			// Applies the same rewrite to receipt lines.
			foreach(var x in Objects.Get(FileID.Value).OfType<Receipt>().ToArray())
			if(x.Lines != null)
			{
				var modified = false;
				foreach(var y in x.Lines)
				if(y.Account == form.GeneralLedgerAccountID.Value)
				{
					y.Account = ChartOfAccounts.CapitalAccounts;
					
					y.Member = form.MemberID.Value;
					y.MemberAccount = form.MemberAccountID.Value;
					
					modified = true;
				}
				
				if(modified)
				Objects.Put(FileID.Value, x);
			}
			
			// Applies the same rewrite to expense claim lines.
			foreach(var x in Objects.Get(FileID.Value).OfType<ExpenseClaim>().ToArray())
			if(x.Lines != null)
			{
				var modified = false;
				foreach(var y in x.Lines)
				if(y.Account == form.GeneralLedgerAccountID.Value)
				{
					y.Account = ChartOfAccounts.CapitalAccounts;
					
					y.Member = form.MemberID.Value;
					y.MemberAccount = form.MemberAccountID.Value;
					
					modified = true;
				}
				
				if(modified)
				Objects.Put(FileID.Value, x);
			}
			
			Write("DONE!");
		}
	}
}
