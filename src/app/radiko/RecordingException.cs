using System;

namespace jp.torlatix.app.radiko
{
	/// <summary>
	/// 録音を開始できない状態にあることを表す例外です。
	/// </summary>
	public class RecordingException : Exception
	{
		/// <summary>
		/// Carries only a message; no inner exception is kept.
		/// </summary>
		public RecordingException(string message) : base(message)
		{
		}
	}
}
