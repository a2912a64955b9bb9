// Stand-in for TextMesh Pro: text components keep their text and settings; a font asset knows the
// characters it was given (and those of its fallbacks); layout is estimated from line count and size.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles { Normal = 0, Bold = 1 }
    public enum TextAlignmentOptions { TopLeft = 257 }
    public enum TextWrappingModes { Normal = 1 }
    public enum TextOverflowModes { Overflow = 0 }

    public class TMP_FontAsset : ScriptableObject
    {
        public Material material { get; set; }
        public List<TMP_FontAsset> fallbackFontAssetTable { get; set; }
        /// Characters this asset has glyphs for.
        public HashSet<char> characters { get; } = new HashSet<char>();

        public bool HasCharacter(char character, bool searchFallbacks = false, bool tryAddCharacter = false)
        {
            if (characters.Contains(character)) return true;
            if (searchFallbacks && fallbackFontAssetTable != null)
                foreach (TMP_FontAsset f in fallbackFontAssetTable)
                    if (f != null && f.HasCharacter(character, true, false)) return true;
            return false;
        }
    }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    public class TMP_Text : Graphic
    {
        string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public bool richText { get; set; } = true;
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public void ForceMeshUpdate() { }
        /// One line per newline, each fontSize * 1.2 high.
        public float preferredHeight => (value.Split('\n').Length) * fontSize * 1.2f;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
