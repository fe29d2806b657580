using GallaTix.Common;

namespace GallaTix.Extensions
{
	/// <summary>
	/// Used to select the 'appropriate notification receivers for the data that is about to get logged'. In the default implementation for instance,
	/// this is used to decide if the data is a search context or searchrequest-response. Register it using
	/// 
	/// <code>
	///    NotifierFactory.NotificationSelectors.Add("MyNotificationSelector", new MyNotificationSelector());
	/// </code>
	/// 
	/// The 'T' parameter tells the notification factory what type of data this selector can handle. The parameter is not
	/// strictly necessary, but makes it easier to reuse selectors.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public abstract class NotificationSelector<T> : INotificationSelector, IGallaTixOverridable where T: class
	{
		/// <summary>
		/// Called when new data is about to be handled by various notification receivers. The data should be investigated,
		/// and the return parameter is interpreted as:
		/// 
		/// <list type="table">
		///		<listheader><term>return</term><term>description</term></listheader>
		///		<item><term>true</term><description>Yes, this data should be handled by one or more notification receivers. Calling this method implies that all notification receivers are 'checked' for XPath compatibility</description></item>
		///		<item><term>false</term><description>No, this data should be rejected for all notification receivers.</description></item>
		/// </list>
		/// 
		/// <seealso cref="INotificationReceiver"/>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <returns>true or false</returns>
		public abstract bool AcceptsNotifications(T data);

		/// <summary>
		/// Called when new data is about to be handled by various notification receivers. The data should be investigated,
		/// and the return parameter is interpreted as:
		/// 
		/// <list type="table">
		///		<listheader><term>return</term><term>description</term></listheader>
		///		<item><term>true</term><description>Yes, this data should be handled by one or more notification receivers. Calling this method implies that all notification receivers are 'checked' for XPath compatibility</description></item>
		///		<item><term>false</term><description>No, this data should be rejected for all notification receivers.</description></item>
		/// </list>
		/// 
		/// <seealso cref="INotificationReceiver"/>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <returns>true or false</returns>
		public bool AcceptsNotifications(object data)
		{
			// Rejects data of any other type without calling the typed overload; null also yields
			// false because the "is" test fails.
			return data is T && AcceptsNotifications(data as T);
		}
	}
}
