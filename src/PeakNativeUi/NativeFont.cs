/*
 * Finds a TextMeshPro font asset that can draw CJK text and caches the first one found in a static
 * field, so later calls return at once. Each candidate must pass HasCjk, which looks for one
 * Chinese character, its fallback fonts included. Failures in any source are swallowed and the
 * next source is tried.
 */
using System;
using TMPro;
using UnityEngine;

namespace PeakNativeUi
{
    /// <summary>
    /// 从游戏自身资源里取一份带中文字形的 TMP 字体资产，交给我们自己的画布用。
    /// 优先级：Peak 自带的 mainBaseFont（含中文）→ 玩家名字所用字体 → Daruma 字体 → 任一带中文的全局 TMP 字体 → 默认字体。
    /// </summary>
    public static class NativeFont
    {
        /// <summary>
        /// The cached result. A destroyed asset compares equal to null under Unity's equality, so a
        /// stale cache is searched for again.
        /// </summary>
        private static TMP_FontAsset _resolved;

        public static TMP_FontAsset Resolve()
        {
            // Unity's equality makes a destroyed asset count as null, so it is searched for
            // again.
            if (_resolved != null)
                return _resolved;

            try
            {
                var swapper = FontFallbackSwapper.instance;
                if (swapper != null &&
                    swapper.mainBaseFont != null &&
                    HasCjk(swapper.mainBaseFont))
                    return _resolved = swapper.mainBaseFont;
            }
            catch { /* ignore */ }

            try
            {
                // Searches every loaded PlayerName, inactive ones included, and takes the first
                // whose text font passes HasCjk.
                var names = Resources.FindObjectsOfTypeAll<PlayerName>();
                foreach (var p in names)
                {
                    if (p == null || p.text == null) continue;
                    var f = p.text.font;
                    if (f != null && HasCjk(f))
                        return _resolved = f;
                }
            }
            catch { /* ignore */ }

            // Both candidates come from a single pass over all loaded font assets: the first whose
            // name contains Daruma, and the first that passes HasCjk.
            TMP_FontAsset daruma = null, anyCjk = null;
            try
            {
                var all = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                foreach (var f in all)
                {
                    if (f == null) continue;
                    if (daruma == null && f.name != null &&
                        f.name.IndexOf("Daruma", StringComparison.OrdinalIgnoreCase) >= 0)
                        daruma = f;
                    if (anyCjk == null && HasCjk(f))
                        anyCjk = f;
                    // Stops early only when both candidates are found. If no Daruma font exists,
                    // the whole list is scanned.
                    if (daruma != null && anyCjk != null) break;
                }
            }
            catch { /* ignore */ }

            // A Daruma font wins over anyCjk only if it has the character itself. Otherwise the
            // first CJK-capable font is used.
            if (daruma != null && HasCjk(daruma))
                return _resolved = daruma;
            if (anyCjk != null)
                return _resolved = anyCjk;

            try
            {
                var d = TMP_Settings.defaultFontAsset;
                if (d != null && HasCjk(d)) return _resolved = d;
            }
            catch { /* ignore */ }
            // Null is not cached, so the next call repeats the whole search.
            return null;
        }

        private static bool HasCjk(TMP_FontAsset font)
        {
            // The second argument also searches the font's fallback table. The third keeps the
            // glyph from being added to a dynamic atlas.
            try { return font != null && font.HasCharacter('职', true, false); }
            catch { return false; }
        }
    }
}
