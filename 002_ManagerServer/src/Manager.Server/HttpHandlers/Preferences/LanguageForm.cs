/*
 * Lets the user pick the interface language. Get marks the currently stored language, found by
 * Manager.Query.Language.GetLanguage, as selected among every language from LanguageInfo. The
 * options are sorted by native name, and a link leads to the translation progress page. Post
 * stores the parsed Language under Guid.Empty, then calls LanguageInfo.UpdateStrings so the new
 * strings apply before the redirect to Preferences.
 */
using System;
using System.Linq;
using HttpFramework;
using ManagerServer.Extensions;
using Manager.Globalization;
using Manager.Model;
using Serialization = Manager.Serialization;

namespace ManagerServer.HttpHandlers.Preferences
{
	internal sealed class LanguageForm : HtmlResource
	{
		public override void Get()
		{
			// ReSharper disable UseObjectOrCollectionInitializer
			using (new Template(this, Strings.Preferences))
			{
				using (Div(null, null, "padding: 50px; margin-left: auto; margin-right: auto; " +
					"width: 600px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); " +
					"border: 1px solid #ccc"))
				using (Form(method: "POST"))
				{
					using (Div(@class: "page-header", style: "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
					using (H3(style: "margin: 0px"))
						Write(Strings.Language);

					using (Div(@class: "form-group"))
					{
						using (A(new Translations().ToUrl(), @class: null, style: "float: right; font-size: 12px"))
							Write(Strings.TranslationProgress);

						using (Label())
							Write(Strings.Language);

						using (Select(@class: "form-control", name: "Value"))
						{
							// Options are matched by Name against this stored language.
							var language = Manager.Query.Language.GetLanguage(Objects);

							foreach (var strings in LanguageInfo.GetAll().OrderBy(x => x.NativeName))
							{
								var name = strings.NativeName;
								// A label such as "Deutsch (German)" is built when the two names
								// differ, while a language whose native and English names match is
								// shown once.
								if (strings.NativeName != strings.EnglishName)
									name += " (" + strings.EnglishName + ")";
								Option(selected: language.Name == strings.Name, name: name, value: strings.Name);
							}
						}
					}

					using (Div(@class: "form-group", style: "margin-top: 40px; text-align: center"))
					{
						// Posted as "Key" next to "Value", which holds the chosen language name.
						InputHidden(name: "Key", value: Serialization.Language.ToString());
						InputSubmit(@class: "btn btn-success btn-lg", style: "font-weight: bold", value: Strings.Update);
					}
				}
			}
		}

		public override void Post()
		{
			HttpHandlerExtensions.EnsureCurrentUserNotRestricted(this);
			var language = Request.Form.Parse<Language>();
			Objects.Put(Guid.Empty, language);
			// Called after Put, with the posted value, to switch the loaded strings.
			LanguageInfo.UpdateStrings(language.Value);
			Response.RedirectLocation = new Preferences().ToUrl();
		}
	}
}
