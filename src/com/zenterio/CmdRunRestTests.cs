/*
 * Revit command that opens a window with three test buttons. One reports a test exception through
 * Rollbar. The other two send a GET and a POST to the public JSONPlaceholder service, with replies
 * mapped onto the two small data classes.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Exceptions = Autodesk.Revit.Exceptions;
using System.Windows.Forms;
using Form = System.Windows.Forms.Form;
#endregion

namespace com.zenterio
{
	/// <summary>
	/// The field names match the keys of the service's user records.
	/// </summary>
	public class TypicodeUser
	{
		public int id;
		public string name;
	}

	/// <summary>
	/// The field names match the keys of the service's post records.
	/// </summary>
	public class TypicodePost
	{
		public int id;
		public int userId;
		public string title;
		public string body;
	}

	[Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	public class CmdRunRestTests : IExternalCommand
	{
		public Result Execute(ExternalCommandData cmdData, ref string message, ElementSet elements)
		{
			Form form = new Form();
			var flPanel = form.addVerticalPanel();

			flPanel.addButton("Test Rollbar", a =>
			{
				ValsaVan hp = ValsaVan.getHbApp(cmdData.Application);
				hp.GetRollbar().TrackException(new Exception("Test Message"));
			});

			flPanel.addButton("Test GET request", a =>
			{
				var url = new Uri("https://jsonplaceholder.typicode.com/users");

				// The user list is handed to an empty callback.
				url.GET<List<TypicodeUser>>(userList =>
				{
				});
			});

			flPanel.addButton("Test POST request", a =>
			{
				// id is not set and stays 0 in the request body.
				var post = new TypicodePost();
				post.userId = 1;
				post.title = "PT";
				post.body = "body";
				var url = new Uri("https://jsonplaceholder.typicode.com/posts");

				url.POST<TypicodePost, TypicodePost>(post, resp =>
				{
				});
			});

			form.showInNewWindow(true);

			return Result.Succeeded;
		}
	}
}
