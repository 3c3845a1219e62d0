/*
 * Listens on a fixed localhost port through a chain of asynchronous BeginGetContext calls. A
 * request whose JSON body has a floorplanSlide is stored in alignmentMessage, and then the action
 * given to setOnAlignmentAction runs on the listener's callback thread. Outgoing messages are
 * posted to the uploader's port. If the port cannot be taken, listener stays null and
 * isServerRunning is false.
 */
using System;
using System.IO;
using System.Net;
using com.zenterio.datamodel;

namespace com.zenterio
{
	/// <summary>
	/// The plug-in's webserver on localhost: the uploader posts its AlignmentResponseMessage here; messages to the
	/// uploader go out from here.
	/// </summary>
	public class PluginWebserver
	{
		public static int pluginPort = 47011;
		public static int uploaderPort = 47010;

		public AlignmentResponseMessage alignmentMessage;
		private Action onAlignmentAction;
		private HttpListener listener;

		public void start()
		{
			try
			{
				listener = new HttpListener();
				listener.Prefixes.Add("http://localhost:" + pluginPort + "/");
				listener.Start();
				listener.BeginGetContext(onRequest, null);
			}
			catch (Exception e)
			{
				Log.printStacktrace(e, "Could not start the plug-in's webserver on port " + pluginPort);
				// Set to null so that isServerRunning reports false and getPluginWebserver calls
				// start again on its next use.
				listener = null;
			}
		}

		public bool isServerRunning()
		{
			return listener != null && listener.IsListening;
		}

		public void setOnAlignmentAction(Action action)
		{
			onAlignmentAction = action;
		}

		public void SendPostMessageAsyncV2(PluginServerResponse message)
		{
			new Uri("http://localhost:" + uploaderPort + "/").POST<PluginServerResponse, string>(message)
				.onError = response => Log.e("The uploader refused message mode " + message.mode + ": " + response.StatusCode);
		}

		private void onRequest(IAsyncResult result)
		{
			HttpListenerContext context;
			try
			{
				context = listener.EndGetContext(result);
				// The next wait starts before this request is handled, so requests can overlap.
				// EndGetContext throws once the listener is stopped, and that ends the chain.
				listener.BeginGetContext(onRequest, null);
			}
			catch (Exception)
			{
				return; // stopped
			}

			AlignmentResponseMessage message = null;
			try
			{
				using (var reader = new StreamReader(context.Request.InputStream))
					message = IO.newDefaultJsonReader().Read<AlignmentResponseMessage>(reader.ReadToEnd());
			}
			catch (Exception e)
			{
				Log.printStacktrace(e, "Unreadable message to the plug-in's webserver");
			}
			// The reply is 400 for an unreadable body or one without floorplanSlide. The response
			// is closed before the action runs, so the sender does not wait on it.
			context.Response.StatusCode = message?.floorplanSlide == null ? 400 : 200;
			context.Response.Close();

			// Only the latest good message is kept; a bad one leaves the previous message in
			// place.
			if (message?.floorplanSlide != null)
			{
				alignmentMessage = message;
				onAlignmentAction?.Invoke();
			}
		}
	}
}
