// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredPrefs: saved ints kept through PlayerPrefs
// under the same key (the toolkit's scrambling of the stored text is not reproduced).
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        public static int GetInt(string key, int defaultValue) => PlayerPrefs.GetInt(key, defaultValue);
        public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
    }
}
