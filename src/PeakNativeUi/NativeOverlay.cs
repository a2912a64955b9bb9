/*
 * Draws three read-only rich-text boxes on its own screen-space canvas: a toast at the top left, a
 * class panel at the top right, and a class intro placed under that panel. Ensure builds the
 * canvas the first time a CJK font resolves, and it retries at most once a second; until then
 * every setter returns without effect. Each setter joins its lines into one string and passes it
 * to SetBlock. SetBlock hides the box when there is no content, and otherwise resizes the box to
 * fit the text. Optional version numbers let callers skip the join and the push entirely when
 * nothing has changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeakNativeUi
{
    /// <summary>只读文字叠加层（角标消息 / 职业面板 / 职业介绍）。</summary>
    public static class NativeOverlay
    {
        private static bool _ready;
        private static float _nextTry;
        private static GameObject _root;
        private static Block _toast, _panel, _intro;

        /// <summary>
        /// A destroyed root compares equal to null, which turns Ready false so Ensure rebuilds the
        /// overlay.
        /// </summary>
        public static bool Ready
        {
            get
            {
                if (_ready && _root == null) _ready = false;
                return _ready;
            }
        }

        public static bool Ensure()
        {
            if (Ready) return true;
            // Throttles retries. A failure at Time.time 5.2 means no new attempt is made before
            // 6.2. The stamp is set before the attempt, so it applies whether the attempt succeeds
            // or fails.
            if (Time.time < _nextTry) return false;
            _nextTry = Time.time + 1f;
            try
            {
                var font = NativeFont.Resolve();
                // No font means no build; the next retry runs the whole font search again.
                if (font == null) return false;
                Build(font);
                _ready = true;
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[PeakNativeUi] 创建原生字体叠加层失败（将回退旧绘制）：" + ex.Message);
                return false;
            }
        }

        // ── 内容设置（每行一行文字；带 <color>/<b> 等 TMP 富文本）
        public static void SetToast(IList<string> lines)
        {
            if (!Ready) return;
            // This overload never updates LastVersion.
            SetBlock(_toast, Join(lines, null), _toast.Bold);
        }

        /// <summary>带版本号的重载：版本号相同时直接跳过（本帧已经是这段文字的内容），避免每帧把
        /// 同一份拼出来的字符串重新传进引擎再做一次 String.Equals 脏检查。</summary>
        public static void SetToast(IList<string> lines, int version)
        {
            if (!Ready) return;
            var b = _toast;
            if (b == null) return;
            // Negative versions never skip. LastVersion starts at -1, so the version >= 0 test
            // stops that starting value from matching.
            if (version >= 0 && version == b.LastVersion) return;
            b.LastVersion = version;
            SetBlock(b, Join(lines, null), b.Bold);
        }

        public static void SetPanel(string title, IList<string> lines, bool visible)
        {
            SetPanel(title, lines, visible, -1);
        }

        /// <summary>带版本号的重载：版本号相同时直接跳过；面板一旦隐藏就把版本号清成"未同步"，
        /// 好让下一次刷新（重新显示或内容变化）能够照常推送。</summary>
        public static void SetPanel(string title, IList<string> lines, bool visible, int version)
        {
            if (!Ready) return;
            var b = _panel;
            // Hiding the panel also hides the intro, because the intro is laid out relative to the
            // panel.
            if (!visible)
            {
                SetBlock(b, null, b.Bold);
                // int.MinValue can never equal a version >= 0, so the next visible call pushes its
                // content even if the version is unchanged.
                b.LastVersion = int.MinValue;
                SetBlock(_intro, null, _intro.Bold);
                _intro.LastVersion = int.MinValue;
                return;
            }
            // The unversioned overload passes -1, which always pushes and leaves LastVersion at
            // -1.
            if (version >= 0 && version == b.LastVersion) return;
            b.LastVersion = version;
            SetBlock(b, Join(lines, title), b.Bold);
        }

        public static void SetPanelHidden()
        {
            if (!Ready) return;
            SetBlock(_panel, null, _panel.Bold);
            _panel.LastVersion = int.MinValue;
            SetBlock(_intro, null, _intro.Bold);
            _intro.LastVersion = int.MinValue;
        }

        public static void SetClassIntro(string title, IList<string> lines, bool visible)
        {
            SetClassIntro(title, lines, visible, -1);
        }

        public static void SetClassIntro(string title, IList<string> lines, bool visible, int version)
        {
            if (!Ready) return;
            var b = _intro;
            if (!visible) { SetBlock(b, null, b.Bold); b.LastVersion = int.MinValue; return; }
            // 职业介绍面板的位置依赖职业面板的实时高度（它被挤在职业面板下方），所以不能因为
            // 版本号没变就整个跳过——只有版本号变的时候才重新设内容，位置每次都摆。
            if (version < 0 || version != b.LastVersion)
            {
                b.LastVersion = version;
                SetBlock(b, Join(lines, title), b.Bold);
            }
            // The intro is moved only here. A later panel resize does not move it until
            // SetClassIntro is called again, so the panel should be set first in each frame.
            PositionIntro();
        }

        public static void SetClassIntroHidden()
        {
            if (!Ready) return;
            SetBlock(_intro, null, _intro.Bold);
            _intro.LastVersion = int.MinValue;
        }

        /// <summary>
        /// Puts the intro 8 px below the panel's current height. Example: a panel of height 212
        /// gives y = -(12 + 212 + 8) = -232. With the panel hidden, y is -20.
        /// </summary>
        private static void PositionIntro()
        {
            var b = _intro;
            if (b == null || b.Root == null) return;
            if (!b.Root.gameObject.activeSelf) return;
            float panelH = 0f;
            if (_panel != null && _panel.Root != null && _panel.Root.gameObject.activeSelf)
                panelH = _panel.Root.sizeDelta.y;
            b.Root.anchoredPosition = new Vector2(-12f, -(12f + panelH + 8f));
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame. Resetting _nextTry lets the next Ensure
        /// rebuild immediately.
        /// </summary>
        public static void Dispose()
        {
            try { if (_root != null) UnityEngine.Object.Destroy(_root); } catch { /* ignore */ }
            _root = null;
            _toast = _panel = _intro = null;
            _ready = false;
            _nextTry = 0f;
        }

        /// <summary>
        /// 给 Peak 自带字体补一张系统 CJK 后备字体表，
        /// 面板里才能正常显示中文。
        /// </summary>
        private static void EnsureCjkFallback(TMP_FontAsset font)
        {
            if (font == null) return;
            try
            {
                if (font.fallbackFontAssetTable == null)
                    font.fallbackFontAssetTable = new List<TMP_FontAsset>();

                // The tag name stops each rebuild from appending another copy of the system font.
                foreach (var f in font.fallbackFontAssetTable)
                    if (f != null && f.name == "RollOfTheScout.CJK")
                        return;

                // Uses a Windows system font file. If neither file exists, the font is left
                // without the extra fallback.
                string file = @"C:\Windows\Fonts\simhei.ttf";
                if (!File.Exists(file)) file = @"C:\Windows\Fonts\msyh.ttc";
                if (!File.Exists(file)) return;

                // Looked up through reflection, so a TMP version without a CreateFontAsset(string)
                // overload simply skips the fallback.
                var method = typeof(TMP_FontAsset).GetMethod("CreateFontAsset", new Type[] { typeof(string) });
                if (method == null) return;
                var fallback = method.Invoke(null, new object[] { file }) as TMP_FontAsset;
                if (fallback == null) return;
                fallback.name = "RollOfTheScout.CJK";
                // The list belongs to the font asset, so every text using this font gains the
                // fallback, not just this overlay.
                font.fallbackFontAssetTable.Add(fallback);
            }
            catch { /* ignore */ }
        }

        private static void Build(TMP_FontAsset font)
        {
            EnsureCjkFallback(font);

            _root = new GameObject("RollOfTheScout.NativeOverlay", typeof(RectTransform));
            // Keeps the overlay alive across scene loads. Only Dispose or an outside destroy
            // removes it.
            UnityEngine.Object.DontDestroyOnLoad(_root);
            var canvas = _root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order draws this canvas above overlay canvases with lower orders.
            canvas.sortingOrder = 32000;

            _toast = CreateBlock("Toast", font, rightSide: false, widthFraction: 0.45f, bold: true);
            _panel = CreateBlock("ClassPanel", font, rightSide: true, widthFraction: 0.44f, bold: false);
            _intro = CreateBlock("ClassIntro", font, rightSide: true, widthFraction: 0.40f, bold: false);
        }

        /// <summary>一块带半透明底的文字区（角标 / 职业面板 / 职业介绍）。</summary>
        private sealed class Block
        {
            public RectTransform Root;
            public Image Bg;
            public TextMeshProUGUI Text;
            public float WidthFraction;
            public bool Bold;
            /// <summary>
            /// Last, LastSize and the screen fields are SetBlock's cache of what was last laid out.
            /// LastVersion is the setters' own skip key.
            /// </summary>
            public string Last;
            public float LastSize;
            public int LastScreenHeight;
            public int LastScreenWidth;
            public int LastVersion = -1;
        }

        private static Block CreateBlock(string name, TMP_FontAsset font, bool rightSide, float widthFraction, bool bold)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(_root.transform, false);
            var rt = go.GetComponent<RectTransform>();
            // Anchor and pivot share the same corner, so the anchoredPosition of ±12, -12 insets
            // the box 12 px from that top corner.
            float ax = rightSide ? 1f : 0f;
            rt.anchorMin = rt.anchorMax = new Vector2(ax, 1f);
            rt.pivot = new Vector2(ax, 1f);
            rt.anchoredPosition = rightSide ? new Vector2(-12f, -12f) : new Vector2(12f, -12f);
            // Placeholder size; the first SetBlock with content replaces it.
            rt.sizeDelta = new Vector2(400f, 40f);

            var bg = go.AddComponent<Image>();
            bg.color = new Color(0f, 0f, 0f, 0.6f);
            // Neither background nor text takes raycasts, so the overlay never blocks clicks on
            // the game UI underneath.
            bg.raycastTarget = false;

            var textGo = new GameObject("Text", typeof(RectTransform));
            textGo.transform.SetParent(go.transform, false);
            var trt = textGo.GetComponent<RectTransform>();
            trt.anchorMin = trt.anchorMax = new Vector2(0f, 1f);
            trt.pivot = new Vector2(0f, 1f);
            // The 10 px left and 6 px top inset pair with SetBlock's width of panelW - 20 and
            // height of text + 12, giving even margins on both sides.
            trt.anchoredPosition = new Vector2(10f, -6f);

            var tmp = textGo.AddComponent<TextMeshProUGUI>();
            tmp.font = font;
            if (font.material != null)
                tmp.fontSharedMaterial = font.material;
            tmp.raycastTarget = false;
            tmp.alignment = TextAlignmentOptions.TopLeft;
            tmp.textWrappingMode = TextWrappingModes.Normal;
            tmp.overflowMode = TextOverflowModes.Overflow;
            // 另外再通过反射设置旧的 enableWordWrapping 属性；
            // 没有这个属性就算了，不会在这里抛异常。
            try
            {
                // Handles TMP versions where wrapping is still controlled by this older property.
                var wrapProp = typeof(TextMeshProUGUI).GetProperty("enableWordWrapping");
                if (wrapProp != null && wrapProp.CanWrite) wrapProp.SetValue(tmp, true);
            }
            catch { /* 属性不存在或拒绝写入：保持默认 */ }
            tmp.color = Color.white;
            tmp.fontStyle = bold ? FontStyles.Bold : FontStyles.Normal;

            return new Block { Root = rt, Bg = bg, Text = tmp, WidthFraction = widthFraction, Bold = bold };
        }

        // b.Last 比的是同一份 Join 字符串，是便宜的 String.Equals；字体/屏高/屏宽没变时整段直接返回，
        // 不碰 ForceMeshUpdate / preferredHeight（不会每帧做一次文本排版）。
        private static void SetBlock(Block b, string content, bool bold)
        {
            if (b == null || b.Root == null) return;
            // Clearing Last makes the same text re-layout when the box is shown again.
            if (string.IsNullOrEmpty(content))
            {
                if (b.Root.gameObject.activeSelf) b.Root.gameObject.SetActive(false);
                b.Last = null;
                return;
            }
            if (!b.Root.gameObject.activeSelf) b.Root.gameObject.SetActive(true);

            float size = CurrentFontSize();
            // The font size follows screen height and the block width screen width, so a
            // resolution change must force a re-layout even when the text is the same.
            if (content == b.Last && Mathf.Approximately(size, b.LastSize) && Screen.height == b.LastScreenHeight
                && Screen.width == b.LastScreenWidth) return;
            b.Last = content;
            b.LastSize = size;
            b.LastScreenHeight = Screen.height;
            b.LastScreenWidth = Screen.width;

            float panelW = Screen.width * b.WidthFraction;
            var t = b.Text;
            t.fontSize = size;
            // Every caller passes the block's own Bold, so the style set in CreateBlock stays as
            // it was.
            t.fontStyle = bold ? FontStyles.Bold : FontStyles.Normal;
            t.text = content;
            var rt = t.rectTransform;
            // A temporary 4000 px height lets the mesh lay out all wrapped lines at the real width
            // before preferredHeight is read.
            rt.sizeDelta = new Vector2(panelW - 20f, 4000f);
            t.ForceMeshUpdate();
            float used = t.preferredHeight;
            rt.sizeDelta = new Vector2(panelW - 20f, used);
            // Example at 1920x1080 for the panel: panelW = 1920 × 0.44 = 844.8, text width 824.8,
            // and the box is the text height plus 12.
            b.Root.sizeDelta = new Vector2(panelW, used + 12f);
        }

        /// <summary>
        /// Font size scales with screen height. At 1080 px, 1080 / 48 = 22.5 rounds to 22. At 720
        /// px, the result of 15 is raised to the floor of 16.
        /// </summary>
        private static float CurrentFontSize() => Mathf.Max(16, Mathf.RoundToInt(Screen.height / 48f));

        private static string Join(IList<string> lines, string title)
        {
            // Returns null when there is nothing to show, which SetBlock treats as hide.
            if ((lines == null || lines.Count == 0) && string.IsNullOrEmpty(title)) return null;
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(title))
                sb.Append("<color=#FFE666><b>").Append(title).Append("</b></color>");
            if (lines != null)
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    if (string.IsNullOrEmpty(lines[i])) continue;
                    // Empty lines are dropped and newlines go only between kept parts. A title of
                    // A with lines "" and x yields the yellow bold A, a newline, then x.
                    if (sb.Length > 0) sb.Append('\n');
                    sb.Append(lines[i]);
                }
            }
            // Still null if every line was empty and there was no title.
            return sb.Length == 0 ? null : sb.ToString();
        }
    }
}
