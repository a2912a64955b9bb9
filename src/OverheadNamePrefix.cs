/*
 * Rewrites each player's overhead name label as the character name prefixed by a bracketed class
 * name in the player's color. Apply is the entry point: it finds or creates an OverheadNameState
 * component on the label and refreshes the cached color. It then asks the supplied lookup for the
 * class name and rebuilds the text only when the name, class or color has changed. The state lives
 * on the label's GameObject, and the static dictionary only shortens the lookup.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;

namespace RollOfTheScout
{
    /// <summary>
    /// Per-label cache attached to the PlayerName object; a null DesiredText means the text must be
    /// rebuilt.
    /// </summary>
    internal sealed class OverheadNameState : MonoBehaviour
    {
        public string OriginalName;

        public string LastClassName;

        public string LastColorHex;

        public string DesiredText;

        public int ColorViewId;

        public bool ColorReady;
        public float ColorRetryAt;

        public const string FallbackColor = "FFFFFF";

        public string ColorHex = FallbackColor;
    }

    public static class OverheadNamePrefix
    {
        private const float ColorRetrySeconds = 0.5f;

        private static readonly Dictionary<PlayerName, OverheadNameState> States = new Dictionary<PlayerName, OverheadNameState>();

        private static OverheadNameState GetState(PlayerName pn)
        {
            // The != null test uses Unity's destroyed-object check, so a cached component that has
            // been destroyed is looked up again.
            if (States.TryGetValue(pn, out var cached) && cached != null)
            {
                return cached;
            }
            OverheadNameState existing = pn.GetComponent<OverheadNameState>();
            if (existing == null)
            {
                existing = pn.gameObject.AddComponent<OverheadNameState>();
            }
            // Clearing only drops the shortcut: states stay on their GameObjects and GetComponent
            // finds them again, so the dictionary never holds more than 129 entries.
            if (States.Count > 128)
            {
                States.Clear();
            }
            States[pn] = existing;
            return existing;
        }

        public static void Apply(PlayerName pn, Character ch, Func<Character, string> classNameLookup)
        {
            if (pn == null || ch == null)
            {
                return;
            }
            OverheadNameState st = GetState(pn);
            string original = ch.characterName;
            // A changed character name clears DesiredText, which forces the rebuild below even
            // when class and color are unchanged.
            if (!string.Equals(st.OriginalName, original))
            {
                st.OriginalName = original;
                st.DesiredText = null;
            }
            RefreshColor(st, ch);
            string className = null;
            if (classNameLookup != null)
            {
                try
                {
                    // Any exception from the lookup is treated as no class, so the label shows the
                    // bare name.
                    className = classNameLookup(ch);
                }
                catch
                {
                    className = null;
                }
            }
            if (string.IsNullOrEmpty(className))
            {
                className = null;
            }
            if (st.DesiredText == null || !string.Equals(st.LastClassName, className) || !string.Equals(st.LastColorHex, st.ColorHex))
            {
                st.LastClassName = className;
                st.LastColorHex = st.ColorHex;
                // No prefix is added without a class or a name; with ColorHex "FF8800", class
                // "Scout" and name "Alpha", the result is "<color=#FF8800>【Scout】</color>Alpha".
                st.DesiredText = ((className == null || string.IsNullOrEmpty(original)) ? original : ("<color=#" + st.ColorHex + ">【" + className + "】</color>" + original));
            }
            TextMeshProUGUI text = pn.text;
            if (text != null)
            {
                // The color tag renders only when rich text is on.
                if (!text.richText)
                {
                    text.richText = true;
                }
                // Assigning only on change avoids rewriting the label's text on every call.
                if (st.DesiredText != null && text.text != st.DesiredText)
                {
                    text.text = st.DesiredText;
                }
            }
        }

        private static void RefreshColor(OverheadNameState st, Character ch)
        {
            int viewId = ViewIdOf(ch);
            // The color is read once per Photon view id; a different view id, including 0 for a
            // character without a view, restarts the read.
            if (st.ColorReady && st.ColorViewId == viewId)
            {
                return;
            }
            if (st.ColorViewId != viewId)
            {
                st.ColorViewId = viewId;
                st.ColorReady = false;
                st.ColorRetryAt = 0f;
            }
            if (Time.time < st.ColorRetryAt)
            {
                return;
            }
            try
            {
                Color color = ch.refs.customization.PlayerColor;
                st.ColorHex = ColorUtility.ToHtmlStringRGB(color);
                st.ColorReady = true;
            }
            catch
            {
                // If reading the customization color throws, the name shows in white and the read
                // is retried no sooner than 0.5 s later; ColorReady stays false until a read
                // succeeds.
                st.ColorHex = OverheadNameState.FallbackColor;
                st.ColorRetryAt = Time.time + ColorRetrySeconds;
            }
        }

        private static int ViewIdOf(Character ch)
        {
            if (ch.photonView == null)
            {
                return 0;
            }
            return ch.photonView.ViewID;
        }
    }
}
