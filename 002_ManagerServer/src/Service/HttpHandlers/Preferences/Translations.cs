/*
 * Renders a ranked table of translation progress. Each row shows a language's native and English
 * names, its translators, and a percentage bar. Rows come from TranslationProgress.Stats, sorted
 * by remaining strings (Item2[3]), fewest first. A row is skipped when its language name starts
 * with "en-" or when Translators.Values lists nobody for it.
 */
using System;
using System.Globalization;
using System.Linq;
using ManagerServer.Extensions;
using Manager.Globalization;

namespace ManagerServer.HttpHandlers.Preferences
{
	// ReSharper disable once ClassNeverInstantiated.Global
	internal sealed class Translations : HtmlResource
	{
		public override void Get()
		{
			using (new Template(this, Strings.TranslationProgress))
			{
				using (Div(null, null, "padding: 50px; margin-left: auto; margin-right: auto; " +
				                       "max-width: 800px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); " +
				                       "border: 1px solid #ccc"))
				{
					using (Div(@class: "page-header", style: "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
					{
						// Shows the join-team link only when Application.Whitelabel is false.
						if (!Application.Whitelabel)
							using (A("https://webtranslateit.com/en/projects/2694-Manager/invitation_request",
								@class: "btn btn-primary", style: "font-weight: bold; float: right", target: "_blank"))
								Write(Strings.JoinTranslationTeam);

						using (H3(style: "margin: 0px"))
							Write(Strings.TranslationProgress);
					}

					using (Table(style: "width: 100%; border-collapse: separate; border-spacing: 5px"))
					{
						var translators = Translators.Values;
						// Every language shown must be present here, because the indexer lookup
						// below throws for a missing name.
						var languages = LanguageInfo.GetAll().ToDictionary(x => x.Name);
						var i = 0;

						foreach (var progress in TranslationProgress.Stats.OrderBy(x => x.Item2[3]))
						{
							if (progress.Item1.StartsWith("en-"))
								continue;
							var translatorsForLanguage = translators.Where(x => x.Item2 == progress.Item1).Select(x => x.Item1).OrderBy(x => x)
								.ToArray();
							if (translatorsForLanguage.Length == 0)
								continue;
							var total = progress.Item2[0];
							var toDo = progress.Item2[3];
							var done = total - toDo;
							int completed;
							if (toDo == 0)
								completed = 100;
							else if (done == 0)
								completed = 0;
							else
								completed = (int)Math.Floor(done / ((decimal)total / 100));
							// Counted only for rows that are shown, so skipped languages leave no
							// gaps in the rank badges.
							i++;
							var language = languages[progress.Item1];

							using (Tr())
							{
								using (Td(style: "text-align: right; vertical-align: top"))
								using (Span(@class: "badge"))
									Write(i.ToString(CultureInfo.InvariantCulture));

								using (Td())
								{
									using (Span(style: "font-weight: bold; font-size: 14px"))
										Write(language.NativeName);
									if (language.NativeName != language.EnglishName)
									{
										Write("&nbsp;&nbsp;");
										using (Span(style: "color: #999"))
											Write(language.EnglishName);
									}
									Br();
									using (Span(style: "color: #666; font-size: 11px"))
										Write(string.Join(", ", translatorsForLanguage));
								}

								using (Td(style: "width: 200px; vertical-align: top"))
								using (Div(@class: "progress", style: "margin-bottom: 0px"))
								{
									// Reaching exactly 100 adds the success style. The width uses
									// invariant digits followed by the current culture's percent
									// symbol.
									using (Div(@class: "progress-bar" + (completed == 100 ? " progress-bar-success" : ""),
										style: "width: " + completed.ToString(CultureInfo.InvariantCulture) + CultureInfo.CurrentCulture.NumberFormat.PercentSymbol))
									using (Span(style: "font-size: 11px; font-weight: bold"))
										Write(completed.ToString(CultureInfo.InvariantCulture) + "%");
								}
							}
						}
					}
				}
			}
		}
	}
}
