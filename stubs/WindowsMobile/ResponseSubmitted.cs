// Stand-in for Microsoft.WindowsCE.Forms.ResponseSubmittedEventArgs and
// ResponseSubmittedEventHandler of the .NET Compact Framework (the answer of a notification
// bubble). GDIPlusLib.Notification.NotificationWithSoftKeys raises it.
using System;

namespace Microsoft.WindowsCE.Forms
{
	public delegate void ResponseSubmittedEventHandler(object sender, ResponseSubmittedEventArgs e);

	public class ResponseSubmittedEventArgs : EventArgs
	{
		private readonly string m_sResponse;

		public ResponseSubmittedEventArgs(string response)
		{
			m_sResponse = response;
		}

		/// <summary>
		/// The form values as "name=value", or the command of the pressed key.
		/// </summary>
		public string Response
		{
			get { return m_sResponse; }
		}
	}
}
