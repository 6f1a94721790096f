using System.Collections.Generic;

namespace Views
{
	/// <summary>
	/// This class remembers whether each message should be shown to the user.
	/// </summary>
	public sealed class MessageDisplayCache
	{
		/// <summary>The current singleton instance</summary>
		private static MessageDisplayCache? instance;

		/// <summary>Get the singleton instance</summary>
		/// <returns>the singleton object</returns>
		public static MessageDisplayCache Instance => instance ??= new MessageDisplayCache();

		private readonly Dictionary<string, bool> messageCache = new();

		/// <summary>Get/Set the display message cache</summary>
		/// <param name="key">the unique message</param>
		public bool this[string key]
		{
			// A key that was never set reads as true, so a message shows until it is set to false.
			get => !this.messageCache.ContainsKey(key) ? true : this.messageCache[key];
			set => this.messageCache[key] = value;
		}
	}
}
