/*
 * Builds legacy AnimationClips that drive a Transform's localPosition, localRotation and
 * localScale, and attaches them to GameObjects for playback. The GetEase builders each set
 * per-component ease-in-out curves that run from shiftTime to shiftTime + length. The combined
 * builders stack onto GetEasePosClip, so one clip carries several properties. The SetNext methods
 * read the object's current local transform as the start, so each call eases from wherever the
 * object is now. A second group works on bare curve arrays: create them with GetVectorCurve or
 * GetQuaternionCurve, add keys with AddVectorPoint or AddQuatPoint, set wrap modes, then bind them
 * to a clip with the SetLocal*Curve methods.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// AnimationUtility
/// </summary>
public static class SoldanexAnim {
    public const string cLoopAnimName = "AnimIdx";

    /// <summary>
    /// Visits owner first and then each descendant depth-first, calling transformProcess on every
    /// Transform in the hierarchy, owner included.
    /// </summary>
    static void RecursiveTransformProcess(Transform owner, TransformProcess transformProcess) {
        transformProcess(owner);
        foreach (Transform child in owner) {
            RecursiveTransformProcess(child, transformProcess);
        }
    }

    /// <summary>
    /// ループアニメ（拡大縮小）のAnimationClipを作る
    /// </summary>
    /// <param name="origin"></param>
    /// <param name="scaleRate"></param>
    /// <param name="lap"></param>
    /// <returns></returns>
    public static AnimationClip GetLoopScale(Transform origin, float scaleRate, float lap) {
        // Each axis rises from the origin scale to that scale times scaleRate at lap/2 and returns
        // to it at lap. With scale (1,1,1), scaleRate 1.2 and lap 2, the object peaks at 1.2 after
        // one second and is back to 1 after two; the Loop wrap then repeats it.
        AnimationClip clip = new AnimationClip();
        // SetCurve at runtime only takes effect on legacy clips, and the Animation component used
        // by PlayClip and the SetNext methods plays legacy clips.
        clip.legacy = true;
        AnimationCurve cx = new AnimationCurve();
        cx.AddKey(0, origin.localScale.x);
        cx.AddKey(lap / 2, origin.localScale.x * scaleRate);
        cx.AddKey(lap, origin.localScale.x);
        clip.SetCurve(string.Empty, typeof(Transform), "localScale.x", cx);

        AnimationCurve cy = new AnimationCurve();
        cy.AddKey(0, origin.localScale.y);
        cy.AddKey(lap / 2, origin.localScale.y * scaleRate);
        cy.AddKey(lap, origin.localScale.y);
        clip.SetCurve(string.Empty, typeof(Transform), "localScale.y", cy);

        AnimationCurve cz = new AnimationCurve();
        cz.AddKey(0, origin.localScale.z);
        cz.AddKey(lap / 2, origin.localScale.z * scaleRate);
        cz.AddKey(lap, origin.localScale.z);
        clip.SetCurve(string.Empty, typeof(Transform), "localScale.z", cz);
        clip.wrapMode = WrapMode.Loop;
        return clip;
    }

    /// <summary>
    /// 目指す先の位置・回転・スケールに滑らかに向かっていく
    /// アニメーションクリップを作って返す
    /// shiftTime : 移動開始の遅延
    /// </summary>
    /// <param name="posPre"></param>
    /// <param name="posAft"></param>
    /// <param name="rotPre"></param>
    /// <param name="rotAft"></param>
    /// <param name="scalePre"></param>
    /// <param name="scaleAft"></param>
    /// <param name="shiftTime"></param>
    /// <param name="length"></param>
    /// <returns></returns>
    public static AnimationClip GetEasePosRotScaleClip(Vector3 posPre, Vector3 posAft, Quaternion rotPre, Quaternion rotAft, Vector3 scalePre, Vector3 scaleAft, float shiftTime, float length) {
        // Starts from the position-and-scale clip and adds four rotation curves on top, so one
        // clip animates all ten channels over the same time window.
        AnimationClip clip = GetEasePosScaleClip(posPre, posAft, scalePre, scaleAft, shiftTime, length);

        // Quaternion components are eased one by one, not slerped, so the halfway values are a
        // component-wise blend of the two rotations.
        var curvex = AnimationCurve.EaseInOut(shiftTime, rotPre.x, length + shiftTime, rotAft.x);
        var curvey = AnimationCurve.EaseInOut(shiftTime, rotPre.y, length + shiftTime, rotAft.y);
        var curvez = AnimationCurve.EaseInOut(shiftTime, rotPre.z, length + shiftTime, rotAft.z);
        var curvew = AnimationCurve.EaseInOut(shiftTime, rotPre.w, length + shiftTime, rotAft.w);

        clip.SetCurve(string.Empty, typeof(Transform), "localRotation.x", curvex);
        clip.SetCurve(string.Empty, typeof(Transform), "localRotation.y", curvey);
        clip.SetCurve(string.Empty, typeof(Transform), "localRotation.z", curvez);
        clip.SetCurve(string.Empty, typeof(Transform), "localRotation.w", curvew);

        clip.wrapMode = WrapMode.Once;

        return clip;
    }

    public static AnimationClip GetEasePosScaleClip(Vector3 posPre, Vector3 posAft, Vector3 scalePre, Vector3 scaleAft, float shiftTime, float length) {
        // Reuses the position clip, which already has legacy set, and adds the three scale
        // channels to it.
        AnimationClip clip = GetEasePosClip(posPre, posAft, shiftTime, length);

        // EaseInOut keys sit at shiftTime and shiftTime + length. With shiftTime 0.5 and length 1,
        // the ease begins at 0.5 s and reaches the target at 1.5 s.
        var curvex = AnimationCurve.EaseInOut(shiftTime, scalePre.x, length + shiftTime, scaleAft.x);
        var curvey = AnimationCurve.EaseInOut(shiftTime, scalePre.y, length + shiftTime, scaleAft.y);
        var curvez = AnimationCurve.EaseInOut(shiftTime, scalePre.z, length + shiftTime, scaleAft.z);

        clip.SetCurve(string.Empty, typeof(Transform), "localScale.x", curvex);
        clip.SetCurve(string.Empty, typeof(Transform), "localScale.y", curvey);
        clip.SetCurve(string.Empty, typeof(Transform), "localScale.z", curvez);

        clip.wrapMode = WrapMode.Once;

        return clip;
    }

    /// <summary>
    /// Base builder for the eased clips: GetEasePosScaleClip adds its channels to the clip made
    /// here, and GetEasePosRotScaleClip does so through GetEasePosScaleClip.
    /// </summary>
    public static AnimationClip GetEasePosClip(Vector3 pre, Vector3 aft, float shiftTime, float length) {
        AnimationClip clip = new AnimationClip();
        clip.wrapMode = WrapMode.Once;
        clip.legacy = true;
        var curvex = AnimationCurve.EaseInOut(shiftTime, pre.x, length + shiftTime, aft.x);
        var curvey = AnimationCurve.EaseInOut(shiftTime, pre.y, length + shiftTime, aft.y);
        var curvez = AnimationCurve.EaseInOut(shiftTime, pre.z, length + shiftTime, aft.z);
        clip.SetCurve(string.Empty, typeof(Transform), "localPosition.x", curvex);
        clip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", curvey);
        clip.SetCurve(string.Empty, typeof(Transform), "localPosition.z", curvez);
        return clip;
    }

    /// <summary>
    /// Rotation-only clip with the same easing window as the other builders; its components are
    /// eased independently, as in GetEasePosRotScaleClip.
    /// </summary>
    public static AnimationClip GetEaseRotClip(Quaternion rotPre, Quaternion rotAft, float shiftTime, float length) {
        AnimationClip clip = new AnimationClip();
        clip.wrapMode = WrapMode.Once;
        clip.legacy = true;
        var curvex = AnimationCurve.EaseInOut(shiftTime, rotPre.x, length + shiftTime, rotAft.x);
        var curvey = AnimationCurve.EaseInOut(shiftTime, rotPre.y, length + shiftTime, rotAft.y);
        var curvez = AnimationCurve.EaseInOut(shiftTime, rotPre.z, length + shiftTime, rotAft.z);
        var curvew = AnimationCurve.EaseInOut(shiftTime, rotPre.w, length + shiftTime, rotAft.w);
        clip.SetCurve(string.Empty, typeof(Transform), "localRotation.x", curvex);
        clip.SetCurve(string.Empty, typeof(Transform), "localRotation.y", curvey);
        clip.SetCurve(string.Empty, typeof(Transform), "localRotation.z", curvez);
        clip.SetCurve(string.Empty, typeof(Transform), "localRotation.w", curvew);
        return clip;
    }

    /// <summary>
    /// Scale-only clip with the same easing window and Once wrap as the other builders.
    /// </summary>
    public static AnimationClip GetEaseScaleClip(Vector3 scalePre, Vector3 scaleAft, float shiftTime, float length) {
        AnimationClip clip = new AnimationClip();
        clip.wrapMode = WrapMode.Once;
        clip.legacy = true;
        var curvex = AnimationCurve.EaseInOut(shiftTime, scalePre.x, length + shiftTime, scaleAft.x);
        var curvey = AnimationCurve.EaseInOut(shiftTime, scalePre.y, length + shiftTime, scaleAft.y);
        var curvez = AnimationCurve.EaseInOut(shiftTime, scalePre.z, length + shiftTime, scaleAft.z);
        clip.SetCurve(string.Empty, typeof(Transform), "localScale.x", curvex);
        clip.SetCurve(string.Empty, typeof(Transform), "localScale.y", curvey);
        clip.SetCurve(string.Empty, typeof(Transform), "localScale.z", curvez);
        return clip;
    }

    /// <summary>
    /// AnimationClipをobjにセットしてlength秒かけて指定の位置・回転・スケールにスムーズ移動する
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="pos"></param>
    /// <param name="rot"></param>
    /// <param name="scale"></param>
    /// <param name="length"></param>
    /// <param name="shiftTime"></param>
    public static void SetNextPosRotScale(GameObject obj, Vector3 pos, Quaternion rot, Vector3 scale, float length, float shiftTime = 0f) {
        // オブジェクトにAnimationをアタッチ
        if (!obj.GetComponent<Animation>()) {
            // Added only when missing, so an existing Animation component and its other clips are
            // kept.
            obj.AddComponent(typeof(Animation));
        }

        // 行き先までアニメーションするAnimationClipを取得
        AnimationClip anim = GetEasePosRotScaleClip(obj.transform.localPosition, pos, obj.transform.localRotation, rot, obj.transform.localScale, scale, shiftTime, length);

        // 既に同じ名前のAnimationClipがあったら削除する
        if (obj.GetComponent<Animation>().GetClip("move")) {
            // Every SetNext method stores its clip under the one name "move", so a new call
            // replaces the clip left by any earlier SetNext call on the same object.
            obj.GetComponent<Animation>().RemoveClip("move");
        }

        // 生成したAnimationClipを紐付ける
        obj.GetComponent<Animation>().AddClip(anim, "move");
        // 生成したAnimationClipをデフォルトのClipに設定する
        obj.GetComponent<Animation>().clip = anim;

        // AnimationClipを再生
        obj.GetComponent<Animation>().Play("move", PlayMode.StopAll);
    }

    /// <summary>
    /// 座標だけを変える
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="pos"></param>
    /// <param name="length"></param>
    /// <param name="shiftTime"></param>
    public static void SetNextPos(GameObject obj, Vector3 pos, float length, float shiftTime = 0f) {
        // Same steps as SetNextPosRotScale, but only position is animated. Because Play uses
        // StopAll, starting it stops any running clip on the component.
        if (!obj.GetComponent<Animation>()) {
            obj.AddComponent(typeof(Animation));
        }
        // The start is the current localPosition, so calling again mid-move continues from where
        // the object is instead of jumping back.
        AnimationClip anim = GetEasePosClip(obj.transform.localPosition, pos, shiftTime, length);
        if (obj.GetComponent<Animation>().GetClip("move")) {
            obj.GetComponent<Animation>().RemoveClip("move");
        }
        obj.GetComponent<Animation>().AddClip(anim, "move");
        obj.GetComponent<Animation>().clip = anim;
        obj.GetComponent<Animation>().Play("move", PlayMode.StopAll);
    }

    /// <summary>
    /// Rotation-only counterpart; the start is the object's current localRotation.
    /// </summary>
    public static void SetNextRot(GameObject obj, Quaternion rot, float length, float shiftTime = 0f) {
        if (!obj.GetComponent<Animation>()) {
            obj.AddComponent(typeof(Animation));
        }
        AnimationClip anim = GetEaseRotClip(obj.transform.localRotation, rot, shiftTime, length);
        if (obj.GetComponent<Animation>().GetClip("move")) {
            obj.GetComponent<Animation>().RemoveClip("move");
        }
        obj.GetComponent<Animation>().AddClip(anim, "move");
        obj.GetComponent<Animation>().clip = anim;
        obj.GetComponent<Animation>().Play("move", PlayMode.StopAll);
    }

    /// <summary>
    /// Scale-only counterpart; the start is the object's current localScale.
    /// </summary>
    public static void SetNextScale(GameObject obj, Vector3 scale, float length, float shiftTime = 0f) {
        if (!obj.GetComponent<Animation>()) {
            obj.AddComponent(typeof(Animation));
        }
        AnimationClip anim = GetEaseScaleClip(obj.transform.localScale, scale, shiftTime, length);
        if (obj.GetComponent<Animation>().GetClip("move")) {
            obj.GetComponent<Animation>().RemoveClip("move");
        }
        obj.GetComponent<Animation>().AddClip(anim, "move");
        obj.GetComponent<Animation>().clip = anim;
        obj.GetComponent<Animation>().Play("move", PlayMode.StopAll);
    }

    /// <summary>
    /// アニメーションクリップを挿入してアニメーションを開始する
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="clip"></param>
    public static void PlayClip(GameObject obj, AnimationClip clip, PlayMode playMode = PlayMode.StopAll) {
        // Unlike the SetNext methods, each clip is added under its own name instead of replacing
        // "move", so clips build up on the component.
        if (!obj.GetComponent<Animation>()) {
            obj.AddComponent(typeof(Animation));
        }
        // Appends Time.frameCount to the clip's name until no state of that name exists. A clip
        // named "hop" at frame 120 becomes "hop120", and if that is taken too, "hop120120". The
        // new name is written onto the caller's clip object.
        while (obj.GetComponent<Animation>()[clip.name]) {
            clip.name += Time.frameCount.ToString();
        }
        obj.GetComponent<Animation>().AddClip(clip, clip.name);
        obj.GetComponent<Animation>().Play(clip.name, playMode);
    }

    /// <summary>
    /// Without sourceObj the hop is built around the origin; with it, around the object's
    /// localPosition at the time of the call.
    /// </summary>
    public static AnimationClip GetHopClip(GameObject sourceObj = null) {
        Vector3 origin = Vector3.zero;
        if (sourceObj != null) {
            origin = sourceObj.transform.localPosition;
        }
        var clip = new AnimationClip();
        clip.legacy = true;
        // y climbs 20 units by 0.2 s and drops back to 10 above the start at 0.3 s, the last key
        // of the clip.
        var cy = new AnimationCurve();
        cy.AddKey(0, origin.y);
        cy.AddKey(0.2f, origin.y + 20);
        cy.AddKey(0.3f, origin.y + 10);

        // x and z get a single key each, pinning them at the origin for the whole clip.
        var cx = new AnimationCurve();
        cx.AddKey(0, origin.x);
        var cz = new AnimationCurve();
        cz.AddKey(0, origin.z);
        clip.SetCurve(string.Empty, typeof(Transform), "localPosition.x", cx);
        clip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", cy);
        clip.SetCurve(string.Empty, typeof(Transform), "localPosition.z", cz);
        clip.wrapMode = WrapMode.Once;
        return clip;
    }

    /// <summary>
    /// Indices 0, 1 and 2 hold x, y and z. AddVectorPoint, EvaluateVectorCurve and
    /// SetLocalPosition/ScaleCurve rely on this order.
    /// </summary>
    public static AnimationCurve[] GetVectorCurve() {
        AnimationCurve[] vectorCurve = new AnimationCurve[3];
        vectorCurve[0] = new AnimationCurve();
        vectorCurve[1] = new AnimationCurve();
        vectorCurve[2] = new AnimationCurve();

        return vectorCurve;
    }

    /// <summary>
    /// Indices 0 to 3 hold x, y, z and w, as AddQuatPoint and SetLocalRotationCurve expect.
    /// </summary>
    public static AnimationCurve[] GetQuaternionCurve() {
        AnimationCurve[] quaternionCurve = new AnimationCurve[4];
        quaternionCurve[0] = new AnimationCurve();
        quaternionCurve[1] = new AnimationCurve();
        quaternionCurve[2] = new AnimationCurve();
        quaternionCurve[3] = new AnimationCurve();

        return quaternionCurve;
    }

    /// <summary>
    /// Samples the three curves at the same time value and packs them back into a Vector3.
    /// </summary>
    public static Vector3 EvaluateVectorCurve(AnimationCurve[] vectorCurve, float time) {
        return new Vector3(vectorCurve[0].Evaluate(time)
                         , vectorCurve[1].Evaluate(time)
                         , vectorCurve[2].Evaluate(time));
    }

    /// <summary>
    /// Adds one key per component at the same time, each with the same interpolation settings.
    /// </summary>
    public static void AddQuatPoint(AnimationCurve[] quatCurve, float time, Quaternion q, eIPType ipType = eIPType.eSmooth, float ipParameter = 0f) {
        AddKeyFrame(quatCurve[0], time, q.x, ipType, ipParameter);
        AddKeyFrame(quatCurve[1], time, q.y, ipType, ipParameter);
        AddKeyFrame(quatCurve[2], time, q.z, ipType, ipParameter);
        AddKeyFrame(quatCurve[3], time, q.w, ipType, ipParameter);
    }

    public static void AddVectorPoint(AnimationCurve[] vectorCurve, float time, Vector3 v, eIPType ipType = eIPType.eSmooth, float ipParameter = 0f) {
        AddKeyFrame(vectorCurve[0], time, v.x, ipType, ipParameter);
        AddKeyFrame(vectorCurve[1], time, v.y, ipType, ipParameter);
        AddKeyFrame(vectorCurve[2], time, v.z, ipType, ipParameter);
    }

    /// <summary>
    /// AddKey returns the index the key landed at, or -1 when a key already exists at that time;
    /// then nothing else changes. Index 0 means there is no earlier key, so no tangent is set.
    /// </summary>
    public static void AddKeyFrame(AnimationCurve curve, float time, float val, eIPType ipType = eIPType.eSmooth, float ipParameter = 0) {
        var key = new Keyframe(time, val);
        int index = curve.AddKey(key);

        if (index > 0) {
            // Only the segment from the preceding key to the new one is shaped; keys after the new
            // one are not touched. Keyframe is a struct read from a copy of curve.keys, so the
            // edits only take effect through MoveKey.
            var prevKey = curve.keys[index - 1];
            var nextKey = curve.keys[index];

            if (ipType == eIPType.eLinear) {
                // Linear: both tangents equal the segment slope. A previous key at (0,0) and a new
                // key at (2,4) give slope 2.
                float slope = (nextKey.value - prevKey.value) / (nextKey.time - prevKey.time);
                prevKey.outTangent = slope;
                nextKey.inTangent = slope;
                curve.MoveKey(index - 1, prevKey);
                curve.MoveKey(index, nextKey);
            } else if (ipType == eIPType.eParabola) {
                float dv = nextKey.value - prevKey.value;
                float dt = nextKey.time - prevKey.time;
                float k = ipParameter;


                // With dv 4, dt 2 and k 0.5, the out tangent is 4*0.5/2 = 1 and the in tangent is
                // 4*(0.5 + 0.25) = 3, so the curve leaves slowly and arrives steep. With k 0 both
                // equal 2, the linear slope.
                prevKey.outTangent = dv * (1f - ipParameter) / dt;
                nextKey.inTangent = dv * (2 * k / dt + (1 - k) / dt);
                curve.MoveKey(index - 1, prevKey);
                curve.MoveKey(index, nextKey);
            } else if (ipType == eIPType.eSmooth) {
                // Smooth: only the new key's tangents are smoothed, with ipParameter as the
                // weight, 0 by default.
                curve.SmoothTangents(index, ipParameter);
            }
        }
    }

    /// <summary>
    /// Applies the same wrap mode to each curve in the array, so it works for vector and quaternion
    /// arrays alike.
    /// </summary>
    public static void SetPreWrapMode(AnimationCurve[] vectorCurve, WrapMode wrapMode) {
        foreach (AnimationCurve curve in vectorCurve) {
            curve.preWrapMode = wrapMode;
        }
    }

    public static void SetPostWrapMode(AnimationCurve[] vectorCurve, WrapMode wrapMode) {
        foreach (AnimationCurve curve in vectorCurve) {
            curve.postWrapMode = wrapMode;
        }
    }

    /// <summary>
    /// An empty path binds the curves to the Transform of the object that carries the Animation
    /// component.
    /// </summary>
    public static void SetLocalPositionCurve(AnimationClip clip, AnimationCurve[] vectorCurve) {
        clip.SetCurve(string.Empty, typeof(Transform), "localPosition.x", vectorCurve[0]);
        clip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", vectorCurve[1]);
        clip.SetCurve(string.Empty, typeof(Transform), "localPosition.z", vectorCurve[2]);
    }

    public static void SetLocalRotationCurve(AnimationClip clip, AnimationCurve[] quaternionCurve) {
        clip.SetCurve(string.Empty, typeof(Transform), "localRotation.x", quaternionCurve[0]);
        clip.SetCurve(string.Empty, typeof(Transform), "localRotation.y", quaternionCurve[1]);
        clip.SetCurve(string.Empty, typeof(Transform), "localRotation.z", quaternionCurve[2]);
        clip.SetCurve(string.Empty, typeof(Transform), "localRotation.w", quaternionCurve[3]);
    }

    public static void SetLocalScaleCurve(AnimationClip clip, AnimationCurve[] vectorCurve) {
        clip.SetCurve(string.Empty, typeof(Transform), "localScale.x", vectorCurve[0]);
        clip.SetCurve(string.Empty, typeof(Transform), "localScale.y", vectorCurve[1]);
        clip.SetCurve(string.Empty, typeof(Transform), "localScale.z", vectorCurve[2]);
    }

    /// <summary>
    /// Walks the component's AnimationStates in enumeration order and returns the clip of the
    /// index-th one. A negative or too-large index returns null.
    /// </summary>
    public static AnimationClip GetClip(Animation anim, int index) {
        int idx = 0;
        foreach (AnimationState animState in anim) {
            if (idx == index) {
                return animState.clip;
            }
            ++idx;
        }
        return null;
    }

    /// <summary>
    /// Coroutine that waits sec seconds and then ends, so a caller can yield on it inside its own
    /// coroutine.
    /// </summary>
    public static IEnumerator WaitForSeconds(float sec) {
        yield return new WaitForSeconds(sec);
    }
}
