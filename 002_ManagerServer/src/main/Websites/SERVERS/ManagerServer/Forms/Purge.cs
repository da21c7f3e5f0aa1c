/*
 * Provides a maintenance form that deletes all objects of one stored type from the current file.
 * Get groups the file's objects by runtime type and offers each as an option whose value is the
 * type's serialization GUID, labelled with its full name and count. Post removes every object
 * whose type maps to the posted GUID and reports how many were deleted.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Internal
{
	using HttpFramework;
	using HttpFramework.Html;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Manager;
	using Manager.Model;
	using Manager.Globalization;
	
	internal sealed class Purge : HtmlResource
	{
		public sealed class FormData
		{
			public Guid? Type;
		}
		
		public override void Get()
		{
			using(new Template(this, "Purge"))
			using(Form(null, null, "POST", null, null, null, null, null, null, null))
			{
				using(Label(null, null, null, null, null, null))
				{
					Write("Type");
				}
				Br();
				using(var select = Select(null, null, null, null, null, "Type", false, null))
				{
					Option(null, null, null, null, null, null, null, null, null);
					
					// Grouping by runtime type gives one option per type. For example, 12 receipts
					// and 3 payments produce two options, labelled with the count in brackets.
					foreach(var x in
						Objects.Get(FileID.Value)
						.Select(x => x.GetType())
						.GroupBy(x => x)
						.Select(x => new { Type = x.Key, Count = x.Count() })
						.OrderBy(x => x.Type.FullName)
					)
					Option(null, null, null, Manager.Serialization.GetGuidByType(x.Type).ToString(), null,
						x.Type.FullName + " (" + x.Count + ")", null, null, null
					);
				}
				Br();
				Br();
				InputSubmit(null, null, null, null, null, null, null, null, null);
			}
		}
		
		public override void Post()
		{
			var form = HttpFramework.Serialization.Parse<FormData>(Request.Form);
			var count = 0;
			// With the empty option chosen, Type is null, nothing is removed and the reply says 0
			// objects. The matches are copied with ToArray before removal, so the store is not
			// enumerated while being changed.
			if(form.Type.HasValue)
			foreach(var x in Objects.Get(FileID.Value).Where(x => Manager.Serialization.GetGuidByType(x.GetType()) == form.Type.Value).ToArray())
			{
				Objects.Remove(FileID.Value, x.Key);
				count++;
			}
			Response.Write("Deleted " + count + " objects");
		}
	}
}
