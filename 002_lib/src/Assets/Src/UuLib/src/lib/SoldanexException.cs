/*
 * Maps three NCMB error codes to localization keys; any other code gives null and false.
 */
using NCMB;

public static class SoldanexException {
    // 通信・タイムアウト・混雑のエラーなら、表示するローカライズキーを返す
    public static bool TryHandleNcmbException(NCMBException e, out string labelKey) {
        switch (e.ErrorCode) {
            case "E100001": labelKey = "Ncmb_Network"; return true;
            case "E408001": labelKey = "Ncmb_Timeout"; return true;
            case "E503001": labelKey = "Ncmb_Busy"; return true;
        }
        labelKey = null;
        return false;
    }
}
