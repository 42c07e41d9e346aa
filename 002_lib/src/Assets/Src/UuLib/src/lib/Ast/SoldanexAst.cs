/*
 * Loads binary-serialized game data from disk files or TextAsset resources, and provides color
 * helpers. Every BinaryFormatter here is given a SoldanexSerializationBinder, which resolves each
 * type name in the stream and throws for any type outside an allowed set. The resource path goes
 * through Resources.Load as a TextAsset, then through Deserialize on its bytes, then an as-cast to
 * the requested type, so a missing asset and a wrong type both come back as null. SoldanexColor
 * unpacks hex colors, converts between HSV and RGB, and sets alpha channels.
 */
using UnityEngine;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.Collections.Generic;

public static class SoldanexAst {

    /// <summary>
    /// File.Open sits outside the try, so a missing file throws to the caller. Inside, only
    /// IOException is caught, so a SerializationException from the binder also reaches the caller.
    /// </summary>
    public static object LoadSerializeFile(string path) {
        using (FileStream fs = File.Open(path, FileMode.Open)) {
            try {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new SoldanexSerializationBinder();
                var data = bf.Deserialize(fs);
                Debug.Log("Load serializedata: " + path);

                return data;
            } catch (IOException e) {
                Debug.LogException(e);
            }
            return null;
        }
    }

    /// <summary>
    /// リソースフォルダから指定のパスにあるアセットを読み込む
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="path"></param>
    /// <returns></returns>
    public static T TryLoadSerializeResource<T>(string path) where T : class {
        // Null for a missing asset, a failed read, or a result that is not of type T.
        var load = TryLoadSerializeResource(path);
        if (load == null) {
            return null;
        }
        return load as T;
    }
    /// <summary>
    /// リソースフォルダから指定のパスにあるアセットを読み込む
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="path"></param>
    /// <returns></returns>
    public static T LoadSerializeResource<T>(string path) where T : class {
        // Same result as the Try variant: the as-cast yields null both for a null load and for a
        // mismatched type.
        return TryLoadSerializeResource(path) as T;
    }

    /// <summary>
    /// リソースフォルダから指定のパスにあるアセットを読み込む
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    static object TryLoadSerializeResource(string path) {
        // Resources.Load returns null when no TextAsset exists at that path, which leads to the
        // null return below.
        TextAsset asset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
        try {
            if (asset != null) {
                return Deserialize(asset.bytes);
            }
            return null;
        } catch (IOException e) {
            Debug.LogError("cannot load serialize Asset: \"" + path + "\"");
            Debug.LogException(e);
        }
        return null;
    }

    /// <summary>
    /// Only IOException is caught; deserialization errors, such as the binder's
    /// SerializationException, pass to the caller.
    /// </summary>
    public static object Deserialize(byte[] bytes) {
        try {
            using (Stream stream = new MemoryStream(bytes)) {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new SoldanexSerializationBinder();
                return bf.Deserialize(stream);
            }
        } catch (IOException e) {
            Debug.LogException(e);
        }
        return null;
    }

    /// <summary>
    /// Typed Resources.Load; null when no asset of type T exists at path.
    /// </summary>
    public static T SafeLoad<T>(string path) where T : UnityEngine.Object {
        return Resources.Load<T>(path);
    }
}

/// <summary>
/// 読み込む型をこのゲームの型と、基本の値・配列・List・Dictionaryに限る
/// (差し替えられたファイルから任意の型を組み立てさせない)
/// </summary>
public class SoldanexSerializationBinder : SerializationBinder {
    /// <summary>
    /// Resolves typeName in assemblyName as written in the stream. A name that cannot be resolved,
    /// or a type IsAllowed rejects, throws and stops the whole deserialization.
    /// </summary>
    public override Type BindToType(string assemblyName, string typeName) {
        Type type = Type.GetType(typeName + ", " + assemblyName);
        if (type == null || !IsAllowed(type)) {
            throw new SerializationException("Type is not allowed: " + typeName);
        }
        return type;
    }

    static bool IsAllowed(Type type) {
        // Arrays are judged by their element type, so int[][] passes through int, and an array of
        // a rejected type fails.
        if (type.IsArray) {
            return IsAllowed(type.GetElementType());
        }
        if (type.IsGenericType) {
            // Dictionaryはキーの比較子も一緒に書かれる
            Type def = type.GetGenericTypeDefinition();
            // Allowed generic definitions are List, Dictionary, KeyValuePair and the
            // EqualityComparer`1 types in the core library's System.Collections.Generic. Every
            // type argument is checked again, so Dictionary<string, int[]> passes while
            // List<Vector3> fails, because Vector3 lives in a Unity assembly.
            bool isCollection = def == typeof(List<>) || def == typeof(Dictionary<,>) || def == typeof(KeyValuePair<,>)
                || (def.Assembly == typeof(object).Assembly && def.Namespace == "System.Collections.Generic" && def.Name.EndsWith("EqualityComparer`1"));
            return isCollection && Array.TrueForAll(type.GetGenericArguments(), IsAllowed);
        }
        // Otherwise only primitives, string, DateTime and types from this binder's own assembly
        // pass; decimal, for one, is not primitive and is rejected.
        return type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type.Assembly == typeof(SoldanexSerializationBinder).Assembly;
    }
}

