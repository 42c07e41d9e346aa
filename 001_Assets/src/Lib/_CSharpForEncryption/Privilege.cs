/*
 * Names the privilege table and its columns; an ID counts as valid only when it is exactly eight
 * characters long.
 */
using NCMB;
using UnityEngine;

// 特権IDデータベース
public static class Privilege
{
    public const string cTableName = "privilege";
    public const string cId = "privilege_id";
    public const string cUsed = "is_used";
    public const string cDistributed = "is_distributed";

    public static bool IsValidPrivilegeId(string id)
    {
        return id.Length == 8;
    }
}
