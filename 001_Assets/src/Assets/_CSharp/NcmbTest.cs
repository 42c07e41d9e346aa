/*
 * Pressing A saves a HighScore NCMBObject with fixed name, score, number and time values through
 * an asynchronous save.
 */
using NCMB;
using UnityEngine;

public class NcmbTest : MonoBehaviour
{
    void Awake()
    {
        Global.gi();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.A))
        {
            var _hs = new NCMBObject("HighScore");
            _hs["name"] = "Taro!";
            _hs["score"] = 9999;
            _hs["number"] = 10;
            _hs["time"] = 0x1000;
            _hs.SaveAsync();
        }
    }
}
