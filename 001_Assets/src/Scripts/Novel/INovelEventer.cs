/*
 * Implementers return coroutine callbacks by name; each one receives the command's attributes as
 * string pairs.
 */
using System.Collections;
using System.Collections.Generic;

// ノベルのコマンドから呼ばれるコールバック (引数はコマンドの属性)
public delegate IEnumerator NovelEventCallback(Dictionary<string, string> attributes);

public interface INovelEventer
{
	Dictionary<string, NovelEventCallback> GetCallbacks();
}
