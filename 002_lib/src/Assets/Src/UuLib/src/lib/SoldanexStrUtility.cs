/*
 * String helpers strip line breaks, cut text at its first dot, and test or remove a prefix, with
 * TryGetSuffix built on StrHasPrefix. A gizmo helper draws an arrow from a sender toward a
 * receiver, coloured by event message.
 */
using UnityEngine;

/// <summary>
/// str操作関数
/// </summary>
public static class SoldanexStr {
    public static string UnDelimeter(string val) {
        val = val.Replace("\n", string.Empty);
        return val.Replace("\r", string.Empty);
    }

    // 文字最初に見つかる.より以降を破棄する
    // 拡張子を省いた文字を返す
    public static string UnExtension(string path) {
        // Because the first dot is used, "a.b.c" returns "a", and a dot in a folder name cuts the
        // path there.
        int id = path.IndexOf('.');
        if (id < 0) {
            return path;
        }
        return path.Substring(0, id);
    }

    public static bool StrHasPrefix(string str, string prefix) {
        // The length check keeps Substring from throwing when the prefix is longer than str.
        return str.Length >= prefix.Length && str.Substring(0, prefix.Length) == prefix;
    }

    public static bool TryGetSuffix(string str, string prefix, out string suffix) {
        if (StrHasPrefix(str, prefix)) {
            suffix = str.Substring(prefix.Length);
            return true;
        } else {
            suffix = string.Empty;
            return false;
        }
    }
}
/// <summary>
/// receiverにいくイベントメッセージがどのイベントかわかるようにGizmo表示する
/// </summary>
public static class SoldanexSwitchMessage {
    public static bool DrawEventMessageArraw(Transform sender, Object receiver, eEventMessage message) {
        if (receiver != null) {
            GameObject o = (GameObject)receiver;
            if (o) {
                DrawArrow.ForGizmo(sender.transform.position, o.transform.position - sender.position, SoldanexColor.GetEventColor(message), 20f, 10f);
                return true;
            }
        }
        return false;
    }
}
