// スイッチなどからのイベントメッセージを受け取る
public interface IReceiveSwitchMessage
{
	/// <summary>
	/// Called with one eEventMessage value; each implementer decides what its bool result means.
	/// </summary>
	bool OnReceiveEventMessage(eEventMessage message);
}
