/*
 * Lets the Desktop edition move the application data directory stored in Data.Current. Get renders
 * the form prefilled with the current path. Post validates a new path and either re-renders the
 * form with an error and the user's input, or stores it and redirects to About. Validation needs a
 * rooted path and a successful write-then-delete of a probe file. A Post from any other edition
 * returns without rendering or redirecting.
 */
using System;
using HttpFramework;
using HttpFramework.Html;
using ManagerServer.Extensions;
using Manager.Query;
using Manager.Globalization;
using ManagerServer.IO;
using System.IO;

namespace ManagerServer.HttpHandlers.About
{
	sealed class SetApplicationDataForm : HtmlResource
	{
		public sealed class FormData
		{
			public string Path;
		}

		public override void Get()
		{
			Get(null, Data.Current);
		}

		/// <summary>
		/// A null error shows the standard warning; otherwise the error text takes its place. The
		/// path argument keeps what the user typed.
		/// </summary>
		void Get(string error, string path)
		{
			using (new Template(this, Strings.ApplicationData))
			{
				using (Div(@class: "print-reset", style: "width: 700px; margin-left: auto; margin-right: auto; padding: 50px; " +
					"background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc"))
				{
					using (Form())
					{
						using (Div(@class: "page-header", style: "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
						using (H3(style: "margin: 0px"))
							Write(Strings.ApplicationData);

						using (Div(@class: "form-group"))
						{
							using (Label())
								Write("Path");

							InputText(name: "Path", @class: "form-control", value: path);

							if (error != null)
							{
								using (P(@class: "help-block"))
									Write(error);
							}
							else
							{
								using (P(@class: "help-block"))
									Write(Strings.ChangeApplicationPathWarning);
							}
						}

						using (Div(@class: "form-group"))
						{
							InputSubmit(id: "btnSubmit", value: Strings.Update, @class: "btn btn-primary", style: "font-weight: bold");
							Write("&nbsp;&nbsp;");
							using (A(href: new About().ToUrl(), @class: "btn btn-default", style: "font-weight: bold"))
								Write(Strings.Cancel);
						}
					}
				}
			}
		}

		public override void Post()
		{
			var application = ((HttpApplication)Application);

			if (application.Edition != Edition.Desktop)
				return;

			var formData = Serialization.Parse<FormData>(Request.Form);

			// Resubmitting the current path skips validation and goes straight to the redirect.
			if (formData.Path != Data.Current)
			{
				// Relative paths such as "data" are rejected before the disk is touched.
				if (!Path.IsPathRooted(formData.Path))
				{
					Get(Strings.AbsolutePathRequired, formData.Path);
					return;
				}

				// A random GUID name keeps the probe from colliding with an existing file.
				var tmp = Path.Combine(formData.Path, System.Guid.NewGuid().ToString());

				try
				{
					// Writing and then deleting proves the directory exists and is writable. Only
					// the three exception types below become form errors; any other propagates out
					// of Post.
					File.WriteAllBytes(tmp, Guid.NewGuid().ToByteArray());
					File.Delete(tmp);
				}
				catch (ArgumentException e)
				{
					Get(e.Message, formData.Path);
					return;
				}
				catch (UnauthorizedAccessException e)
				{
					Get(e.Message, formData.Path);
					return;
				}
				catch (DirectoryNotFoundException)
				{
					Get(Strings.DirectoryDoesNotExist, formData.Path);
					return;
				}

				// This line is reached only after the probe succeeded.
				Data.Current = formData.Path;
			}

			Response.RedirectLocation = new About().ToUrl();
		}
	}
}
