/*
 * Turns lists of integer-keyed pairs into one compact string and sends it as a single reliable
 * Photon event, and turns such strings back into pairs. Every Broadcast method builds its string
 * through Append, with text values first passing through EncodeTexts, then hands it to Send along
 * with a kind number from 1 to 6; Send alone decides whether anything goes out. ParseSnapshot and
 * ParseTexts both run the string through Split and reject the whole message if any piece is
 * malformed. The class holds no state, so calls may come in any order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace RollOfTheScout
{
    /// <summary>
    /// 职业显示同步：房主用 Photon 事件 197 把职业快照、提示、职业名/关键词/介绍、天赋来源发给其他玩家，
    /// 客机由 HostClassManager.OnEvent 解析。数据串为「键:值;键:值」，文本值先转 UTF-8 再 Base64，
    /// 所以中文、「、」、换行和分隔符都能原样往返。受「职业显示-网络同步」开关控制。
    /// </summary>
    public static class ClassDisplayNet
    {
        internal const byte EventCode = 197;
        /// <summary>
        /// Sent as the first element of every event payload, ahead of the kind byte and the data
        /// string.
        /// </summary>
        internal const string ModId = "com.zenredor.RollOfTheScout";

        /// <summary>
        /// Values are written as plain invariant-culture integers, not Base64: [(3,2),(5,0)]
        /// becomes "3:2;5:0". An empty list yields an empty string, which Send drops.
        /// </summary>
        public static void BroadcastClassSnapshot(List<KeyValuePair<int, int>> snapshot)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<int, int> entry in snapshot)
            {
                Append(sb, entry.Key, entry.Value.ToString(CultureInfo.InvariantCulture));
            }
            Send(1, sb.ToString());
        }

        /// <summary>
        /// The toast text goes out as is, without the Base64 step the other text kinds use, and an
        /// empty text is not sent.
        /// </summary>
        public static void BroadcastToast(string text) => Send(2, text);

        public static void BroadcastClassNames(List<KeyValuePair<int, string>> names) => Send(3, EncodeTexts(names));

        public static void BroadcastClassKeywords(List<KeyValuePair<int, string>> keywords) => Send(4, EncodeTexts(keywords));

        public static void BroadcastClassIntro(List<KeyValuePair<int, string>> intros) => Send(5, EncodeTexts(intros));

        public static void BroadcastPerkSources(List<KeyValuePair<int, string>> sources) => Send(6, EncodeTexts(sources));

        /// <summary>actor → 职业代号，按发送顺序；格式不对时一对也不返回。</summary>
        public static IEnumerable<KeyValuePair<int, int>> ParseSnapshot(string data)
        {
            List<KeyValuePair<int, int>> result = new List<KeyValuePair<int, int>>();
            foreach (KeyValuePair<int, string> entry in Split(data))
            {
                // One non-integer value discards the pairs already collected, so the caller gets
                // all pairs or none; duplicate keys are kept in sending order.
                if (!int.TryParse(entry.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int code))
                {
                    return new List<KeyValuePair<int, int>>();
                }
                result.Add(new KeyValuePair<int, int>(entry.Key, code));
            }
            return result;
        }

        /// <summary>代号/actor → 文本（种类 3~6 共用）；格式不对时一对也不返回。</summary>
        public static IEnumerable<KeyValuePair<int, string>> ParseTexts(string data)
        {
            List<KeyValuePair<int, string>> result = new List<KeyValuePair<int, string>>();
            try
            {
                foreach (KeyValuePair<int, string> entry in Split(data))
                {
                    // Encoding.UTF8 replaces bad byte sequences rather than throwing, so only
                    // malformed Base64 reaches the catch below.
                    result.Add(new KeyValuePair<int, string>(entry.Key, Encoding.UTF8.GetString(Convert.FromBase64String(entry.Value))));
                }
            }
            catch (Exception)
            {
                result.Clear();
            }
            return result;
        }

        private static string EncodeTexts(List<KeyValuePair<int, string>> pairs)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<int, string> entry in pairs)
            {
                // A null text is sent as empty, giving a pair like "7:". Base64 output contains no
                // ';' or ':', so any text (e.g. "Hi" → "SGk=") cannot break the separators.
                Append(sb, entry.Key, Convert.ToBase64String(Encoding.UTF8.GetBytes(entry.Value ?? string.Empty)));
            }
            return sb.ToString();
        }

        private static void Append(StringBuilder sb, int key, string value)
        {
            // The separator goes only between pairs, so there is never a trailing ';' that Split
            // would reject as a colon-less piece.
            if (sb.Length > 0)
            {
                sb.Append(';');
            }
            sb.Append(key.ToString(CultureInfo.InvariantCulture)).Append(':').Append(value);
        }

        /// <summary>拆成「键:值」对；任何一段不合格就返回空表。</summary>
        private static List<KeyValuePair<int, string>> Split(string data)
        {
            List<KeyValuePair<int, string>> pairs = new List<KeyValuePair<int, string>>();
            if (string.IsNullOrEmpty(data))
            {
                return pairs;
            }
            foreach (string part in data.Split(';'))
            {
                // Only the first colon splits key from value. colon <= 0 rejects both a missing
                // colon (-1) and an empty key (0): "3:2;5" fails on "5" and returns nothing. An
                // empty value such as "7:" is accepted.
                int colon = part.IndexOf(':');
                if (colon <= 0 || !int.TryParse(part.Substring(0, colon), NumberStyles.Integer, CultureInfo.InvariantCulture, out int key))
                {
                    return new List<KeyValuePair<int, string>>();
                }
                pairs.Add(new KeyValuePair<int, string>(key, part.Substring(colon + 1)));
            }
            return pairs;
        }

        private static void Send(byte kind, string data)
        {
            // 空数据客机会直接丢弃，不必发送（种类 6 除外：空表让客机清掉旧的天赋来源）；只有房主的广播会被客机接受。
            if ((string.IsNullOrEmpty(data) && kind != 6) || !ModConfig.General.DisplaySync.Value || !PhotonNetwork.InRoom || !PhotonNetwork.IsMasterClient)
            {
                return;
            }
            try
            {
                // ReceiverGroup.Others leaves the host out, so it never handles its own broadcast;
                // SendReliable asks Photon for guaranteed, ordered delivery.
                PhotonNetwork.RaiseEvent(EventCode, new object[] { ModId, kind, data },
                    new RaiseEventOptions { Receivers = ReceiverGroup.Others }, SendOptions.SendReliable);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"[RollOfTheScout] 职业显示广播：发送失败（种类 {kind}）：{ex.Message}");
            }
        }
    }
}