public class SoldanexColor {
    public static Color32 GetFromHex32(uint hex) {
        // Reads 0xRRGGBBAA: 0xFF8000C0 gives r 255, g 128, b 0, a 192. The masks and byte casts
        // drop the bits outside each channel.
        byte r = (byte)(hex >> 24);
        byte g = (byte)(hex >> 16 & 0xFF);
        byte b = (byte)(hex >> 8 & 0xFF);
        byte a = (byte)(hex & 0xFF);
        return new Color32(r, g, b, a);
    }

    public static Color32 GetFromHex24(uint hex) {
        // Reads 0xRRGGBB with alpha fixed at 255; any bits above the low 24 are dropped by the
        // byte cast of r.
        byte r = (byte)(hex >> 16);
        byte g = (byte)(hex >> 8 & 0xFF);
        byte b = (byte)(hex & 0xFF);
        return new Color32(r, g, b, 255);
    }

    public static Color GetSyncObjectColor() {
        return Color.yellow;
    }

    public static Color GetEventColor(eEventMessage message) {
        // eTrigger maps to red, eStop to green, and every other message to blue.
        switch (message) {
        case eEventMessage.eTrigger:
            return Color.red;
        case eEventMessage.eStop:
            return Color.green;
        }
        return Color.blue;
    }

    public static void SetAlpha(ref Color c, float alpha) {
        c.a = alpha;
    }

    public static Color GetColorWithAlpha(Color color, float alpha) {
        color.a = alpha;
        return color;
    }

    public static Color GetColorWithAlpha(Color color, Color alphaColor) {
        color.a = alphaColor.a;
        return color;
    }

    public static void SetColorWithoutAlpha(ref Color dst, Color src) {
        // Copies rgb from src and keeps dst's own alpha.
        dst = new Color(src.r, src.g, src.b, dst.a);
    }

    public static Color Gray(float grayScale) {
        // Alpha is 1, from the three-argument Color constructor.
        return new Color(grayScale, grayScale, grayScale);
    }

    // h : 0.0f - 360.0f
    // s : 0.0f - 1.0f
    // v : 0.0f - 1.0f
    public static Color HSVtoRGB(float hue, float saturation, float val) {
        // Zero or negative saturation gives a gray of brightness val, whatever the hue.
        if (saturation <= 0f) {
            return new Color(val, val, val);
        }

        // sector picks the sixth of the hue circle and rem is the position inside it. For hue 90
        // with s 1 and v 1: sector 1, rem 0.5, result (0.5, 1, 0). Hue 360 wraps to sector 0 and
        // gives pure red.
        int sector = ((int)hue / 60) % 6;
        float rem = (hue / 60.0f) - (int)hue / 60;

        float w1 = val * (1f - saturation);
        float w2 = val * (1f - rem * saturation);
        float w3 = val * (1f - (1f - rem) * saturation);

        switch (sector) {
            case 0: {
                    return new Color(val, w3, w1);
                }
            case 1: {
                    return new Color(w2, val, w1);
                }
            case 2: {
                    return new Color(w1, val, w3);
                }
            case 3: {
                    return new Color(w1, w2, val);
                }
            case 4: {
                    return new Color(w3, w1, val);
                }
            case 5: {
                    return new Color(val, w1, w2);
                }
            default: {
                    break;
                }
        }
        return Color.white;
    }

    public static void RGBtoHSV(Color color, out float H, out float S, out float V) {
        float rgbMax = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
        float rgbMin = Mathf.Min(color.r, Mathf.Min(color.g, color.b));

        // Gray and black have no hue, so H is 0.
        if ((rgbMax - rgbMin) < Mathf.Epsilon) {
            H = 0f;
        } else {
            // The largest channel picks the 60-degree offset. (1, 0.5, 0) gives H 30, and (1, 0,
            // 0.5) gives -30, which is wrapped to 330 below.
            if ((color.r >= color.g) && (color.r >= color.b)) {
                H = 60 * (color.g - color.b) / (rgbMax - rgbMin);
            } else if ((color.g >= color.b) && (color.g >= color.r)) {
                H = 60 * (color.b - color.r) / (rgbMax - rgbMin) + 120;
            } else {
                H = 60 * (color.r - color.g) / (rgbMax - rgbMin) + 240;
            }
            if (H < 0f) {
                H += 360f;
            }
        }

        // Black reports S as 1 instead of dividing by zero.
        if (rgbMax < Mathf.Epsilon) {
            S = 1f;
        } else {
            S = (rgbMax - rgbMin) / rgbMax;
        }

        V = rgbMax;
    }
}
