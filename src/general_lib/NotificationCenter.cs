/*
 * Acts as a process-wide publish/subscribe hub: observers register a delegate under a notification
 * name, and posting that name synchronously invokes every delegate combined under it, on the
 * posting thread. defaultCenter creates the single instance lazily. The instance keeps one
 * multicast delegate per name in a dictionary. Removing the last delegate for a name drops its
 * entry, and posting a name with no entry does nothing.
 */
using System;
using System.Collections.Generic;
namespace com.dormetro.general_lib
{
	public class NotificationCenter
	{
		public abstract class Notification{
			public const string LOGKIT = "LOGKIT";
		}
		
		public delegate void NotificationObserver(string notificationName, object sender, object userInfo);
		
		/// <summary>
		/// Each name maps to one multicast delegate, extended with += in addNotificationObserver
		/// and shrunk with -= in removeNotificationObserver.
		/// </summary>
		Dictionary<string , NotificationObserver>  m_ObserverDictionary = new  Dictionary<string , NotificationObserver>();
		
		private NotificationCenter(){
		}
		
		private static NotificationCenter m_DefaultCenter;
		public static NotificationCenter defaultCenter {
			get{
				if (m_DefaultCenter == null){
					m_DefaultCenter = new NotificationCenter();
				}
				return m_DefaultCenter;
			}
		}
		
		public void addNotificationObserver(String notificationName , NotificationObserver observer)
		{
			if (m_ObserverDictionary.ContainsKey(notificationName)){
				m_ObserverDictionary[notificationName] += observer;
			}else{
				m_ObserverDictionary[notificationName] = observer;
			}
		}

		public void removeNotificationObserver(String notificationName , NotificationObserver observer)
		{
			if (m_ObserverDictionary.ContainsKey(notificationName)){
				NotificationObserver ob =  m_ObserverDictionary[notificationName];
				ob -= observer;
				if (ob == null){
					m_ObserverDictionary.Remove(notificationName);
				}else{
					m_ObserverDictionary[notificationName] = ob;
				}
			}
		}
		
		public void postNotification(String notificationName, object sender , object userInfo)
		{
			if (m_ObserverDictionary.ContainsKey(notificationName)){
				m_ObserverDictionary[notificationName].Invoke(notificationName, sender, userInfo);
			}
		}
		
	}
}
